/*
 * Holds one saved login as bindable properties for editing, and converts it to and from SavedLogin
 * by packing AutoLogin and TrustDevice into SavedLoginState flags. FromSavedLogin also keeps a
 * private copy in InitialState. HasChanges compares each field with that copy, so change tracking
 * works only on objects made by FromSavedLogin.
 */
using System;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.Common;
using DevExpress.Mvvm;

namespace TorroNix.Config
{
  class DeviceData : BindableBase
  {
    public DeviceData()
    {
    }

    #region Static values
    public static readonly string DefaultDeviceName = tr._("unknown");
    #endregion

    #region Properties
    public string Id
    {
      get { return this.GetValue<string>("Id"); }
      set { this.SetValue(value, "Id"); }
    }

    public string DeviceName
    {
      get { return this.GetValue<string>("DeviceName"); }
      set { this.SetValue(value, "DeviceName"); }
    }

    public DateTime? FirstLogin
    {
      get { return this.GetValue<DateTime?>("FirstLogin"); }
      set { this.SetValue(value, "FirstLogin"); }
    }

    public DateTime? LastLogin
    {
      get { return this.GetValue<DateTime?>("LastLogin"); }
      set { this.SetValue(value, "LastLogin"); }
    }

    public bool TrustDevice
    {
      get { return this.GetValue<bool>("TrustDevice"); }
      set { this.SetValue(value, "TrustDevice"); }
    }

    public bool AutoLogin
    {
      get { return this.GetValue<bool>("AutoLogin"); }
      set { this.SetValue(value, "AutoLogin"); }
    }

    /// <summary>
    /// Set only by FromSavedLogin; an object built with the public constructor has none.
    /// </summary>
    public DeviceData InitialState { get; private set; }

    public bool HasChanges
    {
      get
      {
        if (!string.Equals(Id, InitialState.Id))
          return true;

        if (!string.Equals(DeviceName, InitialState.DeviceName))
          return true;

        if (FirstLogin != InitialState.FirstLogin)
          return true;

        if (LastLogin != InitialState.LastLogin)
          return true;

        if (TrustDevice != InitialState.TrustDevice)
          return true;

        if (AutoLogin != InitialState.AutoLogin)
          return true;

        return false;
      }
    }
    #endregion

    #region Methods
    /// <summary>
    /// The flags start at None and each enabled option ORs in its bit. For example, AutoLogin true
    /// and TrustDevice false gives State == AllowAutoLogin.
    /// </summary>
    public SavedLogin ToSavedLogin()
    {
      var login = new SavedLogin()
      {
        Id = Id,
        DeviceDisplay = DeviceName,
        FirstLogin = FirstLogin,
        LastLogin = LastLogin,
        State = SavedLoginState.None
      };

      if (AutoLogin)
        login.State |= SavedLoginState.AllowAutoLogin;

      if (TrustDevice)
        login.State |= SavedLoginState.IsTrustedDevice;

      return login;
    }

    private DeviceData Clone()
    {
      return new DeviceData()
      {
        Id = this.Id,
        DeviceName = this.DeviceName,
        FirstLogin = this.FirstLogin,
        LastLogin = this.LastLogin,
        AutoLogin = this.AutoLogin,
        TrustDevice = this.TrustDevice
      };
    }

    public static DeviceData FromSavedLogin(SavedLogin sl)
    {
      if (sl == null)
        return null;

      // A null or empty display name becomes DefaultDeviceName. Because the snapshot is taken
      // afterwards, this does not count as a change, and ToSavedLogin will write the default name
      // back. A null State is read as None, so both flags come out false.
      var dd = new DeviceData()
      {
        Id = sl.Id,
        DeviceName = !string.IsNullOrEmpty(sl.DeviceDisplay) ? sl.DeviceDisplay : DefaultDeviceName,
        FirstLogin = sl.FirstLogin,
        LastLogin = sl.LastLogin,
        AutoLogin = (sl.State ?? SavedLoginState.None).HasFlag(SavedLoginState.AllowAutoLogin),
        TrustDevice = (sl.State ?? SavedLoginState.None).HasFlag(SavedLoginState.IsTrustedDevice),
      };

      // The snapshot is a separate object, so later edits to dd leave it unchanged and HasChanges
      // can detect them.
      dd.InitialState = dd.Clone();

      return dd;
    }
    #endregion
  }
}
