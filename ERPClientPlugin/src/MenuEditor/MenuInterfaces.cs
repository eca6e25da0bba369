using System.Collections.ObjectModel;
using IMenuItem = MelnoTec.DMS.ClientPlugin.API.IMenuItem;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI;

namespace MelnoTec.DMS.ClientPlugin.ERP.MenuEditor
{
    /// <summary>
    /// The menu editor's model (of an application or of the root properties).
    /// </summary>
    internal interface IMenuRootModel
    {
        ObservableCollection<MainMenuItemBaseModel> Items { get; }
        bool AllowNewMenu { get; }
        ISMEHelperService HelperService { get; }
        MenuItemBaseModel SelectedItem { get; set; }
        string DefaultAppName { get; }
        string DefaultViewName { get; }
        bool IsReadOnly { get; }
        bool HasChanges { get; }
        bool IsRootModel { get; }
        int? ApplicationId { get; }
        IMenuItem SelectedMenuItem { get; set; }
        bool AllowOtherApplications { get; }
        /// <summary>
        /// Raised when every menu node should show expanded (the editor subscribes by this name).
        /// </summary>
        event System.EventHandler ExpandAll;
        void OnExpandAll();
        void UpdatePreview();
        void Update(MgmtApplication app);
        void Update(MgmtRootProperties props);
        void SaveChanges(MgmtApplication app);
        void SaveChanges(MgmtRootProperties props);
    }

    /// <summary>
    /// A menu entry that holds sub-entries.
    /// </summary>
    internal interface IMenuItemParentModel
    {
        ObservableCollection<IMenuItem> Items { get; }
        IMenuRootModel ParentModel { get; }
        int? ApplicationId { get; }
        void UpdateIndicator();
    }
}

namespace MelnoTec.DMS.ClientPlugin.ERP.MenuEditor
{
    /// <summary>
    /// What a menu entry of the menu editor opens: a view action, a web address or a setting.
    /// </summary>
    public enum MenuItemType
    {
        [Order(0)] ViewAction,
        [Order(1)] URL,
        [Order(2)] Setting,
    }
}
