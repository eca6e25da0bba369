using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;
using TorroNix.IPC;

namespace TorroNix.Notifications
{
    /// <summary>
    /// The notification center's notifications: what the client pushes per connection and plug-in,
    /// with the user's postponing and discarding kept over pushes. The notification window opens
    /// while a notification is due and closes when none is left.
    /// </summary>
    internal class NotificationManager
    {
        /// <summary>
        /// Captured at construction, so the manager must be created on the UI thread that shows the
        /// window.
        /// </summary>
        private readonly Dispatcher m_dispatcher = Dispatcher.CurrentDispatcher;
        private readonly DispatcherTimer m_timer;
        private readonly HashSet<string> m_discarded = new HashSet<string>();
        private ShowNotificationsWindow m_window;

        public NotificationManager()
        {
            // Due times are rechecked every 30 s even when nothing is pushed.
            m_timer = new DispatcherTimer(TimeSpan.FromSeconds(30), DispatcherPriority.Background, (s, e) => WakeUpNotify(), m_dispatcher);
            m_timer.Start();
        }

        public ObservableCollection<DisplayNotification> DisplayNotifications { get; } = new ObservableCollection<DisplayNotification>();

        /// <summary>
        /// Newline separators keep parts from running together, e.g. "a"+"bc" and "ab"+"c" give
        /// different keys.
        /// </summary>
        private static string Key(string uri, string plugin, string id) => uri + "\n" + plugin + "\n" + id;

        /// <summary>Takes a connection's pushed notifications (plug-ins that report no change keep theirs).</summary>
        public void Update(string connectionUri, IPCNotificationsWithPlugin[] plugins)
        {
            if (!m_dispatcher.CheckAccess())
            {
                // IPC calls arrive on other threads; the work is queued and this call returns
                // before it runs.
                m_dispatcher.BeginInvoke(() => Update(connectionUri, plugins));
                return;
            }
            foreach (var plugin in plugins ?? new IPCNotificationsWithPlugin[0])
            {
                var current = DisplayNotifications.Where(a => a.ConnectionUri == connectionUri && a.PluginName == plugin.PluginName).ToList();
                // A plug-in with nothing shown is always taken, so its first push fills in even
                // without HasChanged.
                if (!plugin.HasChanged && current.Count > 0)
                    continue;
                var pushed = plugin.Notifications ?? new IPCNotification[0];
                // Ids missing from the push are removed.
                foreach (var gone in current.Where(c => pushed.All(p => p.Id != c.Id)))
                    DisplayNotifications.Remove(gone);
                foreach (var notification in pushed)
                {
                    // Known ids are updated in place rather than replaced.
                    var existing = current.FirstOrDefault(c => c.Id == notification.Id);
                    if (existing != null)
                        existing.Update(notification);
                    else if (!m_discarded.Contains(Key(connectionUri, plugin.PluginName, notification.Id)))
                        DisplayNotifications.Add(new DisplayNotification(connectionUri, plugin.PluginName, notification));
                }
            }
            WakeUpNotify();
        }

        /// <summary>Looks at what is due now: the window opens for due notifications.</summary>
        public void WakeUpNotify()
        {
            if (!m_dispatcher.CheckAccess())
            {
                m_dispatcher.BeginInvoke(WakeUpNotify);
                return;
            }
            // A copy, since items are removed while looping.
            foreach (var notification in DisplayNotifications.ToArray())
            {
                // Time-based state is refreshed first so the checks below see it.
                notification.UpdateTime();
                if (notification.State == NotificationState.Discarded)
                {
                    m_discarded.Add(Key(notification.ConnectionUri, notification.PluginName, notification.Id));
                    DisplayNotifications.Remove(notification);
                }
            }
            if (DisplayNotifications.Any(a => a.IsDue))
            {
                if (m_window == null)
                {
                    m_window = new ShowNotificationsWindow { DataContext = new ShowNotificationsModel(this) };
                    // Cleared on close so the next due notification opens a new window.
                    m_window.Closed += (s, e) => m_window = null;
                    m_window.Show();
                }
            }
            else
            {
                CheckClose();
            }
        }

        /// <summary>Closes the window when nothing is due any more.</summary>
        public void CheckClose()
        {
            if (m_window != null && !DisplayNotifications.Any(a => a.IsDue))
                m_window.Close();
        }

        /// <summary>Shows the window with all notifications (from the tray icon).</summary>
        public void ShowAll()
        {
            if (m_window == null)
            {
                m_window = new ShowNotificationsWindow { DataContext = new ShowNotificationsModel(this) };
                m_window.Closed += (s, e) => m_window = null;
                m_window.Show();
            }
            // Brought forward also when already open.
            m_window.Activate();
        }

        public void Stop()
        {
            m_timer.Stop();
            m_window?.Close();
        }
    }
}
