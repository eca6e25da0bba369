/*
 * Plain field description for the plugin API, with a helper that turns a type word given as text
 * into ExtActionDataType.
 */
using System;

using MelnoTec.DMS.ClientPlugin.API;

namespace TorroNix
{
    class ExtActionFieldInfo : IExtActionFieldInfo
    {
        #region IExtActionFieldInfo Members

        public string FieldName { get; set; }
        public string DisplayName { get; set; }
        public ExtActionDataType Type { get; set; }

        #endregion

        public static ExtActionDataType GetTypeFromString(string type)
        {
            // Matching is exact and case-sensitive: "int" and "integer" give Integer, "double"
            // gives Double, and anything else, including "Int" or null, falls back to String.
            switch (type)
            {
                case "int":
                case "integer": return ExtActionDataType.Integer;
                case "double": return ExtActionDataType.Double;
                case "string": return ExtActionDataType.String;
                default: return ExtActionDataType.String;
            }
        }
    }
}
