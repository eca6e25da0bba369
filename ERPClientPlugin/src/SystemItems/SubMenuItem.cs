/*
 * A menu entry tied to one configured ERP view and an optional view action, which opens, brings
 * forward or restores that view's windows. Update works out the view, the action, the app icon, a
 * count indicator and RestoreId from the view structure; the constructor calls it, and a changed
 * configuration is applied by calling it again. The command runs PerformShowView with a parent
 * window id. That method either opens a URL or the configuration page, brings forward a window
 * this entry already opened in that parent, or creates a new list or analysis window. Created
 * windows are tracked in two lists, and each window removes itself when its parent window closes.
 */
using MelnoTec.Common;
using MelnoTec.Common.WPF.Models;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Pivot.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Pivot.Views;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.SharedTypes.Menu;
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using IMenuItem = MelnoTec.ERP.Connection.IMenuItem;

namespace MelnoTec.DMS.ClientPlugin.ERP.SystemItems
{
  internal class SubMenuItem : MenuItemBase, ISubMenuItem, IDisposable
  {
    private IMenuItem m_config;
    private DelegateCommand<string> m_command;
    private ConnectionAddon m_addon;
    private MainMenuItem m_parent;
    private ERPView m_view;
    private ERPViewAction m_viewAction;
    private string m_appIcon;
    private bool m_isSpecialAction;
    private bool disposedValue;
    /// <summary>
    /// List windows created by this entry; searched and pruned under a lock on the list itself.
    /// </summary>
    private List<ViewWindowModel> ActiveModels = new List<ViewWindowModel>();
    /// <summary>
    /// Analysis windows created by this entry, kept separately because reuse is matched on the
    /// state id, not on edit mode.
    /// </summary>
    private List<PivotWindowModel> ActiveAnalyzeModels = new List<PivotWindowModel>();

    public SubMenuItem(ConnectionAddon addon, ERPViewStructure ctx, MainMenuItem parent, IMenuItem config) : base(config.Id, config.Name)
    {
      this.m_parent = parent;
      this.m_addon = addon;
      this.m_config = config;
      if (!string.IsNullOrEmpty(this.m_config.Icon))
        this.IconName = this.m_config.Icon;
      // The command parameter is the parent window id; it decides which window list is searched
      // and where a new window opens.
      this.m_command = new DelegateCommand<string>(new Action<string>(this.PerformShowView), new Func<string, bool>(this.CanShowView));
      this.Update(ctx, config);
    }

    public string RestoreId { get; private set; }

    /// <summary>
    /// Keeps the badge in step with the count, so a value of 0 hides it and 3 shows 3; the parent
    /// entry then recomputes its own indicator from its children.
    /// </summary>
    private void IndicatorPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      this.ShowIndicator = this.Indicator.Value != 0;
      this.IndicatorValue = this.Indicator.Value;
      this.m_parent?.UpdateIndicator();
    }

    public EntryCountManager.EntryCount Indicator { get; private set; }

    public void Update(ERPViewStructure ctx, IMenuItem config)
    {
      this.m_config = config;
      if (!string.IsNullOrEmpty(this.m_config.Icon))
        this.IconName = this.m_config.Icon;
      ERPView view = Helper.GetView(ctx, this.m_config.IndicatorAppName, this.m_config.IndicatorViewName);
      // The old indicator is unhooked and disposed before a new one is requested, so a changed
      // filter or view leaves no second subscription behind.
      if (this.Indicator != null)
      {
        this.Indicator.PropertyChanged -= new PropertyChangedEventHandler(this.IndicatorPropertyChanged);
        this.Indicator.Dispose();
        this.Indicator = null;
        this.ShowIndicator = false;
      }
      // An indicator exists only when IndicatorAppName and IndicatorViewName resolve to a view;
      // otherwise the badge stays hidden.
      if (view != null)
      {
        this.Indicator = this.m_addon.EntryCountManager.RequestEntryCount(view.Id, this.m_config.IndicatorFilter, view);
        this.Indicator.PropertyChanged += new PropertyChangedEventHandler(this.IndicatorPropertyChanged);
        this.ShowIndicator = this.Indicator.Value != 0;
        this.IndicatorValue = this.Indicator.Value;
      }
      // The icon comes from the root view group of the application whose Name equals AppName, and
      // is null when no application matches.
      this.m_appIcon = ((IEnumerable<ERPApplication>) ctx.Applications)?.FirstOrDefault<ERPApplication>(a => string.Equals(this.m_config.AppName, a?.Name))?.RootViewGroup?.IconName;
      this.m_view = Helper.GetView(ctx, this.m_config.AppName, this.m_config.ViewName);
      // If the configured action is not available for this view, the view is dropped, which hides
      // the entry and disables its command unless the action is "URL" or "Setting".
      if (this.m_view != null && !string.IsNullOrWhiteSpace(this.m_config.ViewAction) && !TableViewModel.ActionAvailable(this.m_view, this.m_config.ViewAction, this.m_config.ViewActionParameter, this.m_addon))
        this.m_view = null;
      // URL and Setting entries work without a view, so CanShowView and IsVisibleAppMenu still
      // allow them when m_view is null.
      this.m_isSpecialAction = this.m_config.ViewAction == "URL" || this.m_config.ViewAction == "Setting";
      // The action is looked up by name among the view's actions; it stays null when the view was
      // dropped or no name matches.
      if (!string.IsNullOrEmpty(this.m_config.ViewAction))
        this.m_viewAction = this.m_view?.Actions.ViewActions.FirstOrDefault<ERPViewAction>(a => a.ActionName == this.m_config.ViewAction);
      else
        this.m_viewAction = null;
      // For analysis entries the parameter is part of the id, so two entries on one view with
      // different saved states restore separately, e.g. view 12, action "A", parameter "S1" gives
      // "SubMenuItem_12_A_S1"; with no view the id part is 0.
      if (this.m_viewAction?.ActionType == ERPActionType.AnalyzeViewData)
        this.RestoreId = "SubMenuItem_" + (this.m_view?.Id ?? 0).ToString() + "_" + this.m_config.ViewAction + "_" + this.m_config.ViewActionParameter;
      else
        this.RestoreId = "SubMenuItem_" + (this.m_view?.Id ?? 0).ToString() + "_" + this.m_config.ViewAction;
      this.RaisePropertiesChanged();
    }

