/*
 * Builds the definition of the generic multi-record export. It starts with no predefined fields,
 * allows dynamic fields and an editable root name, and edits its extra settings through
 * GenericAdditionalConfigModel and GenericAdditionalConfigControl.
 */
using System;
using MelnoTec.Common;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.Generic
{
    internal class GenericExportType
    {
        public const string EXPORT_TYPE_NAME = "generic";
        /// <summary>
        /// ExportTypeDefinition looks types up by this id, and ToConfig stores it in
        /// configurations, so changing it orphans existing ones.
        /// </summary>
        public const string EXPORT_TYPE_ID = "4a30cee0-83ea-4140-9e07-eab2f51e1c81";

        public GenericExportType()
        {
        }

        public static ExportTypeDefinition Create()
        {
            return new ExportTypeDefinition()
            {
                DisplayName = tr._("CsvExportTypeName"),
                InternalName = EXPORT_TYPE_NAME,
                Version = 1,
                ExportTypeId = EXPORT_TYPE_ID,
                MultiExport = true,
                Fields = Array.Empty<ExportField>(),
                ExporterType = typeof(GenericExporter),
                FieldLabel = tr._("FieldListLabel"),
                ActionName = "ExportWithName:CsvExportTypeName",
                IconName = "csv_64.png",
                AllowDynamicFields = true,
                AllowEditingOfRootName = true,
                AdditionalConfigModelType = typeof(GenericAdditionalConfigModel),
                AdditionalConfigControlType = typeof(GenericAdditionalConfigControl)
            };
        }
    }
}
