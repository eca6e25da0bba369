/*
 * Builds the export type definition for copying text to the clipboard. It has one required text
 * field that may be an expression, a reference or a system field, and it links ClipboardExporter
 * with the configuration model and control for the separator.
 */
using System;
using MelnoTec.Common;
using MelnoTec.ERP.Connection;
using Newtonsoft.Json;
namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.ClipboardExport
{
    class ClipboardExportType
    {
        /// <summary>
        /// Field name that ClipboardExporter reads from each export entity to get its text.
        /// </summary>
        public const string EXPRESSION_FIELD = "expr";

        public const string EXPORT_TYPE_NAME = "clipboard";
        /// <summary>
        /// Fixed identifier of this export type, set on the definition alongside InternalName.
        /// </summary>
        public const string EXPORT_TYPE_ID = "30233e71-f260-4130-b42b-e94b8cd927c7";

        private static readonly ExportField[] Fields = 
        {
            new ExportField
            {
                Name = EXPRESSION_FIELD,
                DisplayName = tr._("Expression"),
                Optional = false,
                CanBeExpression = true,
                CanBeRef = true,
                CanBeSystemField = true,
                DataType = ERPDataType.Text
            }
        };

        public static ExportTypeDefinition Create()
        {
            return new ExportTypeDefinition
            {
                DisplayName = tr._("Export to clipboard"),
                InternalName = EXPORT_TYPE_NAME,
                Version = 1,
                ExportTypeId = EXPORT_TYPE_ID,
                MultiExport = false,
                Fields = Fields,
                ExporterType = typeof(ClipboardExporter),
                FieldLabel = tr._("Clipboard text"),
                ActionName = "ClipboardExport",
                IconName = "DMS_Copy_16x16",
                AdditionalConfigModelType = typeof(ClipboardAdditionalConfigModel),
                AdditionalConfigControlType = typeof(ClipboardAdditionalConfigControl),
            };
        }
    }
}
