/*
 * Web view settings: a factory for the parent window and a switch for deleting cookies.
 */
using System;

namespace MelnoTec.DMS.ClientPlugin.API
{
    public interface IWebViewBrowserHelper
    {
        Func<IParentWindow> HelperService { get; set; }

        bool DeleteCookies { get; set; }
    }
}
