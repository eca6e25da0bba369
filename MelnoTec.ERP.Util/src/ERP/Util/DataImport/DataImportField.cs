/*
 * Pairs a column's internal name with its display name; the one-argument constructor uses the same
 * string for both.
 */
namespace MelnoTec.ERP.Util.DataImport
{
    public class DataImportField
    {
        public DataImportField(string name) : this(name, name)
        {
        }

        public DataImportField(string internalName, string displayName)
        {
            DisplayName = displayName;
            InternalName = internalName;
        }

        public string DisplayName { get; set; }

        public string InternalName { get; set; }
    }
}
