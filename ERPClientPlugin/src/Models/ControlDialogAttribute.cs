/*
 * Attaches a control type to a class for a configuration dialog. The position goes to the base
 * attribute and, when omitted, is filled in through CallerLineNumber where the attribute is
 * applied.
 */
using System;
using System.Runtime.CompilerServices;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    class ControlDialogAttribute : ConfigDialogAttribute
    {
        public ControlDialogAttribute(Type controlType, [CallerLineNumber]int position = 0) : base(position)
        {
            ControlType = controlType;
        }

        public Type ControlType { get; private set; }
    }
}
