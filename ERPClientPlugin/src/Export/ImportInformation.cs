/*
 * Carries a single flag telling whether an import is read-only.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP.Export
{
    public class ImportInformation
    {
        public ImportInformation()
        {
        }

        public bool IsReadonly { get; set; }
    }
}
