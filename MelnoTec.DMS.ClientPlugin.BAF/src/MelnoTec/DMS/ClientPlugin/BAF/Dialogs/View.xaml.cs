/*
 * Declares a service contract that exposes a WPF WebView2 control and a way to reload it.
 */
namespace MelnoTec.DMS.ClientPlugin.BAF.Dialogs
{
    public interface IWebViewService
    {
        Microsoft.Web.WebView2.Wpf.WebView2 WebView { get; }

        void Reload();
    }
}
