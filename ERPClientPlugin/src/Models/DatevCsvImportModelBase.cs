/*
 * Shared base for Datev CSV imports that fixes the file format in its constructor: one skipped
 * row, a header, Windows-1252 encoding, semicolon separators and double-quote brackets. It reports
 * fields, an empty configuration JSON and no template support, and DoCreateTemplate does nothing.
 */
using MelnoTec.Common.WPF;
using MelnoTec.ERP;
using MelnoTec.ERP.Util.DataImport;
using System.Collections.Generic;
using System.Text;


namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    abstract class DatevCsvImportModelBase : CsvImportModelBase
    {
        public DatevCsvImportModelBase(DatevCsvDataImporterBase importer) : base(importer)
        {
            SkipRows = 1;
            WithHeader = true;
            Encoding = "Windows-1252";
            Separator = ';';
            Bracket = '"';
        }

        public override bool HasFields => true;

        public override string ConfigurationJson => string.Empty;

        public override void DoCreateTemplate(string name, IEnumerable<DataImportField> fields)
        {
        }

        public override bool CanCreateTemplate => false;
    }
}
