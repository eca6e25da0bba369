/*
 * Passes the library's same-named legacy importer, fully qualified because the names clash, to the
 * Datev CSV base, reporting DatevBwaCsvLegacy.
 */
using MelnoTec.ERP.Util.DataImport;


namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    class DatevBPLegacyImportModel : DatevCsvImportModelBase
    {
        public DatevBPLegacyImportModel() : base(new MelnoTec.ERP.Util.DataImport.DatevBPLegacyImportModel())
        {

        }

        public override string ImportType => "DatevBwaCsvLegacy";
    }
}