    public override ICommand Command
    {
      get
      {
        return this.m_command;
      }
    }

    public int? AppId
    {
      get
      {
        return this.m_config.AppId;
      }
    }

    private void PerformShowView(string parentId)
    {
      if (this.m_isSpecialAction)
      {
        if (this.m_config.ViewAction == "URL")
          this.OpenUrl(parentId);
        else if (this.m_config.ViewAction == "Setting")
          this.OpenSettings(parentId);
        return;
      }
      // Analysis entries never reuse list windows, and list entries never reuse analysis windows.
      if (this.m_viewAction?.ActionType == ERPActionType.AnalyzeViewData)
      {
        lock (this.ActiveAnalyzeModels)
        {
          if (this.ActiveAnalyzeModels.Count > 0)
          {
            // Only windows of the given parent count, so an entry opened in another parent window
            // gets a fresh window there.
            HashSet<string> windowIds = new HashSet<string>(Helper.MelveVo.GetWindows(parentId)?.Select<IParentWindowEx, string>(a => a.Id) ?? Enumerable.Empty<string>());
            // An analysis window is reused only for the same view and the same saved state id.
            PivotWindowModel pivotWindowModel = this.ActiveAnalyzeModels.FirstOrDefault<PivotWindowModel>(a => a.ViewId == this.m_view.Id && a.StateId == this.m_config.ViewActionParameter && windowIds.Contains(a.AppWindow.Id));
            if (pivotWindowModel != null)
            {
              pivotWindowModel.ParentWindow.Activate();
              return;
            }
          }
        }
        Helper.MelveVo.ShowAppWindow(parentId, new Func<IAppParentWindow, IAppWindow>(this.CreateAnalyzeWindow));
        return;
      }
      lock (this.ActiveModels)
      {
        if (this.ActiveModels.Count > 0)
        {
          HashSet<string> windowIds = new HashSet<string>(Helper.MelveVo.GetWindows(parentId)?.Select<IParentWindowEx, string>(a => a.Id) ?? Enumerable.Empty<string>());
          // A list window is reused only when it is not in edit mode, so pending edits are not
          // disturbed; the configured action is then run on it.
          ViewWindowModel viewWindowModel = this.ActiveModels.FirstOrDefault<ViewWindowModel>(a => a.ViewId == this.m_view.Id && a.Model?.InEdit == false && windowIds.Contains(a.AppWindow.Id));
          if (viewWindowModel != null)
          {
            viewWindowModel.ParentWindow.Activate();
            viewWindowModel.ExecuteAction(this.m_config.ViewAction, this.m_config.ViewActionParameter, this.m_config.SelectEntites, this.m_config.SelectionFilter, (Func<EntityEditModel, Task, WaitWindowStatus, bool>) null);
            return;
          }
        }
      }
      // The host calls CreateWindow to build the window when none was reused.
      Helper.MelveVo.ShowAppWindow(parentId, new Func<IAppParentWindow, IAppWindow>(this.CreateWindow));
    }

    private void OpenSettings(string parentId)
    {
      string configPath = string.Empty;
      // The page's path in the host's configuration window, from the first segment of the addon id
      // (the connection): the plug-in's root and, with an AppId, the application's rights, e.g.
      // "<connection>/root/root.app_5/root.app_5.perm". With an empty first segment it stays empty.
      string connectionId = this.m_addon.AddonId.Split('/').FirstOrDefault<string>();
      if (!string.IsNullOrEmpty(connectionId))
      {
        configPath = connectionId + "/root";
        if (this.AppId.HasValue)
        {
          configPath = configPath + "/root.app_" + this.AppId.ToString();
          configPath = configPath + "/root.app_" + this.AppId.ToString() + ".perm";
        }
      }
      Helper.MelveVo.OpenConfiguration(parentId, configPath);
    }

