/*
 * Collects debug output for a debug window and offers tools to start script debugging. Messages
 * come from two sources: events on the server debug connection, and client scripts that call
 * ClientDebugMessage after the constructor registers the model as cache.Addon.Debug. Both feed the
 * Messages list under m_messageLock. Script debug sessions are kept in two places,
 * ScriptDebugItems (changed on the UI thread) and the inspector's Items (changed under its own
 * lock); RemoveScriptDebug and Dispose undo both. When the server connection exists, a command
 * console with Up/Down history is also enabled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;

using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;

using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI;

namespace MelnoTec.DMS.ClientPlugin.ERP.Debugging.Models
{
    class DebugWindowModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Shared by EnableCollectionSynchronization and by the add paths below, so WPF bindings
        /// and background adds both take this one lock on Messages.
        /// </summary>
        private readonly object                  m_messageLock = new object();
        /// <summary>
        /// Stays null on an older OS, when the server does not report debugging support, or when
        /// creation fails or returns null; CommandsSupported, SupportMessage and the post-operation
        /// menu entries all depend on it.
        /// </summary>
        private          IERPDebugConnection     m_debugConn;
        private          ToolbarItemModel        m_scriptDebugItem;
        /// <summary>
        /// Stays null if the InspectorManager constructor throws; every access to its Items list
        /// locks on that list.
        /// </summary>
        private          InspectorManager        m_inspector;
        /// <summary>
        /// Newest command is on top. m_stackPos -1 means the user is not browsing the history, and
        /// 0 is the newest entry.
        /// </summary>
        private readonly Stack<string>           m_lastCommands = new Stack<string>();
        private          int                     m_stackPos    = -1;

        public ObservableCollection<DebugMessage>          Messages         { get; }
            = new ObservableCollection<DebugMessage>();
        public ObservableCollection<ToolbarItemModel>      ToolbarItems     { get; }
            = new ObservableCollection<ToolbarItemModel>();
        public ObservableCollection<DebugScriptModelBase>  ScriptDebugItems { get; }
            = new ObservableCollection<DebugScriptModelBase>();

        public DebugWindowModel(MgmtCache cache)
        {
            Cache = cache;
            // Client scripts of the connection write to the open debug window.
            cache.Addon.Debug = this;

            // Passes for OS version 6.2 and above: 6.1 fails, while 6.2 and 10.0 pass.
            // SupportMessage repeats the same test to explain why m_debugConn is null.
            if (Environment.OSVersion.Version.Major > 6 || (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor >= 2))
            {
                // ContainsKey is checked first so that a server without this key leaves debugging
                // off instead of throwing from the indexer.
                if (cache.Addon.ERPConnection.ServerConfiguration.ContainsKey("engine.support_debugging") &&
                    cache.Addon.ERPConnection.ServerConfiguration["engine.support_debugging"].ToBool())
                {
                    try
                    {
                        m_debugConn           = Cache.Addon.ERPConnection.CreateDebugConnection();
                        if (m_debugConn != null)
                            m_debugConn.DebugMessage += ServerDebugMessage;
                    }
                    catch (Exception ex)
                    {
                        // This add runs before EnableCollectionSynchronization is set up, on the
                        // thread building the model, and the window still opens without a console.
                        Messages.Add(new DebugMessage
                        {
                            Timestamp = DateTime.Now,
                            Level     = DebugMessageLevel.Fatal,
                            Source    = tr._("DMS.Debugging.Debugger"),
                            Message   = tr._("DMS.Debugging.ServerError", ex.Unwrap().Message)
                        });
                    }
                }
            }

            // SendCommand, UpCommand and DownCommand are only created here, so they stay null when
            // there is no connection.
            if (m_debugConn != null)
            {
                CommandsSupported   = true;

                // Passing false turns off automatic CommandManager requery, so the Command setter
                // raises CanExecuteChanged itself.
                SendCommand = new DelegateCommand
                (
                    new Action(PerformSendCommand),
                    new Func<bool>(() => !string.IsNullOrWhiteSpace(Command)),
                    false
                );

                UpCommand = new DelegateCommand(() =>
                {
                    PerformMoveCommand(true);
                });

                DownCommand = new DelegateCommand(() =>
                {
                    PerformMoveCommand(false);
                });
            }
            else
                CommandsSupported   = false;

            ToolbarItems.Add(new ToolbarItemModel()
            {
                Name    = tr._("DMS.Generic.Clear"),
                IconName= "Delete",
                Command = new DelegateCommand(() => Messages.Clear(), () => Messages.Count > 0, false)
            });

            ToolbarItems.Add(new ToolbarItemModel()
                {   Name        = "Separator",
                    IsSeparator = true });
            // Created before BuildScriptDebugTree because that method assigns this item's
            // SubItems.
            m_scriptDebugItem =
            new ToolbarItemModel()
                {   Name        = tr._("DMS.Debugging.Toolbar.ScriptDebug"),
                    IconName    = "Bug",
                    IsEnabled   = true };
            BuildScriptDebugTree();
            ToolbarItems.Add(m_scriptDebugItem);

            ToolbarItems.Add(new ToolbarItemModel
                {   Name        = tr._("DMS.Debugging.Toolbar.StartChrome"),
                    IconName    = "chrome.exe",
                    IsEnabled   = true,
                    Command     = new DelegateCommand(StartChromeDebugger,
                                      () => m_inspector != null)
                });


            // A failure is only logged; the Chrome, dialog and post-operation commands then report
            // they cannot execute because m_inspector is null.
            try
            {
                m_inspector = new InspectorManager();
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }

            // Lets WPF read Messages under m_messageLock while messages are added from other
            // threads.
            BindingOperations.EnableCollectionSynchronization(Messages, m_messageLock);
        }

        /// <summary>
        /// Resolved on each access and may be null; each caller below either checks it or uses ?.
        /// where it matters.
        /// </summary>
        private ISMEHelperService HelperService => GetService<ISMEHelperService>();

        private void ServerDebugMessage(object sender, DebugMessageEventArgs e)
        {
            var message = new DebugMessage()
                {
                    Timestamp = e.Timestamp,
                    Level     = e.Level,
                    Source    = e.Source,
                    Ident     = e.Ident,
                    Message   = e.Message
                };

            // Server messages are marshalled with a blocking Invoke, and m_messageLock is taken on
            // the UI thread around the add. Client messages below use InvokeAsync, so they may
            // appear in the list after later calls.
            // With no helper service, the message is added on the calling thread, and only the
            // lock keeps this consistent with the UI.
            if (HelperService != null)
                HelperService.Invoke(new Action(() =>
                    {
                        lock (m_messageLock)
                            Messages.Add(message);
                        // Moving the focus to each new message makes the grid follow the latest
                        // entry.
                        FocussedRow = message;
                    }
                ));
            else
            {
                lock (m_messageLock)
                    Messages.Add(message);
                FocussedRow = message;
            }
        }

        /// <summary>
        /// Called by client scripts through cache.Addon.Debug. With a helper service, the lock only
        /// covers scheduling the add; the add itself runs later on the UI thread without the lock.
        /// </summary>
        public void ClientDebugMessage(DebugMessageLevel level, string source, string ident, string message)
        {
            var dm = new DebugMessage()
                {
                    Timestamp = DateTime.Now,
                    Level     = level,
                    Source    = source,
                    Ident     = ident,
                    Message   = message
                };

            lock (m_messageLock)
            {
                if (HelperService != null)
                    HelperService.InvokeAsync(new Action(() =>
                        {
                            Messages.Add(dm);
                            FocussedRow = dm;
                        }
                    ));
                else
                {
                    Messages.Add(dm);
                    FocussedRow = dm;
                }
            }
        }

        public MgmtCache Cache { get; }

        public DebugMessage FocussedRow
        {
            get { return GetValue<DebugMessage>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Returns null when debugging is available. On an OS below 6.2 it returns the client
        /// message. On a newer OS with no connection, whether unsupported, failed or never created,
        /// it returns the server message.
        /// </summary>
        public string SupportMessage
        {
            get
            {
                if (Environment.OSVersion.Version.Major > 6 || (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor >= 2))
                {
                    if (m_debugConn == null)
                        return tr._("DMS.Debugging.ServerUnsupported");
                }
                else
                    return tr._("DMS.Debugging.ClientUnsupported");

                return null;
            }
        }

        public void Dispose()
        {
            // Only clears the registration if it still points at this model, so a different
            // registered debug model is left in place.
            if (Cache.Addon.Debug == this)
                Cache.Addon.Debug = null;

            // Cleanly shutdown script debug
            foreach (var debugItem in ScriptDebugItems.ToArray())
                RemoveScriptDebug(debugItem);

            if (m_debugConn != null)
            {
                // Unsubscribing before disposing stops further server messages from reaching this
                // model.
                m_debugConn.DebugMessage -= ServerDebugMessage;
                m_debugConn.Dispose();
            }

            if (m_inspector != null)
                m_inspector.Dispose();
        }

        /// <summary>
        /// Builds one menu entry per application, sorted by DisplayName. An entry may hold an
        /// entity-operations item (needs a connection and a post-operation callback) and a dialogs
        /// submenu (needs at least one scripted dialog). An application with neither is left out.
        /// For example, with no connection, an application whose dialogs all have empty scripts is
        /// skipped at the first check.
        /// </summary>
        private void BuildScriptDebugTree()
        {
            var applications = new List<ToolbarItemModel>();

            foreach (var app in Cache.GetMgmtApplications().OrderBy(a => a.DisplayName).ToArray())
            {
                var dialogs  = GetDebugDialogs(app);

                if (m_debugConn == null && dialogs == null)
                    continue;

                var subItems = new List<ToolbarItemModel>();

                var hasPostOps = false;
                // Stops at the first table with a non-empty Callback; one is enough to offer the
                // entry.
                foreach (var table in Cache.GetApplicationTables(app.Id))
                {
                    if (table.PostOperations.Any(a => !string.IsNullOrEmpty(a.Callback)))
                    {
                        hasPostOps = true;
                        break;
                    }
                }

                if (m_debugConn != null && hasPostOps)
                    subItems.Add (new ToolbarItemModel
                        {
                            Name        = tr._("DMS.Debugging.EntityOperations"),
                            IconName    = "EntityNotes",
                            Command     = new DelegateCommand(() => RequestRemotePostOps(app),
                                              () => CanRequestRemotePostOps(app), false)
                        });

                if (dialogs != null)
                    subItems.Add(new ToolbarItemModel
                    {
                        Name        = tr._("DMS.Debugging.Dialogs"),
                        IconName    = "Browser",
                        SubItems    = dialogs
                    });

                if (subItems.Count > 0)
                    applications.Add(new ToolbarItemModel
                        {   Name        = app.DisplayName,
                            IconName    = "Application",
                            SubItems    = subItems
                        });
            }

            m_scriptDebugItem.SubItems = applications;
        }

        /// <summary>
        /// Returns null rather than an empty list so BuildScriptDebugTree can test for "no scripted
        /// dialogs" with a null check. Dialogs with a blank Script are skipped.
        /// </summary>
        private IEnumerable<ToolbarItemModel> GetDebugDialogs(MgmtApplication app)
        {
            var items  = new List<ToolbarItemModel>();

            foreach (var dialog in Cache.GetApplicationDialogs(app.Id)
                                        .OrderBy(a => a.Name))
            {
                if (!string.IsNullOrWhiteSpace(dialog.Script))
                    items.Add(new ToolbarItemModel
                        {   Name        = dialog.Name,
                            IconName    = "DetailsCollection",
                            Command     = new DelegateCommand(() =>
                            {
                                // The ident ties the session to the dialog; for dialog id 7 it is
                                // "LocalDlg_7", the same string the can-execute check below
                                // searches for.
                                var debug = new LocalScriptDebug(this, "LocalDlg_" + dialog.Id.ToString(),
                                                                 app, dialog)
                                    {   IconName = "DetailsCollection",
                                        Type     = tr._("DMS.Debugging.LocalDialog"),
                                        Name     = tr._("DMS.Debugging.DialogOn", dialog.Name, app.DisplayName)
                                    };

                                // ScriptDebugItems is bound to the UI, so it is changed on the UI
                                // thread, while the inspector list is changed under its lock.
                                HelperService.Invoke(new Action(() =>
                                    ScriptDebugItems.Add(debug)));

                                lock (m_inspector.Items)
                                    m_inspector.Items.Add(debug);
                            },
                            () =>
                            {
                                // Each dialog can have at most one session: the entry disables
                                // while an item with its ident is in the inspector, and enables
                                // again after RemoveScriptDebug.
                                if (m_inspector == null)
                                    return false;

                                lock (m_inspector.Items)
                                    return !m_inspector.Items.Any(a =>
                                                         a.Ident == "LocalDlg_" + dialog.Id.ToString());
                            }, false)
                        });
            }

            return items.Count > 0 ? items : null;
        }

        /// <summary>
        /// Asks each session in list order and returns the first non-null engine, or null if no
        /// session claims the model.
        /// </summary>
        public DebugEngine AcquireDebugEngine(EntityEditModel model)
        {
            foreach (var debugItem in ScriptDebugItems)
            {
                var engine = debugItem.AcquireDebugEngine(model);
                if (engine != null)
                    return engine;
            }

            return null;
        }

        /// <summary>
        /// Sends the server request on the thread pool and builds the RemoteScriptDebug in a
        /// continuation from its result. An error in the request rethrows through dt.Result, and
        /// the catch then logs it, shows the message and registers nothing.
        /// </summary>
        private void RequestRemotePostOps(MgmtApplication app)
        {
            RemoteScriptDebug debugItem = null;

            try
            {
                var debugTask = System.Threading.Tasks.Task.Run(() => m_debugConn.RequestPostOpDebugging(app.Id));

                var analysisWork = debugTask.ContinueWith(dt => debugItem = new RemoteScriptDebug(this, "RemotePostOps_" + app.Id.ToString(),
                                                                                                  app, dt.Result));

                WaitWindow.Show(tr._("DMS.Debugging.ServerCommunication"), analysisWork, HelperService);

                // debugItem is only assigned by the continuation, so these lines need analysisWork
                // to have finished by the time WaitWindow.Show returns.
                debugItem.IconName = "EntityNotes";
                debugItem.Type     = tr._("DMS.Debugging.EntityOperations");
                debugItem.Name     = tr._("DMS.Debugging.ServerPostOpOn", app.DisplayName);
            }
		catch (Exception ex)
            {
                Logging.WriteException(ex);
                HelperService.ShowMessage(tr._("DMS.Debugging.CommandError", ex.Unwrap().Message));
                return;
            }

            HelperService.Invoke(new Action(() =>
                ScriptDebugItems.Add(debugItem)));

            lock (m_inspector.Items)
                m_inspector.Items.Add(debugItem);
        }

        /// <summary>
        /// The same one-session rule as for dialogs, using the ident "RemotePostOps_" plus the
        /// application id.
        /// </summary>
        private bool CanRequestRemotePostOps(MgmtApplication app)
        {
            if (m_inspector == null || m_debugConn == null)
                return false;

            lock (m_inspector.Items)
                return !m_inspector.Items.Any(a =>
                    a.Ident == "RemotePostOps_" + app.Id.ToString());
        }

        private void StartChromeDebugger()
        {
            try
            {
                // Starts Chrome with remote debugging on port 9222. Any launch failure, such as
                // Chrome not being installed, is swallowed with no message.
                System.Diagnostics.Process.Start("chrome.exe", string.Format("--remote-debugging-port={0}", 9222));
            }
            catch (Exception)
            {}
        }

        /// <summary>
        /// Removes the session from the UI list (skipped when there is no helper service) and from
        /// the inspector, then disposes it, which also re-enables its menu entry.
        /// </summary>
        public void RemoveScriptDebug(DebugScriptModelBase item)
        {
            HelperService?.Invoke(new Func<bool>(() => ScriptDebugItems.Remove(item)));

            lock (m_inspector.Items)
                m_inspector.Items.Remove(item);

            item.Dispose();
        }

        public bool CommandsSupported
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// SendCommand is null when there is no connection, hence the ?. call.
        /// </summary>
        public string Command
        {
            get { return GetValue<string>(); }
            set { SetValue(value, () => SendCommand?.RaiseCanExecuteChanged()); }
        }
        public DelegateCommand SendCommand
        {
            get { return GetValue<DelegateCommand>(); }
            set { SetValue(value); }
        }
        private void PerformSendCommand()
        {
            if (string.IsNullOrWhiteSpace(Command))
                return;

            // Resetting the position makes the next Up start again at the newest command.
            m_stackPos  = -1;
            // Do not push the command on the stack if it is identical to already last one.
            if (m_lastCommands.Count == 0 || m_lastCommands.Peek()  != Command)
                m_lastCommands.Push(Command);

            try
            {
                m_debugConn.PerformCommand(Command);
                // The text is cleared only on success, so a failed command stays in the box for
                // editing.
                Command = string.Empty;
            }
            catch (Exception ex)
            {
                HelperService.ShowMessage(tr._("DMS.Debugging.CommandError", ex.Message));
            }
        }

        public DelegateCommand UpCommand   { get { return GetValue<DelegateCommand>(); } set { SetValue(value); } }
        public DelegateCommand DownCommand { get { return GetValue<DelegateCommand>(); } set { SetValue(value); } }

        /// <summary>
        /// Stack enumeration runs from the top, so Skip(m_stackPos).First() returns the
        /// m_stackPos-th newest command. With stack b, a: Up gives "b" (0), Up gives "a" (1), and a
        /// third Up changes nothing. Down gives "b" (0), Down clears the box (-1), and a further
        /// Down changes nothing.
        /// </summary>
        private void PerformMoveCommand(bool up)
        {
            if (up)
            {
                if (m_stackPos + 1 < m_lastCommands.Count)
                {
                    m_stackPos++;
                    Command = m_lastCommands.Skip(m_stackPos).First();
                }
            }
            else
            {
                if (m_stackPos >= 0)
                {
                    m_stackPos--;

                    if (m_stackPos >= 0)
                        Command = m_lastCommands.Skip(m_stackPos).First();
                    else
                        Command = string.Empty;
                }
            }
        }

        /// <summary>
        /// Row data for the message grid. Type is the translated label for Level, and an unlisted
        /// level shows as an empty string.
        /// </summary>
        public class DebugMessage
        {
            public DateTime          Timestamp { get; set; }
            public DebugMessageLevel Level     { get; set; }
            public string            Source    { get; set; }
            public string            Ident     { get; set; }
            public string            Message   { get; set; }

            public string            Type
            {
                get
                {
                    switch (Level)
                    {
                        case DebugMessageLevel.Information:
                            return tr._("DMS.Debugging.Information");

                        case DebugMessageLevel.Warning:
                            return tr._("DMS.Debugging.Warning");

                        case DebugMessageLevel.Error:
                            return tr._("DMS.Debugging.Error");

                        case DebugMessageLevel.Fatal:
                            return tr._("DMS.Debugging.Fatal");

                        default:
                            return string.Empty;
                    }
                }
            }
        }
    }
}
