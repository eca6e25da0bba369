using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;


namespace MelnoTec.DMS.ClientPlugin.API
{
	/// <summary>
	/// Matches the shape of IActionLink, but names the link ActionLink.
	/// </summary>
	public interface IConnectionNotificationAction
	{
		/// <summary>
		/// DisplayName of the ActionLink
		/// </summary>
		string DisplayName { get; }

		/// <summary>
		/// Link to the action
		/// </summary>
		string ActionLink { get; }

		/// <summary>
		/// IsDefault
		/// </summary>
		bool IsDefault { get; }
	}

	/// <summary>
	/// DueDate is not nullable despite being described as optional, so "no due date" must be
	/// expressed by some default value.
	/// </summary>
	public interface IConnectionNotification
	{
		/// <summary>
		/// Optional id, can safely be null
		/// </summary>
		string Id { get; }

		/// <summary>
		/// Use for sorting
		/// </summary>
		int? SortValue { get; }

		/// <summary>
		/// Display for now
		/// </summary>
		DateTime? DisplayDate { get; }

		/// <summary>
		/// Optional duedate
		/// </summary>
		DateTime DueDate { get; }

		/// <summary>
		/// Title or Type, visible in notifications main view
		/// </summary>
		string Title { get; }

		/// <summary>
		/// Description of the notification, visiable in notifications details view and as tooltip in main view
		/// </summary>
		string Description { get; }

		/// <summary>
		/// List of actions
		/// </summary>
		IEnumerable<IConnectionNotificationAction> Actions { get; }
	}

	/// <summary>
	/// Public interface to plugin classes.
	///
	/// This interface allows plugin objects to provide actions for
	/// the MainForm's context menus.
	///
	/// </summary>
	public interface IConnectionAddon : IDisposable
	{
		/// <summary>
		/// These are the items shown under the connection in the tree.
		/// </summary>
		ObservableCollection<ISystemItem> RootItems { get; }

		/// <summary>
		/// Config and menu items come as tasks, so an addon can load them without blocking the
		/// host.
		/// </summary>
		Task<ObservableCollection<IConfigItem>> ConfigItems { get; }
		Task<ObservableCollection<IMenuItem>> MenuItems { get; }

		/// <summary>
		/// Both lists are returned through out parameters, so an implementation must assign both,
		/// possibly to empty sequences.
		/// </summary>
		void GetActions(IActionContext context, out IEnumerable<IAction> actions, out IEnumerable<IToolbarAction> toolbarActions);
		/// <summary>
		/// The token is kept between calls; hasChanged tells the caller whether the returned list
		/// differs from the one for the previous token.
		/// </summary>
		IEnumerable<IConnectionNotification> GetNotifications(ref object token, out bool hasChanged);
		/// <summary>
		/// Receives the bytes given to IMelveVo.GenerateActionLink for this owner.
		/// </summary>
		IExtAction ResolveExtAction(byte[] data);

		IEnumerable<IPhoneLookupResult> LookupPhoneNumber(string phoneNumber);

		IEnumerable<ILinkHandler> LinkHandler { get; }

		/// <summary>
		/// The bool result answers whether disconnecting may proceed.
		/// </summary>
		bool Disconnecting();
		void ProcessLink(string param, LinkOpenType openType, IParentWindow parentWindow);
		/// <summary>
		/// restoreId and restoreParams are the values that an IFavoriteAppWindow exposed earlier.
		/// </summary>
		IFavoriteAppWindow RestoreWindow(IAppParentWindow pwin, string restoreId, string restoreParams);

		IEnumerable<IPluginConfigItem> LoadPluginConfigurationItems();
		void SavePluginConfigurationItems(IEnumerable<IPluginConfigItem> items);
		Task<IEnumerable<IPluginStatusItem>> GetPluginStatusItems();
		Task<IDictionary<string, string>> GetConfiguration();
		Task<bool> HasDatev { get; }
	}

}
