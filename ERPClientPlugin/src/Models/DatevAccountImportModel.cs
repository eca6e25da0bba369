/*
 * Passes the library's same-named importer, fully qualified because the names clash, to the Datev
 * CSV base and reports ImportType DatevKontenCsv.
 */
using MelnoTec.ERP.Util.DataImport;


namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    class DatevAccountImportModel : DatevCsvImportModelBase
    {
        public DatevAccountImportModel() : base(new MelnoTec.ERP.Util.DataImport.DatevAccountImportModel())
        {
        }

        public override string ImportType => "DatevKontenCsv";
    }

}
