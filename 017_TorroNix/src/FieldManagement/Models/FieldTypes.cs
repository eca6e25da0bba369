using TorroNix.Models;
using static MelnoTec.Common.tr;

namespace TorroNix.FieldManagement.Models
{
    internal static class FieldTypes
    {
        public struct TypeElement
		{
            public string Type;
            public string TypeName;
        }
        /// <summary>
        /// Maps stored type codes to translated display names; the names are translated once, when
        /// the class is first used.
        /// </summary>
        public static TypeElement[] Types = new TypeElement[]
        {
            new TypeElement() { Type = "BLOB", TypeName = _("Binary data") },
            new TypeElement() { Type = "CHAR", TypeName = _("Char") },
            new TypeElement() { Type = "DATE", TypeName = _("Date") },
            new TypeElement() { Type = "FLOAT", TypeName = _("Float") },
            new TypeElement() { Type = "INT", TypeName = _("Int") },
            new TypeElement() { Type = "LOB", TypeName = _("Text") },
            new TypeElement() { Type = "TIME", TypeName = _("Time") },
            new TypeElement() { Type = "VARCHAR", TypeName = _("Varchar") },
        };

        /// <summary>
        /// Linear lookup by exact, case-sensitive type code; any code missing from Types, including
        /// null, yields the translated "Unknown".
        /// </summary>
        public static string FieldTypeToTypeName(string type)
		{
            for (int i = 0; i < Types.Length; i++)
			{
                if (Types[i].Type == type)
                    return Types[i].TypeName;
            }
            return _("Unknown");
		}
    }
}
