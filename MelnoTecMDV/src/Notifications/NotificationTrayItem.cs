using System;
using System.Drawing;
using System.Windows.Forms;
using MelnoTec.Common;
using TorroNix.IPC;
using TorroNix.Notifications;

namespace TorroNix
{
    /// <summary>
    /// The notification center's tray icon and message loop: it shows the notifications pushed to the
    /// center (the client runs it with LaunchOptions.NotifyOption) and ends on the icon's Exit or when the client closes it.
    /// </summary>
    internal class NotificationTrayItem : ApplicationContext
    {
        /// <summary>The value name of the center in the user's autostart (Run) key.</summary>
        public const string RegName = "MelveVo Notifications";

        private readonly NotifyIcon m_icon;
        private readonly NotificationManager m_manager;

        /// <summary>emptyData: started without notifications (it waits for the client's first push).</summary>
        public NotificationTrayItem(bool emptyData)
        {
            m_manager = new NotificationManager();
            IPCNotificationInterface.Manager = m_manager;
            var dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            IPCNotificationInterface.CloseCenter = () => dispatcher.BeginInvoke(Exit);

            var menu = new ContextMenuStrip();
            menu.Items.Add(tr._("Show notifications"), null, (s, e) => m_manager.ShowAll());
            menu.Items.Add(tr._("Exit"), null, (s, e) => Exit());
            m_icon = new NotifyIcon
            {
                Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath) ?? SystemIcons.Application,
                Text = tr._("MelveVo notifications"),
                ContextMenuStrip = menu,
                Visible = true,
            };
            m_icon.DoubleClick += (s, e) => m_manager.ShowAll();
            if (!emptyData)
                m_manager.WakeUpNotify();
        }

        public void Exit()
        {
            IPCNotificationInterface.Manager = null;
            m_manager.Stop();
            m_icon.Visible = false;
            m_icon.Dispose();
            ExitThread();
            System.Windows.Application.Current?.Shutdown();
        }
    }
}
