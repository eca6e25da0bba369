using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;

namespace MelnoTec.ERP.Connection
{
    /// <summary>
    /// The base class for <see cref="ERPEntityStringProperty"/>, <see cref="ERPEntityIntegerProperty"/>,
    /// <see cref="ERPEntityDecimalProperty"/>, <see cref="ERPEntityBooleanProperty"/>, <see cref="ERPEntityDateTimeProperty"/>,
    /// and <see cref="ERPEntityEntityProperty"/> classes that represent a property of an <see cref="ERPEntity"/>.
    /// </summary>
    public abstract class ERPEntityPropertyBase : BindableClass
    {
        /// <summary>
        /// Gets or sets the name of the property.
        /// </summary>
        public string FieldName
        {
            get { return GetProperty<string>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Gets or sets the storage type of the property.
        /// </summary>
        public ERPStorageType Type
        {
            get { return GetProperty<ERPStorageType>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Determines whether the property is hidden or not.
        /// </summary>
        public bool IsHidden
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Determines whether the property is readonly or not.
        /// </summary>
        public bool IsReadOnly
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Gets or sets various options of the property.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> Options
        {
            get { return GetProperty<System.Collections.Generic.Dictionary<string, string>>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Clones the current object into an object.
        /// </summary>
        /// <returns>A memberwise clone of the object.</returns>
        public abstract ERPEntityPropertyBase Clone();

        /// <summary>
        /// Returns the value, if available, as an object.
        /// </summary>
        /// <returns>The value as an object or <c>null</c>.</returns>
        /// <remarks>
        /// <para>This method is used especially for derived generic types.</para>
        /// <para>Value types will be returned as nullable objects.</para>
        /// </remarks>
        public abstract object GetValueAsObject();

        /// <summary>
        /// Assignes the value of another object.
        /// </summary>
        /// <param name="source">Value to assign from.</param>
        /// <exception cref="ArgumentException">Thrown when source type does not match this objects type.</exception>
        public abstract void AssignValue(ERPEntityPropertyBase source);
    }

    /// <summary>
    /// The base class for <see cref="ERPEntityStringProperty"/>, <see cref="ERPEntityIntegerProperty"/>,
    /// <see cref="ERPEntityDecimalProperty"/>, <see cref="ERPEntityBooleanProperty"/>, and <see cref="ERPEntityDateTimeProperty"/>
    /// classes that represent a property of an <see cref="ERPEntity"/>.
    /// </summary>
    /// <typeparam name="T">The type of the value.</typeparam>
    public abstract class ERPEntityProperty<T> : ERPEntityPropertyBase
    {
        /// <summary>
        /// Gets or sets the value of the property.
        /// </summary>
        public virtual T Value
        {
            get { return GetProperty<T>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Clones the current object into an object.
        /// </summary>
        /// <returns>A memberwise clone of the object.</returns>
        public override ERPEntityPropertyBase Clone()
        {
            var clone = Activator.CreateInstance(GetType()) as ERPEntityProperty<T>;
            clone.FieldName = FieldName;
            clone.Type = Type;
            clone.Value = Value;
            clone.IsHidden = IsHidden;
            clone.IsReadOnly = IsReadOnly;
            clone.Options = Options == null ? null : Options.ToDictionary(k => k.Key, v => v.Value);
            return clone;
        }

        /// <summary>
        /// Returns the value, if available, as an object.
        /// </summary>
        /// <returns>The value as an object or <c>null</c>.</returns>
        /// <remarks>
        /// <para>This method is used especially for derived generic types.</para>
        /// <para>Value types will be returned as nullable objects.</para>
        /// </remarks>
        public override object GetValueAsObject()
        {
            return Value;
        }

        /// <summary>
        /// Assignes the value of another object.
        /// </summary>
        /// <param name="source">Value to assign from.</param>
        /// <exception cref="ArgumentException">Thrown when source type does not match this objects type.</exception>
        public override void AssignValue(ERPEntityPropertyBase source)
        {
            if (source is ERPEntityProperty<T>)
                Value = (source as ERPEntityProperty<T>).Value;
            else
                throw new ArgumentException("Invalid source type.", "source");
        }
    }

    /// <summary>
    /// The string based property implementation of an <see cref="ERPEntity"/>.
    /// </summary>
    public class ERPEntityStringProperty : ERPEntityProperty<string>
    {
        private static readonly Regex NON_PRINT_REGEX = new Regex(@"[\x00-\x1F]");

        /// <summary>
        /// Gets or sets the value of the property.
        /// </summary>
        public override string Value
        {
            get { return GetProperty<string>(); }
            set
            {
                string newValue = value;
                if (!string.IsNullOrEmpty(newValue) && NON_PRINT_REGEX.IsMatch(newValue))
                {
                    newValue = NON_PRINT_REGEX.Replace(newValue, "");
                }
                SetProperty(newValue);
            }
        }
    }

    /// <summary>
    /// The int based property implementation of an <see cref="ERPEntity"/>.
    /// </summary>
    public class ERPEntityIntegerProperty : ERPEntityProperty<int?> { }

    /// <summary>
    /// The decimal based property implementation of an <see cref="ERPEntity"/>.
    /// </summary>
    public class ERPEntityDecimalProperty : ERPEntityProperty<decimal?> { }

    /// <summary>
    /// The boolean based property implementation of an <see cref="ERPEntity"/>.
    /// </summary>
    public class ERPEntityBooleanProperty : ERPEntityProperty<bool?> { }

    /// <summary>
    /// The DateTime based property implementation of an <see cref="ERPEntity"/>.
    /// </summary>
    public class ERPEntityDateTimeProperty : ERPEntityProperty<DateTime?> { }

    /// <summary>
    /// The entity based property implementation of an <see cref="ERPEntity"/>.
    /// </summary>
    public class ERPEntityEntityProperty : ERPEntityPropertyBase
    {
        /// <summary>
        /// Gets or set the entity list of the property.
        /// </summary>
        public ObservableCollection<ERPEntity> Entities
        {
            get { return GetProperty<ObservableCollection<ERPEntity>>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Determines whether this property was imported with references.
        /// </summary>
        public bool ContainsRefEntities
        {
            get { return GetProperty<bool>(); }
            set { SetProperty(value); }
        }

        public ERPViewActions ViewActions
        {
            get { return GetProperty<ERPViewActions>(); }
            set { SetProperty(value); }
        }

        /// <summary>
        /// Clones the current object into an object.
        /// </summary>
        /// <returns>A memberwise clone of the object.</returns>
        public override ERPEntityPropertyBase Clone()
        {
            var clone = new ERPEntityEntityProperty
            {
                FieldName = FieldName,
                Type = Type,
                IsHidden = IsHidden,
                IsReadOnly = IsReadOnly,
                Options = Options,
                ContainsRefEntities = ContainsRefEntities
            };
            clone.Entities = Entities == null ? null : new ObservableCollection<ERPEntity>(Entities.Select(e => e.Clone()));
            clone.ViewActions = ViewActions;
            return clone;
        }

        /// <summary>
        /// Returns the value, if available, as an object.
        /// </summary>
        /// <returns>The value as an object or <c>null</c>.</returns>
        /// <remarks>
        /// <para>This method is used especially for derived generic types.</para>
        /// <para>Value types will be returned as nullable objects.</para>
        /// </remarks>
        public override object GetValueAsObject()
        {
            return null;
        }

        /// <summary>
        /// Assignes the value of another object.
        /// </summary>
        /// <param name="source">Value to assign from.</param>
        /// <exception cref="ArgumentException">Thrown when source type does not match this objects type.</exception>
        public override void AssignValue(ERPEntityPropertyBase source)
        {
            if (source is ERPEntityEntityProperty)
                Entities = (source as ERPEntityEntityProperty).Entities == null ? null : new ObservableCollection<ERPEntity>((source as ERPEntityEntityProperty).Entities.Select(e => e.Clone()));
            else
                throw new ArgumentException("Invalid source type.", "source");
        }
    }
}
