using System;
using System.Threading;
using System.Threading.Tasks;
using IdentityModel.OidcClient.Browser;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.SME.GUI;

namespace TorroNix.DatevExport
{
    /// <summary>Where the DATEV login window opens (the window of a helper service) and whether it starts without cookies.</summary>
    internal class BrowserHelper : IWebViewBrowserHelper
    {
        public BrowserHelper(Func<ISMEHelperService> helperService, bool deleteCookies)
        {
            HelperService = () => helperService();
            DeleteCookies = deleteCookies;
        }

        public Func<IParentWindow> HelperService { get; set; }
        public bool DeleteCookies { get; set; }
    }

    /// <summary>
    /// The OIDC browser of the DATEV login: the login page in the DATEV login window (WebView2),
    /// modal to the helper's window; the answer is the redirect's query, closing the window cancels.
    /// </summary>
    internal class WebViewBrowser : IBrowser
    {
        private readonly IWebViewBrowserHelper helper;

        public WebViewBrowser(IWebViewBrowserHelper helper) => this.helper = helper;

        public Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default)
        {
            var pwin = helper.HelperService();
            return pwin.InvokeAsync(() =>
            {
                var model = new DatevLoginWindowModel(helper.DeleteCookies, options.EndUrl) { Source = new Uri(options.StartUrl) };
                new DatevLoginWindow { DataContext = model }.HostDialog(pwin.Handle);
                return model.Task;
            }).Unwrap();
        }
    }
}
