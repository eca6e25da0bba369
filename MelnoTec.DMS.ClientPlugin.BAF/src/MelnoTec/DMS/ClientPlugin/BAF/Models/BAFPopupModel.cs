/*
 * View model for a web popup opened from a BAFWindowModel. It builds the popup address from the
 * add-on redirect URI and takes its application id from the parent model. The constructor
 * subscribes to the add-on's session and app events. The popup closes when the session is lost or
 * when its application starts or stops. Closing the popup runs Destroy, which detaches those
 * add-on handlers.
 */
using System;

using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.BAF.Dialogs;

namespace MelnoTec.DMS.ClientPlugin.BAF.Models
{
  internal class BAFPopupModel : DevExpress.Mvvm.ViewModelBase, IHostedViewModel
  {
    private string m_uri;

    public BAFPopupModel(ConnectionAddon addon, BAFWindowModel parentModel, string uri, AppWindows.PositionAwareWebWindow popup)
    {
      this.Addon = addon;

      this.Addon.SessionLost += this.SessionLost;
      this.Addon.AppStopped += this.OnAppStopped;
      this.Addon.AppStarted += this.OnAppStarted;

      this.Popup = popup;

      this.m_uri = uri;
      this.ParentModel = parentModel;

      popup.Closed += Popup_Closed;
    }


    public IWebViewService WebViewService => this.GetService<IWebViewService>();


    private void Popup_Closed(object sender, EventArgs e)
    {
      // Destroy runs first, so add-on events stop reaching this model before the window handler is
      // removed.
      this.Destroy();
      this.Popup.Closed -= Popup_Closed;
    }

    private void OnAppStarted(object sender, AppChangedEventArgs e)
    {
      if (!string.IsNullOrEmpty(this.ApplicationId) && e.AppId == this.ApplicationId)
        this.CloseParentWindow();
    }

    private void OnAppStopped(object sender, AppChangedEventArgs e)
    {
      // This handler detaches before the id check, so only the first stop event, for any
      // application, ever reaches this model.
      this.Addon.AppStopped -= this.OnAppStopped;

      if (!string.IsNullOrEmpty(this.ApplicationId) && e.AppId == this.ApplicationId)
        this.CloseParentWindow();
    }

    public ConnectionAddon Addon { get; }
    public AppWindows.PositionAwareWebWindow Popup { get; }
    public BAFWindowModel ParentModel { get; }

    public string Icon
    {
      get { return Resources.AddonIcon; }
    }

    public string SourceURI
    {
      get
      {
        return this.Addon.RedirectURI + this.m_uri;
      }
    }

    public string ApplicationId
    {
      get
      {
        return ParentModel.ApplicationId;
      }
    }

    /// <summary>
    /// The handler detaches itself before closing; any exception is logged and not rethrown.
    /// </summary>
    private void SessionLost(object sender, EventArgs e)
    {
      try
      {
        this.Addon.SessionLost -= SessionLost;
        this.CloseParentWindow();
      }
      catch (Exception ex)
      {
        Common.Logging.WriteException(ex);
      }
    }

    public void Destroy()
    {
      try
      {
        this.Addon.SessionLost -= this.SessionLost;

        this.Addon.AppStarted -= this.OnAppStarted;
        this.Addon.AppStopped -= this.OnAppStopped;
      }
      catch (Exception ex)
      {
        Common.Logging.WriteException(ex);
      }
    }

    private void CloseParentWindow()
    {
      // If Popup is null the comparison is false, and the null-conditional Close in the else
      // branch does nothing. Otherwise Close is marshalled onto the popup's dispatcher when called
      // from another thread.
      if (Popup?.Dispatcher.CheckAccess() == false)
      {
        Popup.Dispatcher.Invoke(() =>
        {
          Popup?.Close();;
        });
      }
      else
      {
        Popup?.Close();
      }
    }
  }
}
