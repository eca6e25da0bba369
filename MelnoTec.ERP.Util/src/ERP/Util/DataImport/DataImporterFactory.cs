/*
 * Maps a file extension or DATEV kind to a new importer instance.
 */
namespace MelnoTec.ERP.Util.DataImport
{
    public static class DataImporterFactory
    {
        public static DataImporterBase GetImporterForType(string type, string cfg = null)
        {
            // The type is lower-cased, so ".CSV" matches; only the CSV importer receives cfg, and
            // unknown types throw with a translated message.
            switch (type.ToLower())
            {
                case ".csv":
                    return new GenericCsvDataImporter(cfg);
                case ".vcf":
                    return new VcfDataImporter();
                case "datev-account":
                    return new DatevAccountImportModel();
                case "datev-bp":
                    return new DatevBPImportModel();
                case "datev-bplegacy":
                    return new DatevBPLegacyImportModel();
                default:
                    throw new System.Exception(Common.Translator._("Datentypen für Dateien mit dem Datentyp '{0}' werden nicht unterstützt.", type));
            }
        }
    }
}
