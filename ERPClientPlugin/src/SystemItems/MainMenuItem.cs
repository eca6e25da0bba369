/*
 * Models one top-level ERP menu entry built from an IERPMenu configuration. The constructor
 * creates the command and calls Update, which copies display settings, resolves the entry-count
 * indicator and table view, refreshes sub items, and reloads every open app menu window for this
 * entry. Sub items are created on first access to SubItems and rebuilt from the configuration's
 * groups. Running the command either brings an open window for this menu to the front or opens a
 * new one through CreateWindow. CreateWindow merges the groups of all main items sharing a merge
 * group, and ActiveModels records the windows opened this way until they close.
 */
using MelnoTec.Common;
using MelnoTec.Common.Dynamic;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.SharedTypes.Menu;
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using IMenuItem = MelnoTec.DMS.ClientPlugin.API.IMenuItem;
using ERPMenuItem = MelnoTec.ERP.Connection.IMenuItem;
using MenuConfigType = MelnoTec.ERP.Connection.MenuConfigType;

namespace MelnoTec.DMS.ClientPlugin.ERP.SystemItems
{
    internal class MainMenuItem : MenuItemBase, IDisposable
    {
        /// <summary>
        /// Built on first access to SubItems, with the ERP item Id as key, a factory that makes
        /// SubMenuItem, and a callback that updates an existing item with the current view
        /// structure.
        /// </summary>
        private LinkedCollectionMenuItem<ERPMenuItem, SubMenuItem> m_subItems;
        private IERPMenu m_config;
        private ERPView m_view;
        /// <summary>
        /// Last structure passed to Update; new sub items and windows are built against it.
        /// </summary>
        private ERPViewStructure m_viewStructure;
        private DelegateCommand<string> m_command;
        /// <summary>
        /// All main menu items; CreateWindow searches it for entries in the same merge group.
        /// </summary>
        private IEnumerable<IMenuItem> m_menuItems;
        /// <summary>
        /// Models of windows opened by CreateWindow; an entry is removed and destroyed when its
        /// parent window closes.
        /// </summary>
        private List<Models.AppMenuWindowModel> ActiveModels = new List<Models.AppMenuWindowModel>();
        /// <summary>
        /// The Id starts as a new GUID and is replaced by MergeGroup in Update when one is set.
        /// </summary>
        public MainMenuItem(ConnectionAddon addon, ERPViewStructure ctx, IERPMenu config, IEnumerable<IMenuItem> menuItems)
            : base(Guid.NewGuid().ToString(), config.Name)
        {
            this.Addon = addon;
            // The command argument is the parent window id; CanShowView decides whether it may
            // run.
            this.m_command = new DelegateCommand<string>(new Action<string>(PerformShowView), new Func<string, bool>(CanShowView));
            this.m_menuItems = menuItems;
            Update(ctx, config);
        }
        public override ICommand MainItemCommand
        {
            get
            {
                return m_command;
            }
        }
        public string RestoreId { get; private set; }
        public void Update(ERPViewStructure ctx, IERPMenu config)
        {
            this.m_config = config;
            if (!string.IsNullOrEmpty(this.m_config.Icon))
            {
                this.IconName = this.m_config.Icon;
            }
            // Entries in the same merge group end up with equal Ids, which CreateWindow relies on
            // to find them.
            if (!string.IsNullOrWhiteSpace(config.MergeGroup))
            {
                this.Id = config.MergeGroup;
            }
            this.ShowOldMenu = config.ShowOldMenu;
            this.Name = this.m_config.TileName;
            this.MainItemName = this.m_config.ActionName;
            this.IconName = this.m_config.Icon;
            this.MainItemIcon = this.IconName;
            // Gives "Menu-" plus the config Id, or null when the config or its Id is missing or
            // empty.
            this.RestoreId = string.IsNullOrEmpty(config?.Id) ? null : "Menu-" + config.Id;
            // Runs before ReloadChildren so that sub items are created and updated with the new
            // view structure.
            this.Update(ctx);
            this.ReloadChildren();
            this.RaisePropertyChanged(nameof(MainItemName));
            // Open windows get new params with the current config; an exception from one model is
            // logged so the remaining models still reload.
            lock (this.ActiveModels)
            {
                foreach (var model in this.ActiveModels)
                {
                    try
                    {
                        var param = new Models.AppMenuParams() { Menu = this.m_config, RestoreId = this.RestoreId };
                        model.Reload(param);
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                    }
                }
            }
        }
        /// <summary>
        /// True only when the merge groups match, with null treated as empty, and the config's view
        /// resolves to the same Id as the stored view; two null Ids count as equal.
        /// </summary>
        public bool CanUpdate(ERPViewStructure ctx, IERPMenu config)
        {
            if((this.m_config.MergeGroup ?? string.Empty) != (config.MergeGroup ?? string.Empty))
            {
                return false;
            }
            var vid = Helper.GetView(ctx, config.AppName, config.ViewName)?.Id;
            var cur = this.m_view?.Id;
            return vid == cur;
        }
        private void Update(ERPViewStructure ctx)
        {
            this.m_viewStructure = ctx;
            var indicatorView = Helper.GetView(ctx, this.m_config.IndicatorAppName, this.m_config.IndicatorViewName);
            // Unsubscribes before disposing so the old count no longer updates this item's badge.
            if (this.Indicator != null)
            {
                Indicator.PropertyChanged -= IndicatorPropertyChanged;
                this.Indicator.Dispose();
                this.Indicator = null;
            }
            if (indicatorView != null)
            {
                this.Indicator = Addon.EntryCountManager.RequestEntryCount(indicatorView.Id, this.m_config.IndicatorFilter, indicatorView);
                this.Indicator.PropertyChanged += IndicatorPropertyChanged;
                // The badge shows only for a nonzero count; a count of 0 hides it.
                this.ShowIndicator = this.Indicator.Value != 0;
                this.IndicatorValue = this.Indicator.Value;
            }
            else
            {
                this.ShowIndicator = false;
            }
            // Only TableView menus keep a view, so HasView and CreateView depend on this type.
            if (this.m_config.Type == MenuConfigType.TableView)
            {
                this.m_view = Helper.GetView(ctx, this.m_config.AppName, this.m_config.ViewName);
                return;
            }
            this.m_view = null;
        }

