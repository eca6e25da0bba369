/*
 * Carries two settings for the browser-based upload: a delegate that yields the parent window when
 * invoked, and whether cookies are to be deleted. DatevOnlineConnectExporter builds one with a
 * delegate returning its HelperService and deleteCookies true.
 */
using System;
using MelnoTec.DMS.ClientPlugin.API;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.DatevOnline.DatevConnect
{
    class WebViewBrowserHelper : IWebViewBrowserHelper
    {
        private Func<IParentWindow> m_helperService;
        private bool m_deleteCookies;

        public WebViewBrowserHelper(Func<IParentWindow> helperService, bool deleteCookies)
        {
            this.HelperService = helperService;
            this.DeleteCookies = deleteCookies;
        }

        public Func<IParentWindow> HelperService
        {
            get
            {
                return this.m_helperService;
            }
            set
            {
                this.m_helperService = value;
            }
        }
        public bool DeleteCookies
        {
            get
            {
                return this.m_deleteCookies;
            }
            set
            {
                this.m_deleteCookies = value;
            }
        }
    }
}
