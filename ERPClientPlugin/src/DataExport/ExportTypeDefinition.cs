using System;
using System.Collections.Generic;
using System.Linq;
using MelnoTec.DMS.ClientPlugin.ERP.DataExport.Karthago;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport
{
    /// <summary>
    /// Provides default values and information about the functionality of an export type.
    /// </summary>
    internal class ExportTypeDefinition
    {
        /// <summary>
        /// Written into every configuration built by ToConfig.
        /// </summary>
        public const int CONFIGURATION_VERSION = 2;

        public ExportTypeDefinition()
        {
            ScriptModelType = typeof(ExportScriptModelBase);
            HasScript = false;
            AllowDynamicFields = false;
            AllowEditingOfRootName = false;
        }
        
        /// <summary>
        /// The order here is the order GetExportTypes returns. Each Create runs once, when the
        /// class is first used.
        /// </summary>
        private static readonly ExportTypeDefinition[] m_types = new ExportTypeDefinition[]
        {
            ClipboardExport.ClipboardExportType.Create(),
            DatevOnlineExport.DatevOnlineExportType.Create(),
            DatevOnlineExport.DatevOnlineExportType.CreateConnect(),
            Datev.DatevFormatExportType.Create(),
            DatevGP.DatevGPFormatExportType.Create(),
            DatevAccount.DatevAccountFormatExportType.Create(),
            SepaExport.CreditTransfer.CreditTransferExportType.Create(),
            SepaExport.DirectDebit.DirectDebitExportType.Create(),
            vCardExport.vCardExportType.Create(),
            iCalendarExport.iCalendarExportType.Create(),
            Generic.GenericExportType.Create(),
            KarthagoExportType.Create(),
            ScriptExport.ScriptExportType.Create()
        };

        /// <summary>
        /// Returns a list of all available export types.
        /// </summary>
        public static IEnumerable<ExportTypeDefinition> GetExportTypes(ConnectionAddon addon)
        {
            // Only types the connected ERP system reports as supported are returned. The addon and
            // its connection must not be null.
            return m_types.Where(a => addon.ERPConnection.IsExportModuleSupported(a.ExportTypeId));
        }

        /// <summary>
        /// Returns null for an unknown or null id.
        /// </summary>
        public static ExportTypeDefinition GetExportTypeDefinition(string typeId)
        {
            var conn = typeId;
            return m_types.FirstOrDefault(a => a.ExportTypeId == conn);
        }

        /// <summary>
        /// The export module's internal name.
        /// </summary>
        public string InternalName { get; set; }

        /// <summary>
        /// The action name to be displayed on context menus.
        /// </summary>
        public string ActionName { get; set; }

        /// <summary>
        /// The icon to be displayed on context menus.
        /// </summary>
        public string IconName { get; set; }

        /// <summary>
        /// The export module's display name, e.g. Datev or Clipboard.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Globally unique identifier for this type.
        /// </summary>
        public string ExportTypeId { get; set; }

        /// <summary>
        /// Copied into the configuration by ToConfig. The generic type sets it to 1.
        /// </summary>
        public int Version { get; set; }

        /// <summary>
        /// Export supports multiple records in a single export operation.
        /// If set to <see langword="false"/>, every export operation will only support export of a single record.
        /// A significant user feature is that even though only a single record will be exported, the user is presented with a list of all selected records he can choose from.
        /// </summary>
        public bool MultiExport { get; set; }

        /// <summary>
        /// Type of the export module that implements this type
        /// </summary>
        public Type ExporterType { get; set; }

        /// <summary>
        /// Optional; user control that should be used for editing additional configuration data
        /// </summary>
        public Type AdditionalConfigControlType { get; set; }

        /// <summary>
        /// Optional; type of a model view model to be used as DataContext for <see cref="AdditionalConfigControlType"/>
        /// </summary>
        public Type AdditionalConfigModelType { get; set; }

        /// <summary>
        /// Type of a model view model that should be used for editing export fields. Must be one of <see cref="ExportScriptModelBase"/> or a derived class.
        /// </summary>
        public Type ScriptModelType { get; set; }

        /// <summary>
        /// Display name of the fields. Typically named "generated fields" or something similar.
        /// </summary>
        public string FieldLabel { get; set; }

        /// <summary>
        /// Fields to be automatically included in the export
        /// </summary>
        public IEnumerable<ExportField> Fields { get; set; }

        /// <summary>
        /// Module supports data processing via a JavaScript function
        /// </summary>
        public bool HasScript { get; set; }

        /// <summary>
        /// True for the generic type, which allows fields to be added beyond the predefined ones.
        /// </summary>
        public bool AllowDynamicFields { get; set; }

        public bool AllowEditingOfRootName { get; set; }

        /// <summary>
        /// Builds a fresh configuration from these defaults, with no additional config JSON and an
        /// empty root name. Fields must not be null, or Select throws.
        /// </summary>
        public MgmtExportConfiguration ToConfig()
        {
            return new MgmtExportConfiguration()
            {
                DisplayName = DisplayName,
                InternalName = InternalName,
                ExportTypeId = ExportTypeId,
                HasConfig = false,
                MultiExport = MultiExport,
                Version = Version,
                AdditioanlConfigJson = null,
                IconName = IconName,
                RootDisplayName = string.Empty,
                Fields = Fields.Select(a=>a.ToConfig(null)).ToArray(),
                ConfigurationVersion = CONFIGURATION_VERSION,
            };
        }
    }
}
