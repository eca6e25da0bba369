/*
 * Shows one ERP application as an item whose children are its view groups, loaded lazily from the
 * connection on first use. A notification handler reloads the application on its own modify notice
 * and refreshes the children on any view group create, update or delete notice. Update accepts
 * only a newer timestamped copy, then refreshes name, icon and children.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;

using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP.SystemItems
{
	internal class ApplicationItem : ERPSystemItemBase
	{
		private LinkedCollectionSystemItem<ERPViewGroup, ViewGroupItem>	lciViewGroups;

		private ERPApplication											application;
		private RootItem												root;

		public ApplicationItem(ConnectionAddon addon, ERPApplication app, RootItem root)
			: base(app.Id.ToString(), "ApplicationId", app.DisplayName)
		{
			Addon = addon;
			this.application = app;
			this.root = root;

			SetIcon();

			// Subscribed through WeakEventManager, so the connection refers to this handler only
			// weakly; exceptions from Reload are logged rather than passed back to the event
			// source.
			System.Windows.WeakEventManager<ERPConnection, NotificationEventArgs>.AddHandler(Addon.ERPConnection, nameof(ERPConnection.Notifications), (a, b) =>
			{
				if (b.Notifications.Any(n => n.Values.ContainsKey("ApplicationId") && !string.IsNullOrEmpty(n.Values["ApplicationId"]) && n.Values["ApplicationId"] == ItemId && n.Type == NotificationType.AppModified))
				{
					try
					{
						Reload();
					}
					catch (Exception ex)
					{
						Logging.WriteException(ex);
					}
				}

				// This check is not limited to this application: a view group notice for any
				// application refreshes these children, once they have been loaded.
				if (b.Notifications.Any(n => n.Values.ContainsKey("ViewGroupId") && !string.IsNullOrEmpty(n.Values["ViewGroupId"]) && (n.Type == NotificationType.ViewGroupCreated || n.Type == NotificationType.ViewGroupUpdated || n.Type == NotificationType.ViewGroupDeleted)))
				{
					ReloadViewGroups();
				}
			});
		}

		private void SetIcon()
		{
			if (!String.IsNullOrEmpty(application.RootViewGroup?.IconName))
			{
				this.IconName = application.RootViewGroup.IconName;
			}
			else
			{
				this.IconName = "/DMSClientERP;component/Images/app16.png";
			}
		}

		public override ItemVisibility VisibleIn
		{
			get
			{
				return ItemVisibility.Tree | ItemVisibility.Channels | ItemVisibility.Search;
			}
		}

		private LinkedCollectionSystemItem<ERPViewGroup, ViewGroupItem> LCIViewGroups()
		{
			if (lciViewGroups == null)
			{
				// Children are keyed "ViewGroupItem." plus the view group id and are created with
				// this item's Path as parent path; an existing child gets new data through its
				// Reload.
				lciViewGroups = new LinkedCollectionSystemItem<ERPViewGroup, ViewGroupItem>(new List<ERPViewGroup>(), a => "ViewGroupItem." + a.Id.ToString(), a => new ViewGroupItem(Addon, a, Path), (a, b) => b.Reload(a));
				// Called after the assignment because ReloadViewGroups returns early while the
				// field is still null.
				ReloadViewGroups();
			}

			return lciViewGroups;
		}

		public override bool HasChildItems(ItemVisibility vis)
		{
			if (!(vis == ItemVisibility.Tree || vis == ItemVisibility.Channels || vis == ItemVisibility.Search))
			{
				return false;
			}

			if (application.RootViewGroup.HasChildViewGroups.HasValue)
			{
				return application.RootViewGroup.HasChildViewGroups.Value;
			}

			return LCIViewGroups().Collection.Any(a => a.VisibleIn.HasFlag(vis));
		}

		public override ObservableCollection<ISystemItem> ChildItems
		{
			get
			{
				LCIViewGroups().Collection.All(a => a.HasChildItems(ItemVisibility.Tree));
				return LCIViewGroups().Collection;
			}
		}

		private void ReloadViewGroups()
		{
			if (lciViewGroups == null)
			{
				return;
			}

			try
			{
				// True when the list was empty before; the event fires only when the list switches
				// between empty and non-empty, e.g. 0 to 3 children, not 2 to 3.
				bool oldHasViewGroups = (lciViewGroups.Collection.Count == 0);

				lciViewGroups.ChangeCollection(Addon.ERPConnection.GetChildViewGroups(application.RootViewGroup.Id).Where(a => !a.Flags.HasFlag(ERPViewFlags.HideInClient)));

				if (oldHasViewGroups != (lciViewGroups.Collection.Count == 0))
				{
					RaisePropertyChanged("ChildItems");
				}
			}
			catch (Exception ex)
			{
				Logging.WriteException(ex);
			}
		}

		public void Reload()
		{
			Update(Addon.ERPConnection.GetApplications(null, application.Id).FirstOrDefault());
		}

		public void Update(ERPApplication app)
		{
			// A null result or a copy with an equal or older timestamp leaves the item unchanged;
			// e.g. stored 5 and incoming 5 is ignored.
			if (app != null && app.Timestamp > application.Timestamp)
			{
				this.application = app;
				Name = application.DisplayName;
				SetIcon();
				ReloadViewGroups();
			}
		}
	}
}
