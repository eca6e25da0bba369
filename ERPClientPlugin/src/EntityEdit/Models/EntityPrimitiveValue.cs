/*
 * Binds one typed ERP entity property, found by field name, to an editable Value. Update copies
 * the first matching property's value from the parent entity. HasChanges compares the edited Value
 * with that property through Equal, which can use a supplied comparer. Apply writes a changed
 * Value into a target entity and marks an existing entity as changed. Without a matching property,
 * the value is invalid, read-only and hidden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelnoTec.ERP.Connection;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models
{
    internal class EntityPrimitiveValue<T, U> : EntityValueModelBase, IPrimitiveValue where T : ERPEntityProperty<U>
    {
        protected ERPEntityProperty<U> Property
        {
            get
            {
                return m_property;
            }
        }

        public EntityPrimitiveValue(EntityValueContainer parent, ERPDialogField field, Func<U, U, bool> isEqual = null)
            : base(parent, field)
        {
            // The optional comparer replaces Equals only inside Equal; IsSameValue still uses
            // object.Equals.
            m_isEqual = isEqual;
            Update();
        }

        public override bool HasChanges
        {
            get
            {
                if (m_property == null || IsReadOnly)
                {
                    return false;
                }

                return !Equal(Value, m_property.Value);
            }
        }

        public override void Reload()
        {
            Update();
        }

        /// <summary>
        /// Re-entry guard: a call to Update made while one is already running returns at once
        /// instead of reading the property again.
        /// </summary>
        bool m_inUpdate;

        private Func<U, U, bool> m_isEqual;
        private ERPEntityProperty<U> m_property;

        private void Update()
        {
            if (m_inUpdate)
            {
                return;
            }
            try
            {
                m_inUpdate = true;
                // If the entity or the property is missing, m_property becomes null and Value
                // keeps its previous content.
                m_property = Parent.Entity?.GetProperties<T>(Field.FieldName).FirstOrDefault();
                if (m_property != null)
                {
                    Value = m_property.Value;
                }
            }
            finally
            {
                m_inUpdate = false;
            }
        }

        public override bool IsValid
        {
            get
            {
                return m_property != null;
            }
        }

        public override bool IsReadOnly
        {
            get
            {
                return m_property?.IsReadOnly ?? true;
            }
        }

        public override bool IsVisible
        {
            get
            {
                return m_property?.IsHidden == false;
            }
        }

        /// <summary>
        /// Null-aware equality: two nulls are equal. With only one null, the call is made on the
        /// non-null side and the comparer's arguments are swapped, so Equals is never called on
        /// null.
        /// </summary>
        private bool Equal(U a, U b)
        {
            if (a == null)
            {
                if (b == null)
                {
                    return true;
                }
                if (m_isEqual == null)
                {
                    return b.Equals(a);
                }
                return m_isEqual(b, a);
            }
            if (m_isEqual == null)
            {
                return a.Equals(b);
            }
            return m_isEqual(a, b);
        }

        public bool IsSameValue(U test)
        {
            return object.Equals(GetValue<U>("Value"), test);
        }

        public virtual U Value
        {
            get
            {
                return GetValue<U>("Value");
            }
            set
            {
                SetValue<U>(value, "Value");
            }
        }

        public object GetPropertyValue()
        {
            return Value;
        }

        public void SetPropertyValue(object obj)
        {
            // Values of type U are assigned, null resets Value to default(U), and any other type
            // is ignored.
            if (obj is U)
            {
                Value = (U)obj;
                return;
            }
            if (obj == null)
            {
                Value = default(U);
                return;
            }
        }

        public Type ValueType
        {
            get
            {
                return typeof(U);
            }
        }

        public override void Apply(ERPEntity entity, bool isFirst)
        {
            // The target entity must have the property, since First throws otherwise. Only the
            // Existing state is moved to Changed; other states are left as they are.
            if (m_property != null && !IsReadOnly && HasChanges)
            {
                entity.GetProperties<T>(Field.FieldName).First().Value = Value;
                if (entity.State == EntityState.Existing)
                {
                    entity.State = EntityState.Changed;
                }
            }
        }

        public override void SetEntityValue(System.Dynamic.ExpandoObject dst)
        {
            ((IDictionary<String, object>)dst)[Field.FieldName] = Value;
        }

        public override bool IsSet
        {
            get
            {
                // Strings count as set only when non-empty. For a non-nullable value type U such
                // as int, Value is never null, so even 0 counts as set.
                if (typeof(U) == typeof(string))
                {
                    return !string.IsNullOrEmpty(Value as string);
                }
                return Value != null;
            }
        }
    }
}
