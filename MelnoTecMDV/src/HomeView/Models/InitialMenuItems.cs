using System;
using System.Linq;
using DevExpress.Mvvm;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;

namespace TorroNix.HomeView.Models
{
    /// <summary>
    /// The start page's entry shown while no cloud connection exists: adds a cloud and shows its
    /// page (HomeViewStartModel.UpdateVisibility sets IsVisible).
    /// </summary>
    internal class InitialCloudItem : MenuItemBase
    {
        public InitialCloudItem(HomeViewStartModel parent)
            : base("InitialCloud", tr._("Add cloud"))
        {
            IconName = Images.icon_cloud_connection_16;
            Command = InitialItems.AddCommand(w => MainActions.AddCloud(w), m => tr._("Error while adding cloud.\nError message:\n{0}", m));
        }
    }

    /// <summary>
    /// The start page's entry shown while no server connection exists: adds a server and shows its
    /// page.
    /// </summary>
    internal class InitialServerItem : MenuItemBase
    {
        public InitialServerItem(HomeViewStartModel parent)
            : base("InitialServer", tr._("Add server"))
        {
            IconName = Images.icon_server_connection_16;
            Command = InitialItems.AddCommand(w => MainActions.AddServer(w), m => tr._("Error while adding server.\nError message:\n{0}", m));
        }
    }

    /// <summary>
    /// The start page's first entry (and a connection's, with the start page permission). What it
    /// asks or offers is not part of this source: it stays hidden.
    /// </summary>
    internal class InitialRequestItem : MenuItemBase
    {
        public InitialRequestItem(IHomeViewContent parent)
            : base("InitialRequest", null)
        {
            IsVisible = false;
        }
    }

    internal static class InitialItems
    {
        /// <summary>An add button's command: adds a connection and shows its page; an error is logged and shown (error: its text from the message).</summary>
        public static DelegateCommand<IHomeViewContent> AddCommand(Func<IParentWindow, SystemConnection> add, Func<string, string> error)
        {
            return new DelegateCommand<IHomeViewContent>(a =>
            {
                try
                {
                    ShowConnection(a, add(a.Parent.ParentWindow));
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                    Message.ErrorBox(a.Parent.ParentWindow, error(ex.Unwrap().Message));
                }
            });
        }

        /// <summary>Shows the page of a connection just added (as the start page's add buttons do); null: nothing added.</summary>
        public static void ShowConnection(IHomeViewContent content, SystemConnection conn)
        {
            if (conn == null)
                return;
            HomeViewConnectionModel connModel = content.Parent.Servers.FirstOrDefault(a => a.Connection == conn);
            if (connModel != null)
            {
                content.Parent.SelectedConnection = connModel;
                content.SelectedMenuItem = null;
            }
        }
    }
}
