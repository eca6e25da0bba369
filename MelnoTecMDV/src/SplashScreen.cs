using System;
using System.Windows.Threading;
using MelnoTec.DMS.ClientPlugin.API;
using TorroNix.Views;

namespace TorroNix
{
    /// <summary>
    /// The start window shown while the client connects and loads (on the UI thread: each status step
    /// lets it repaint). Window is its parent window for the dialogs of the start (logins, errors).
    /// </summary>
    internal static class SplashScreen
    {
        private static SplashWindow s_window;

        public static IParentWindow Window { get; private set; }

        public static SplashStatus Status { get; } = new SplashStatus();

        public static void Show()
        {
            if (s_window != null)
                return;
            s_window = new SplashWindow();
            Window = new WpfParentWindow(s_window);
            s_window.Show();
            Status.Pump();
        }

        public static void Hide()
        {
            var window = s_window;
            s_window = null;
            Window = null;
            window?.Close();
        }

        /// <summary>The start's current step as the start window shows it.</summary>
        internal class SplashStatus
        {
            public void Status(double value, string text)
            {
                var window = s_window;
                if (window == null)
                    return;
                if (!window.Dispatcher.CheckAccess())
                {
                    window.Dispatcher.Invoke(() => Status(value, text));
                    return;
                }
                window.SetStatus(value, text);
                Pump();
            }

            /// <summary>Lets the window draw the change before the start goes on.</summary>
            internal void Pump()
            {
                var window = s_window;
                window?.Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
            }
        }
    }
}
