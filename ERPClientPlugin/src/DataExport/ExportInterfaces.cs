using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport
{
    /// <summary>
    /// Where an export takes its records from (a list screen or a reference field).
    /// </summary>
    internal interface IExportModel
    {
        /// <summary>
        /// Set only through a list screen or reference field; the source behind it is fixed for the
        /// model's lifetime as far as this interface allows, since none of these members can be
        /// assigned.
        /// </summary>
        ISMEHelperService HelperService { get; }
        ConnectionAddon Addon { get; }
        int SourceId { get; }
        IEntityContainer GetEntityContainer(ERPViewAction action);
        void ReloadDataSource(object[] toSelect = null);
    }

    internal interface IExportScriptModel
    {
        string ExportPostOpFunction { get; }
        string ServerScriptFunction { get; }
        bool HasChanges { get; }
        bool CanSave { get; }
        bool ServerScriptFunctionSupported { get; }
        void LoadData(MgmtExportConfiguration cfg, MgmtApplication app);
    }

    internal interface IAdditionalExportConfigModel
    {
        bool HasChanged { get; }
        void SetData(MgmtExportConfiguration config, MgmtEditExportConfigModel parent);
        string GetData();
    }

    /// <summary>
    /// An exporter of a view action's export configuration (see ExportHelper).
    /// </summary>
    internal interface IERPDataExporter
    {
        /// <summary>
        /// Set-only inputs: the caller assigns them before DoExport, and nothing can read them back
        /// through this interface.
        /// </summary>
        ERPViewAction Action { set; }
        ERPView View { set; }
        ConnectionAddon Addon { set; }
        ISMEHelperService HelperService { set; }
        ExportEntitiesSets ExportEntitiesSets { set; }
        MelnoTec.Common.WPF.Models.WaitWindowStatus WindowStatus { set; }
        bool NeedsScriptContext { get; }
        bool ShouldSave { get; }
        /// <summary>
        /// message is an out parameter, so every implementation assigns it, whether the export
        /// succeeds or not.
        /// </summary>
        bool DoExport(EntityEditModel editModel, out string message);
    }
}
