/*
 * Editor model for one submenu entry, which is either an ERP view action, a URL or a settings
 * entry. CreateModel resolves the stored config against the cache into application, view group,
 * view and action, and the constructor then fills the bindable properties. The ViewGroup,
 * ViewAction and Type setters cascade into dependent properties such as available actions, analyze
 * views, the filter panel and the visibility flags. HasChanges compares the current state with the
 * original config, and WriteConfig writes it back. Values are stored through GetValue/SetValue, so
 * setter side effects only run when a value actually changes.
 */
using MelnoTec.ERP.Connection;
using MelnoTec.DMS.ClientPlugin.ERP;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Ribbon;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.ERP.MenuEditor
{
	internal class ViewActionItemModel : SubMenuItemBaseModel
	{
        /// <summary>
        /// Private: instances come from CreateModel, which has already resolved app, view group,
        /// view and action. For a view-action entry, CreateModel returns null instead of calling
        /// this when the view or the named action can't be found.
        /// </summary>
        private ViewActionItemModel(IMenuItemParentModel parent, MgmtCache cache, IMenuItem config, MgmtApplication app, MgmtViewGroup viewGroup, MgmtView view, MgmtViewAction action) : base(parent, cache, config)
        {
            Application = app;
            View = view;
            // Stores the group directly instead of going through the ViewGroup setter. The
            // setter's side effects would re-resolve the view, rebuild the filter panel and clear
            // the action that is being loaded.
            SetValue(viewGroup, nameof(ViewGroup));

            // Action names are deduplicated here: when several compatible actions share a name,
            // only the first one is kept in the list.
            HashSet<string> actionNames = new HashSet<string>();
            AvailableActions = new List<MgmtViewAction>();
            if(View != null)
            {
                foreach(MgmtViewAction item in View.Actions.Where(a => IsActionCompatible(a)))
                {
                    if(actionNames.Add(item.ActionName))
                    {
                        AvailableActions.Add(item);
                    }
                }
                AvailableAnalyzeViews = TypeHelpers.GetPivotConfiguration(View)?.Views;
            }

            CanSelect = true;
            // The filter panel gets one wrapper per view column, each holding a clone of the
            // column and its index. With no view, the column argument is null. The helper service
            // is passed as a lambda, so it is read from the parent each time it is needed.
            SelectionFilterModel = new FilterPanelModel(ElementCache.Addon, () => Parent?.ParentModel?.HelperService, View?.Columns.Select((MgmtViewColumn c, int idx) => new ColumnInfoMgmtWrapper(ElementCache.Addon, View.ViewConfig, c.Clone(ElementCache.Addon.ERPConnection), idx)).ToArray());
            // Seeds the filter state from the saved flag; the ViewAction assignment below may
            // override it, depending on the action's selection type.
            SelectionFilterModel.IsEnabled = config.SelectEntites;

            // Must come after SelectionFilterModel and AvailableAnalyzeViews exist, because the
            // setter writes to the filter panel and looks up analyze views. When action is null
            // the stored value stays null and SetValue reports no change, so CanSelect keeps the
            // true set above.
            ViewAction = action;

            // The reserved action names "URL" and "Setting" mark entries that have no view; for
            // URL entries, the target is kept in ViewActionParameter.
            if (config.ViewAction == "URL")
            {
                Type = MenuItemType.URL;
                URL = config.ViewActionParameter;
            }
            else if (config.ViewAction == "Setting")
            {
                Type = MenuItemType.Setting;
            }
            else
            {
                Type = MenuItemType.ViewAction;
            }
           
            if (!string.IsNullOrEmpty(config.SelectionFilter))
            {
                try
                {
                    // A filter string that fails to parse is logged and ignored, which leaves the
                    // panel without criteria instead of failing construction.
                    SelectionFilterModel.DataControl.FilterCriteria = DevExpress.Data.Filtering.CriteriaOperator.Parse(config.SelectionFilter);
                }
                catch (Exception ex)
                {
                    Common.Logging.WriteException(ex);
                }
            }

            ClearActionCommand = new DevExpress.Mvvm.DelegateCommand(() => ViewAction = null, () => !IsReadOnly && ViewAction != null);

            // Runs after the ViewAction setter, which picked the analyze view from the action's
            // own parameter. The saved parameter overrides that choice here, and an id not found
            // in AvailableAnalyzeViews yields null.
            if( action?.ActionType == ERPActionType.SelectAnalyzeView)
            {
                if (string.IsNullOrEmpty(config.ViewActionParameter))
                {
                    AnalyzeView = null;
                }
                else
                {
                    AnalyzeView = AvailableAnalyzeViews?.FirstOrDefault(a => a.Id == config.ViewActionParameter);
                }
            }
        }

        public IEnumerable<MenuItemType> TypeValues => EnumLoader.GetEnumSorted< MenuItemType>();

        /// <summary>
        /// Changing the type toggles which editor sections are visible: Setting shows neither
        /// section, URL shows only the URL fields, and any other type shows only the view fields.
        /// </summary>
        public MenuItemType Type
        {
            get { return GetValue<MenuItemType>(); }
            set 
            {
                if(SetValue(value))
                {
                    if(value == MenuItemType.Setting)
                    {
                        ShowViewFields = false;
                        ShowURLFields = false;
                    }
                    else if(value == MenuItemType.URL)
                    {
                        ShowViewFields = false;
                        ShowURLFields = true;
                    }
                    else
                    {
                        ShowViewFields = true;
                        ShowURLFields = false;
                    }
                }
            }
        }


        public bool ShowViewFields
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public bool ShowURLFields
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public string URL
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// True only when the whole parent chain exists and reports read-only; a missing parent
        /// counts as editable.
        /// </summary>
        public bool IsReadOnly => Parent?.ParentModel?.IsReadOnly == true;
        public bool AllowOtherApplications => Parent.ParentModel.AllowOtherApplications;

        public MgmtApplication Application
        {
            get { return GetValue<MgmtApplication>(); }
            set { SetValue(value); }
        }

        public MgmtView View
        {
            get { return GetValue<MgmtView>(); }
            set { SetValue(value); }
        }

        public MgmtViewGroup ViewGroup
        { 
            get => GetValue<MgmtViewGroup>();
            set
            {
                // A null group is ignored. A new group re-resolves the application and view and
                // rebuilds the filter panel for the new view's columns. It also clears the action
                // and analyze view, because they belonged to the previous view.
                if(value != null && SetValue(value))
                {
                    var resolved = MenuItemFactory.ResolveViewGroup(ElementCache, value);
                    Application = resolved.Item1;
                    View = resolved.Item3;

                    var columns = View.Columns.Select((c, idx) => new ColumnInfoMgmtWrapper(ElementCache.Addon, View.ViewConfig, c.Clone(ElementCache.Addon.ERPConnection), idx)).ToArray();
                    SelectionFilterModel = new FilterPanelModel(ElementCache.Addon, () => Parent?.ParentModel?.HelperService, columns);

                    ViewAction = null;
                    AnalyzeView = null;

                    AvailableActions = View.Actions.Where(a => IsActionCompatible(a)).ToList();
                    AvailableAnalyzeViews = TypeHelpers.GetPivotConfiguration(View)?.Views;
                }
            }
        }

        /// <summary>
        /// Decides which view actions may be attached to a menu entry; None, ExecuteCustomAction
        /// and any type not listed are excluded.
        /// </summary>
        private static bool IsActionCompatible(MgmtViewAction action)
        {
            if (action == null)
                return false;
            switch (action.ActionType)
            {
                case ERPActionType.TransferSelectionData:
                case ERPActionType.ChangeSelectionItemFromList:
                case ERPActionType.ChangeSelectionItemByEdit:
                case ERPActionType.EditData:
                case ERPActionType.CreateOrEditSelectionItemToOtherView:
                case ERPActionType.CreateOrEditSelectionItemAndLookUpRef:
                case ERPActionType.DoubleClickSelectionItem:
                case ERPActionType.OpenReport:
                case ERPActionType.RefreshSelection:
                case ERPActionType.RefreshCurrentView:
                case ERPActionType.OpenPreview:
                case ERPActionType.ToolbarButton:
                case ERPActionType.PopupDropdown:
                case ERPActionType.OpenFilter:
                case ERPActionType.SelectAnalyzeView:
                case ERPActionType.SelectionRelationButton:
                case ERPActionType.CopyToClipboard:
                    // Compatible
                    return true;
                case ERPActionType.None:
                case ERPActionType.ExecuteCustomAction:
                default:
                    return false;
            }
        }

        public List<MgmtViewAction> AvailableActions
        {
            get { return GetValue<List<MgmtViewAction>>(); }
            set { SetValue(value); }
        }


        public bool CanSelect
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public MgmtViewAction ViewAction
        {
            get { return GetValue<MgmtViewAction>(); }
            set 
            {
                var act = value;
                if(SetValue(act))
                {
                    // Selection type 0 disables both the filter and selection. Type 1 only allows
                    // selection and leaves the filter flag as it was. Type 2 enables the filter
                    // and turns selection off.
                    var selType = SelectionType(act);
                    if(selType == 0)
                    {
                        // None
                        SelectionFilterModel.IsEnabled = false;
                        CanSelect = false;
                    }
                    else if(selType == 1)
                    {
                        CanSelect = true;
                    }
                    else if(selType == 2)
                    {
                        SelectionFilterModel.IsEnabled = true;
                        CanSelect = false;
                    }

                    // Only analyze-view actions show the analyze picker. The action's own
                    // parameter preselects the view with that Id, for example parameter "X"
                    // selects the entry whose Id is "X", or null if none matches.
                    if(act?.ActionType == ERPActionType.SelectAnalyzeView)
                    {
                        ShowAnalyzeViewSelection = true;
                        if (string.IsNullOrEmpty(act.ActionParameter))
                        {
                            AnalyzeView = null;
                        }
                        else
                        {
                            AnalyzeView = AvailableAnalyzeViews?.FirstOrDefault(a => a.Id == act.ActionParameter);
                        }
                    }
                    else
                    {
                        ShowAnalyzeViewSelection = false;
                    }
                }
            }
        }

        /// <summary>
        /// Classifies how an action uses the current selection: 0 for none, 1 for optional, 2 for
        /// filtered. A null action counts as optional, so an entry whose action was cleared stays
        /// selectable.
        /// </summary>
        private static int SelectionType(MgmtViewAction action)
        {
            if (action == null)
            {
                return 1;
            }
            switch (action.ActionType)
            {
                case ERPActionType.ChangeSelectionItemFromList:
                case ERPActionType.ChangeSelectionItemByEdit:
                case ERPActionType.DoubleClickSelectionItem:
                case ERPActionType.PopupDropdown:
                case ERPActionType.CreateOrEditSelectionItemToOtherView:
                case ERPActionType.SelectAnalyzeView:
                case ERPActionType.SelectionRelationButton:
                case ERPActionType.CopyToClipboard:
                    return 0;
                case ERPActionType.CreateOrEditSelectionItemAndLookUpRef:
                    // Optional
                    return 1;
                case ERPActionType.TransferSelectionData:
                case ERPActionType.RefreshSelection:
                case ERPActionType.EditData:
                case ERPActionType.RefreshCurrentView:
                case ERPActionType.OpenPreview:
                case ERPActionType.OpenFilter:
                case ERPActionType.ToolbarButton:
                    return 2;
                case ERPActionType.None:
                case ERPActionType.ExecuteCustomAction:
                default:
                    return 0;
            }
        }


        /// <summary>
        /// Created in the constructor. Executing it clears ViewAction, and it is enabled only when
        /// editing is allowed and an action is set.
        /// </summary>
        public DelegateCommand ClearActionCommand
        {
            get { return GetValue<DelegateCommand>(); }
            set { SetValue(value); }
        }


        public FilterPanelModel SelectionFilterModel
        {
            get { return GetValue<FilterPanelModel>(); }
            set { SetValue(value); }
        }

        public bool ShowAnalyzeViewSelection
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public IEnumerable<PivotViewConfiguration> AvailableAnalyzeViews
        {
            get { return GetValue<IEnumerable<PivotViewConfiguration>>(); }
            set { SetValue(value); }
        }

        public PivotViewConfiguration AnalyzeView
        {
            get { return GetValue<PivotViewConfiguration>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// With the DevExpress Command attribute, CanClearAnalyze below acts as this command's
        /// can-execute check by naming convention.
        /// </summary>
        [Command]
        public void ClearAnalyze()
        {
            AnalyzeView = null;
        }

        public bool CanClearAnalyze()
        {
            return !IsReadOnly && AnalyzeView != null;
        }

        /// <summary>
        /// The view-specific fields are compared only for view-action entries: filter flag and
        /// text, view name, action name and analyze view id. The application is compared for every
        /// type, and the URL only for URL entries. Filter strings treat null as empty, so an unset
        /// saved filter and no criteria count as equal.
        /// </summary>
        public override bool HasChanges 
        {
            get
            {
                if(Type == MenuItemType.ViewAction)
                {
                    if(SelectionFilterModel.IsEnabled != OriginalConfig.SelectEntites)
                    {
                        return true;
                    }
                    if ((SelectionFilterModel.DataControl.FilterCriteria?.ToString() ?? string.Empty) != (OriginalConfig.SelectionFilter ?? string.Empty))
                    {
                        return true;
                    }
                    if((View?.Name ?? string.Empty) != OriginalConfig.ViewName)
                    {
                        return true;
                    }
                    if(ViewAction?.ActionName != OriginalConfig.ViewAction)
                    {
                        return true;
                    }
                    if(ViewAction?.ActionType == ERPActionType.SelectAnalyzeView)
                    {
                        if(AnalyzeView?.Id != OriginalConfig.ViewActionParameter)
                        {
                            return true;
                        }
                    }
                }
                if (Application?.Name != OriginalConfig.AppName)
                {
                    return true;
                }

                if (Type == MenuItemType.URL)
                {
                    if ((URL ?? string.Empty) != OriginalConfig.ViewActionParameter)
                        return true;
                }

                return base.HasChanges;
            }
        }


        /// <summary>
        /// The application name is written for every type. URL and Setting entries first clear all
        /// view fields, so an entry switched away from a view action keeps nothing stale. For
        /// example, switching to URL stores an empty ViewName, the ViewAction "URL" and the URL
        /// itself as ViewActionParameter.
        /// </summary>
        protected override void WriteConfig(IMenuItem config)
        {
            config.AppName = Application?.Name;

            if(Type == MenuItemType.URL)
            {
                ResetConfig(config);

                config.ViewAction = "URL";
                config.ViewActionParameter = URL;
            }
            else if (Type == MenuItemType.Setting)
            {
                ResetConfig(config);

                config.ViewAction = "Setting";
                config.ViewActionParameter = string.Empty;
            }
            else
            {
                // A view-action entry without a view is stored with an empty view name.
                config.ViewName = View?.Name ?? string.Empty;
                config.ViewAction = ViewAction?.ActionName;
                // ViewActionParameter carries the analyze view id only for analyze-view actions
                // and is set to null for all other actions.
                if(ViewAction?.ActionType == ERPActionType.SelectAnalyzeView)
                {
                    config.ViewActionParameter = AnalyzeView?.Id;
                }
                else
                {
                    config.ViewActionParameter = null;
                }
                config.SelectEntites = SelectionFilterModel.IsEnabled;
                config.SelectionFilter = SelectionFilterModel.DataControl.FilterCriteria?.ToString();
            }
        }

        private void ResetConfig(IMenuItem config)
        {
            config.ViewName = string.Empty;
            config.ViewAction = string.Empty;
            config.ViewActionParameter = null;
            config.SelectEntites = false;
            config.SelectionFilter = string.Empty;
        }


        /// <summary>
        /// URL and Setting entries are valid whatever their other fields hold; any other entry
        /// needs both an application name and a view name.
        /// </summary>
        public static bool IsValidType(IMenuItem config)
        {
            if (config.ViewAction == "URL" || config.ViewAction == "Setting")
            {
                return true;
            }
            if (string.IsNullOrEmpty(config.AppName))
            {
                return false;
            }
            if (string.IsNullOrEmpty(config.ViewName))
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Builds the model from a stored entry. For URL and Setting entries, only the application
        /// is looked up, and the view lookup result is passed through even when it is null. For
        /// view actions, it returns null when the view can't be found or when a named action is
        /// missing from that view. An empty action name yields a model with no action.
        /// </summary>
        public static ViewActionItemModel CreateModel(IMenuItemParentModel parent, MgmtCache cache, IMenuItem config)
        {
            var item = config;
            var actionView = MenuItemFactory.FindView(cache, item.AppName, item.ViewName);

            MgmtViewAction action = null;
            MgmtApplication app = null;

            if(item.ViewAction == "URL" || item.ViewAction == "Setting")
            {
                app = MenuItemFactory.FindApp(cache, item.AppName);
            }
            else
            {
                if (actionView == null)
                {
                    return null;
                }
                if (!string.IsNullOrEmpty(item.ViewAction))
                {
                    action = actionView.Item3.Actions.FirstOrDefault(a => a.ActionName == item.ViewAction);
                    if (action == null)
                    {
                        return null;
                    }
                }

                // The resolved tuple supplies the application as its first item, the view group as
                // its second and the view as its third.
                app = actionView.Item1;
            }
           
            return new ViewActionItemModel(parent, cache, item, app, actionView?.Item2, actionView?.Item3, action);
        }
    }
}
