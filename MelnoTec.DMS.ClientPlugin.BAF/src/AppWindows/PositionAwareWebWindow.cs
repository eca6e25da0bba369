/*
 * A WPF window hosts a web view and passes the window's screen position and size into the page.
 * The constructor wraps the WebView in a WebViewHost and registers a ready callback. Once the view
 * is ready, that callback wires up close requests and title changes, and it registers a position
 * script to run on each new document. Location changes run the same script right away. The script
 * calls window.setWindowProperties only if the page defines it.
 */
using System;
using System.Windows;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.BAF;
using MelnoTec.SME.GUI;

namespace AppWindows
{
    internal sealed partial class PositionAwareWebWindow : Window
    {
        private readonly WebViewHost _helper;

        internal PositionAwareWebWindow(ConnectionAddon addon)
        {
            InitializeComponent();
            _helper = new WebViewHost(addon, WebView, this);
            // The handlers that need CoreWebView2 are attached in the ready callback, because the
            // core object does not exist until WebView2 has finished initializing.
            GetWebViewManager().AddViewReady(OnHelper_OnReady);
        }

        private void webView_WindowCloseRequested(object sender, object e)
        {
            Close();
        }

        private string GetUpdateProperites()
        {            
            this.GetWindowPosition(out int left, out int top);

            // For left 100, top 50, Width 800 and Height 600, this yields
            // window.setWindowProperties(100,50,800,600). Invariant formatting keeps a fractional
            // size such as 800.5 from being written as 800,5, which would split it into an extra
            // argument.
            return FormattableString.Invariant($@"if(typeof(window.setWindowProperties) == ""function"") {{ window.setWindowProperties({left},{top},{Width},{Height});}}");
        }
        
        private void OnWindow_LocationChanged(object sender, EventArgs e)
        {
            // Moves made before the core exists are not sent; the document-created script
            // registered in OnHelper_OnReady supplies a position to pages loaded later.
            if (GetWebViewManager().GetCoreWebView2() != null)
            {
                GetWebViewManager().GetCoreWebView2().ExecuteScriptAsync(GetUpdateProperites());
            }
        }

        internal WebViewHost GetWebViewManager() { return _helper; }

        private void OnHelper_OnReady(object sender, EventArgs e)
        {            
            WebView.CoreWebView2.WindowCloseRequested += webView_WindowCloseRequested;
            WebView.CoreWebView2.DocumentTitleChanged += (x, y) =>
            {
                try
                {
                    string t = WebView.CoreWebView2?.DocumentTitle;
                    // DocumentTitleChanged may be raised off the UI thread, so the Title
                    // assignment is marshalled through the dispatcher when needed.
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

            // The script text is built once, here, so each later document starts with the position
            // the window had at ready time; moves after that are pushed by
            // OnWindow_LocationChanged.
            GetWebViewManager().GetCoreWebView2().AddScriptToExecuteOnDocumentCreatedAsync(GetUpdateProperites());
        }
    }
}
