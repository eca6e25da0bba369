/*
 * A DevExpress MVVM service attached to a WebView2 that lets a view model reload the page from any
 * thread. Calls from a non-UI thread are queued on the control's dispatcher and run later. Any
 * exception from reloading, such as a core that is not yet initialised, is logged, not thrown.
 */
using System;
using System.Windows;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using DevExpress.Mvvm.UI;
using System.Windows.Controls;
using MelnoTec.Common;

namespace MelnoTec.DMS.ClientPlugin.BAF.Dialogs
{
    public class WebViewService : ServiceBase, IWebViewService
    {
        public WebViewService() : base()
        {
        }
        public WebView2 WebView => AssociatedObject as WebView2;
        public void Reload()
        {
            // A null Dispatcher makes this comparison null rather than false, so the reload then
            // runs inline on the calling thread.
            if (Dispatcher?.CheckAccess() == false)
            {
                Dispatcher.BeginInvoke(new Action(ReloadCore));
                return;
            }
            ReloadCore();
        }
        private void ReloadCore()
        {
            try
            {
                WebView.CoreWebView2.Reload();
            }
            catch (Exception ex)
            {
                MelnoTec.Common.Logging.WriteException(ex);
            }
        }
    }
}