    private void OpenUrl(string parentId)
    {
      // ViewActionParameter holds the target handed to Process.Start; a failure is logged and
      // reported in the first window of the parent, if there is one.
      string target = this.m_config.ViewActionParameter;
      try
      {
        Process.Start(target);
      }
      catch (Exception ex)
      {
        Logging.WriteException(ex);
        Helper.MelveVo.GetWindows(parentId)?.FirstOrDefault<IParentWindowEx>()?.ShowMessage(tr._("URL konnte nicht geöffnet werden: {0}", ex.Message), "Fehler", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None);
      }
    }

    internal IFavoriteAppWindow CreateWindow(IAppParentWindow pwin)
    {
      return this.CreateWindow(pwin, false);
    }

    /// <summary>
    /// When restoring, the action and its parameter are left out, so the window reopens on the
    /// plain view instead of running the action again; the window is registered in ActiveModels
    /// until its parent closes.
    /// </summary>
    internal IFavoriteAppWindow CreateWindow(IAppParentWindow pwin, bool restore = false)
    {
      ViewWindowModel viewWindowModel = ViewWindow.CreateViewWindow(this.m_addon, this.m_view.ApplicationId, this.m_view.Id, new ViewWindowParams()
      {
        DisplayName = this.m_config.Name,
        IconName = this.m_appIcon,
        RestoreId = this.RestoreId,
        RestoreParam = this.m_config.Name,
        ActionName = restore ? (string) null : this.m_config.ViewAction,
        ActionParam = restore ? (string) null : this.m_config.ViewActionParameter,
        SelectEntities = this.m_config.SelectEntites,
        SelectionFilter = this.m_config.SelectionFilter
      }, pwin);
      this.ActiveModels.Add(viewWindowModel);
      viewWindowModel.ParentWindow.Closed += (a, b) =>
      {
        lock (this.ActiveModels)
          this.ActiveModels.Remove(viewWindowModel);
      };
      return viewWindowModel.AppWindow;
    }

    /// <summary>
    /// A kept window of this entry opens again as the kind the entry opens: an analysis for
    /// analysis entries, else the list screen.
    /// </summary>
    internal IFavoriteAppWindow RestoreWindow(IAppParentWindow pwin)
    {
      return this.m_viewAction?.ActionType == ERPActionType.AnalyzeViewData ? this.CreateAnalyzeWindow(pwin, true) : this.CreateWindow(pwin, true);
    }

    internal IFavoriteAppWindow CreateAnalyzeWindow(IAppParentWindow pwin)
    {
      return this.CreateAnalyzeWindow(pwin, false);
    }

    internal IFavoriteAppWindow CreateAnalyzeWindow(IAppParentWindow pwin, bool restore = false)
    {
      // With no parameter the last saved pivot layout is loaded; otherwise StateId picks the
      // stored state, and changes are always saved back.
      PivotWindowModel pivotWindowModel = PivotViewWindow.CreatePivotViewWindow(this.m_addon, this.m_view.ApplicationId, this.m_view.Id, new PivotWindowParams()
      {
        DisplayName = this.m_config.Name,
        IconName = this.m_appIcon,
        RestoreId = this.RestoreId,
        RestoreParam = this.m_config.Name,
        LoadLastConfig = string.IsNullOrEmpty(this.m_config.ViewActionParameter),
        SaveConfig = true,
        StateId = this.m_config.ViewActionParameter
      }, pwin);
      this.ActiveAnalyzeModels.Add(pivotWindowModel);
      pivotWindowModel.ParentWindow.Closed += (a, b) =>
      {
        lock (this.ActiveAnalyzeModels)
          this.ActiveAnalyzeModels.Remove(pivotWindowModel);
      };
      return pivotWindowModel.AppWindow;
    }

    /// <summary>
    /// The entry is enabled when its view resolved, or without a view only for URL and Setting
    /// entries.
    /// </summary>
    private bool CanShowView(string parentId)
    {
      if (this.m_view == null)
        return this.m_isSpecialAction;
      return true;
    }

    public bool IsVisibleAppMenu
    {
      get
      {
        if (!this.m_isSpecialAction)
          return this.m_view != null;
        return true;
      }
    }

    /// <summary>
    /// Shown only for favourite entries, and then by the IsVisibleAppMenu rule; a null config
    /// counts as not favourite.
    /// </summary>
    public override bool IsVisible
    {
      get
      {
        if (this.m_config?.IsFavourite ?? false)
          return this.IsVisibleAppMenu;
        return false;
      }
      set
      {
        base.IsVisible = value;
      }
    }

    protected virtual void Dispose(bool disposing)
    {
      // Only the first call does anything, and the indicator is released only when called with
      // disposing set to true.
      if (!this.disposedValue)
      {
        if (disposing && this.Indicator != null)
        {
          this.Indicator.PropertyChanged -= new PropertyChangedEventHandler(this.IndicatorPropertyChanged);
          this.Indicator.Dispose();
          this.Indicator = null;
        }
        this.disposedValue = true;
      }
    }

    public void Dispose()
    {
      this.Dispose(true);
    }
  }
}