        private void IndicatorPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.ShowIndicator = this.Indicator.Value != 0;
            this.IndicatorValue = this.Indicator.Value;
        }

    
        public ConnectionAddon Addon { get; protected set; }
        public EntryCountManager.EntryCount Indicator { get; private set; }

        public override ObservableCollection<IMenuItem> SubItems
        {
            get
            {
                if (this.m_subItems == null)
                {
                    // Starts from an empty list, and ReloadChildren then fills it from the config
                    // groups.
                    this.m_subItems = new LinkedCollectionMenuItem<ERPMenuItem, SubMenuItem>(new List<ERPMenuItem>(), v => v.Id, v => new SubMenuItem(Addon, this.m_viewStructure, this, v), (v, item) => item.Update(this.m_viewStructure, v));
                    ReloadChildren();
                }
                return this.m_subItems.Collection;
            }
        }
        public override bool HasView
        {
            get
            {
                return this.m_view != null;
            }
        }
        public override IViewControlWrapper CreateView()
        {
            ERPTableViewWrapper erpTableViewWrapper = new ERPTableViewWrapper(this.Addon, this.m_view, false, string.Empty)
            {
                EmbedEditDialog = true
            };
            erpTableViewWrapper.IsHomeView = true;
            return erpTableViewWrapper;
        }
        /// <summary>
        /// Does nothing until SubItems has created the collection; a group whose Items is null adds
        /// no entries.
        /// </summary>
        private void ReloadChildren()
        {
            if (this.m_subItems == null)
                return;
            try
            {
                this.m_subItems.ChangeCollection(this.m_config?.Groups?.SelectMany<IMenuGroup, ERPMenuItem>(a => (IEnumerable<ERPMenuItem>)a.Items ?? Enumerable.Empty<ERPMenuItem>()));
                this.UpdateIndicator();
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }
        /// <summary>
        /// With no own indicator, the badge is the sum of sub items that show a positive count; for
        /// example, counts of 3 shown, 0 shown and 5 hidden give 3.
        /// </summary>
        public void UpdateIndicator()
        {
            // Update combined mode if own indicator was not initialized
            if (this.Indicator == null)
            {
                this.IndicatorValue = this.m_subItems.Collection.ToArray().Where<IMenuItem>(a => a.ShowIndicator && a.IndicatorValue > 0).Sum<IMenuItem>(a =>
                {
                    return a.IndicatorValue;
                });
                this.ShowIndicator = this.IndicatorValue > 0;
            }
        }
        public override bool IsVisible
        {
            get
            {
                // Hidden only when there is no view, no sub item is visible, and either
                // MainItemName is empty or no sub item is visible in the app menu; reading
                // SubItems here creates the collection if needed.
                if (!this.HasView && (this.SubItems.Count <= 0 || !this.SubItems.Any<IMenuItem>(a => a.IsVisible)) 
                    && (string.IsNullOrEmpty(MainItemName) 
                    || !this.SubItems.OfType<ISubMenuItem>().Any(a => a.IsVisibleAppMenu)))
                {
                    return false;
                }
                return true;
            }
            set
            {
                base.IsVisible = value;
            }
        }

        private void PerformShowView(string parentId)
        {
            lock (this.ActiveModels)
            {
                if (this.ActiveModels.Count > 0)
                {
                    // Ids of windows under the given parent; a model counts as already open only
                    // if its window is among them and it belongs to this config.
                    var ids = new HashSet<string>(Helper.MelveVo.GetWindows(parentId)?.Select(a => a.Id) ?? Enumerable.Empty<string>());
                    var win = this.ActiveModels.FirstOrDefault(a => a.Id == this.m_config.Id && ids.Contains(a.AppWindow.Id));
                    if(win != null)
                    {
                        win.ParentWindow.Activate();
                        return;
                    }
                }
            }
            // No matching window was found, so a new one is opened with CreateWindow as the
            // factory.
            Helper.MelveVo.ShowAppWindow(parentId, CreateWindow);
        }
        internal IFavoriteAppWindow CreateWindow(IAppParentWindow pwin)
        {
            return CreateWindow(pwin, false);
        }
        internal IFavoriteAppWindow CreateWindow(IAppParentWindow pwin, bool restore = false)
        {
            // Selects main items whose Id equals this config's MergeGroup; with more than one,
            // their groups are merged into a single window.
            var mergeGrp = this.m_menuItems.Where(a => a.Id == this.m_config.MergeGroup).OfType<MainMenuItem>();
            var config = this.m_config;
            if (mergeGrp.Count() > 1)
            {
                // The merged groups go on a clone so the stored configuration keeps its own
                // groups.
                config = this.m_config.Clone(this.Addon.ERPConnection);
                config.Groups = MergeGroups(mergeGrp);
            }

            var param = new Models.AppMenuParams() { Menu = config, RestoreId = RestoreId };
            var model = Dialogs.AppMenuWindow.CreateMenuWindow(Addon, this.m_viewStructure, param, pwin);
            this.ActiveModels.Add(model);
            // On close, the model leaves ActiveModels under the lock and is destroyed.
            model.ParentWindow.Closed += (a, b) => 
            {
                lock (this.ActiveModels)
                {
                    this.ActiveModels.Remove(model);
                }
                model?.Destroy();
            };
            return model.AppWindow;
        }
        
        /// <summary>
        /// Collects groups from a clone of each menu, in order. A group with a non-empty MergeName
        /// is appended to the first earlier group with the same name; for example, groups from two
        /// menus both named Sales, with items [x] and [y], become one group with [x, y]. Groups
        /// with an empty MergeName are always added separately.
        /// </summary>
        private IMenuGroup[] MergeGroups(IEnumerable<MainMenuItem> menus)
        {
            var ret = new List<IMenuGroup>();
            foreach (var m in menus)
            {
                foreach (var grp in m.m_config.Clone(this.Addon.ERPConnection).Groups)
                {
                    var nmgr = string.IsNullOrEmpty(grp.MergeName) ? null : ret.FirstOrDefault(a => (a.MergeName ?? string.Empty) == grp.MergeName);
                    if (nmgr != null)
                    {
                        var list = new List<ERPMenuItem>(nmgr.Items ?? Array.Empty<ERPMenuItem>());
                        list.AddRange(grp.Items ?? Array.Empty<ERPMenuItem>());
                        nmgr.Items = list.ToArray();
                    }
                    else
                    {
                        ret.Add(grp);
                    }
                }
            }
            return ret.ToArray();
        }
        private bool CanShowView(string parentId)
        {
            // Enabled only when a config is set, ShowOldMenu is false and the menu type is
            // MenuView.
            return this.m_config?.ShowOldMenu == false
                && this.m_config.Type == MenuConfigType.MenuView;
        }
        /// <summary>
        /// Releases the indicator subscription once; disposedValue makes later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    if (this.Indicator != null)
                    {
                        Indicator.PropertyChanged -= IndicatorPropertyChanged;
                        this.Indicator.Dispose();
                        this.Indicator = null;
                    }
                }

                this.disposedValue = true;
            }
        }

 
        public void Dispose()
        {
            Dispose(true);
        }


        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

 

        #endregion
    }
}
