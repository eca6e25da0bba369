/*
 * Holds one value of type U for an EntityPropertyList, returning to a default fixed at
 * construction whenever the property is reloaded or reverted. A reset skips the change hook and
 * the MultiSet flag that ordinary assignments trigger. The parent list is still notified of every
 * actual value change. Values can also be set untyped through SetPropertyValue.
 */
using MelnoTec.Common;
using MelnoTec.DMS.PAC;
using MelnoTec.ERP.Connection;
using DevExpress.CodeParser;
using System;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models
{
    internal class PrimitiveProperty<U> : EntityPropertyModelBase, IPrimitiveProperty
    {
        private U m_defaultValue;
        /// <summary>
        /// Set while Update resets the value, so the Value setter can tell a reset from an ordinary
        /// assignment.
        /// </summary>
        private bool m_inUpdate = false;

        public PrimitiveProperty(EntityPropertyList parent, string fieldName, string displayName, ERPDataType dataType, U value = default(U))
            : base(parent, fieldName, displayName, dataType)
        {
            m_defaultValue = value;

            IsVisibleServer = true;
            IsReadOnlyServer = false;
            MultiSet = true;

            // Update sets MultiSet back to false after applying the default, so the true set above
            // does not survive construction.
            Update();
        }

        public override void Reload()
        {
            Update();
        }

        protected override bool CanChangeMultiSet(bool? value)
        {
            return false;
        }

        public override bool HasEqualValues
        {
            get => true;
            protected set => base.HasEqualValues = value;
        }

        private void Update()
        {
            if (m_inUpdate)
            {
                return;
            }

            m_inUpdate = true;
            try
            {
                Value = m_defaultValue;
                MultiSet = false;
            }
            finally
            {
                m_inUpdate = false;
            }
        }

        public override void Revert()
        {
            Update();
        }

        public override void MultiSetSelected()
        {
            Value = HasEqualValues ? Value : m_defaultValue;
        }

        public virtual U Value
        {
            get => GetValue<U>();
            set
            {
                if (SetValue(value))
                {
                    // During Update the value-changed hook is skipped and MultiSet is left to
                    // Update, but the parent is still told about the change.
                    if (!m_inUpdate)
                    {
                        OnValueChanged();
                        MultiSet = true;
                    }

                    Parent?.PropertyValueChanged(this);
                }
            }
        }

        public override bool HasChanges => false;

        public object GetPropertyValue()
        {
            return Value;
        }

        public Type ValueType => typeof(U);

        public void SetPropertyValue(object obj)
        {
            // A value of any other type is ignored and Value keeps its old content; null resets to
            // default(U), which is the zero value for a non-nullable U.
            if (obj is U)
            {
                Value = (U)obj;
            }
            else if (obj == null)
            {
                Value = default(U);
            }
        }

        /// <summary>
        /// Strings count as set only when non-empty, and any other U counts as set when not null,
        /// so a non-nullable U such as int is always set, even at 0.
        /// </summary>
        public override bool IsSet =>
            typeof(U) == typeof(string) ? !string.IsNullOrEmpty(Value as string) : Value != null;
    }
}
