/*
 * Builds the registration record for the script export type. It links ScriptExporter, the
 * extra-settings control and its model, and the script model together. It declares no fields, and
 * MultiExport is set.
 */
using MelnoTec.Common;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.ScriptExport;

internal class ScriptExportType
{
    /// <summary>
    /// InternalName below repeats this text as a literal, so keep the two equal if either changes.
    /// </summary>
    public const string EXPORT_TYPE_NAME = "server_script";
    public const string EXPORT_TYPE_ID = "88b2c85c-53f3-4ddf-90e3-d2fc0d9d83e8";

    public static ExportTypeDefinition Create()
    {
        return new ExportTypeDefinition
        {
            DisplayName = tr._("Script"),
            InternalName = "server_script",
            Version = 1,
            ExportTypeId = EXPORT_TYPE_ID,
            MultiExport = true,
            Fields = [],
            ExporterType = typeof(ScriptExporter),
            FieldLabel = string.Empty,
            ActionName="ExportScript",
            IconName="Script.ico",
            AdditionalConfigControlType = typeof(ScriptAdditionalConfigControl),
            AdditionalConfigModelType = typeof(ScriptAdditionalConfigModel),
            ScriptModelType = typeof(ScriptExportScriptModel),
        };
    }
}
