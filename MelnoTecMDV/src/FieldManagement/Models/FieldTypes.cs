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
        /// <summary>The server's date-and-time type, left out when the server has none.</summary>
        public const string DATETIME = "datetime";

        /// <summary>The yes/no type (stored 1/0), left out when the server has none.</summary>
        public const string INTEGER = ServerData.TYPE_YESNO;

        /// <summary>
        /// Maps the server's field types to translated display names; the names are translated once, when
        /// the class is first used.
        /// </summary>
        public static TypeElement[] Types = new TypeElement[]
        {
            new TypeElement() { Type = ServerData.TYPE_LINE, TypeName = _("Line") },
            new TypeElement() { Type = "text", TypeName = _("Text") },
            new TypeElement() { Type = "date", TypeName = _("Date") },
            new TypeElement() { Type = DATETIME, TypeName = _("Date and time") },
            new TypeElement() { Type = ServerData.TYPE_SELECTION, TypeName = _("Selection") },
            new TypeElement() { Type = ServerData.TYPE_MULTISELECTION, TypeName = _("Multiple selection") },
            new TypeElement() { Type = ServerData.TYPE_TABLE, TypeName = _("Table") },
            new TypeElement() { Type = INTEGER, TypeName = _("Yes/No") },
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
