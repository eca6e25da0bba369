/*
 * Models a counter field as a string property that is editable only while exactly one entity is
 * edited. It never holds multiple values, and it shows a translated placeholder when the field is
 * empty.
 */
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.ERP.Connection;
using System;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models
{
    /// <summary>
    /// Counter model property, which is always read-only
    /// </summary>
    internal class CounterProperty : PrimitiveProperty<ERPEntityStringProperty, string>
    {
        public CounterProperty(EntityPropertyList parent, ERPDialogField field)
            : base(parent, field, null, null)
        {
        }

        public override bool IsReadOnly 
        {
            get
            {
                // Editing three entities makes Values.Length 3, so the field becomes read-only
                // even if the base allows edits.
                return base.IsReadOnly || Parent.Values.Length != 1; // Only for single entity edit
            }
        }

        public override bool CanHaveMultipleValues
        {
            get { return false; }
        }

        public string NullText
        {
            get
            {
                // With one entity, the translated "Automatic" text appears in brackets; with
                // several entities, no placeholder is shown.
                return Parent.Values.Length == 1
                    ? "[" + tr._("Automatic") + "]"
                    : String.Empty;
            }
        }
    }
}
