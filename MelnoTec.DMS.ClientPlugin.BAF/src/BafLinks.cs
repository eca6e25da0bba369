/*
 * Builds and opens plugin links that carry an app id and a route. CreateLink serializes LinkData
 * to JSON, then encodes it as UTF-8, Base64 and URL-safe Base64. OpenLink reverses those steps. It
 * then opens the route inline when the caller asks for that and the host can help. Otherwise it
 * first tries to send the route to an already connected BAF window, and opens a new web-view
 * window only when that does not work.
 */
using System;
using System.Text.Json.Serialization;
using System.Text.Json;
using System.Text;
using System.Threading.Tasks;
using AppWindows;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.BAF;
using MelnoTec.DMS.ClientPlugin.BAF.Models;
using MelnoTec.DMS.ClientPlugin.BAF.Dialogs;

static class BafLinks
{
    public static void OpenLink(ConnectionAddon connectionAddon, string data, LinkOpenType openType, IParentWindow parentWindow, LinkFlags flags)
    {
        // Undoes the encoding done by CreateLink; malformed Base64 makes Convert throw a
        // FormatException here.
        string jsonData = Encoding.UTF8.GetString(Convert.FromBase64String(UtilityFunctions.UrlBase64ToBase64(data)));
        LinkData linkData = JsonSerializer.Deserialize<LinkData>(jsonData);

        //Validate link
        if (String.IsNullOrEmpty(linkData.Link) || String.IsNullOrEmpty(linkData.AppId))
            return;

        // Inline opening needs both the flag and a parent that implements IHelperService; if
        // either is missing, the code falls through to the window path.
        if (flags.HasFlag(LinkFlags.OpenInline))
        {
            if(parentWindow is IHelperService helperService)
            {
                OpenInlineLink(connectionAddon, linkData, helperService);
                return;
            }
        }

        // A null parent is replaced by the main app window, whose Id is later used as the parent
        // of any new window.
        if (parentWindow == null)
            parentWindow = MelveVoHolder.GetMelveVo().GetAppWindow();

        //Ensure focus on target window
        BAFWindowModel.DispatchLink(connectionAddon, linkData.AppId, "#/" + linkData.Link.TrimStart('/'), 2000).ContinueWith(connected =>
        {
            // A new window opens when the dispatch task faulted, was cancelled, or returned false.
            if (connected.Status == TaskStatus.RanToCompletion && connected.Result)
                return;

            //Failed to focus. We need to open a window
            OpenLinkWindow(connectionAddon, linkData, parentWindow?.Id);
        });
    }

    public static string CreateLink(ConnectionAddon connectionAddon, string appId, string link, string name = null, string icon = null)
    {
        LinkData linkData = new()
        {
            AppId = appId,
            Link = link,
            Name = name,
            Icon = icon
        };

        string json = JsonSerializer.Serialize(linkData);
        string data = UtilityFunctions.Base64ToUrlBase64(Convert.ToBase64String(Encoding.UTF8.GetBytes(json)));
        // Passes the encoded payload to the DMS connection together with the addon id, so the link
        // leads back to this addon's OpenLink.
        return connectionAddon.DMSConnection.CreatePluginLink(connectionAddon.AddonId, "dms", data, LinkFlags.None, false, false);
    }

    public static void OpenLinkWindow(ConnectionAddon connectionAddon, LinkData linkData, string parentID)
    {
        // Shows the window only when the host reports that a web view is available for that
        // parent.
        if (MelveVoHolder.GetMelveVo().EnsureHasWebView(parentID))
        {
            MelveVoHolder.GetMelveVo().ShowAppWindow(parentID, x => CreateLinkWindow(connectionAddon, linkData, x, false));
        }
    }

    internal static IFavoriteAppWindow CreateLinkWindow(ConnectionAddon connectionAddon, LinkData linkData, IAppParentWindow parentWindow, bool asInlineWindow)
    {
        WebViewWindow control = new(connectionAddon);
        control.ParentWindow = parentWindow;
        // Falls back to the title "BAF" when the link has no name.
        control.Title = linkData.Name ?? "BAF";

        BAFWindowModel windowModel = new BAFWindowModel(connectionAddon, linkData.AppId, linkData.Link, control, parentWindow);
        parentWindow.IconName = linkData.Icon;
        control.DataContext = windowModel;

        // The caller receives the window object that the model creates around the control.
        return windowModel.AppWindow;
    }

    public static void OpenInlineLink(ConnectionAddon connectionAddon, LinkData linkData, IHelperService hostingWindow)
    {
        InlineBAFWindow.Show(connectionAddon,linkData.AppId, linkData.Link, hostingWindow);
    }

    /// <summary>
    /// The short JSON property names form the wire format shared by CreateLink and OpenLink, so
    /// renaming them breaks links that already exist.
    /// </summary>
    internal class LinkData
    {
        [JsonPropertyName("app")]
        public string AppId { get; set; }

        [JsonPropertyName("appName")]
        public string AppName { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("link")]
        public string Link { get; set; }

        [JsonPropertyName("icon")]
        public string Icon { get; set; }
    }
}
