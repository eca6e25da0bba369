/*
 * Converts a value to a DATEV boolean cell using the names of FormatBool's Enable and Disable
 * members.
 */
using System;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.Datev
{
    internal class BoolFieldDefinition : FieldDefinitionBase
    {
        public BoolFieldDefinition(string header, Func<object, object> getValue, bool optional = true) : base(header, getValue, optional)
        {
        }

        protected override string GetCSVStringInternal(object value)
        {
            // Anything that is not a bool counts as missing. Missing becomes false when optional,
            // and throws an exception naming the header when required.
            bool? val = value as bool?;
            if (val == null)
            {
                if (Optional)
                {
                    val = false;
                }
                else
                {
                    throw new Exception("The field " + Header + " is required!");
                }
            }

            if (!val.Value)
                return FormatBool.Disable.ToString();
            return FormatBool.Enable.ToString();
        }
    }
}
