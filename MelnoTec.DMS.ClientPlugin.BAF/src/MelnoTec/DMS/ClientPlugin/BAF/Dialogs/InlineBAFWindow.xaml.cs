/*
 * Hosts the BAF web UI in a WebView2 that floats as an adorner over the host window. Show builds
 * the control, sets a BAFWindowModel as its DataContext and adds it to a host adorner layer. When
 * WebViewHost reports the view ready, the control subscribes to the close and message events and
 * injects a page flag. Web messages hide the splash and track open pages. A close request, the
 * last "page-ready" message or a not-found error all go through CloseView. CloseView unsubscribes,
 * destroys the model and removes the adorner.
 */
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using DevExpress.Xpf.Core;
using Microsoft.Web.WebView2.Core;
using System;
using System.Windows.Controls;
using System.Windows.Documents;
using MelnoTec.DMS.ClientPlugin.BAF.Models;
using DevExpress.Mvvm;

namespace MelnoTec.DMS.ClientPlugin.BAF.Dialogs
{
    /// <summary>
    /// Interaktionslogik für InlineBAFWindow.xaml
    /// </summary>
    public partial class InlineBAFWindow : UserControl
    {
        /// <summary>
        /// Owns the WebView2 setup and raises the ready and not-found callbacks wired in the
        /// constructor.
        /// </summary>
        private WebViewHost webViewHost;
        /// <summary>
        /// The wrapper that holds this control inside the adorner layer. CloseView removes it
        /// again.
        /// </summary>
        private AdornerContainer adornerContainer;
        private AdornerLayer adornerLayer;
        /// <summary>
        /// Each "hide-spinner" message adds one and each "page-ready" message takes one off; the
        /// view closes when it reaches zero. Example: two hide-spinner messages, then two
        /// page-ready messages, give 1 and then 0, and the view closes.
        /// </summary>
        private int pageCounter;
        private IHelperService helperService;
        internal InlineBAFWindow(ConnectionAddon addon, IHelperService service)
        {
            helperService = service;
            InitializeComponent();
            webView.DefaultBackgroundColor = System.Drawing.Color.Transparent;
            webViewHost = new WebViewHost(addon, webView, this);
            webViewHost.AddViewReady(OnViewReady);
            // The not-found callback may arrive off the UI thread, so the cleanup and the error
            // message are marshalled onto the dispatcher.
            webViewHost.AddNotFound((sender, env) =>
            {
                helperService.ThreadDispatcher.InvokeAsync(() =>
                {
                    CloseView();
                    loadingDecorator.IsSplashScreenShown = false;
                    helperService.ShowMessage(tr._("BAF.Dialog.CommunicationError.Message"), tr._("BAF.CreateTemporaryFiles.Error"), MessageButton.OK, MessageIcon.Error);
                });
            });
            // The splash stays up until the page sends "hide-spinner" or the not-found path hides
            // it.
            loadingDecorator.IsSplashScreenShown = true;
        }
        private void Core_WindowCloseRequested(object sender, object e)
        {
            CloseView();
        }
        private void Core_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            switch (e.TryGetWebMessageAsString())
            {
                case "hide-spinner":
                    loadingDecorator.IsSplashScreenShown = false;
                    pageCounter++;
                    break;
                case "page-ready":
                    // The decrement happens before the comparison, so a "page-ready" with no
                    // earlier "hide-spinner" drives the counter to -1 and does not close the view.
                    if (--pageCounter == 0)
                        CloseView();
                    break;
                default:
                    break;
            }
        }
        private void AttachToHost(IHelperService service)
        {
            var adc = service.GetParentOfType<AdornerDecorator>();
            if (adc != null)
            {
                // Decorators tagged "HostAdornerDecorator" are skipped. The walk climbs past each
                // tagged one and stops at the first untagged ancestor, or at the topmost one if
                // none is untagged. Example: tagged A inside tagged B inside untagged C ends at C.
                if (adc.Tag?.ToString() == "HostAdornerDecorator")
                {
                    while (true)
                    {
                        var parent = adc.GetParentOfType<AdornerDecorator>();
                        if (parent is null)
                            break;
                        adc = parent;
                        var tagStr = adc.Tag?.ToString();
                        if (tagStr != "HostAdornerDecorator")
                            break;
                    }
                }
            }
            adornerContainer = new AdornerContainer(adc, this);
            // The layer is taken from the decorator's child, so the adorner covers the content of
            // the decorator the walk chose.
            adornerLayer = AdornerLayer.GetAdornerLayer(adc.Child);
            adornerLayer.Add(adornerContainer);
        }
        internal static void Show(ConnectionAddon addon, string path, string parameter, IHelperService service)
        {
            var window = new InlineBAFWindow(addon, service);
            var vm = new BAFWindowModel(addon, path, parameter, null, null);
            window.DataContext = vm;
            window.AttachToHost(service);
        }
        private void CloseView()
        {
            // Handlers are removed only if the core exists. If the view never got ready, nothing
            // was ever subscribed.
            if (webView?.CoreWebView2 != null)
            {
                webView.CoreWebView2.WindowCloseRequested -= Core_WindowCloseRequested;
                webView.CoreWebView2.WebMessageReceived -= Core_WebMessageReceived;
            }
            (DataContext as BAFWindowModel).Destroy();
            adornerLayer?.Remove(adornerContainer);
        }

        private void OnViewReady(object sender, EventArgs e)
        {
            // Subscriptions happen only here, after CoreWebView2 exists, and CloseView is what
            // removes them.
            webView.CoreWebView2.WindowCloseRequested += Core_WindowCloseRequested;
            webView.CoreWebView2.WebMessageReceived += Core_WebMessageReceived;
            // The script runs on every new document before that page's own scripts, so the page
            // can detect it is hosted by this plugin.
            webView.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(@"globalThis._isBAFPlugin = true;");
        }
    }
}
