/*
 * Backs the login window with the sandbox border styling, the redirect prefix and the cookie flag
 * that the window reads during setup, and exposes a task that completes once with the login
 * outcome. WebResourceRequested is fed by the window for requests matching the redirect prefix. It
 * completes that task with the URL's query string as a successful BrowserResult and closes the
 * window through the helper service. OnClosing is called from the window's Closing handler and
 * completes the task as UserCancel if nothing completed it before.
 */
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DATEVconnect;
using MelnoTec.SME.GUI;
using DevExpress.Mvvm;
using IdentityModel.OidcClient.Browser;
using Microsoft.Web.WebView2.Core;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace TorroNix.DatevExport
{
    class DatevLoginWindowModel : ViewModelBase
    {
        public DatevLoginWindowModel(bool deleteCookies, string redirectUrl)
        {
            // Created here so that Task can be handed out and awaited before the window has
            // produced any result.
            m_tcs = new TaskCompletionSource<BrowserResult>();

            // Read from the ini-backed setting. In sandbox mode a 5-pixel red border marks the
            // window; otherwise the border is transparent with zero width.
            IsSandbox = DatevOnlineHelper.UseSandbox;
            if (IsSandbox)
            {
                BorderBrush = "Red";
                BorderThickness = new Thickness(5);
            }
            else
            {
                BorderBrush = System.Drawing.Color.Transparent.ToString();
                BorderThickness = new Thickness(0);
            }

            DeleteCookies = deleteCookies;
            RedirectUrl = redirectUrl;
        }

        /// <summary>
        /// Completes with Success and the redirect query, or with UserCancel when the window closes
        /// first.
        /// </summary>
        public Task<BrowserResult> Task
        {
            get { return m_tcs.Task; }
        }

        public Uri Source
        {
            get { return GetValue<Uri>("Source"); }
            set { SetValue<Uri>(value, "Source"); }
        }

        public bool IsSandbox { get; set; }

        public string BorderBrush
        {
            get
            {
                return GetValue<string>("BorderBrush");
            }
            set
            {
                SetValue<string>(value, "BorderBrush");
            }
        }

        public Thickness BorderThickness
        {
            get
            {
                return GetValue<Thickness>("BorderThickness");
            }
            set
            {
                SetValue<Thickness>(value, "BorderThickness");
            }
        }

        public ISMEHelperService HelperService
        {
            get
            {
                return this.GetService<ISMEHelperService>();
            }
        }

        public bool DeleteCookies { get; set; }

        public string RedirectUrl { get; set; }

        private TaskCompletionSource<BrowserResult> m_tcs;

        /// <summary>
        /// Non-GET requests and URLs without a query return early and leave the window open. For
        /// example, a GET to a redirect URL ending in '?a=1&amp;b=2' gives Response '?a=1&amp;b=2',
        /// because Uri.Query keeps the leading question mark.
        /// </summary>
        public void WebResourceRequested(CoreWebView2WebResourceRequestedEventArgs e)
        {
            try
            {
                if (e.Request == null)
                {
                    return;
                }

                if (e.Request.Method != System.Net.Http.HttpMethod.Get.Method)
                {
                    return;
                }

                // A malformed request URI throws here; the catch below only logs it.
                var uri = new Uri(e.Request.Uri);
                var result = uri.Query;


                if (string.IsNullOrEmpty(result))
                {
                    return;
                }

                Logging.WriteInfoWithSource(DatevConstants.DATEV_SOURCE, "WebResourceRequested detektiert");

                // The result is set before the window is closed, so the Closing handler's
                // TrySetResult finds the task already completed and the success is kept. A second
                // matching request makes SetResult throw, and the catch only logs that.
                m_tcs.SetResult(new BrowserResult { ResultType = BrowserResultType.Success, Response = result });

                HelperService.CloseWindow();
            }
            catch (Exception ex)
            {
                Logging.WriteExceptionWithSource(DatevConstants.DATEV_SOURCE, ex);
            }
        }

        /// <summary>
        /// TrySetResult leaves an earlier success untouched; otherwise it reports a cancelled login
        /// to whoever awaits Task.
        /// </summary>
        public void OnClosing()
        {
            try
            {
                if (m_tcs == null)
                {
                    m_tcs = new TaskCompletionSource<BrowserResult>();
                }
                m_tcs.TrySetResult(new BrowserResult { ResultType = BrowserResultType.UserCancel });
            }
            catch (Exception ex)
            {
                Logging.WriteExceptionWithSource(DatevConstants.DATEV_SOURCE, ex);
            }

        }
    }
}
