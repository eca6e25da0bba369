/*
 * Tracks edit checkouts, which are local copies of server documents locked for editing, for each
 * connection. It keeps them in line with server lock notifications, uploads changed local files,
 * and asks the user what to do with open checkouts when a connection disconnects or the
 * application closes. The static constructor hooks connection events. NewSession builds one
 * CheckoutConnection per SystemConnection in m_conns, and SessionLost and DoClose dispose them
 * again. Changed files are reported through CheckoutUpdated into m_fileUpdates, and the timer and
 * DoFileUpdate retry until DoCheckoutCleanUp can upload them. m_fileUpdates is also the monitor
 * that keeps uploads apart from CloseCheckouts, and most work on m_conns or dialogs is re-posted
 * onto the Dispatcher thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

using MelnoTec.Common;
using MelnoTec.Common.GUI;
using MelnoTec.Common.WPF;
using MelnoTec.Common.WPF.Models;
using MelnoTec.DMS;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.SME.GUI.Progress;

using TorroNix.Models;
using TorroNix.SystemItems;
using TorroNix.Views;

namespace TorroNix
{
    internal static class CheckoutManager
    {
        /// <summary>
        /// Checkouts with an upload pending. The value is null until DoCheckoutCleanUp manages to
        /// open the local file, and after that it is a read-only FileStream shared only for
        /// reading, which keeps other programs from writing during the upload. The dictionary
        /// object is also the lock taken by CloseCheckouts, DoFileUpdate and the notification
        /// handler.
        /// </summary>
        private static readonly Dictionary<Checkout, FileStream> m_fileUpdates = new Dictionary<Checkout, FileStream>();
        /// <summary>
        /// One-shot retry timer. AutoReset is false, so setting Enabled arms exactly one further
        /// DoFileUpdate call 2000 ms later. Arming it again while it is pending does not queue a
        /// second call.
        /// </summary>
        private static System.Timers.Timer m_tmrFileUpdate;
        /// <summary>
        /// At most one CheckoutConnection per SystemConnection. Entries are replaced on NewSession
        /// and removed on SessionLost or DoClose, so a connection without an entry has no live
        /// session and is ignored by most handlers here.
        /// </summary>
        private static readonly Dictionary<SystemConnection, CheckoutConnection> m_conns = new Dictionary<SystemConnection, CheckoutConnection>();
        /// <summary>
        /// Handlers that change m_conns, show dialogs or start uploads post themselves to this
        /// dispatcher when called from another thread, so those steps run one after another on its
        /// thread.
        /// </summary>
        private static ThreadDispatcher m_dispatcher = new ThreadDispatcher("CheckoutManager");
        /// <summary>
        /// Holds paths of extracted files for which no Checkout object was produced (see
        /// CreateCheckout). The list is exposed through TempFiles.
        /// </summary>
        private static List<string> m_tmp_files = new List<string>();
        /// <summary>
        /// Cached checkout folder, always ending in a directory separator once set. It is filled
        /// lazily by the CheckoutPath getter.
        /// </summary>
        private static string m_checkoutPath = null;

        /// <summary>
        /// Runs once, before the first use of any static member. It sets up the 2-second retry
        /// timer and attaches the four connection handlers both to connections added later and to
        /// those that already exist.
        /// </summary>
        static CheckoutManager()
        {
            m_tmrFileUpdate = new System.Timers.Timer();
            m_tmrFileUpdate.Interval = 2000;
            m_tmrFileUpdate.Elapsed += (sender, e) => DoFileUpdate();
            m_tmrFileUpdate.AutoReset = false;

            // register events
            SystemConnection.RootItemAdded += (sender, e) =>
            {
                // Each root item added brings a connection whose session, lock-notification and
                // disconnect events must reach this class. RootItemRemoved below detaches the same
                // four handlers so a removed connection stops calling in.
                e.Data.Connection.NewSession += Connection_NewSession;
                e.Data.Connection.SessionLost += Connection_SessionLost;
                e.Data.Connection.ItemNotifications += ConnectionItemNotifications;
                e.Data.Connection.Disconnecting += OnDisconnecting;
            };

            SystemConnection.RootItemRemoved += (sender, e) =>
            {
                e.Data.Connection.NewSession -= Connection_NewSession;
                e.Data.Connection.SessionLost -= Connection_SessionLost;
                e.Data.Connection.ItemNotifications -= ConnectionItemNotifications;
                e.Data.Connection.Disconnecting -= OnDisconnecting;
            };

            // Connections that existed before this class was first touched raised their
            // RootItemAdded earlier, so they are subscribed here directly.
            foreach (SystemConnection conn in SystemConnection.Connections)
            {
                conn.NewSession += Connection_NewSession;
                conn.SessionLost += Connection_SessionLost;
                conn.ItemNotifications += ConnectionItemNotifications;
                conn.Disconnecting += OnDisconnecting;
            }
        }

        /// <summary>
        /// Gets the current <see cref="IParentWindow"/> or main window if the <see cref="IParentWindow"/> is not available.
        /// </summary>
        public static IParentWindow ParentWindow
        {
            get
            {
                IParentWindow parentWindow;
                // The DMS window is preferred. When there is none, or it carries no Window, the
                // application window is used, and that can be null as well. Callers then fall back
                // to a dialog without an owner.
                var dmsWindow = Singleton<WindowManager, WindowManager>.Instance.GetDMSWindow();
                parentWindow = dmsWindow?.Window;
                if (parentWindow != null)
                    return parentWindow;
                return Singleton<WindowManager, WindowManager>.Instance.GetAppWindow();
            }
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public static void Initialize()
        {
            // Calling any static member first runs the static constructor. This statement itself
            // only reads the timer and has no further effect, so a call to Initialize serves to
            // wire up the timer and the connection events early.
            m_tmrFileUpdate.ToString();
        }

        /// <summary>
        /// Reloads the specified connection.
        /// </summary>
        /// <param name="conn">The conn.</param>
        public static void Reload(SystemConnection conn)
        {
            // When called off the dispatcher thread, the call is re-posted and returns at once, so
            // the caller does not wait for the reload. A connection without a CheckoutConnection
            // (no session yet) is ignored.
            if (Dispatcher.InvokeRequired)
            {
                Dispatcher.BeginInvoke(new System.Action(() => Reload(conn)));
                return;
            }

            if (!Connections.ContainsKey(conn))
                return;

            Connections[conn].Reload();
        }

        /// <summary>
        /// Called when disconnecting a <see cref="SystemConnection"/>.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private static void OnDisconnecting(object sender, CancelEventArgs args)
        {
            // Handler for a connection about to disconnect. Pending uploads are flushed first by
            // DoCheckoutCleanUp so local changes reach the server before anything is stopped. The
            // user then sees the stoppable checkouts, and cancelling that dialog sets args.Cancel,
            // which lets the sender keep the connection.
            if (!(sender is SystemConnection conn))
                return;

            if (!Connections.ContainsKey(conn))
                return;

            DoCheckoutCleanUp();

            var infos = new List<CheckoutInfoEntry>();
            // A group is listed as one entry, so checkouts with a GroupId are left out here
            // because their group entry already covers them. Entries flagged IgnoreOnDisconnect
            // are skipped; PrepareClose sets that flag on every entry it showed.
            foreach (var gr in Connections[conn].CheckoutGroups.Values.Where(x => !x.IgnoreOnDisconnect && x.CanStop)) infos.Add(new CheckoutInfoEntry(gr));
            foreach (var checkout in Connections[conn].Checkouts.Values.Where(x => !x.IgnoreOnDisconnect && x.CanStop && string.IsNullOrEmpty(x.GroupId))) infos.Add(new CheckoutInfoEntry(checkout));
            if (infos.Count == 0)
                return;

            var dlg = new CheckoutSelectionDlg();

            // Owner choice: the application window, then ParentWindow, and only if both are null a
            // stand-alone dialog that gets a taskbar button because it has no owner.
            var pwin = Singleton<WindowManager, WindowManager>.Instance.GetAppWindow();
            dlg.AddCheckouts(infos);
            bool? show_dialog;
            if (pwin != null)
                show_dialog = pwin.HostDialog(dlg);
            else if (ParentWindow != null)
                show_dialog = ParentWindow.HostDialog(dlg);
            else
            {
                dlg.ShowInTaskbar = true;
                show_dialog = dlg.ShowDialog();
            }

            // A null result (dialog closed) and false both cancel the disconnect, and nothing is
            // stopped. On OK, every listed entry has its flag cleared and only the checked entries
            // are stopped.
            if (!show_dialog.HasValue || !(bool)show_dialog)
                args.Cancel = true;
            else
            {
                // The loop runs over an array copy of the dialog's entries. Each entry acts
                // through its first checkout.
                foreach (var info in dlg.Checkouts.ToArray())
                {
                    info.Checkouts[0].IgnoreOnDisconnect = false;

                    if (info.Checked)
                        info.Checkouts[0].Stop(ParentWindow, false);
                }
            }
        }

        /// <summary>
        /// Prepares for the close of the specified main window.
        /// </summary>
        /// <param name="pwin"></param>
        /// <returns></returns>
        public static bool PrepareClose(IParentWindow pwin)
        {
            // Called before the main window closes. It returns true when closing may go on, either
            // because nothing stoppable is open or because the user confirmed the dialog. It
            // returns false when the dialog is closed or cancelled, so the caller can keep the
            // window open. Pending uploads are flushed first, as in OnDisconnecting.
            Logging.WriteDebug("Entering PrepareClose");
            DoCheckoutCleanUp();

            var infos = new List<CheckoutInfoEntry>();
            // Only connected connections are collected, and unlike OnDisconnecting,
            // IgnoreOnDisconnect is not checked here.
            foreach (var entry in Connections.Where(a => a.Key.Connected))
            {
                foreach (var gr in entry.Value.CheckoutGroups.Values.Where(a => a.CanStop)) infos.Add(new CheckoutInfoEntry(gr));
                foreach (var checkout in entry.Value.Checkouts.Values.Where(x => x.CanStop && string.IsNullOrEmpty(x.GroupId))) infos.Add(new CheckoutInfoEntry(checkout));
            }

            if (infos.Count == 0)
                return true;

            Logging.WriteDebug("PrepareClose - async openned checkout(s) found");
            var dlg = new CheckoutSelectionDlg();

            dlg.AddCheckouts(infos);
            bool? show_dialog;
            if (pwin != null)
                show_dialog = pwin.HostDialog(dlg);
            else if (ParentWindow != null)
                show_dialog = ParentWindow.HostDialog(dlg);
            else
            {
                dlg.ShowInTaskbar = true;
                show_dialog = dlg.ShowDialog();
            }

            Logging.WriteDebug("PrepareClose - dlg, ok:" + show_dialog + "\r\n");
            if (!show_dialog.HasValue || !(bool)show_dialog)
                return false;
            else
            {
                foreach (var info in dlg.Checkouts)
                {
                    // Every entry shown here, checked or not, is marked so that the
                    // OnDisconnecting prompt that may follow during shutdown does not list it a
                    // second time.
                    info.Checkouts[0].IgnoreOnDisconnect = true;

                    if (info.Checked)
                        info.Checkouts[0].Stop(pwin, false);
                }
            }
            
            return true;
        }

        /// <summary>
        /// Called when a new session have been started.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public static void Connection_NewSession(object sender, EventArgs args)
        {
            // Posted to the dispatcher with the original sender and arguments. Any previous
            // CheckoutConnection for the same SystemConnection is disposed before the new one is
            // added, so a second NewSession for one connection never leaves two entries.
            if (Dispatcher.InvokeRequired)
            {
                Dispatcher.BeginInvoke(new EventHandler(Connection_NewSession), new[] { sender, args });
                return;
            }

            if (!(sender is SystemConnection conn)) return;

            // Dispose comes before Remove, so the old object is released even though its key is
            // reused right after.
            if (m_conns.ContainsKey(conn))
            {
                m_conns[conn].Dispose();
                m_conns.Remove(conn);
            }
            var item = new CheckoutConnection(conn);
            m_conns.Add(conn, item);
        }

        /// <summary>
        /// Called when a Session is lost.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public static void Connection_SessionLost(object sender, SessionLostEventArgs args)
        {
            // Drops the CheckoutConnection of a connection whose session ended, on the dispatcher
            // thread.
            if (Dispatcher.InvokeRequired)
            {
                Dispatcher.BeginInvoke(new EventHandler<SessionLostEventArgs>(Connection_SessionLost), new[] { sender, args });
                return;
            }

            if (!(sender is SystemConnection conn))
                return;

            if (m_conns.ContainsKey(conn))
            {
                m_conns[conn].Dispose();
                m_conns.Remove(conn);
            }

            // Called even when no entry existed, so the checkouts root item of this connection
            // always learns that its children changed.
            conn.CheckoutsRootItem.OnStructureChanged();
        }

        /// <summary>
        /// Does the close.
        /// </summary>
        public static void DoClose()
        {
            // From another thread, the close is posted and WaitForFinish is given 1000 ms, so the
            // caller waits only a bounded time.
            if (Dispatcher.InvokeRequired)
            {
                Dispatcher.BeginInvoke(new System.Action(DoClose));
                Dispatcher.WaitForFinish(1000);
                return;
            }

            try
            {
                if (m_conns != null)
                {
                    // The loop runs over an array copy because entries are removed inside it, and
                    // removing from a Dictionary while enumerating it throws. A Dispose that
                    // throws ends the loop, and the exception is only logged.
                    foreach (var item in m_conns.ToArray())
                    {
                        item.Value?.Dispose();
                        m_conns.Remove(item.Key);
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }

        /// <summary>
        /// Called when <see cref="DMSItemNotification"/>s are send from the server.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public static void ConnectionItemNotifications(object sender, DMSItemNotificationEventArgs args)
        {
            // Entry point for server item notifications. Unlike the other handlers, it filters
            // before moving to the dispatcher, so irrelevant batches are never posted. On the
            // dispatcher the same arguments are filtered a second time.
            if (!(sender is SystemConnection conn))
                return;

            if (!m_conns.ContainsKey(conn))
                return;

            // Keeps only LOCK notifications whose "Sid" matches this connection's server user id,
            // compared case-insensitively, and whose LockType is neither SharedWrite nor
            // SharedRead. For example, a SharedRead lock by the same user is dropped here.
            var notis = args.Notifications
                .Where(a => a.Type == DMSItemNotification.NotificationType.LOCK && conn.ServerUserId.Equals(a["Sid"], StringComparison.InvariantCultureIgnoreCase) && a["LockType"] != "SharedWrite" && a["LockType"] != "SharedRead")
                .ToArray();

            if (notis.Length == 0)
                return;

            // The same handler is re-posted with the unfiltered arguments, so the filter above
            // runs again on the dispatcher thread.
            if (Dispatcher.InvokeRequired)
            {
                Dispatcher.BeginInvoke(new EventHandler<DMSItemNotificationEventArgs>(ConnectionItemNotifications), sender, args);
                return;
            }

            // get entries
            FileSystemEntry[] entries = null;
            // A failed entry lookup skips these notifications, so a lookup error is not taken as
            // "no exclusive lock".
            try
            {
                // One GetEntries request covers all distinct item ids of the batch. For example,
                // three notifications for two items cause one request with two ids.
                entries = conn.GetEntries(notis.Select(x => x.ItemId).Distinct().ToArray());
            }
            catch
            {
                return;
            }

            foreach (var noti in notis)
            {
                // Each notification is paired with its entry by id. If no entry came back, null is
                // passed on and treated like an unlocked item.
                var entry = entries?.FirstOrDefault(x => x.Id == noti.ItemId);
                ConnectionItemNotifications(conn, entry, noti);
            }
        }

        /// <summary>
        /// Handles one lock notification. Locks from another host maintain RemoteCheckouts, locks
        /// from this host stop a local checkout whose exclusive lock is gone, and an exclusive lock
        /// of this machine without a local checkout gets one rebuilt. The CheckoutConnection is
        /// locked so this cannot interleave with CreateCheckout, which locks the same object.
        /// </summary>
        private static void ConnectionItemNotifications(SystemConnection conn, FileSystemEntry li, DMSItemNotification noti)
        {
            var checkoutConnection = m_conns[conn];
            lock (checkoutConnection)
            {
                // A HostId other than this machine's MachineId, compared case-insensitively, marks
                // a lock change made elsewhere. When that branch does not return, for example for
                // a new non-exclusive lock, processing falls through to the local checks below.
                if (!Properties.Settings.Default.MachineId.Equals(noti["HostId"], StringComparison.InvariantCultureIgnoreCase))
                {
                    // An already known remote checkout is dropped once the item no longer carries
                    // an exclusive lock. Otherwise it is kept and the local checks still run.
                    if (checkoutConnection.RemoteCheckouts.Any(a => a.Id == noti.ItemId))
                    {
                        // A null entry means GetEntries returned no entry for this id, and it is
                        // treated like an unlocked item, so the remote checkout is dropped.
                        if (li == null || li.Lock == null || (li.Lock.Flags & LockFlags.AccessModeExclusive) == 0)
                        {
                            var checkout = checkoutConnection.RemoteCheckouts.First(x => x.Id == noti.ItemId);
                            checkoutConnection.RemoteCheckouts.Remove(checkout);
                            conn.CheckoutsRootItem.OnStructureChanged();
                            return;
                        }
                    }
                    else
                    {
                        // A remote checkout is added only for an exclusive lock that also has
                        // TypeLatestVersion and whose LockId is not this machine's id. For
                        // example, an exclusive lock without TypeLatestVersion is not listed.
                        if (li != null && li.Lock != null && (li.Lock.Flags & LockFlags.AccessModeExclusive) != 0
                                && (li.Lock.Flags & LockFlags.TypeLatestVersion) != 0 && !Properties.Settings.Default.MachineId.Equals(li.Lock.LockId, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // An item that is not a FileSystemEntryItem ends the handling of this
                            // notification without any change.
                            if (!(conn.GetItem(noti.ItemId) is FileSystemEntryItem entryItem))
                                return;

                            checkoutConnection.RemoteCheckouts.Add(entryItem);
                            conn.CheckoutsRootItem.OnStructureChanged();
                            return;
                        }
                    }
                }

                // A local checkout exists for the item, so only the loss of its exclusive lock
                // matters. A lock that is still exclusive leaves it untouched.
                if (checkoutConnection.Checkouts.ContainsKey(noti.ItemId))
                {
                    // checkout of this item
                    var co = checkoutConnection.Checkouts[noti.ItemId];
                    // The checkout is stopped while m_fileUpdates is held, so no upload from
                    // DoCheckoutCleanUp or CloseCheckouts can run at the same moment. Its pending
                    // entry is removed afterwards so the file is not uploaded after the lock is
                    // gone. Checkouts with IsInConfig show the warning first.
                    if (li == null || li.Lock == null || (li.Lock.Flags & LockFlags.AccessModeExclusive) == 0)
                    {
                        lock (m_fileUpdates)
                        {
                            if (co.IsInConfig)
                                Message.Warning(ParentWindow, tr._("Das von Ihnen bearbeitete Dokument \"{0}\" befindet sich außerhalb des MelveVo. Möchten Sie einen neuen Versionsstand anlegen?", Helper.DetectSpecialPath(co.LocalFile)));

                            co.Stop(ParentWindow, true);

                            if (m_fileUpdates.ContainsKey(co))
                                m_fileUpdates.Remove(co);
                        }
                    }
                }
                else
                {
                    // must this lock held by us?
                    if (li != null && li.Lock != null && (li.Lock.Flags & LockFlags.AccessModeExclusive) != 0
                                    && (li.Lock.Flags & LockFlags.TypeLatestVersion) != 0 && Properties.Settings.Default.MachineId.Equals(li.Lock.LockId, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Reached when this machine holds an exclusive latest-version lock on the
                        // item but no Checkout is known for it, so one is rebuilt from the server
                        // state.
                        if (!(conn.GetItem(noti.ItemId) is FileSystemEntryItem entryItem))
                            return;

                        // The group must exist before its member is created. The constructor
                        // result is discarded, so CheckoutGroup and Checkout evidently register
                        // themselves with checkoutConnection.
                        if (!string.IsNullOrEmpty(li.Lock.LockGroup) && !checkoutConnection.CheckoutGroups.ContainsKey(li.Lock.LockGroup))
                            new CheckoutGroup(checkoutConnection, li.Lock.LockGroup);

                        // create checkout
                        new Checkout(checkoutConnection, li.Id, entryItem);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Wait few seconds to try to lock file access again.
        /// </summary>
        /// <param name="status">Status reporter whose cancel flag ends the wait.</param>
        /// <returns></returns>
        private static bool WaitSomeSec(IProgressStatus status)
        {
            // Polls the m_fileUpdates monitor in 100 ms attempts until it is free or status.Cancel
            // is set. The monitor is released again at once, so true only means the lock was free
            // a moment ago; CloseCheckouts then tries to take it for itself.
            do
            {

                if (Monitor.TryEnter(m_fileUpdates, 100))
                    try
                    {
                        return true;
                    }
                    finally
                    {
                        Monitor.Exit(m_fileUpdates);
                    }
            } while (!status.Cancel);

            return false;
        }

        /// <summary>
        /// Closes the given checkouts. The flow is: take m_fileUpdates, flush uploads, widen the
        /// list to whole groups, sort the checkouts into stop, waiting and fails, ask the user
        /// about each failure and each file still in use, then stop single checkouts, stop groups
        /// and create versions. The lock is held for the whole run, so the timer cannot upload a
        /// file that is being closed.
        /// </summary>
        public static void CloseCheckouts(IParentWindow pwin, Checkout[] closecheckouts)
        {
            // While an upload holds the lock, a progress job waits for it. If the job reports
            // false, meaning the user cancelled, the method returns without closing anything.
            while (!Monitor.TryEnter(m_fileUpdates, 100))
            {
                if (!ProgressWrapper.RunJob(pwin, tr._("Versuche Zugriff auf die Datei zu erhalten..."), prog => WaitSomeSec(prog.Progress)))
                    return;
            }

            try
            {
                // Runs with the lock held, so pending changes are uploaded before closing decides
                // anything.
                DoCheckoutCleanUp();

                var stop = new List<Checkout>();             // checkouts to stop after document-close and info update
                var waiting = new List<Checkout>();          // checkouts still waiting for the file to be released
                var fails = new Dictionary<Checkout, Exception>();

                // stop all checkouts from this group too
                var gettodo = new HashSet<Checkout>();
                // A checkout with a GroupId pulls in every checkout of its CheckoutConnection with
                // that GroupId, and the HashSet removes duplicates. For example, passing A and B
                // of group G plus C without a group yields A, B, every other member of G, and C.
                foreach (var checkout in closecheckouts)
                    if (!string.IsNullOrEmpty(checkout.GroupId))
                        foreach (var groupCheckout in checkout.Parent.Checkouts.Values.Where(a => a.GroupId == checkout.GroupId)) gettodo.Add(groupCheckout);
                    else gettodo.Add(checkout);

                // get todo list
                foreach (var checkout in gettodo)
                {
                    // check file before removing
                    if (checkout.WaitsForFileRelease)
                    {
                        // The file is still held by another program, so no upload is tried and the
                        // user is asked in the waiting loop below.
                        waiting.Add(checkout);
                    }
                    else if (m_fileUpdates.ContainsKey(checkout))
                    {
                        // A pending entry is uploaded at once with cancel disabled. Because
                        // waitForLock is true, UpdateFile rethrows errors instead of showing them.
                        // A failure goes to fails, and the checkout is not stopped. The entry
                        // leaves m_fileUpdates in both cases, so the timer does not retry it.
                        try
                        {
                            ProgressWrapper.RunJob(pwin, tr._("Daten werden an den Server gesendet..."), prog => UpdateFile(prog, prog.Progress, checkout.Parent.Connection, checkout.Id, m_fileUpdates[checkout], true), ProgressWindow.Options.DisableCancel);
                        }
                        catch (Exception ex)
                        {
                            fails[checkout] = ex;
                            continue;
                        }
                        finally
                        {
                            m_fileUpdates.Remove(checkout);
                        }
                        stop.Add(checkout);
                    }
                    else if (checkout.HasChanges)
                    {
                        // Changes without a pending entry: the file is opened read-only with read
                        // sharing so no one can write during the upload. An open failure, for
                        // example while another program holds the file, also ends up in fails.
                        try
                        {
                            var fstream = new FileStream(checkout.LocalFile, FileMode.Open, FileAccess.Read, FileShare.Read);
                            ProgressWrapper.RunJob(pwin, tr._("Daten werden an den Server gesendet..."), prog => UpdateFile(prog, prog.Progress, checkout.Parent.Connection, checkout.Id, fstream, true), ProgressWindow.Options.DisableCancel);
                        }
                        catch (Exception ex)
                        {
                            // A ContainerException is replaced by its inner exception, so the
                            // dialog shows the underlying message.
                            if (ex is ContainerException)
                                ex = ex.InnerException;
                            fails[checkout] = ex;
                            continue;
                        }
                        stop.Add(checkout);
                    }
                    else
                        stop.Add(checkout);
                }

                // ask the user how to handle failed uploads
                bool groupWarnings = false;
                // Asks about one failed checkout per dialog. Ignore puts it on the stop list, and
                // with the check box also every remaining failure. OK leaves it open, drops the
                // other entries of its group everywhere, and with the check box discards all
                // remaining failures and their groups from stop. Any other result returns at once,
                // and then nothing is stopped, not even checkouts that uploaded fine.
                while (fails.Count > 0)
                {
                    var curr = fails.First();
                    var checkout = curr.Key;
                    var ex = curr.Value;
                    // Recomputed for each dialog, so the group wording and the group removal
                    // follow the checkout that is currently shown.
                    groupWarnings = !string.IsNullOrEmpty(checkout.GroupId);
                    fails.Remove(checkout);

                    var result = SimpleTaskResult.Cancel;
                    var applyToAll = false;

                    // The dialog is built in a delegate so it can run on the window's thread
                    // through Invoke. It writes result and applyToAll back into the captured
                    // variables. The check box is shown only when more failures remain, and its
                    // text counts them.
                    Action<IParentWindow> showDialog = owner =>
                    {
                        var task = new SimpleTaskDialogModel(tr._("Fehler aufgetreten"));
                        task.CheckBoxChecked = false;

                        string text = string.Empty;
                        if (ex is DMSException && ((DMSException)ex).Type == RequestResultType.LOCK_MISSING)
                            text = tr._("Ihre Kopie ist fehlerhaft und wird automatisch beendet. {0} wurde schon auf dem Server geschlossen oder entsperrt.", checkout.Item.Name);
                        else
                            text = tr._("Ihre Kopie ist fehlerhaft und wird automatisch beendet. {0} kann derzeit nicht geschlossen sondern nur entsperrt werden: {1}", checkout.Item.Name, ex.Message);

                        task.AddControl(new SimpleTaskLabel()
                        {
                            Text = text,
                            Description = tr._("Öffnen Sie das Dokument, falls Sie es nachträglich zum MelveVo hinzufügen möchten.")
                        });
                        task.AddControl(new SimpleTaskInfoButton()
                        {
                            Text = groupWarnings ? tr._("Alle entsperren?") : tr._("Entsperren?"),
                            Description = tr._("Entsperren Sie die Datei, um die Daten an den Server zu schicken; eine neue Datei wird im MelveVo angelegt. Entsperren Sie keine Checkouts, wenn das Dokument noch bearbeitet wird."),
                            Infos = CheckoutManager.GenCheckoutHtml(checkout),
                            Result = SimpleTaskResult.OK
                        });
                        task.AddControl(new SimpleTaskButton()
                        {
                            Text = tr._("Dokument zum MelveVo hinzufügen"),
                            Description = tr._("Der Checkout wird beendet um das Dokument im MelveVo hinzuzufügen. Die Datei wird dabei nicht automatisch entsperrt. Sie ist also weiterhin auf dem Server oder in einem anderen Büroprogramm nicht veränderbar."),
                            Result = SimpleTaskResult.Ignore
                        });
                        if (fails.Count > 0)
                        {
                            task.CheckBoxText = tr.P_("Auf alle {0} anwenden", "{0} weitere Bearbeiten-Sitzungen auch", fails.Count, fails.Count);
                            task.CheckBoxVisible = true;
                        }
                        else
                            task.CheckBoxVisible = false;

                        var dlg = new SimpleTaskDialog { DataContext = task };
                        if (owner == null)
                        {
                            dlg.ShowInTaskbar = true;
                            dlg.ShowDialog();
                        }
                        else
                            owner.HostDialog(dlg);

                        result = task.Result;
                        applyToAll = task.CheckBoxChecked;
                    };

                    // When pwin needs Invoke, the dialog is hosted by pwin on its own thread.
                    // Otherwise it is shown without an owner, even if pwin is set; the waiting
                    // loop below passes pwin instead.
                    if (pwin?.InvokeRequired ?? false)
                        pwin.Invoke(() => showDialog(pwin));
                    else
                        showDialog(null);

                    if (result == SimpleTaskResult.Ignore)
                    {
                        stop.Add(checkout);

                        // apply to all checkout sessions?
                        if (!applyToAll)
                            continue;

                        stop.AddRange(fails.Keys);
                        fails.Clear();
                        break;
                    }
                    else
                    if (result == SimpleTaskResult.OK)
                    {
                        // For a group, its other failures, waiting entries and stop entries are
                        // dropped, so no member of that group is stopped. For example, if member A
                        // of group G fails and the user picks OK, the member B that uploaded fine
                        // stays open too.
                        if (groupWarnings)
                        {
                            foreach (var tmp in fails.Keys.Where(a => a.GroupId == checkout.GroupId).ToArray())
                                fails.Remove(tmp);

                            waiting.RemoveAll(a => a.GroupId == checkout.GroupId);
                            stop.RemoveAll(a => a.GroupId == checkout.GroupId);
                        }

                        if (!applyToAll)
                            continue;

                        foreach (var checkout2 in fails.Keys.Where(x => !string.IsNullOrEmpty(x.GroupId)))
                            stop.RemoveAll(a => a.GroupId == checkout2.GroupId);

                        fails.Clear();
                        break;
                    }

                    // Reached for any result other than Ignore or OK, such as closing the dialog.
                    // The finally block still releases m_fileUpdates.
                    return;
                }

                // ask the user how to handle checkouts whose file is still in use
                while (waiting.Count > 0)
                {
                    var checkout = waiting[0];
                    groupWarnings = !string.IsNullOrEmpty(checkout.GroupId);
                    waiting.RemoveAt(0);

                    var result = SimpleTaskResult.Cancel;
                    var applyToAll = false;

                    Action<IParentWindow> showDialog = owner =>
                    {
                        var task = new SimpleTaskDialogModel(tr._("Fehler aufgetreten"));
                        task.CheckBoxChecked = false;

                        task.AddControl(new SimpleTaskLabel()
                        {
                            Text = tr._("Die Datei \"{0}\" wird noch von einem anderen Programm verwendet.", checkout.Item.Name),
                            Description = tr._("Öffnen Sie das Dokument, falls Sie es nachträglich zum MelveVo hinzufügen möchten.")
                        });
                        task.AddControl(new SimpleTaskInfoButton()
                        {
                            Text = groupWarnings ? tr._("Alle entsperren?") : tr._("Entsperren?"),
                            Description = tr._("Entsperren Sie die Datei, um die Daten an den Server zu schicken; eine neue Datei wird im MelveVo angelegt. Entsperren Sie keine Checkouts, wenn das Dokument noch bearbeitet wird."),
                            Infos = CheckoutManager.GenCheckoutHtml(checkout),
                            Result = SimpleTaskResult.OK
                        });
                        task.AddControl(new SimpleTaskButton()
                        {
                            Text = tr._("Dokument zum MelveVo hinzufügen"),
                            Description = tr._("Der Checkout wird beendet um das Dokument im MelveVo hinzuzufügen. Die Datei wird dabei nicht automatisch entsperrt. Sie ist also weiterhin auf dem Server oder in einem anderen Büroprogramm nicht veränderbar."),
                            Result = SimpleTaskResult.Ignore
                        });
                        if (waiting.Count > 0)
                        {
                            task.CheckBoxText = tr.P_("Auf alle {0} anwenden", "{0} weitere Bearbeiten-Sitzungen auch", waiting.Count, waiting.Count);
                            task.CheckBoxVisible = true;
                        }
                        else
                            task.CheckBoxVisible = false;

                        var dlg = new SimpleTaskDialog { DataContext = task };
                        if (owner == null)
                        {
                            dlg.ShowInTaskbar = true;
                            dlg.ShowDialog();
                        }
                        else
                            owner.HostDialog(dlg);

                        result = task.Result;
                        applyToAll = task.CheckBoxChecked;
                    };

                    // Here pwin is passed as owner in both branches, so a pwin that needs no
                    // Invoke hosts the dialog directly.
                    if (pwin?.InvokeRequired ?? false)
                        pwin.Invoke(() => showDialog(pwin));
                    else
                        showDialog(pwin);

                    // Ignore stops the checkout despite the open file. With the check box, every
                    // remaining waiting checkout joins the stop list too.
                    if (result == SimpleTaskResult.Ignore)
                    {
                        stop.Add(checkout);

                        if (!applyToAll)
                            continue;

                        stop.AddRange(waiting);
                        waiting.Clear();
                        break;
                    }
                    else
                    if (result == SimpleTaskResult.OK)
                    {
                        // OK keeps the checkout open. For a group, its other waiting and stop
                        // entries are dropped as well, so the group stays complete.
                        if (groupWarnings)
                        {
                            waiting.RemoveAll(a => a.GroupId == checkout.GroupId);
                            stop.RemoveAll(a => a.GroupId == checkout.GroupId);
                        }

                        if (!applyToAll)
                            continue;

                        foreach (var checkout2 in waiting.Where(x => !string.IsNullOrEmpty(x.GroupId)))
                            stop.RemoveAll(a => a.GroupId == checkout2.GroupId);

                        waiting.Clear();
                        break;
                    }

                    return;
                }

                // items that need a new version after closing
                var versionItems = stop.Where(a =>
                        a.Item != null &&
                        (a.Item as FileItem)?.OnLastVersion == false &&
                        (a.Item as FileItem)?.State != FileState.Created &&
                        ((a.Item.Parent as IActionItem)?.CreateVersionCheckin ?? false) // only if HandleVersions in context menu is triggered and a version was requested.
                    ).Select(a => a.Item).ToArray();

                // if we are in group, close the whole group
                var groups = new HashSet<CheckoutGroup>(stop.Where(a => !string.IsNullOrEmpty(a.GroupId)).Select(a => a.Parent.CheckoutGroups[a.GroupId]));

                // remove group members from stop list
                stop.RemoveAll(a => !string.IsNullOrEmpty(a.GroupId));

                // now close everything
                foreach (var x in stop)
                    x.Stop(pwin);

                // Groups are stopped after the single checkouts, each once through its
                // CheckoutGroup. The set of groups and the version candidates were taken from stop
                // before group members were removed from it, so members still count for both.
                foreach (var group in groups)
                    group.Stop(pwin);

                // Versions are created only after all stops, in one job for every collected item.
                CreateCheckinVersions(pwin, versionItems);
            }
            finally
            {
                Monitor.Exit(m_fileUpdates);
            }
        }

        /// <summary>
        /// Creates new versions of the given items after their checkouts were closed.
        /// </summary>
        /// <param name="pwin"></param>
        /// <param name="items"></param>
        private static void CreateCheckinVersions(IParentWindow pwin, IEnumerable<BaseItem> items)
        {
            // An empty list does nothing. The job passes the first item's parent as the container
            // for all ids, with CreateVersion and VersionWithoutDialog set.
            if (items.Any())
            {
                Action<IProgressParentWindow> job = prog =>
                {
                    BgJobs.UploadFlags flags = BgJobs.UploadFlags.CreateVersion | BgJobs.UploadFlags.VersionWithoutDialog;
                    BgJobs.DoVersionArchiveOCR(prog, items.First().Parent, items.Select(a => a.Id).ToArray(), flags, null);
                };

                // When pwin needs Invoke, the job is started asynchronously on its thread, and
                // this method returns before the versions exist.
                if (pwin?.InvokeRequired ?? false)
                {
                    pwin.InvokeAsync(() => ProgressWrapper.RunJob(pwin, tr._("Benachrichtigungen..."), job, ProgressWindow.Options.DisableCancel));
                    return;
                }

                ProgressWrapper.RunJob(pwin, tr._("Benachrichtigungen..."), job, ProgressWindow.Options.DisableCancel);
            }
        }

        /// <summary>
        /// Reports a changed checkout file. The checkout is registered with a null stream under the
        /// lock.
        /// </summary>
        public static void CheckoutUpdated(Checkout c, ref FileStream fStream)
        {
            lock (m_fileUpdates)
            {
                if (!m_fileUpdates.ContainsKey(c))
                    m_fileUpdates.Add(c, null);
            }

            // While the application is inactive or background jobs run, only the timer is armed.
            // The caller keeps its stream, because fStream is left unchanged.
            if (!Helper.ApplicationIsActivated() || ProgressWrapper.HasRunningBackgroundJobs)
            {
                m_tmrFileUpdate.Enabled = true;
                return;
            }

            // Otherwise the caller's stream is taken over and the caller's variable is set to
            // null, so the caller does not close a stream that the upload still needs.
            m_fileUpdates[c] = fStream;
            fStream = null;
            DoFileUpdate();
        }

        /// <summary>
        /// Queued to the thread pool, and DoFileUpdate then re-posts itself onto the dispatcher, so
        /// the activation handler returns at once.
        /// </summary>
        public static void OnMainWndActivated()
        {
            ThreadPool.QueueUserWorkItem(_ => DoFileUpdate());
        }

        /// <summary>
        /// Timer and activation path for pending uploads, always executed on the dispatcher thread.
        /// </summary>
        private static void DoFileUpdate()
        {
            if (Dispatcher.InvokeRequired)
            {
                Dispatcher.BeginInvoke(new System.Action(DoFileUpdate));
                return;
            }

            var lockTaken = false;
            try
            {
                Monitor.Enter(m_fileUpdates, ref lockTaken);
                // Nothing pending means no upload and no new timer tick. Monitor.Enter with the
                // ref flag lets finally release the monitor only if it was really taken.
                if (m_fileUpdates.Count == 0)
                    return;
            }
            finally
            {
                if (lockTaken) Monitor.Exit(m_fileUpdates);
            }

            // Inactive or busy: the upload is retried 2 s later.
            if (!Helper.ApplicationIsActivated() || ProgressWrapper.HasRunningBackgroundJobs)
            {
                m_tmrFileUpdate.Enabled = true;
                return;
            }


            // The cleanup runs under the lock. Entries still left afterwards, typically files that
            // could not be opened because another program holds them, arm the timer for another
            // try.
            lockTaken = false;
            try
            {
                Monitor.Enter(m_fileUpdates, ref lockTaken);
                DoCheckoutCleanUp();
                if (m_fileUpdates.Count > 0)
                    m_tmrFileUpdate.Enabled = true;
            }
            finally
            {
                if (lockTaken) Monitor.Exit(m_fileUpdates);
            }
        }

        /// <summary>
        /// Uploads pending files in four passes. It opens missing streams, sorts out unchanged
        /// files, uploads the changed ones in one progress job, and finally closes every stream
        /// still held.
        /// </summary>
        private static void DoCheckoutCleanUp()
        {
            // check for wanted stops first
            var checkouts = new List<Checkout>(m_fileUpdates.Keys);

            // test for file system access first
            foreach (var co in checkouts)
            {
                // An entry without a stream gets a read-only one. If the file cannot be opened,
                // the entry keeps null and is retried on a later call.
                FileStream stream = m_fileUpdates[co];
                if (stream == null)
                {
                    try
                    {
                        stream = new FileStream(co.LocalFile, FileMode.Open, FileAccess.Read, FileShare.Read);
                    }
                    catch
                    {
                        continue;
                    }
                }
                m_fileUpdates[co] = stream;
            }

            var upinfos = new List<UpInfo>();
            var uptotal = 0d;
            // Only entries that have a stream are examined. Each one leaves the dictionary either
            // as unchanged or as an upload.
            foreach (var co in checkouts)
            {
                if (m_fileUpdates[co] != null)
                {
                    FileInfo finfo;
                    try
                    {
                        // Item information is refreshed first: a FileItem fetches its info when it
                        // has none, and other items are fetched with GetFile. Any exception skips
                        // the entry, which keeps its stream until the closing pass.
                        if (co.Item is FileItem fitem)
                        {
                            if (!fitem.HasInfo)
                                fitem.UpdateInfo();

                            // The property is read only to run its getter, and the value is
                            // discarded.
                            var _ = fitem.DataInfo;
                        }
                        else
                            co.Parent.Connection.GetFile(co.Id);

                        finfo = new FileInfo(co.LocalFile);
                    }
                    catch
                    {
                        continue;
                    }

                    // A write time equal to LastUpdate means the file was already uploaded as it
                    // is, so the stream is closed and the entry dropped without upload.
                    if (finfo.LastWriteTime == co.LastUpdate)
                    {
                        m_fileUpdates[co].Close();
                        m_fileUpdates.Remove(co);
                    }
                    else
                    {
                        // Changed files keep their open stream inside UpInfo and leave the
                        // dictionary, so the final pass does not close that stream.
                        upinfos.Add(new UpInfo { co = co, stream = m_fileUpdates[co], finfo = finfo });
                        uptotal += finfo.Length;
                        m_fileUpdates.Remove(co);
                    }
                }
            }

            // Each file gets a progress range in proportion to its size. For example, with sizes
            // 300 and 100 bytes (uptotal 400), the first upload covers 0 to 75 percent and the
            // second 75 to 100.
            Action<IProgressParentWindow> upload = new Action<IProgressParentWindow>(delegate (IProgressParentWindow pwin)
            {
                double length0 = 0d;
                foreach (var info in upinfos)
                {
                    // start is the share of bytes already uploaded, and end adds this file's
                    // share.
                    double start = length0 / uptotal;
                    double end = start + info.finfo.Length / uptotal;
                    length0 += info.finfo.Length;

                    using (var prog2 = pwin.Progress.GetProgressRange(start * 100d, end * 100d, tr._("{0} wird hochgeladen...", info.co.Item.Name)))
                        UpdateFile(pwin, prog2, info.co.Parent.Connection, info.co.Id, info.stream, false);
                }
            });

            // The upload job is only started when at least one file changed.
            if (upinfos.Count > 0)
            {
                // On another thread the job is started through InvokeAsync, so this method returns
                // before the upload finishes.
                var window = Singleton<WindowManager, WindowManager>.Instance.GetAppWindow();

                if (window != null && window.InvokeRequired)
                    window.InvokeAsync(() => ProgressWrapper.RunJob(window, tr._("Daten werden an den Server gesendet..."), upload, ProgressWindow.Options.DisableCancel));
                else
                    ProgressWrapper.RunJob(window, tr._("Daten werden an den Server gesendet..."), upload, ProgressWindow.Options.DisableCancel);
            }

            // Entries that are still pending, for example after a failed info refresh, have their
            // stream closed and reset to null, so the file is not held open between retries.
            foreach (var co in checkouts)
            {
                if (m_fileUpdates.ContainsKey(co) && m_fileUpdates[co] != null)
                {
                    m_fileUpdates[co].Close();
                    m_fileUpdates[co] = null;
                }
            }
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so callers see and affect the same entries.
        /// </summary>
        public static Dictionary<SystemConnection, CheckoutConnection> Connections
        {
            get { return m_conns; }
        }

        public static ThreadDispatcher Dispatcher
        {
            get { return m_dispatcher; }
        }

        public static List<string> TempFiles
        {
            get { return m_tmp_files; }
        }

        /// <summary>
        /// Resolves the checkout folder. It tries the configured CheckoutPath first, then a "DMS"
        /// folder under Personal, and as a last resort the temp path. A result is cached only after
        /// its directory exists or was created, and the temp path is never cached, so the next call
        /// tries again. For example, the setting "D:\Work" becomes "D:\Work\".
        /// </summary>
        public static string CheckoutPath
        {
            get
            {
                if (string.IsNullOrEmpty(m_checkoutPath))
                {
                    string checkout_path = null;
                    if (!string.IsNullOrEmpty(Properties.Settings.Default.CheckoutPath))
                    {
                        try
                        {
                            checkout_path = Properties.Settings.Default.CheckoutPath;
                            if (!Directory.Exists(checkout_path))
                                Directory.CreateDirectory(checkout_path);
                            // The path is not empty here, so its last character can be read
                            // safely; a separator is appended when it is missing.
                            if (checkout_path[checkout_path.Length - 1] != Path.DirectorySeparatorChar)
                                checkout_path += Path.DirectorySeparatorChar;
                            m_checkoutPath = checkout_path;
                        }
                        catch { }
                    }
                }
                // Fallback when there is no setting or its directory could not be created. For
                // example, "C:\Users\x\Documents" becomes "C:\Users\x\Documents\DMS\".
                if (string.IsNullOrEmpty(m_checkoutPath))
                {
                    // construct path
                    var path = string.Empty;
                    path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    if (string.IsNullOrEmpty(path))
                        return Path.GetTempPath(); // give up.
                    if (path[path.Length - 1] != Path.DirectorySeparatorChar)
                        path = path + Path.DirectorySeparatorChar;
                    path = path + @"DMS" + Path.DirectorySeparatorChar;
                    try
                    {
                        if (!Directory.Exists(path))
                            Directory.CreateDirectory(path);
                        m_checkoutPath = path;
                    }
                    catch { }
                }
                // The temp path is returned without being cached.
                if (string.IsNullOrEmpty(m_checkoutPath))
                    return Path.GetTempPath(); // give up.
                return m_checkoutPath;
            }
            // Overrides the resolved folder. Setting null or empty makes the next get resolve it
            // again.
            set
            {
                m_checkoutPath = value;
            }
        }

        /// <summary>
        /// Manually uploads the local file of the item's checkout. Items without a checkout are
        /// ignored.
        /// </summary>
        public static void UpdateCheckout(IParentWindow pwin, BaseItem item)
        {
            var civ = FindCheckout(item);
            if (civ == null)
                return;

            FileStream read_only = null;
            try
            {
                // The read-only stream keeps other writers out while the upload runs. If the file
                // cannot be opened, error 66 is shown and nothing is uploaded.
                read_only = new FileStream(civ.LocalFile, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch (Exception ex)
            {
                Message.Error(pwin, 66, ex, null, tr._("Es ist ein Fehler beim Zugriff auf das Dokument \"{0}\" aufgetreten: Dokument ist noch geöffnet? Versuchen Sie das Dokument erneut zu speichern.", civ.Item.Name));
                return;
            }
            // Runs as a background job. Because waitForLock is false, UpdateFile reports its own
            // errors.
            ProgressWrapper.RunBackgroundJob(pwin.GetProgress(), pwin, prog => UpdateFile(prog, prog.Progress, civ.Parent.Connection, civ.Id, read_only, false));
        }

        /// <summary>
        /// Uploads the checkout's local file. It does so by path through conn.UpdateFile; the
        /// stream only keeps the file open. The stream is closed on every path except the rethrow.
        /// </summary>
        private static void UpdateFile(IParentWindow pwin, IProgressStatus prog, SystemConnection conn, string id, FileStream updateStream, bool waitForLock)
        {
            Logging.WriteDebug("UpdateFile begin:" + id);
            var co = FindCheckout(conn, id);
            if (co == null)
            {
                Message.ErrorBox(pwin, tr._("Im MelveVo konnte das Dokument \"{0}\" nicht gefunden werden. Bitte erstellen Sie ein neuen Eintrag im MelveVo, falls Sie ihre Arbeit noch aufheben möchten.", id));
                updateStream.Close();
                return;
            }
            try
            {
                // The server lock is held only for the overwrite and the refresh of the parent's
                // cache.
                using (conn.AcquireLock(co.Id, false))
                {
                    conn.UpdateFile(prog, co.Id, co.LocalFile, FileSystemEditOptions.Overwrite);
                    conn.UpdateCache(co.ParentId);
                }
            }
            catch (Exception ex)
            {
                // With waitForLock, errors go back to the caller, and CloseCheckouts records them
                // in fails. The stream is not closed on this path.
                if (waitForLock)
                    throw;

                // A LOCK_MISSING error is not shown; all other errors are shown with code 67.
                if (!(ex is DMSException) || ((DMSException)ex).Type != RequestResultType.LOCK_MISSING)
                    Message.Error(pwin, 67, ex, null, tr._("Leider ist es nicht möglich, die Daten für \"{0}\" an den Server zu senden: {1}", co.Item.Name, ex.Unwrap().Message));

                updateStream.Close();
                return;
            }

            // LastUpdate takes the file's write time, so DoCheckoutCleanUp treats the unchanged
            // file as uploaded.
            co.LastUpdate = File.GetLastWriteTime(co.LocalFile);
            updateStream?.Close();

            // StopAfterUpdate is set by DocumentClosed when the document was closed while its
            // upload was pending.
            if (co.StopAfterUpdate)
                co.Stop(pwin);

            prog.Status(100, tr._("Upload abgeschlossen."));
        }
        /// <summary>
        /// Bundles a checkout, its open stream and its FileInfo. The file length serves as the
        /// progress weight.
        /// </summary>
        struct UpInfo { public Checkout co; public FileStream stream; public FileInfo finfo; }

        /// <summary>
        /// A link item is looked up under its SourceId, so a link and the item it points to share
        /// one checkout.
        /// </summary>
        public static Checkout FindCheckout(BaseItem item)
        {
            if (item is ILinkItem)
                return FindCheckout(item.Connection, ((ILinkItem)item).SourceId);

            return FindCheckout(item.Connection, item.Id);
        }

        /// <summary>
        /// Returns null for an empty id or for a connection without a CheckoutConnection.
        /// </summary>
        public static Checkout FindCheckout(SystemConnection conn, string id)
        {
            if (string.IsNullOrEmpty(id))
                return null;

            CheckoutConnection checkoutConnection;
            if (m_conns.ContainsKey(conn))
                checkoutConnection = m_conns[conn];
            else return null;

            if (checkoutConnection.Checkouts.ContainsKey(id))
                return checkoutConnection.Checkouts[id];
            return null;
        }

        /// <summary>
        /// Creates a checkout at the given local path without opening it. Versions, items that
        /// cannot be opened, non-file items and items that are already checked out are skipped.
        /// With OpenCreateOptions.None the user is then told where the file was placed.
        /// </summary>
        public static void CreateItemCheckout(IParentWindow pwin, BaseItem item, string localFile)
        {
            var ailitem = item as IActionItem;
            string path = localFile;

            var fileitem = FileLinkItem.AsFileItem(item);

            if (fileitem == null || ailitem == null || ailitem.IsVersion)
                return;

            if (!ailitem.CanOpen)
                return;

            if (FindCheckout(fileitem) != null)
                return;

            ProgressWrapper.RunBackgroundJob(pwin.GetProgress(), pwin, prog => CreateAndOpenCheckout(prog, fileitem, OpenCreateOptions.None, path, false));
        }

        public static void EditItem(IParentWindow pwin, BaseItem item, bool openAs)
        {
            EditItems(pwin, new BaseItem[] { item }, openAs);
        }

        /// <summary>
        /// Opens items for editing. Link items are resolved, the user may be asked about .doc and
        /// .xls files, existing checkouts are reopened or repaired, and new checkouts are created
        /// in background jobs.
        /// </summary>
        public static void EditItems(IParentWindow pwin, IEnumerable<BaseItem> items, bool openAs = false)
        {
            // Link items are replaced by their file items, so the rest of the method works on the
            // items themselves.
            List<BaseItem> allItems = items.Select(a => FileLinkItem.IsFileItem(a) ? FileLinkItem.AsFileItem(a) : a).ToList();
            try
            {
                // Cast is lazy: an item that is not an IActionItem throws InvalidCastException
                // only when Any or Count enumerates the sequence, and the catch below ends the
                // method. Versions or items that cannot be opened also end it.
                IEnumerable<IActionItem> actionItems = allItems.Cast<IActionItem>();
                if (actionItems == null ||
                    !actionItems.Any() ||
                    actionItems.Count() < allItems.Count() ||
                    actionItems.Any(a => a.IsVersion || !a.CanOpen)
                    )
                    return;
            }
            catch (InvalidCastException)
            {
                return; // not all selected items are file items
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                return;
            }

            // make prompt for office documents
            IEnumerable<BaseItem> officeitems = allItems.Where(a =>
                {
                    var item_ext = Path.GetExtension(a.Name);
                    return string.Equals(item_ext, ".doc", StringComparison.InvariantCultureIgnoreCase)
                        || string.Equals(item_ext, ".xls", StringComparison.InvariantCultureIgnoreCase);
                });

            // officeitems is re-evaluated against allItems on each use, so its count is taken once
            // here. Exactly one file gets a yes/no question, where No removes it. Zero or several
            // files take the else branch, whose loop simply does nothing for zero.
            int offItemsCount = officeitems.Count();
            if (offItemsCount == 1)
            {
                if (Message.Question(pwin, tr._("{0} gleich als Bearbeitbare Datei öffnen?", officeitems.First().Name)) == MessageBoxResult.No)
                    allItems.Remove(officeitems.First());
            }
            else
            {
                // Once the check box was ticked, applyall holds the choice and the remaining files
                // are decided without another dialog.
                SimpleTaskResult? applyall = null;
                SimpleTaskResult popuptask = SimpleTaskResult.None;
                // Yes keeps the file, Ignore removes it, and Cancel ends EditItems without opening
                // anything. For example, with three .doc files, picking Ignore with the check box
                // ticked on the first dialog removes all three.
                Action<IParentWindow, BaseItem> askOffice = (IParentWindow pwin2, BaseItem itm) =>
                {
                    var task = new SimpleTaskDialogModel(tr._("Offene Bearbeiten-Sitzung"));
                    task.AddControl(new SimpleTaskLabel()
                    {
                        Text = tr._("{0} gleich als Bearbeitbare Datei öffnen?", itm.Name)
                    });
                    task.AddControl(new SimpleTaskInfoButton()
                    {
                        Text = tr._("Als Datei bearbeiten"),
                        Infos = Helper.GenButtonInfos(itm, null),
                        Result = SimpleTaskResult.Yes
                    });
                    task.AddControl(new SimpleTaskInfoButton()
                    {
                        Text = tr._("Aus MelveVo kopieren..."),
                        Result = SimpleTaskResult.Ignore
                    });
                    task.AddControl(new SimpleTaskInfoButton()
                    {
                        Text = tr._("Anzeigen"),
                        Result = SimpleTaskResult.Cancel
                    });
                    task.CheckBoxText = tr.P_("für alle offiziellen Dateiformate diese Angaben übernehmen", "für alle {0} Dateien diese Angaben übernehmen", offItemsCount, offItemsCount);
                    task.CheckBoxVisible = true;

                    var dlg = new SimpleTaskDialog { DataContext = task };
                    if (pwin2 == null)
                    {
                        dlg.ShowInTaskbar = true;
                        dlg.ShowDialog();
                    }
                    else
                        pwin2.HostDialog(dlg);

                    // The check box text counts all office files, including those already
                    // answered.
                    if (task.CheckBoxChecked)
                        applyall = task.Result;

                    popuptask = task.Result;
                };

                foreach (var item in officeitems.ToList())
                {
                    if (!applyall.HasValue)
                    {
                        if (pwin?.InvokeRequired ?? false)
                            pwin.Invoke(() => { askOffice(pwin, item); });
                        else
                            askOffice(null, item);
                    }

                    // When no dialog was shown for this item, the stored applyall result decides
                    // it.
                    var result = applyall ?? popuptask;
                    if (result == SimpleTaskResult.Cancel)
                        return;

                    if (result == SimpleTaskResult.Ignore)
                        allItems.Remove(item);
                }
            }

            if (allItems.Count() == 0)
                return;

            // Existing checkouts are found per item, and OfType drops the nulls of items without
            // one.
            var checkouts = allItems.Select(FindCheckout).OfType<Checkout>().ToList();
            var failed = new List<Checkout>();
            var whetherToStop = new List<Checkout>();

            for (int i = 0; i < checkouts.Count(); i++)
            {
                var checkout = checkouts[i];

                // A checkout without a local file counts as failed. It is reported and stopped
                // after the loop.
                if (string.IsNullOrEmpty(checkout.LocalFile))
                {
                    failed.Add(checkout);
                    whetherToStop.Add(checkout);
                }
                else
                {
                    // A missing local file opens a dialog. OK marks the checkout for stopping, and
                    // Ignore leaves it as it is.
                    if (!File.Exists(checkout.LocalFile))
                    {
                        var sessionResult = SimpleTaskResult.Cancel;

                        Action<IParentWindow> askMissingFile = (owner =>
                        {
                            var sessionTask = new SimpleTaskDialogModel(tr._("Bearbeiten-Sitzung"))
                            {
                                CheckBoxVisible = false
                            };

                            sessionTask.AddControl(new SimpleTaskLabel
                            {
                                Text = tr._("Bearbeiten-Sitzung ist fehlerhaft."),
                                Description = tr._("Die zu Grunde liegende Datei fehlt. Eine Sicherung ist auf dem Server oder im Cache vorhanden.")
                            });

                            sessionTask.AddControl(new SimpleTaskInfoButton
                            {
                                Text = tr._("Aktion beenden"),
                                Description = tr._("Parallele, nicht freigegebene Änderungen bestehen an der Datei {0}. Beenden Sie diese Aktion."),
                                Infos = GenCheckoutHtml(checkout),
                                Result = SimpleTaskResult.OK
                            });

                            sessionTask.AddControl(new SimpleTaskButton
                            {
                                Text = tr._("Dokument aus MelveVo kopieren..."),
                                Description = tr._("Parallele, nicht freigegebene Änderungen bestehen an der Datei {0}."),
                                Result = SimpleTaskResult.Ignore
                            });

                            sessionTask.AddControl(new SimpleTaskInfoButton()
                            {
                                Text = tr._("Alte Sitzung neu starten..."),
                                Description = tr._(@"Es besteht die Möglichkeit, parallele nicht freigegebene Änderungen an der Datei {0} noch zu speichern, um diese zu behalten.
Versuchen Sie Zugriff auf den Speicherplatz der Datei zu erhalten, um die Änderungen hochzuladen."),
                                Infos = Helper.GenButtonInfos(checkout.Item, null),
                                Result = SimpleTaskResult.Retry
                            });

                            var sessionDialog = new SimpleTaskDialog { DataContext = sessionTask };
                            if (owner == null)
                            {
                                sessionDialog.ShowInTaskbar = true;
                                sessionDialog.ShowDialog();
                            }
                            else
                                owner.HostDialog(sessionDialog);

                            sessionResult = sessionTask.Result;
                        });

                        if (pwin != null && pwin.InvokeRequired)
                            pwin.Invoke(() => askMissingFile(pwin));
                        else
                            askMissingFile(null);

                        if (sessionResult == SimpleTaskResult.OK)
                        {
                            whetherToStop.Add(checkout);
                            continue;
                        }

                        if (sessionResult == SimpleTaskResult.Ignore)
                            continue;

                        // Retry extracts the file again into the same checkout (reextract true),
                        // keeping FromThisSession and openAs.
                        if (sessionResult == SimpleTaskResult.Retry)
                        {
                            var createOptions = OpenCreateOptions.Open;
                            if (checkout.FromThisSession)
                                createOptions |= OpenCreateOptions.FromThisSession;
                            if (openAs)
                                createOptions |= OpenCreateOptions.OpenAs;

                            ProgressWrapper.RunBackgroundJob(pwin.GetProgress(), pwin, prog => CreateAndOpenCheckout(prog, checkout.Item, createOptions, null, true));
                            continue;
                        }
                    }

                    // Reached when the file exists, or for any other dialog result, and opens the
                    // existing checkout again.
                    OpenCheckout(pwin, checkout, openAs, false);
                }
            }

            // create checkouts for items that are not checked out yet
            foreach (var item in allItems.Where(a => !checkouts.Any(c => string.Equals(c.Id, a.Id))))
            {
                // Items with no checkout in the list get a new one that is opened and marked
                // FromThisSession.
                var createOptions = OpenCreateOptions.Open | OpenCreateOptions.FromThisSession;
                if (openAs)
                    createOptions |= OpenCreateOptions.OpenAs;

                ProgressWrapper.RunBackgroundJob(pwin.GetProgress(), pwin, prog =>
                {
                    // Checked again inside the job because another job may have created the
                    // checkout in the meantime.
                    if (FindCheckout(item) == null)
                        CreateAndOpenCheckout(prog, item, createOptions, null, false);
                });
            }

            // One failure gets a single message. Several failures are listed one name per line.
            if (failed.Count() == 1)
                Message.ErrorBox(pwin, tr._("Leider ist das Bearbeiten des Dokuments \"{0}\" fehlgeschlagen. Es kann sein, dass die Datei aus dem MelveVo-Server nicht extrahiert werden kann oder dass Ihr Arbeitsspeicher zu Neige geht. Benachrichtigen Sie bitte Ihren Administrator.", failed.First().Item.Name));

            if (failed.Count() > 1)
            {
                var sb = new StringBuilder();

                foreach (var item in failed.Select(a => a.Item.Name))
                    sb.AppendLine("\r\n    " + item);

                Message.ErrorBox(pwin, tr._("Leider ist das Bearbeiten der Dokumente fehlgeschlagen:\r\n{0}\r\n\r\nEs kann sein, dass die Dateien aus dem MelveVo-Server nicht extrahiert werden können oder dass Ihr Arbeitsspeicher zu Neige geht. Benachrichtigen Sie bitte Ihren Administrator.", sb.ToString()));
            }

            // Failed or rejected checkouts are stopped only after the messages have been shown.
            foreach (var item in whetherToStop)
                item.Stop(pwin);
        }

        /// <summary>
        /// Creates the checkout, then records FromThisSession from the options. With Open the file
        /// is launched; otherwise the user is told where the file was placed. A null checkout ends
        /// the method silently, because CreateCheckout has already reported the error.
        /// </summary>
        private static void CreateAndOpenCheckout(IProgressParentWindow pwin, BaseItem item, OpenCreateOptions options, string localFile, bool reextract)
        {
            var checkout = CreateCheckout(pwin, pwin.Progress, item, localFile, reextract);
            if (checkout == null)
                return;

            checkout.FromThisSession = (options & OpenCreateOptions.FromThisSession) != 0;
            if ((options & OpenCreateOptions.Open) != 0)
            {
                OpenCheckout(pwin, checkout, (options & OpenCreateOptions.OpenAs) != 0, true);
                return;
            }

            Message.Info(pwin, tr._("Das Dokument wurde unter \"{0}\" abgelegt.", checkout.LocalFile));
        }

        /// <summary>
        /// Creates or re-extracts a checkout and returns it, or null when the item cannot be
        /// edited, its connection has no CheckoutConnection, or extraction fails. From another
        /// thread it runs synchronously through Dispatcher.Invoke so the result can be returned.
        /// </summary>
        public static Checkout CreateCheckout(IParentWindow pwin, IProgressStatus progress, BaseItem item, string localFile, bool reextract)
        {
            if (Dispatcher.InvokeRequired)
                return Dispatcher.Invoke(new Func<Checkout>(() =>
                {
                    return CreateCheckout(pwin, progress, item, localFile, reextract);
                }));
            // Link items are replaced by their file item before the edit check.
            if (TorroNix.SystemItems.FileLinkItem.IsFileItem(item))
            {
                item = TorroNix.SystemItems.FileLinkItem.AsFileItem(item);
            }
            if (!(item is IActionItem aitem) || !aitem.CanEdit)
                return null;
            CheckoutConnection coconn;
            if (Connections.ContainsKey(item.Connection))
                coconn = Connections[item.Connection];
            else return null;

            Checkout output = null;

            lock (coconn)
            {
                // Items with file dependencies become a group checkout, and the group's MainFile
                // is returned.
                if (aitem.HasFileDeps(true))
                {
                    output = coconn.CreateGroupCheckout(pwin, progress, item)?.MainFile;
                }
                else
                {
                    // An existing checkout is returned unchanged unless reextract is set.
                    output = FindCheckout(item);
                    string fullPath, name;
                    if (output != null)
                    {
                        // For reextract, LocalFile is cleared while the file is written and set
                        // again afterwards.
                        if (!reextract)
                            return output;

                        fullPath = output.LocalFile;
                        name = output.Item.Name;
                        output.LocalFile = null;
                    }
                    else
                    {
                        string ext = string.Empty, baseName = string.Empty;
                        fullPath = localFile;
                        name = aitem.FileName;

                        // GetExtension throws on a name with invalid path characters. The base
                        // name then becomes "TMP" and the extension stays empty.
                        try
                        {
                            ext = Path.GetExtension(name);
                            baseName = Path.GetFileNameWithoutExtension(name);
                        }
                        catch (Exception)
                        {
                            baseName = "TMP";
                        }

                        // A file name is generated in the checkout folder from the base name, "_",
                        // a random number from 0 to 65534 as four hex digits (what the Office
                        // add-in cuts off again) and the extension, for example "Report_1A2F.docx",
                        // with a retry while the name exists. A fresh
                        // Random per attempt is seeded from the clock, so quick retries may repeat
                        // a number, which only causes another retry.
                        if (string.IsNullOrEmpty(localFile))
                        {
                            do
                            {
                                fullPath = CheckoutPath + baseName + "_" + string.Format("{0:X4}", new Random().Next(0, UInt16.MaxValue)) + ext;
                            } while (File.Exists(fullPath));
                        }
                    }

                    // FileMode.Create truncates an existing file, so a given localFile or the old
                    // checkout file is overwritten. An IOException, for example while another
                    // program holds the file, gets its own message.
                    try
                    {
                        using (var ms = new FileStream(fullPath, FileMode.Create))
                            item.Connection.ExtractToStream(progress, item, ms, false);
                    }
                    catch (IOException ioex)
                    {
                        Logging.WriteException(ioex);
                        Message.ErrorBox(pwin, tr._("Leider ist es nicht möglich die Datei \"{0}\" zu erstellen ({1}). Öffnen Sie Aufgabenmanager und beenden Sie alle eventuell laufenden Anwendungen der Datei! Benachrichtigen Sie bitte Ihren Administrator.", name, ioex.Message));
                        return null;
                    }
                    catch (Exception ex)
                    {
                        Message.Error(pwin, 68, ex, null, tr._("Leider ist es nicht möglich die Datei \"{0}\" zu erstellen: {1} Bitte benachrichtigen Sie Ihren Administrator.", name, ex.Unwrap().Message));
                        return null;
                    }

                    // create checkout
                    if (output != null)
                    {
                        // LastUpdate and LastModificationTime both take the new write time, so the
                        // fresh copy counts as unchanged and already uploaded.
                        output.LocalFile = fullPath;
                        output.LastUpdate = output.LastModificationTime = File.GetLastWriteTime(fullPath);
                    }
                    else
                    {
                        // A locally built LOCK notification with the item's Id and ParentId is
                        // then passed to DoItemNotifications with a null sender.
                        output = coconn.CreateCheckout(pwin, item, fullPath);

                        var dict = new System.Collections.Generic.Dictionary<string, string>();
                        dict["Id"] = item.Id;
                        dict["ParentId"] = item.Parent?.Id;
                        coconn.Connection.ContentConnection.DoItemNotifications(null,
                            new DMSItemNotificationEventArgs(
                                new DMSItemNotification[] { new DMSItemNotification(DMSItemNotification.NotificationType.LOCK, dict) }));
                    }

                    // If no checkout object came back, the extracted path is kept in TempFiles.
                    if (output == null)
                        TempFiles.Add(fullPath);
                }
            }

            return output;
        }

        /// <summary>
        /// Launches the checkout file. The shell verb "edit" is used when the file offers it;
        /// otherwise "binary" unless isMacro is set. Without a usable verb, or when openWithDlg is
        /// set, the Windows Open With dialog is started through rundll32. A group's OpenCount rises
        /// for each start, and DocumentClosed counts it down.
        /// </summary>
        private static void OpenCheckout(IParentWindow pwin, Checkout checkout, bool openWithDlg, bool CreateUpdateCheckin)
        {
            var psi = (ProcessStartInfo)null;

            // check begin
            bool isMacro = false;
            string fileexts = Path.GetExtension(checkout.LocalFile);

            // Only .docx and .dotx set isMacro, and isMacro only blocks the "binary" verb. For
            // example, a .docx whose only verb is "binary" goes to the Open With dialog.
            if (fileexts.Equals(".dotx", StringComparison.InvariantCultureIgnoreCase) || fileexts.Equals(".docx", StringComparison.InvariantCultureIgnoreCase))
            {
                isMacro = true;
            }

            // check end

            if (!openWithDlg)
            {
                // The verbs registered for the file decide the verb; a null verb leads to the
                // fallback below.
                psi = new ProcessStartInfo(checkout.LocalFile);
                psi.UseShellExecute = true;
                var shellExecuteVerbs = ShellExecuteVerbs.GetVerbsForFile(checkout.LocalFile);
                if (shellExecuteVerbs.Contains("edit"))
                    psi.Verb = "edit";
                else
                    if (shellExecuteVerbs.Contains("binary") && !isMacro)
                    psi.Verb = "binary";
                else
                    psi.Verb = null;
                
            }

            if (psi == null || string.IsNullOrEmpty(psi.Verb))
            {
                // rundll32 is taken from the System folder, with the local file path appended
                // after the OpenAs_RunDLL entry point.
                var filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "rundll32.exe");

                psi = new ProcessStartInfo(filePath, "SHELL32.DLL,OpenAs_RunDLL " + checkout.LocalFile);
                psi.UseShellExecute = true;
            }

            var proc = new Process();
            proc.EnableRaisingEvents = true;
            try
            {
                proc.StartInfo = psi;
                if (!proc.Start())
                {
                    proc.Dispose();
                    proc = null;
                }

                proc = null;
                // OpenCount rises even when Start returned false.
                if (!string.IsNullOrEmpty(checkout.GroupId))
                    checkout.Parent.CheckoutGroups[checkout.GroupId].OpenCount++;
            }
            catch (Exception ex)
            {
                proc = null;
                Message.Error(pwin, 69, ex, null, tr._("Etwas ist schiefgelaufen: Die Datei \"{0}\" kann nicht aufgerufen werden: {1}", Path.GetFileName(checkout.LocalFile), ex.Unwrap().Message));
            }
            checkout.Process = proc;
            return;
        }

        /// <summary>
        /// Builds the info card for a checkout: icon, bold file name, other member names and a
        /// folder path cut to 50 characters. It returns null when there is no local file.
        /// </summary>
        public static SimpleTaskButtonInfos GenCheckoutHtml(Checkout c)
        {
            if (string.IsNullOrEmpty(c.LocalFile))
                return null;

            var item = new SimpleTaskButtonInfos();
            if (!string.IsNullOrEmpty(c.GroupId))
            {
                var group = c.Parent.CheckoutGroups[c.GroupId];
                var all = group.Checkouts.ToArray();
                item.Image = MainActions.IconWrapper.getSystemIconForExtension(Path.GetExtension(all[0].LocalFile));

                string text = string.Empty;
                // If the first member is the group's main file (its Id equals the group Id), its
                // file name is shown bold, with " ..." added when there are more members;
                // otherwise the group's LocalPath name is shown with " ...".
                if (all[0].Id != group.Id)
                {
                    text = Path.GetFileName(group.LocalPath) + " ...";
                }
                else
                {
                    text = Path.GetFileName(all[0].LocalFile);
                    if (all.Length > 1)
                        text += " ...";
                }

                item.BoldText = text;
                // The remaining members are joined with " ...". For example, a group with main
                // file "main.doc" and member "part.xls" shows "main.doc ..." in bold and
                // "part.xls" below.
                item.NormalText = string.Join(" ...", all.Where(a => a.Id != group.Id).Select(a => Path.GetFileName(a.LocalFile)).ToArray());
                item.ColoredText = UtilityFunctions.TruncatePath(Helper.DetectSpecialPath(group.LocalPath), 50);
            }
            else
            {
                item.Image = MainActions.IconWrapper.getSystemIconForExtension(Path.GetExtension(c.LocalFile));
                item.BoldText = Path.GetFileName(c.LocalFile);
                item.ColoredText = UtilityFunctions.TruncatePath(Helper.DetectSpecialPath(Path.GetDirectoryName(c.LocalFile)), 50);
            }

            return item;
        }

        /// <summary>
        /// Bit flags combined by the callers, for example Open | FromThisSession | OpenAs = 7.
        /// </summary>
        [Flags]
        private enum OpenCreateOptions
        {
            None = 0,
            FromThisSession = 1,
            Open = 2,
            OpenAs = 4
        }

        /// <summary>
        /// Handles a closed document path. The work is posted through the thread pool to the
        /// dispatcher, so the caller never blocks. Only the first matching FromThisSession checkout
        /// is handled, since each branch returns from the whole action.
        /// </summary>
        public static void DocumentClosed(string document, IParentWindow pwin, bool stopAfterUpdate = false)
        {
            if (string.IsNullOrEmpty(document))
                return;

            Action a = new Action(() =>
            {
                foreach (var conn in Connections.Values)
                {
                    foreach (var co in conn.Checkouts.Values)
                    {
                        // The path is compared case-insensitively with the current culture.
                        if (co.FromThisSession && co.LocalFile.Equals(document, StringComparison.CurrentCultureIgnoreCase))
                        {
                            var requestStop = stopAfterUpdate && co.FromThisSession;
                            // A group member decrements OpenCount. The group goes on only when the
                            // count reaches 0 and no other member waits for release, has an upload
                            // pending, or was modified since checkout.
                            if (!string.IsNullOrEmpty(co.GroupId))
                            {
                                // closed after a group was opened by DMS, test its close state
                                var group = co.Parent.CheckoutGroups[co.GroupId];
                                group.OpenCount--;

                                if (group.OpenCount > 0)
                                    return;

                                foreach (var cout in group.Checkouts)
                                    if (cout != co)
                                        if (cout.WaitsForFileRelease || m_fileUpdates.ContainsKey(cout) || cout.InitialModificationTime != cout.LastModificationTime)
                                            return;
                            }

                            // The file is still held, so the checkout is only marked to stop when
                            // unchanged or after its upload.
                            if (co.WaitsForFileRelease)
                            {
                                co.StopIfFileNotChanged = true;
                                co.StopAfterUpdate = requestStop;
                                return;
                            }

                            // A pending upload stops the checkout afterwards through UpdateFile,
                            // if stopping was requested.
                            if (m_fileUpdates.ContainsKey(co))
                            {
                                co.StopAfterUpdate = requestStop;
                                return;
                            }

                            FileInfo fi2 = null;
                            try
                            {
                                fi2 = new FileInfo(co.LocalFile);
                            }
                            catch
                            {
                                return;
                            }

                            // A write after checkout means an upload is still to come, so stopping
                            // waits for it, if it was requested.
                            if (fi2.LastWriteTime > co.InitialModificationTime)
                            {
                                co.StopAfterUpdate = requestStop;
                                return;
                            }

                            // The file is unchanged, so the checkout is stopped now. A new version
                            // is created only when the item is not on its latest version, was not
                            // just created, and its parent requested version check-in.
                            var attnItems = new List<BaseItem>();
                            if (co.Item != null)
                                if (co.Item is FileItem fitem2)
	                                if (!fitem2.OnLastVersion && fitem2.State != FileState.Created)
	                                    if (co.Item.Parent is IActionItem parent2 && parent2.CreateVersionCheckin) // only if HandleVersions in context menu is triggered and a version was requested.
	                                        attnItems.Add(co.Item);

                            co.Stop(ParentWindow);
                            CreateCheckinVersions(pwin, attnItems);
                            return;
                        }
                    }
                }
            });

            // Posting through the thread pool keeps the caller from blocking, even when it already
            // runs on the dispatcher thread.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                Dispatcher.BeginInvoke(a);
            });
        }
    }
}
