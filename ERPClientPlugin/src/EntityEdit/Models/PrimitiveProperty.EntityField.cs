/*
 * Presents one field shared by several ERP entities as a single editable value for an entity
 * dialog. Update gathers each entity's EntityPrimitiveValue for the field from the parent list and
 * subscribes to their change events. It then works out whether all values agree, the tri-state
 * MultiSet flag, the validation state and the server visibility and read-only flags. Reading Value
 * gives the common value, or the default when the values differ. Writing Value copies the new
 * value to every entity that does not already hold it.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models
{
    using MelnoTec.Common;
    using MelnoTec.ERP.Connection;
    using System;
    using System.ComponentModel;
    using System.Linq;

    /// <summary>
    /// Checks the value of a primitive property; false with a message when it is not valid.
    /// </summary>
    internal delegate bool ValidateDelegate<T, U>(PrimitiveProperty<T, U> model, out string message) where T : ERPEntityProperty<U>;

    /// <summary>
    /// Model for a single primitive ERP entity property.
    /// </summary>
    /// <typeparam name="T">ERP entity property implementation.</typeparam>
    /// <typeparam name="U">Type of property value.</typeparam>
    internal class PrimitiveProperty<T, U> : EntityDialogPropertyModelBase, IPrimitiveProperty
        where T : ERPEntityProperty<U>
    {
        /// <summary>
        /// Per-entity value objects for this field, rebuilt by Update; it starts empty so members
        /// that enumerate it work before the first Update.
        /// </summary>
        private EntityPrimitiveValue<T, U>[] m_values = Array.Empty<EntityPrimitiveValue<T, U>>();
        /// <summary>
        /// Set while Update runs, so nested Update calls return at once and the Value setter skips
        /// OnValueChanged and MultiSet.
        /// </summary>
        private bool m_inUpdate = false;
        /// <summary>
        /// Returned by Value whenever HasEqualValues is false, which includes the always-read-only
        /// case.
        /// </summary>
        private U m_defaultValue;
        private ValidateDelegate<T, U> m_validate;
        /// <summary>
        /// True when there are no values or any value is invalid; it forces IsReadOnly and
        /// IsReadOnlyScript and keeps HasEqualValues false.
        /// </summary>
        private bool m_alwaysReadOnly = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="PrimitiveProperty{T, U}"/> class.
        /// </summary>
        /// <param name="parent">Parent property list.</param>
        /// <param name="field">ERP field descrption.</param>
        /// <param name="defaultValue">Default value.</param>
        /// <param name="validate">Validation delegate.</param>
        public PrimitiveProperty(EntityPropertyList parent, ERPDialogField field, U defaultValue = default, ValidateDelegate<T, U> validate = null)
            : base(parent, field)
        {
            m_validate = validate;
            m_defaultValue = defaultValue;
            // Collects the values and derives all state at once, so the model is usable right
            // after construction.
            Update();
        }

        /// <inheritdoc/>
        public override void Reload()
        {
            Update();
        }

        /// <inheritdoc/>
        public override bool Validate(out string message)
        {
            bool result;

            if (m_validate != null)
            {
                // A supplied delegate replaces the built-in mandatory check entirely.
                result = m_validate(this, out message);
            }
            else
            {
                message = null;
                result = true;
                if (IsMandatory && !IsSet)
                {
                    // IsSet looks at the aggregated Value, which is the default when entities
                    // differ, so each entity is checked again; for three entities the count 3
                    // selects the plural message.
                    if (m_values is null || m_values.Any(a => !a.IsSet))
                    {
                        message = tr.P_("tenor", "psch.entity.missing.value.multi.plural", m_values?.Count() ?? 1, DisplayName);
                        result = false;
                    }
                }
            }

            // Stores the outcome for bindings, whichever check produced it.
            HasValidationError = !result;
            ValidationErrorMessage = message;
            return result;
        }

        private void Update()
        {
            if (m_inUpdate)
            {
                return;
            }

            // Old aggregated value, compared at the end to decide whether to raise a Value change.
            var value = Value;

            try
            {
                m_inUpdate = true;

                if (m_values != null)
                {
                    foreach (var v in m_values)
                    {
                        // Detaches from the previous value objects so they stop driving this model
                        // once they are replaced.
                        PropertyChangedEventManager.RemoveHandler(v, ValuePropertyChanged, string.Empty);
                    }
                }

                // OfType drops entries whose field value is not an EntityPrimitiveValue of exactly
                // this type.
                m_values = Parent.Values.Select(c => c.Values[Field.FieldName]).OfType<EntityPrimitiveValue<T, U>>().ToArray();

                if (m_values != null)
                {
                    foreach (var v in m_values)
                    {
                        // An empty property name subscribes to every property change of the value.
                        PropertyChangedEventManager.AddHandler(v, ValuePropertyChanged, string.Empty);
                    }
                }

                var firstValue = m_values.FirstOrDefault();
                // With no values, or any invalid value, the property stays read-only.
                // HasEqualValues is then false and the next line short-circuits, so a null firstValue
                // is never dereferenced.
                m_alwaysReadOnly = m_values.Length == 0 || !m_values.All(a => a.IsValid);
                HasEqualValues = !m_alwaysReadOnly && m_values.All(a => a.IsSameValue(firstValue.Value));
                // MultiSet is false when nothing changed, true when there are changes and all
                // values agree, and null when there are changes but the values differ, for example
                // 5, 5 and 7.
                if (m_values.Any(a => a.HasChanges))
                {
                    if (HasEqualValues)
                    {
                        MultiSet = true;
                    }
                    else
                    {
                        MultiSet = null;
                    }
                }
                else
                {
                    MultiSet = false;
                }

                // Only refreshes HasValidationError and the message; the result is not needed
                // here.
                Validate(out var msg);

                IsVisibleServer = m_values.All(a => a.IsVisible);
                // Visible only if visible on every entity; read-only if read-only on any one of
                // them.
                IsReadOnlyServer = m_values.Any(a => a.IsReadOnly);
            }
            finally
            {
                m_inUpdate = false;
            }

            // Raised after the guard is cleared, and only if the aggregate changed.
            if (!object.Equals(value, Value))
            {
                RaisePropertiesChanged(nameof(Value));
            }
        }

        private void ValuePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Value changes recompute agreement and MultiSet; every change is forwarded as a
            // notification.
            if (e.PropertyName == nameof(EntityPrimitiveValue<T, U>.Value))
            {
                var firstValue = m_values.FirstOrDefault();
                HasEqualValues = !m_alwaysReadOnly && m_values.All(a => a.IsSameValue(firstValue.Value));

                if (m_values.Any(a => a.HasChanges))
                {
                    if (HasEqualValues == true)
                    {
                        MultiSet = true;
                    }
                    else
                    {
                        MultiSet = null;
                    }
                }
                else
                {
                    MultiSet = false;
                }
            }

            RaisePropertyChanged();
        }

        /// <inheritdoc/>
        protected override void UpdateIsMandatory()
        {
            base.UpdateIsMandatory();
            RaisePropertyChanged();
        }

        /// <inheritdoc/>
        public override void Revert()
        {
            foreach (var v in m_values)
            {
                v.Reload();
            }

            // Reloaded values may differ, so agreement, MultiSet and validation are derived again.
            Update();
        }

        /// <inheritdoc/>
        public override void MultiSetSelected()
        {
            // Writes the current aggregate back to every entity; with 5, 5 and 7 the getter yields
            // the default, so all three take the default, and MultiSet becomes true.
            Value = Value;
        }

        public override bool IsReadOnly => m_alwaysReadOnly || base.IsReadOnly;
        /// <summary>
        /// Script access also counts the server read-only flag and the parent model's read-only
        /// state.
        /// </summary>
        public bool IsReadOnlyScript => m_alwaysReadOnly || IsReadOnlyServer || Parent.Model.IsReadOnly;

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public virtual U Value
        {
            get
            {
                if (!HasEqualValues)
                {
                    return m_defaultValue;
                }
                else
                {
                    return m_values.First().Value;
                }
            }
            set
            {
                var change = false;
                foreach (var v in m_values)
                {
                    // Entities already holding the value are skipped: both values null, or a
                    // non-null value that Equals the new one. A null entity value receiving a
                    // non-null one, or an unequal value, is overwritten.
                    if (v.Value != null || value == null)
                    {
                        if (v == null || v.Value?.Equals(value) != false)
                        {
                            continue;
                        }
                    }

                    v.Value = value;
                    change = true;
                }

                // Writes made during Update raise no change and leave MultiSet as Update computed
                // it.
                if (!m_inUpdate)
                {
                    if (change)
                    {
                        OnValueChanged();
                    }

                    MultiSet = true;
                }

                // The parent is notified on every assignment, even when no entity changed.
                Parent.PropertyValueChanged(this);
            }
        }

        /// <inheritdoc/>
        public override bool HasChanges => m_values.Any(a => a.HasChanges);

        /// <summary>
        /// Sets the value using <see cref="ERPEntityProperty{T}.Value"/>
        /// </summary>
        /// <param name="property">Value property.</param>
        /// <param name="obj">Value.</param>
        private void SetValue(T property, U obj)
        {
            property.Value = obj;
        }

        /// <inheritdoc/>
        public object GetPropertyValue()
        {
            return Value;
        }

        /// <inheritdoc/>
        public Type ValueType => typeof(U);

        /// <inheritdoc/>
        public void SetPropertyValue(object obj)
        {
            // A U is assigned and null writes default(U); any other type, such as a string for an
            // int property, is ignored.
            if (obj is U u)
            {
                Value = u;
                return;
            }
            if (obj == null)
            {
                Value = default(U);
                return;
            }
        }

        public override bool IsSet
        {
            get
            {
                // Strings count as set only when non-empty, other types when not null, which every
                // non-nullable value type satisfies.
                if (typeof(U) == typeof(string))
                {
                    return !string.IsNullOrEmpty((Value as string));
                }
                else
                {
                    return Value != null;
                }
            }
        }
        /// <summary>
        /// Needs at least one value, with every value non-null and set; an empty list gives false.
        /// </summary>
        public bool AllSet => m_values?.Any() == true && m_values.All(a => a != null && a.IsSet);
    }
}
