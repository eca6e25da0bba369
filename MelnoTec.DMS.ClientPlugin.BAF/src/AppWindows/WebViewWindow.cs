/*
 * A restorable app window, created with the app name "FavoriteWindow", hosts a web view. It copies
 * the page title into the window title and closes its parent window when the page asks to close.
 * The handlers are attached in the host's ready callback, because CoreWebView2 only exists after
 * WebView2 has initialized.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.BAF;
using MelnoTec.SME.GUI;

namespace AppWindows
{
    internal sealed partial class WebViewWindow : RestorableAppWindow
    {
        private WebViewHost _helper;

        public WebViewWindow(ConnectionAddon addon) : base(addon, "FavoriteWindow")
        {
            InitializeComponent();
            _helper = new WebViewHost(addon, WebView, this);
            _helper.AddViewReady(_helper_OnReady);
        }

        private void _helper_OnReady(object sender, EventArgs e)
        {
            WebView.CoreWebView2.DocumentTitleChanged += (x, y) =>
            {
                try
                {
                    string t = WebView.CoreWebView2?.DocumentTitle;
                    // Title changes can arrive off the dispatcher thread, so the assignment is
                    // posted back to it when necessary.
                    if (!Dispatcher.CheckAccess())
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            Title = t;
                        }));
                    }
                    else
                    {
                        Title = t;
                    }
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
            };

            // A page close request closes ParentWindow rather than this window; when ParentWindow
            // is null, nothing happens.
            WebView.CoreWebView2.WindowCloseRequested += (x, y) =>
            {
                ((IParentWindowEx)ParentWindow)?.Close();
            };
        }
    }
}
