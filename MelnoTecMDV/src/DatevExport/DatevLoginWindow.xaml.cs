using MelnoTec.Common;
using MelnoTec.DATEVconnect;
using DevExpress.Xpf.Core;
using Microsoft.Web.WebView2.Core;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace TorroNix.DatevExport
{
    /// <summary>
    /// Interaktionslogik für DatevLoginWindow.xaml
    /// </summary>
    public partial class DatevLoginWindow : ThemedWindow
    {

        /// <summary>
        /// Hosts the sign-in page in WebView2 and hands the intercepted redirect to the DataContext
        /// model; the model decides when the window closes.
        /// </summary>
        public DatevLoginWindow()
        {
            InitializeComponent();

            // Init is started without awaiting, so the constructor returns before the browser
            // environment exists; exceptions from Init are logged.
            Init().ContinueWith(t => Logging.WriteExceptionWithSource(DatevConstants.DATEV_SOURCE, t.Exception.GetBaseException()), TaskContinuationOptions.OnlyOnFaulted);

            webView.CoreWebView2InitializationCompleted += WebView_CoreWebView2InitializationCompleted;
            webView.KeyDown += WebView_KeyDown;
        }

        private async Task Init()
        {
            string cfgpath = Helper.ConfigPath;

            // The user data folder is the configuration path, so cookies and cache persist between
            // sign-ins unless DeleteCookies is set.
            var webViewEnvironment = await CoreWebView2Environment.CreateAsync(null, cfgpath, null);
            await webView.EnsureCoreWebView2Async(webViewEnvironment);

            // Only requests matching the model's redirect prefix (the login's redirect URI) raise
            // WebResourceRequested; every other page load passes through untouched.
            string filter = (DataContext as DatevLoginWindowModel)?.RedirectUrl + "*";
            webView.CoreWebView2.AddWebResourceRequestedFilter(filter, CoreWebView2WebResourceContext.All);
            webView.CoreWebView2.WebResourceRequested += CoreWebView2_WebResourceRequested;

            // DataContext must already be set when Init reaches this point, otherwise cookie
            // deletion is silently skipped.
            var model = (DataContext as DatevLoginWindowModel);
            if (model != null && model.DeleteCookies)
            {
                webView.CoreWebView2.CookieManager.DeleteAllCookies();
            }

        }

        private void CoreWebView2_WebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs e)
        {
            var model = (DataContext as DatevLoginWindowModel);
            if (model != null)
            {
                model.WebResourceRequested(e);
            }
        }

        private void WebView_CoreWebView2InitializationCompleted(object sender, Microsoft.Web.WebView2.Core.CoreWebView2InitializationCompletedEventArgs e)
        {
            if (webView.CoreWebView2 != null)
            {
                var coreWebView2 = webView.CoreWebView2;

                //Deaktivieren des Standard-Kontextmenüs über die rechte Maustaste
                coreWebView2.Settings.AreDefaultContextMenusEnabled = false;

                //Deaktiviert das DevTools Tastatur-Accelerator und das Kontextmenü
                coreWebView2.Settings.AreDevToolsEnabled = false;

                coreWebView2.Settings.IsPinchZoomEnabled = false;

                //Interaktion durch den Benutzer, um den WebView ausserhalb der Seite zu zoomen.
                coreWebView2.Settings.IsZoomControlEnabled = false;

                //Den Status der Statusleiste in der unteren Ecke des WebView-Fensters.
                coreWebView2.Settings.IsStatusBarEnabled = false;
            }
        }

        /// <summary>
        /// Ctrl+F5 or Shift+F5 clears the profile's browsing data so a stale sign-in session can be
        /// discarded; failures are only logged.
        /// </summary>
        private async void WebView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F5 && (Keyboard.Modifiers.HasFlag(ModifierKeys.Control) || Keyboard.Modifiers.HasFlag(ModifierKeys.Shift)))
            {
                try
                {
                    await webView.CoreWebView2.Profile.ClearBrowsingDataAsync();
                }
                catch (Exception ex)
                {
                    Logging.WriteExceptionWithSource(DatevConstants.DATEV_SOURCE, ex);
                }
            }
        }

        /// <summary>
        /// Always reports the close to the model so a caller awaiting its Task gets a result even
        /// when the user closes the window.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            webView.KeyDown -= WebView_KeyDown;

            var model = (DataContext as DatevLoginWindowModel);
            model?.OnClosing();
        }
    }
}
