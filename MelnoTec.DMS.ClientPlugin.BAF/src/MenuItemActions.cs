/*
 * Opens a connection menu entry. After a web view is ensured for the addon, the entry's URL is
 * first offered to BAFWindowModel.DispatchLink. A new app window from CreateFavoriteWindow is
 * shown only when that attempt does not finish with true.
 */
using AppWindows;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.BAF;
using MelnoTec.DMS.ClientPlugin.BAF.Models;
using System;
using System.Threading.Tasks;
using IMenuItem = MelnoTec.BAF.Connection.IMenuItem;

/// <summary>
/// Enthält statische Hilfsmethoden für connection Menüs
/// </summary>
internal static class MenuItemActions
{
    public static void OpenMenuItem(ConnectionAddon addon, IMenuItem menuItem, string iconName, string addonId)
    {
        // Nothing opens when no web view can be ensured.
        if (!MelveVoHolder.GetMelveVo().EnsureHasWebView(addonId))
        {
            return;
        }

        // Leading slashes are trimmed before the fixed prefix is added, so "/a/b" and "a/b" yield
        // the same link.
        BAFWindowModel.DispatchLink(addon, menuItem.ApplicationId, StringResolver.GetString(-1710207497) + menuItem.Url.TrimStart('/'), 1000).ContinueWith(task =>
        {
            // A faulted or cancelled task, or a false result, falls through to opening a new
            // window.
            if (task.Status == TaskStatus.RanToCompletion && task.Result)
            {
                return;
            }
            MelveVoHolder.GetMelveVo().ShowAppWindow(addonId, parent =>
            {
                return CreateFavoriteWindow(addon, menuItem, parent, iconName, false);
            });
        });
    }

    internal static IFavoriteAppWindow CreateFavoriteWindow(ConnectionAddon addon, IMenuItem menuItem, IAppParentWindow parentWindow, string iconName, bool restore)
    {
        WebViewWindow x = new WebViewWindow(addon);
        x.Title = menuItem.Name;
        x.ParentWindow = parentWindow;
        // The window's parent is set before the model is built from it, and the model becomes the
        // window's DataContext.
        BAFWindowModel model = new BAFWindowModel(addon, menuItem, x, parentWindow);
        parentWindow.IconName = iconName;
        x.DataContext = model;
        return model.AppWindow;
    }
}
