/*
 * Holds a parent window factory and a cookie deletion flag, both settable after construction, and
 * exposes them through IWebViewBrowserHelper.
 */
using System;
using MelnoTec.DMS.ClientPlugin.API;
internal sealed class WebViewHelper : IWebViewBrowserHelper
{
    private Func<IParentWindow> helperService;

    private bool deleteCookies;

    public WebViewHelper(Func<IParentWindow> helperService, bool deleteCookies)
    {
        HelperService = helperService;
        DeleteCookies = deleteCookies;
    }

    
    /// <summary>
    /// Being a Func, the parent window is produced each time the factory is invoked, not fixed when
    /// the helper is created.
    /// </summary>
    public Func<IParentWindow> HelperService { get => helperService; set => helperService = value; }

    
    public bool DeleteCookies
    {
        get => deleteCookies;
        set => deleteCookies = value;
    }
}
