/*
 * Holds the script export's extra settings, which are stored as JSON in the export configuration.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.ScriptExport
{
    internal class ScriptAdditionalConfig
    {
        public bool AskForSingleFilePath { get; set; }
    }
}
