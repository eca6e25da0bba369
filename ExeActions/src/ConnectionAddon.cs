/*
 * Exposes configured executable actions to the DMS client. The constructor reads the configuration
 * path from the add-in settings and builds one ExeActionConfig. Each GetActions call loads the
 * actions for the current context from that config and wraps each one in a toolbar action whose
 * click opens ExeActionsDlg. The other interface members return fixed null, false, true or empty
 * results, or do nothing, and disposal only sets a flag.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;


using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.DMS.ClientPlugin.ExeActions;
using MelnoTec.Common.WPF;

using System.Collections.ObjectModel;

/// <summary>
/// Haupt-Implementation des Interface für Verbindungs-Add-in
/// siehe auch <see cref="IConnectionAddon"/>
/// </summary>
internal sealed class ConnectionAddon : IConnectionAddon, IDisposable
{

    /// <summary>
    /// Created once in the constructor and reused by every GetActions call.
    /// </summary>
    private ExeActionConfig _exeActionsdataIO;

    #region constructor
    public ConnectionAddon(string serviceUrl, Dictionary<string, string> addinconfig)
    {
        // Stays null when the settings have no config-path entry, and ExeActionConfig is then
        // built with null.
        string settingsFile = null;
        if (addinconfig.ContainsKey(Literal.Plugin_ExeActionsConfigXmlPath))
        {
            settingsFile = addinconfig[Literal.Plugin_ExeActionsConfigXmlPath];
        }

        _exeActionsdataIO = new ExeActionConfig(settingsFile);
    }
    #endregion constructor

    #region Public Members

    /// <summary>
    /// Completed task that always yields false.
    /// </summary>
    public Task<bool> HasDatev { get { return Task.FromResult<bool>(false); } }

    public System.Collections.ObjectModel.ObservableCollection<ISystemItem> RootItems { get { return null; } }

    public IEnumerable<ILinkHandler> LinkHandler { get { return null; } }

    /// <summary>
    /// A new empty collection is created on every read, so items a caller adds are not kept; the
    /// same holds for ConfigItems.
    /// </summary>
    public Task<System.Collections.ObjectModel.ObservableCollection<IMenuItem>> MenuItems { get { return Task.FromResult<System.Collections.ObjectModel.ObservableCollection<IMenuItem>>(new System.Collections.ObjectModel.ObservableCollection<IMenuItem>()); } }

    /// <summary>
    /// Optional: Konfigurationsitems bereitstellen (werden im Hauptkonfigurationsdialog durch Doppelklick in der Liste aufgerufen)
    /// </summary>
    public Task<ObservableCollection<IConfigItem>> ConfigItems { get { return Task.FromResult<System.Collections.ObjectModel.ObservableCollection<IConfigItem>>(new System.Collections.ObjectModel.ObservableCollection<IConfigItem>()); } }


    #region Aktionen
    public void GetActions(
        IActionContext context,
        out IEnumerable<IAction> contextActions,
        out IEnumerable<IToolbarAction> toolbarActions
        )
    {
        var toolbarlist = new List<IToolbarAction>();
        var contextlist = new List<IToolbarAction>();

        // Actions are reloaded on every call, and the parent is passed as null when it is not an
        // IDMSSystemItem.
        var exesets = _exeActionsdataIO.LoadActions(context.Parent as IDMSSystemItem);
        foreach (var exe in exesets)
        {
            // Each iteration captures its own exe, so every action opens the dialog for its own
            // entry.
            var li = 
                
                
                new DelegateToolbarAction(exe.Name, () => ShowActDlg(exe)) ;

            
            li.IsDefault = exe.IsDefault; ;

            // An entry without an EntryType is left off the toolbar. For example, EntryType null
            // with AddToContextMenu true gives a context-menu-only action, while both set puts the
            // same object in both lists.
            if (exe.EntryType != null)
            {
                li.Type = exe.EntryType.Value;
                toolbarlist.Add(li);
            }
            if (exe.AddToContextMenu)
            {
                contextlist.Add(li);
            }

        }
        // The IToolbarAction list is assigned to IEnumerable<IAction> through interface
        // covariance.
        contextActions = contextlist;
        toolbarActions = toolbarlist;
    }

    /// <summary>
    /// Shown modally with the main client window as owner, which GetOrStartDMSWindow starts if
    /// needed; the call blocks until the dialog closes. A dialog closed by "repeat" after its run
    /// (DialogResult true) is opened again for the next run.
    /// </summary>
    private void ShowActDlg(ExeAction act)
    {
        // Only true repeats; false or null ends the loop, and each pass builds a fresh dialog for
        // the same action.
        bool? repeat;
        do
        {
            var dlg = new ExeActionsDlg(act);
            repeat = dlg.ShowDialog(ResourceLoader.DmsApi.GetOrStartDMSWindow().Handle);
        }
        while (repeat == true);
    }

    #endregion Aktionen

    #region "undefinierte" Routinen, nicht implementiert und auch nicht verwendet
    /// <summary>
    /// Sets the out flag to false and returns null rather than an empty sequence, as the three
    /// lookup members below also do.
    /// </summary>
    public IEnumerable<IConnectionNotification> GetNotifications(ref object request, out bool IsUpdateConfigItemsCache)
    {
        IsUpdateConfigItemsCache = false;
        return null;
    }
    public IExtAction ResolveExtAction(byte[] extActionData)
    {
        return null;
    }
    public IFavoriteAppWindow RestoreWindow(IAppParentWindow parent, string metaData, string appTitle)
    {
        return null;
    }
    public IEnumerable<IPhoneLookupResult> LookupPhoneNumber(string phonenumber)
    {
        return null;
    }
    public IEnumerable<IPluginConfigItem> LoadPluginConfigurationItems()
    {
        return new IPluginConfigItem[] { };
    }
    public void SavePluginConfigurationItems(IEnumerable<IPluginConfigItem> configItems)
    {
        //wird nicht verwendet
    }
    public Task<IEnumerable<IPluginStatusItem>> GetPluginStatusItems()
    {
        return Task.FromResult<IEnumerable<IPluginStatusItem>>(new IPluginStatusItem[] { });
    }
    public Task<IDictionary<string, string>> GetConfiguration()
    {
        return Task.FromResult<IDictionary<string, string>>(new Dictionary<string, string>());
    }
    public void ProcessLink(string link, LinkOpenType linkOpenType, IParentWindow parentWindow)
    {

    }
    #endregion "undefinierte" Routinen, nicht implementiert und auch nicht verwendet
    #endregion Public Members

    #region IDisposable functions
    /// <summary>
    /// Set once by ReleaseResources, so later Dispose calls find it true and do nothing.
    /// </summary>
    bool disposed = false;

    protected void ReleaseResources(bool disp)
    {
        if (!this.disposed)
        {
            this.disposed = true;
        }
    }

    /// <summary>
    /// Beim Beenden des Add-ins (Trennen der Verbindung)
    /// </summary>

    public void Dispose()
    {
        ReleaseResources(true);
    }

    public bool Disconnecting()
    {
        return true;
    }

    #endregion IDisposable functions

}
