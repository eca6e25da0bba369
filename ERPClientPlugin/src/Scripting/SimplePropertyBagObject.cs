/*
 * Property bag over a plain object that stores each set value into Object as given, without
 * conversion.
 */
using System;

namespace MelnoTec.DMS.ClientPlugin.ERP.Scripting
{
    public class SimplePropertyBagObject : PropertyBagObjectBase<object>
    {
        public SimplePropertyBagObject(object o, bool isReadOnly) : base(o, isReadOnly)
        {
        }

        protected override void ConvertSet(object value)
        {
            Object = value;
        }
    }
}
