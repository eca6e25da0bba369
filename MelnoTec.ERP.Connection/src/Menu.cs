/*
 * Models the application menu in two forms. ERPMenu, MenuGroup and MenuItem store their values in
 * the bindable base class and are copied through the connection's mapper. The legacy classes wrap
 * MainMenuConfig and SubMenuConfig objects that MenuConverter deserializes from a "menu" array in
 * server JSON, and they forward most properties to those objects, so setters write into the
 * wrapped config. Parse or deserialization failures are logged and give an empty menu array rather
 * than an exception.
 */
using MelnoTec.Mapping;
using MelnoTec.SME.SharedTypes.Menu;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Reflection;

namespace MelnoTec.ERP.Connection
{
	[Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public class ERPMenu : BindableClass, IERPMenu, IIndicatorConfig
	{
		/// <summary>
		/// Every property here reads and writes the base class store under a key equal to its own
		/// name.
		/// </summary>
		public string Id
		{
			get => GetProperty<string>("Id");
			set => SetProperty(value, "Id");
		}

		public string Name
		{
			get => GetProperty<string>("Name");
			set => SetProperty(value, "Name");
		}

		public string TileName
		{
			get => GetProperty<string>("TileName");
			set => SetProperty(value, "TileName");
		}

		public string ActionName
		{
			get => GetProperty<string>("ActionName");
			set => SetProperty(value, "ActionName");
		}

		public string Action
		{
			get => GetProperty<string>("Action");
			set => SetProperty(value, "Action");
		}

		public string ActionParameter
		{
			get => GetProperty<string>("ActionParameter");
			set => SetProperty(value, "ActionParameter");
		}

		public string Icon
		{
			get => GetProperty<string>("Icon");
			set => SetProperty(value, "Icon");
		}

		public string IndicatorAppName
		{
			get => GetProperty<string>("IndicatorAppName");
			set => SetProperty(value, "IndicatorAppName");
		}

		public string IndicatorViewName
		{
			get => GetProperty<string>("IndicatorViewName");
			set => SetProperty(value, "IndicatorViewName");
		}

		public string IndicatorFilter
		{
			get => GetProperty<string>("IndicatorFilter");
			set => SetProperty(value, "IndicatorFilter");
		}

		public IMenuGroup[] Groups
		{
			get => GetProperty<IMenuGroup[]>("Groups");
			set => SetProperty(value, "Groups");
		}

		public string MergeGroup
		{
			get => GetProperty<string>("MergeGroup");
			set => SetProperty(value, "MergeGroup");
		}

		public string ViewName
		{
			get => GetProperty<string>("ViewName");
			set => SetProperty(value, "ViewName");
		}

		public string AppName
		{
			get => GetProperty<string>("AppName");
			set => SetProperty(value, "AppName");
		}

		public bool Hidden
		{
			get => GetProperty<bool>("Hidden");
			set => SetProperty(value, "Hidden");
		}

		public MenuConfigType Type
		{
			get => GetProperty<MenuConfigType>("Type");
			set => SetProperty(value, "Type");
		}

		/// <summary>
		/// Fixed at false for bindable menus; ERPMenuLegacy returns true.
		/// </summary>
		public bool ShowOldMenu => false;

		/// <summary>
		/// The copy is produced by the connection's MapTo from ERPMenu to ERPMenu, so a connection
		/// instance is required.
		/// </summary>
		public IERPMenu Clone(ERPConnection conn) { return conn.MapTo<ERPMenu, ERPMenu>(this); } 
	}
	[Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public class MenuGroup : BindableClass, IMenuGroup
	{
		public string Name
		{
			get => GetProperty<string>("Name");
			set => SetProperty(value, "Name");
		}

		public string MergeName
		{
			get => GetProperty<string>("MergeName");
			set => SetProperty(value, "MergeName");
		}

		public IMenuItem[] Items
		{
			get => GetProperty<IMenuItem[]>("Items");
			set => SetProperty(value, "Items");
		}

		public IMenuGroup Clone(ERPConnection conn) { return conn.MapTo<MenuGroup, MenuGroup>(this); } 
	}
	[Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public class MenuItem : BindableClass, IMenuItem, IIndicatorConfig
	{
		public string Id
		{
			get => GetProperty<string>("Id");
			set => SetProperty(value, "Id");
		}

		public int? AppId
		{
			get => GetProperty<int?>("AppId");
			set => SetProperty(value, "AppId");
		}

		public string Name
		{
			get => GetProperty<string>("Name");
			set => SetProperty(value, "Name");
		}

		public string Icon
		{
			get => GetProperty<string>("Icon");
			set => SetProperty(value, "Icon");
		}

		public string AppName
		{
			get => GetProperty<string>("AppName");
			set => SetProperty(value, "AppName");
		}

		public string ViewName
		{
			get => GetProperty<string>("ViewName");
			set => SetProperty(value, "ViewName");
		}

		public bool IsFavourite
		{
			get => GetProperty<bool>("IsFavourite");
			set => SetProperty(value, "IsFavourite");
		}

		public string ViewAction
		{
			get => GetProperty<string>("ViewAction");
			set => SetProperty(value, "ViewAction");
		}

		public string ViewActionParameter
		{
			get => GetProperty<string>("ViewActionParameter");
			set => SetProperty(value, "ViewActionParameter");
		}

		public bool SelectEntites
		{
			get => GetProperty<bool>("SelectEntites");
			set => SetProperty(value, "SelectEntites");
		}

		public string SelectionFilter
		{
			get => GetProperty<string>("SelectionFilter");
			set => SetProperty(value, "SelectionFilter");
		}

		public string IndicatorAppName
		{
			get => GetProperty<string>("IndicatorAppName");
			set => SetProperty(value, "IndicatorAppName");
		}

		public string IndicatorViewName
		{
			get => GetProperty<string>("IndicatorViewName");
			set => SetProperty(value, "IndicatorViewName");
		}

		public string IndicatorFilter
		{
			get => GetProperty<string>("IndicatorFilter");
			set => SetProperty(value, "IndicatorFilter");
		}

		public IMenuItem Clone(ERPConnection conn) { return conn.MapTo<MenuItem, MenuItem>(this); } 
	}
	public static class MenuConverter
	{
		/// <summary>
		/// Root menus get a null application id, so their group items carry no AppId.
		/// </summary>
		internal static IERPMenu[] ConvertMenu(ServerV2.ERPRootProperties root)
		{
			return ConvertMenuInternal(root.ExtendedConfiguration, null);
		}

		/// <summary>
		/// The application's Id is passed to every MenuItemLegacy built from this configuration.
		/// </summary>
		internal static IERPMenu[] ConvertMenu(ServerV2.ERPApplication app)
		{
			return ConvertMenuInternal(app.ExtendedConfiguration, app?.Id);
		}

		/// <summary>
		/// Both RefItem and Application become RefItem, and any other value becomes ActionItem. A
		/// round trip therefore turns Application into RefItem.
		/// </summary>
		public static MenuConfigType ConvertType(this SME.SharedTypes.Menu.MenuConfigType type)
		{
			switch (type)
			{
			case SME.SharedTypes.Menu.MenuConfigType.ActionItem:
				return MenuConfigType.ActionItem;
			case SME.SharedTypes.Menu.MenuConfigType.GroupItem:
				return MenuConfigType.GroupItem;
			case SME.SharedTypes.Menu.MenuConfigType.RefItem:
			case SME.SharedTypes.Menu.MenuConfigType.Application:
				return MenuConfigType.RefItem;
			case SME.SharedTypes.Menu.MenuConfigType.ViewItem:
				return MenuConfigType.ViewItem;
			default:
				return MenuConfigType.ActionItem;
			}
		}

		/// <summary>
		/// Any value outside the four listed falls back to ActionItem.
		/// </summary>
		public static SME.SharedTypes.Menu.MenuConfigType ConvertType(this MenuConfigType type)
		{
			switch (type)
			{
			case MenuConfigType.ActionItem:
				return SME.SharedTypes.Menu.MenuConfigType.ActionItem;
			case MenuConfigType.GroupItem:
				return SME.SharedTypes.Menu.MenuConfigType.GroupItem;
			case MenuConfigType.RefItem:
				return SME.SharedTypes.Menu.MenuConfigType.RefItem;
			case MenuConfigType.ViewItem:
				return SME.SharedTypes.Menu.MenuConfigType.ViewItem;
			default:
				return SME.SharedTypes.Menu.MenuConfigType.ActionItem;
			}
		}

		/// <summary>
		/// Expects a top-level JSON object whose "menu" property is an array. With
		/// {"menu":[{…},{…}]} this returns two ERPMenuLegacy objects numbered 0 and 1. Empty input,
		/// a non-array "menu" or a deserialization error each give an empty array.
		/// </summary>
		private static IERPMenu[] ConvertMenuInternal(string json, int? appId)
		{
			if (!string.IsNullOrEmpty(json))
			{
				try
				{
					JToken jToken = ToJObject(json)?.SelectToken("menu");
					if (jToken != null && jToken.Type == JTokenType.Array)
					{
						// The counter is captured by the query. ToArray enumerates once and in
						// order, so each number matches the entry's array position.
						int i = 0;
						return (from mmc in jToken.ToObject<MainMenuConfig[]>()
							select new ERPMenuLegacy(mmc, appId, i++)).ToArray();
					}
				}
				catch (Exception e)
				{
					Common.Logging.WriteException(e);
				}
			}
			return Array.Empty<IERPMenu>();
		}

		/// <summary>
		/// Returns null for blank input and for parse errors, which are logged. JSON whose top
		/// level is an array also fails JObject.Parse and gives null.
		/// </summary>
		private static JObject ToJObject(string str)
		{
			if (string.IsNullOrWhiteSpace(str))
			{
				return null;
			}
			try
			{
				return JObject.Parse(str);
			}
			catch (Exception e)
			{
				Common.Logging.WriteException(e);
			}
			return null;
		}

		/// <summary>
		/// Uses number 0 and no application id, so Id becomes AppName followed by "_0".
		/// </summary>
		public static IERPMenu Convert(this MainMenuConfig menu)
		{
			return new ERPMenuLegacy(menu, null);
		}
	}
	/// <summary>
	/// Adapter over one MainMenuConfig. Only Id and Groups are held here; every other value lives
	/// in the wrapped config.
	/// </summary>
	public class ERPMenuLegacy : IERPMenu, IIndicatorConfig
	{
		private int m_number;

		private int? m_appId;

		private MainMenuConfig MenuConfig { get; }

		public string Id { get; set; }

		public string Name { get => MenuConfig.Name; set => MenuConfig.Name = value; }

		/// <summary>
		/// Derived from Name on each read through a localized template, and assignments are
		/// ignored.
		/// </summary>
		public string ActionName { get => Common.tr._("{0} starten...", Name); set { } }

		/// <summary>
		/// Shares the config's Name field, so setting TileName also changes Name.
		/// </summary>
		public string TileName { get => MenuConfig.Name; set => MenuConfig.Name = value; }

		public string Icon { get => MenuConfig.Icon; set => MenuConfig.Icon = value; }

		public string MergeGroup { get => MenuConfig.MergeGroup; set => MenuConfig.MergeGroup = value; }

		public string ViewName { get => MenuConfig.ViewName; set => MenuConfig.ViewName = value; }

		public string AppName { get => MenuConfig.AppName; set => MenuConfig.AppName = value; }

		public string IndicatorAppName { get => MenuConfig.IndicatorAppName; set => MenuConfig.IndicatorAppName = value; }

		public string IndicatorViewName { get => MenuConfig.IndicatorViewName; set => MenuConfig.IndicatorViewName = value; }

		public string IndicatorFilter { get => MenuConfig.IndicatorFilter; set => MenuConfig.IndicatorFilter = value; }

		public IMenuGroup[] Groups { get; set; }

		public bool Hidden { get => MenuConfig.Hidden; set => MenuConfig.Hidden = value; }

		/// <summary>
		/// Reads and writes convert between the two MenuConfigType enums using the rules in
		/// MenuConverter.
		/// </summary>
		public MenuConfigType Type
		{
			get
			{
				return MenuConverter.ConvertType(MenuConfig.Type);
			}
			set
			{
				MenuConfig.Type = MenuConverter.ConvertType(value);
			}
		}

		public bool ShowOldMenu => true;

		/// <summary>
		/// MenuConfig must be assigned before Id is built, because AppName reads it. A group exists
		/// only when the config has at least one action, and that single group wraps the same
		/// config. With AppName "Sales" and number 2, Id is "Sales_2".
		/// </summary>
		public ERPMenuLegacy(MainMenuConfig mmc, int? appId, int number = 0)
		{
			MenuConfig = mmc;
			if (mmc.Actions?.Any() ?? false)
			{
				Groups = new MenuGroupLegacy[1]
				{
					new MenuGroupLegacy(MenuConfig, appId)
				};
			}
			else
			{
				Groups = Array.Empty<MenuGroupLegacy>();
			}
			m_number = number;
			m_appId = appId;
			Id = AppName + "_" + number;
		}

		public ERPMenuLegacy()
		{
		}

		/// <summary>
		/// Clones the underlying config and rebuilds groups and items from that copy. Application
		/// id and number carry over, so Id is computed the same way.
		/// </summary>
		public IERPMenu Clone(ERPConnection conn)
		{
			return new ERPMenuLegacy(MenuConfig.Clone(), m_appId, m_number);
		}
	}
	/// <summary>
	/// The single group of a legacy menu. Name is shared with the menu's config, and MergeName
	/// returns a fixed value and ignores assignments.
	/// </summary>
	public class MenuGroupLegacy : IMenuGroup
	{
		private MainMenuConfig MenuConfig { get; }

		public string Name { get => MenuConfig.Name; set => MenuConfig.Name = value; }

		public string MergeName { get => ""; set { } }

		public IMenuItem[] Items { get; set; }

		/// <summary>
		/// Builds one MenuItemLegacy per action, in action order. Actions must be non-null, which
		/// ERPMenuLegacy checks before creating a group.
		/// </summary>
		public MenuGroupLegacy(MainMenuConfig mmc, int? appId)
		{
			MenuConfig = mmc;
			IMenuItem[] items = (from a in MenuConfig.Actions
				select new MenuItemLegacy(a, appId)).ToArray();
			Items = items;
		}

		/// <summary>
		/// Starts from a shallow copy and then replaces Items with a clone of each item. A null
		/// Items stays null, and the copy shares the same MainMenuConfig as the original.
		/// </summary>
		public IMenuGroup Clone(ERPConnection conn)
		{
			MenuGroupLegacy menuGroupLegacy = (MenuGroupLegacy)MemberwiseClone();
			MenuGroupLegacy obj = menuGroupLegacy;
			IMenuItem[] items = Items;
			obj.Items = ((items != null) ? items.Select((IMenuItem a) => a.Clone(conn)).ToArray() : null);
			return menuGroupLegacy;
		}
	}
	/// <summary>
	/// Adapter over one SubMenuConfig. AppId, Id and IsFavourite are held here; the other
	/// properties forward to the config.
	/// </summary>
	public class MenuItemLegacy : IMenuItem, IIndicatorConfig
	{
		private SubMenuConfig MenuConfig { get; }

		public int? AppId { get; set; }

		public string Id { get; set; }

		public string Name { get => MenuConfig.Name; set => MenuConfig.Name = value; }

		public string Icon { get => MenuConfig.Icon; set => MenuConfig.Icon = value; }

		public string AppName { get => MenuConfig.AppName; set => MenuConfig.AppName = value; }

		public string ViewName { get => MenuConfig.ViewName; set => MenuConfig.ViewName = value; }

		public string ViewAction { get => MenuConfig.ViewAction; set => MenuConfig.ViewAction = value; }

		public string ViewActionParameter { get => MenuConfig.ViewActionParameter; set => MenuConfig.ViewActionParameter = value; }

		public bool SelectEntites { get => MenuConfig.SelectEntites; set => MenuConfig.SelectEntites = value; }

		public string SelectionFilter { get => MenuConfig.SelectionFilter; set => MenuConfig.SelectionFilter = value; }

		public string IndicatorAppName { get => MenuConfig.IndicatorAppName; set => MenuConfig.IndicatorAppName = value; }

		public string IndicatorViewName { get => MenuConfig.IndicatorViewName; set => MenuConfig.IndicatorViewName = value; }

		public string IndicatorFilter { get => MenuConfig.IndicatorFilter; set => MenuConfig.IndicatorFilter = value; }

		public bool IsFavourite { get; set; }

		/// <summary>
		/// Id is taken from Name once, at construction. A name of "Orders" gives "subitem_Orders",
		/// and renaming later does not update Id. Items start as favourites.
		/// </summary>
		public MenuItemLegacy(SubMenuConfig smc, int? appId)
		{
			MenuConfig = smc;
			AppId = appId;
			Id = "subitem_" + Name;
			IsFavourite = true;
		}

		/// <summary>
		/// The shallow copy keeps the same SubMenuConfig, so forwarded setters on either instance
		/// change the values seen by both.
		/// </summary>
		public IMenuItem Clone(ERPConnection conn)
		{
			return (MenuItemLegacy)MemberwiseClone();
		}
	}
}
