using System;
using System.Collections.Generic;
using System.Windows.Threading;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    /// <summary>
    /// Owner of a view's prefilter panel; told when a prefilter value changes.
    /// </summary>
    internal interface IPrefilterModelParent
    {
        ConnectionAddon Addon { get; }
        ISMEHelperService HelperService { get; }
        Dispatcher Dispatcher { get; }
        void ChildValueChanged(PrefilterModel child, Dictionary<string, string> values);
    }

    /// <summary>
    /// A designer model (table, interface, dialog, view) whose column configurations are edited.
    /// </summary>
    internal interface IConfigEditParent
    {
        MgmtCache ElementCache { get; }
        ISMEHelperService HelperService { get; }
        IParentWindow ParentWindow { get; }
        ERPDataInfo GetDataInfo(bool allowFieldsInExpression);
        event EventHandler ColumnsChanged;
    }

    /// <summary>
    /// What a column configuration model reads from the editor it belongs to.
    /// </summary>
    internal interface IConfigModelParent
    {
        MgmtCache ElementCache { get; }
        ISMEHelperService HelperService { get; }
        IParentWindow ParentWindow { get; }
        ERPDataInfo DataInfo { get; }
        bool CheckForNewFields(out ConfigModelBase newConfig);
    }

    internal interface IConfigEdit
    {
        bool HasTabs { get; }
    }

    public interface IStatusBarItem
    {
        bool IsVisible { get; }
        bool ShowSeparator { get; set; }
    }

    /// <summary>
    /// An export configuration editor, as its field models see it.
    /// </summary>
    internal interface IMgmtExportModel
    {
        MgmtFieldWrapperBase TableColumn { get; }
        MgmtTableWrapperBase Table { get; }
        bool IsReadOnly { get; }
        MgmtCache ElementCache { get; }
        ERPDataInfo DataInfo { get; }
        MgmtTableWrapperBase GetTable(int id);
    }

    /// <summary>
    /// A tree item that brings its own context menu.
    /// </summary>
    internal interface ICustomContextMenuControl
    {
        IEnumerable<IContextMenuItem> Items { get; }
    }

    /// <summary>
    /// The column picker of a view editor.
    /// </summary>
    internal interface IMgmtTableColumnSelector
    {
        MgmtCache ElementCache { get; }
        ISMEHelperService HelperService { get; }
        ColumnInfoMgmtWrapper SelectColumn(MgmtTableColumnSelectorColumn column);
        void UnselectColumn(MgmtTableColumnSelectorColumn column);
        bool IsSelected(MgmtTableColumnSelectorColumn column);
    }

    internal interface ISelectColumnModel
    {
    }
}

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    /// <summary>
    /// A designer model whose columns are edited (table or interface).
    /// </summary>
    internal interface IColumnModelParent
    {
    }
}
