/*
 * Plain holder for the same CSV options that CsvDataImporterBase exposes, with the encoding and
 * culture given as names.
 */
namespace MelnoTec.ERP.Util.DataImport
{
    public class CsvImportConfiguration
    {
        public bool WithHeader { get; set; }
        public string Encoding { get; set; }
        public char Separator { get; set; }
        public char Bracket { get; set; }
        public int SkipRows { get; set; }
        public string Culture { get; set; }
    }
}
