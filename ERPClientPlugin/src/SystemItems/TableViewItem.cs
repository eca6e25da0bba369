/*
 * A system item that shows an ERP table view, which the subclass supplies through GetView and
 * which is loaded in the background. ResetView starts a new load. When the load finishes, it works
 * out whether a preview pane applies and then reloads or detaches every wrapper already in use.
 * The View getter blocks until the load is done. ViewControl gives each thread its own wrapper in
 * CurrentViews, keyed by managed thread id, and the toolbar and export properties read the current
 * thread's model.
 */
using MelnoTec.Common;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.ERP.Connection;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MelnoTec.DMS.ClientPlugin.ERP.SystemItems
{
  internal abstract class TableViewItem : ERPSystemItemBase, IToolbarActionContainer
  {
    private Task<ERPView> m_viewTask;
    private bool m_isPreviewActive;
    /// <summary>
    /// One wrapper per managed thread id; every access takes a lock on the dictionary.
    /// </summary>
    private readonly Dictionary<int, ERPTableViewWrapper> _currentViews = new Dictionary<int, ERPTableViewWrapper>();

    public TableViewItem(string id, string idPrefix, string name, string parentPath = null)
      : base(id, idPrefix, name, parentPath)
    {
    }

    public void ResetView()
    {
      // Reading Result waits for the previous load; the flag is used so ShowViewControl is raised
      // only when a view appears or disappears.
      bool hasView = this.m_viewTask?.Result != null;
      this.m_viewTask = Task.Run<ERPView>(() => this.GetView()).ContinueWith<ERPView>(a =>
      {
        this.m_isPreviewActive = false;
        if (a.Result != null)
        {
          try
          {
            // The preview applies only when the configuration asks for it and some column holds
            // Xml or HandFax data; an exception while reading leaves it off.
            this.m_isPreviewActive = a.Result.Info.Configuration.ShowPreview && a.Result.Info.ViewColumns.Any<ERPViewColumn>(c => c.DataType == ERPDataType.Xml || c.DataType == ERPDataType.HandFax);
          }
          catch (Exception ex)
          {
            Logging.WriteException(ex);
          }
        }
        Task.Run(() =>
        {
          // The wrappers are copied under the lock and updated outside it, so a slow reload does
          // not block ViewControl on other threads.
          List<ERPTableViewWrapper> wrappers;
          lock (this.CurrentViews)
            wrappers = this.CurrentViews.Values.ToList<ERPTableViewWrapper>();
          if (wrappers.Count > 0)
          {
            foreach (ERPTableViewWrapper erpTableViewWrapper in wrappers)
            {
              if (a.Result == null)
              {
                erpTableViewWrapper.Detached();
              }
              else
              {
                erpTableViewWrapper.Model?.Reload(a.Result?.Id);
                erpTableViewWrapper.Reload();
              }
            }
            // With no view, every wrapper is detached and dropped, so a later load builds fresh
            // wrappers.
            if (a.Result == null)
            {
              lock (this.CurrentViews)
                this.CurrentViews.Clear();
            }
          }
          if (hasView != (a.Result != null))
            this.RaisePropertyChanged("ShowViewControl");
        });
        return a.Result;
      });
    }

    private ERPView View
    {
      get
      {
        // The first access starts the load, and the getter then blocks the caller until GetView
        // completes.
        if (this.m_viewTask == null)
          this.ResetView();
        return this.m_viewTask.Result;
      }
    }

    protected abstract Task<ERPView> GetView();

    public override bool ShowViewControl
    {
      get
      {
        return this.View != null;
      }
    }

    public TableViewModel Model
    {
      get
      {
        return (this.ViewControl as ERPTableViewWrapper)?.Model;
      }
    }

    public override IViewControlWrapper ViewControl
    {
      get
      {
        if (!this.ShowViewControl)
          return null;
        // A thread's first request creates its wrapper with the current view and preview flag;
        // later requests from that thread return the same wrapper.
        int managedThreadId = Thread.CurrentThread.ManagedThreadId;
        lock (this.CurrentViews)
        {
          if (!this.CurrentViews.ContainsKey(managedThreadId))
            this.CurrentViews[managedThreadId] = new ERPTableViewWrapper(this.Addon, this.View, this.m_isPreviewActive, this.Path);
          return this.CurrentViews[managedThreadId];
        }
      }
    }

    public abstract int? DefaultViewId { get; }

    public Dictionary<int, ERPTableViewWrapper> CurrentViews
    {
      get
      {
        return this._currentViews;
      }
    }

    public IEnumerable<IToolbarAction> MainWindowToolbarActions
    {
      get
      {
        return this.Model?.MainWindowToolbarActions ?? new List<IToolbarAction>();
      }
    }

    public bool IsCSVExportSupported
    {
      get
      {
        return this.Model?.IsCSVExportSupported ?? false;
      }
    }

    public bool IsExcelExportSupported
    {
      get
      {
        return this.Model?.IsExcelExportSupported ?? false;
      }
    }
  }
}
