/*
 * Passes the library's same-named importer, fully qualified because the names clash, to the Datev
 * CSV base, reporting ImportType DatevBwaCsv.
 */
using MelnoTec.ERP.Util.DataImport;


namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    class DatevBPImportModel : DatevCsvImportModelBase
    {
        public DatevBPImportModel() : base(new MelnoTec.ERP.Util.DataImport.DatevBPImportModel())
        {

        }

        public override string ImportType => "DatevBwaCsv";
    }
}
