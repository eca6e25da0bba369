/*
 * Edits the menu configurations that are stored as JSON properties inside the extended
 * configuration of an application or of the root properties. Update takes three menu properties
 * out of that JSON into Menus, and choosing one through SelectedMenu loads it into the Items tree.
 * Switching to another menu saves the edited tree as JSON into the old menu's Content, and
 * WriteToJson puts every menu back into a configuration string. A CollectionChanged handler
 * mirrors Items into a flat preview list, MenuItems. SelectedItem and SelectedMenuItem keep each
 * other in step, with a shared flag that stops them calling back into each other.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI;
using DevExpress.Mvvm;
using DevExpress.Xpf.Bars;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Collections.Specialized;
using MelnoTec.SME.SharedTypes.Menu;
using IMenuItem = MelnoTec.DMS.ClientPlugin.API.IMenuItem;

namespace MelnoTec.DMS.ClientPlugin.ERP.MenuEditor
{
	internal class MenuRootModelLegacy : ViewModelBase, IMenuRootModel
	{
		/// <summary>
		/// One selectable menu. PropertyName is its JSON key, OriginalContent is the text Update
		/// took out of the configuration, and Content is the edited JSON saved when another menu
		/// was selected. Content stays null until then.
		/// </summary>
		public class MenuSelectionItem
		{
			public string Name { get; set; }

			public string PropertyName { get; set; }

			public string Content { get; set; }

			public string OriginalContent { get; set; }
		}

		/// <summary>
		/// Flat preview of Items, exposed as MenuItems and changed only by ItemsCollectionChanged.
		/// An entry that has an ItemCollection contributes its children here instead of itself.
		/// </summary>
		private ObservableCollection<IMenuItem> m_previewCollection;
		/// <summary>
		/// The "|"-joined Ids of Items as they were after the last load. HasChanges compares
		/// against it to notice entries that were added, removed or reordered.
		/// </summary>
		private string m_order;
		/// <summary>
		/// Defaults for new actions, found by SetDefaults. A null view name means no view was
		/// found, and that disables CanAddViewActionItem.
		/// </summary>
		private string m_defaultAppName;
		private string m_defaultViewName;
		
		/// <summary>
		/// True when no application id was given. Only this root model appends entries for other
		/// applications in LoadFromString.
		/// </summary>
		bool m_isRootModel;
		bool m_inSelectionChange;
		/// <summary>
		/// Set when the selected menu's JSON could not be read. While it is set, Items is never
		/// written back over that menu's stored text.
		/// </summary>
		bool m_loadFailed;

		/// <summary>
		/// The handler is attached before anything is added so the preview follows Items from the
		/// start. Items stays empty until Update selects a menu. SetDefaults runs last because it
		/// needs ElementCache and ApplicationId.
		/// </summary>
		public MenuRootModelLegacy(MgmtCache cache, int? appId, bool isReadOnly = false)
		{
			ApplicationId = appId;
			m_isRootModel = !appId.HasValue;
			IsReadOnly = isReadOnly;
			ElementCache = cache;
			Menus = new ObservableCollection<MenuSelectionItem>();

			Items = new ObservableCollection<MainMenuItemBaseModel>();
			Items.CollectionChanged += ItemsCollectionChanged;

			m_previewCollection = new ObservableCollection<IMenuItem>();
			m_order = string.Empty;

			AddActionItems = new ObservableCollection<BarItem>
			{
				new BarButtonItem
				{
					Content = tr._("Add Group"),
					Command = new DelegateCommand(AddGroupMainItem, CanAddGroupMainItem)
				},
				new BarButtonItem
				{
					Content = tr._("Add Action"),
					Command = new DelegateCommand(AddViewActionItem, CanAddViewActionItem)
				}
			};

			RemoveCommand = new DelegateCommand(RemoveItem, CanRemoveItem);

			SetDefaults();
		}

		public string AddonId => ElementCache.Addon.AddonId;

		public bool AllowOtherApplications => m_isRootModel;

		public bool IsReadOnly { get; private set; }

		/// <summary>
		/// Move is handled as a remove followed by an insert at the new index. Reset rebuilds the
		/// whole preview from Items.
		/// </summary>
		void ItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					AddItems(e.NewItems.OfType<MainMenuItemBaseModel>(), e.NewStartingIndex);
					break;
				case NotifyCollectionChangedAction.Remove:
					RemoveItems(e.OldItems.OfType<MainMenuItemBaseModel>());
					break;
				case NotifyCollectionChangedAction.Replace:
					RemoveItems(e.OldItems.OfType<MainMenuItemBaseModel>());
					AddItems(e.NewItems.OfType<MainMenuItemBaseModel>(), e.NewStartingIndex);
					break;
				case NotifyCollectionChangedAction.Move:
					RemoveItems(e.OldItems.OfType<MainMenuItemBaseModel>());
					AddItems(e.NewItems.OfType<MainMenuItemBaseModel>(), e.NewStartingIndex);
					break;
				case NotifyCollectionChangedAction.Reset:
					m_previewCollection.Clear();
					AddItems(Items, 0);
					break;
				default:
					break;
			}
		}

		void AddItems(IEnumerable<MainMenuItemBaseModel> items, int idx)
		{
			// The preview position is the number of preview slots used by the entries before idx.
			// For example, with Items = [group with 3 children, single entry], inserting at idx 2
			// gives 3 + 1 = 4.
			var previewIndex = Items.Take(idx).Sum(a => a.ItemCollection == null ? 1 : a.ItemCollection.Count);
			foreach (var item in items)
			{
				if (item.ItemCollection != null)
				{
					foreach (var subItem in item.ItemCollection)
					{
						m_previewCollection.Insert(previewIndex++, subItem);
					}
				}
				else
				{
					m_previewCollection.Insert(previewIndex++, item);
				}
			}
		}

		/// <summary>
		/// Removal is done by reference, so the position of the entries in the preview does not
		/// matter.
		/// </summary>
		void RemoveItems(IEnumerable<MainMenuItemBaseModel> items)
		{
			foreach (var item in items)
			{
				if (item.ItemCollection != null)
				{
					foreach (var subItem in item.ItemCollection)
					{
						m_previewCollection.Remove(subItem);
					}
				}
				else
				{
					m_previewCollection.Remove(item);
				}
			}
		}

		public event EventHandler ExpandAll;

		public MgmtCache ElementCache { get; }

		public ISMEHelperService HelperService => GetService<ISMEHelperService>();

		#region IMenuRootModell

		public int? ApplicationId { get; }

		/// <summary>
		/// The configuration is passed by ref so that the JSON left after the menu properties are
		/// removed is written back to the application.
		/// </summary>
		public void Update(MgmtApplication app)
		{
			string json = app.ExtendedConfiguration;
			Update(ref json);
			app.ExtendedConfiguration = json;
		}

		public void Update(MgmtRootProperties props)
		{
			string json = props.ExtendedConfiguration;
			Update(ref json);
			props.ExtendedConfiguration = json;
		}

		/// <summary>
		/// Each RemovePropertyFromJson call takes one property out of extConfig and returns its
		/// text. Afterwards the caller's configuration no longer holds the three menu properties,
		/// and SaveChanges adds them back. The previous PropertyName is kept so the same menu is
		/// selected again after the reload.
		/// </summary>
		public void Update(ref string extConfig)
		{
			string selectedProp = SelectedMenu?.PropertyName;

			Menus.Clear();

			Menus.Add(new MenuSelectionItem
			{
				Name = tr._("Work interface"),
				PropertyName = Constants.ActionMenuConfigProperty,
				OriginalContent = Helper.RemovePropertyFromJson(Constants.ActionMenuConfigProperty, ref extConfig)
			});

			Menus.Add(new MenuSelectionItem
			{
				Name = tr._("Dossier default menu"),
				PropertyName = Constants.MenuConfigDefaultDossierProperty,
				OriginalContent = Helper.RemovePropertyFromJson(Constants.MenuConfigDefaultDossierProperty, ref extConfig)
			});

			Menus.Add(new MenuSelectionItem
			{
				Name = tr._("Document default menu"),
				PropertyName = Constants.MenuConfigDefaultDocumentProperty,
				OriginalContent = Helper.RemovePropertyFromJson(Constants.MenuConfigDefaultDocumentProperty, ref extConfig)
			});

			// The new MenuSelectionItem objects never equal the old reference, so the SelectedMenu
			// setter always reloads Items here, from the fresh OriginalContent. If the previous
			// property is not found, the setter receives null and Items is cleared.
			if (!string.IsNullOrEmpty(selectedProp))
			{
				SelectedMenu = Menus.FirstOrDefault(a => a.PropertyName == selectedProp);
			}
			else
			{
				SelectedMenu = Menus.First();
			}
		}

		public void SaveChanges(MgmtApplication app)
		{
			app.ExtendedConfiguration = WriteToJson(app.ExtendedConfiguration);
		}

		public void SaveChanges(MgmtRootProperties props)
		{
			props.ExtendedConfiguration = WriteToJson(props.ExtendedConfiguration);
		}

		/// <summary>
		/// The selected menu is written from the live Items, because its Content only holds a
		/// snapshot taken when the selection last changed, unless it could not be loaded. Each other
		/// menu uses its stored edit, or its original JSON if it was never opened.
		/// </summary>
		public string WriteToJson(string extConfig)
		{
			foreach (var menEtry in Menus)
			{
				if (menEtry == SelectedMenu && !m_loadFailed)
				{
					extConfig = Helper.AddJsonStringPropertyToJson(extConfig, menEtry.PropertyName, WriteToString());
				}
				else
				{
					extConfig = Helper.AddJsonStringPropertyToJson(extConfig, menEtry.PropertyName, menEtry.Content ?? menEtry.OriginalContent);
				}
			}
			return extConfig;
		}

		/// <summary>
		/// Clearing Items raises Reset, which empties the preview as well. Both flags are reset
		/// before parsing so that state from the previously loaded menu does not carry over.
		/// </summary>
		void LoadFromString(string json)
		{
			Items.Clear();
			m_order = string.Empty;
			m_loadFailed = false;

			if (!string.IsNullOrWhiteSpace(json))
			{
				try
				{
					// If the JSON cannot be read, the exception is logged, any entries added
					// before the failure stay in Items, and the stored JSON is kept when saving.
					var items = JsonConvert.DeserializeObject<SME.SharedTypes.Menu.MainMenuConfig[]>(json);
					// When the JSON is the literal null, this returns early. No application
					// entries are added, m_order stays empty and ExpandAll is not raised.
					if (items == null)
					{
						return;
					}

					foreach (var item in items)
					{
						var mainItem = MenuItemFactory.CreateMainItem(this, ElementCache, item.Convert());
						if (mainItem != null)
						{
							Items.Add(mainItem);
						}
					}
				}
				catch (Exception ex)
				{
					m_loadFailed = true;
					Logging.WriteException(ex);
				}
			}

			// Root model only. An application is appended as an Application-type entry when its
			// own configuration holds a non-empty array under the same property and no
			// RefMainItemModel already names it. Applications are appended in display-name order.
			if (m_isRootModel && SelectedMenu != null)
			{
				foreach (var app in ElementCache.GetMgmtApplications().OrderBy(a => a.DisplayName))
				{
					var appConfig = app.ExtendedConfiguration?.ToJObject().SelectToken(SelectedMenu.PropertyName);
					if (appConfig != null && appConfig.Type == JTokenType.Array && appConfig.Count() > 0
						&& !Items.OfType<RefMainItemModel>().Any(a => a.Application.Name == app.Name))
					{
						var mainConfig = new SME.SharedTypes.Menu.MainMenuConfig
						{
							Type = SME.SharedTypes.Menu.MenuConfigType.Application,
							Icon = "office2013/Action/Icon_box_16x16",
							AppName = app.Name
						};

						var mainItem = MenuItemFactory.CreateMainItem(this, ElementCache, mainConfig.Convert());
						if (mainItem != null)
						{
							Items.Add(mainItem);
						}
					}
				}
			}

			// The order is taken after the appended entries are added, so they count as unchanged.
			m_order = string.Join("|", Items.Select(a => a.Id));
			ExpandAll?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// The selected menu is checked through Items, its Id order and each entry's own
		/// HasChanges. Every other menu counts as changed only when it was visited and its saved
		/// Content differs from OriginalContent.
		/// </summary>
		public bool HasChanges
		{
			get
			{
				var currOrder = string.Join("|", Items.Select(a => a.Id));
				if (currOrder != m_order)
				{
					return true;
				}

				if (Items.OfType<MainMenuItemBaseModel>().Any(a => a.HasChanges))
				{
					return true;
				}

				foreach (var menu in Menus)
				{
					if ((menu != SelectedMenu) && (menu.Content != null) && (menu.Content != menu.OriginalContent))
						return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Writes the current Items as indented JSON in the legacy shape.
		/// </summary>
		string WriteToString()
		{
			var writeItems = Items.OfType<MainMenuItemBaseModel>().ToList();

			// remove trailing apps
			for (var x = writeItems.Count - 1; x >= 0; x--)
			{
				var item = writeItems[x] as RefMainItemModel;
				if (item == null || item.HideMenu)
				{
					break;
				}

				if (x != 0 && writeItems[x - 1] is RefMainItemModel && ((RefMainItemModel)writeItems[x - 1]).Application.DisplayName.CompareTo(item.Application.DisplayName) >= 0)
				{
					break;
				}
				writeItems.RemoveAt(x);
			}

			return JsonConvert.SerializeObject(
				ConvertToLegacy(writeItems.Select(a => a.GetConfig()).ToArray()),
				new JsonSerializerSettings
				{
					Formatting = Formatting.Indented,
					NullValueHandling = NullValueHandling.Ignore,
					DefaultValueHandling = DefaultValueHandling.Include
				});
		}

		/// <summary>
		/// Sub entries from all groups of a main entry are joined into one Actions array, so group
		/// boundaries are not kept. Every sub entry is written with type Action.
		/// </summary>
		SME.SharedTypes.Menu.MainMenuConfig[] ConvertToLegacy(IERPMenu[] menu)
		{
			var res = new List<SME.SharedTypes.Menu.MainMenuConfig>();
			foreach (var item in menu)
			{
				var conv = new SME.SharedTypes.Menu.MainMenuConfig
				{
					AppName = item.AppName,
					IndicatorAppName = item.IndicatorAppName,
					IndicatorFilter = item.IndicatorFilter,
					IndicatorViewName = item.IndicatorViewName,
					MergeGroup = item.MergeGroup,
					Name = item.Name,
					Type = item.Type.ConvertType(),
					ViewName = item.ViewName,
					Hidden = item.Hidden,
					Icon = item.Icon,
				};

				var subs = new List<SubMenuConfig>();
				foreach (var group in item.Groups)
				{
					foreach (var action in group.Items)
					{
						subs.Add(new SubMenuConfig
						{
							AppName = action.AppName,
							Icon = action.Icon,
							IndicatorAppName = action.IndicatorAppName,
							IndicatorFilter = action.IndicatorFilter,
							IndicatorViewName = action.IndicatorViewName,
							Name = action.Name,
							SelectEntites = action.SelectEntites,
							SelectionFilter = action.SelectionFilter,
							Type = SME.SharedTypes.Menu.MenuConfigType.Action,
							ViewAction = action.ViewAction,
							ViewActionParameter = action.ViewActionParameter,
							ViewName = action.ViewName
						});
					}
				}

				conv.Actions = subs.ToArray();
				res.Add(conv);
			}

			return res.ToArray();
		}

		public ObservableCollection<MainMenuItemBaseModel> Items { get => GetValue<ObservableCollection<MainMenuItemBaseModel>>(); set => SetValue(value); }

		public ObservableCollection<IMenuItem> MenuItems => m_previewCollection;

		public ObservableCollection<MenuSelectionItem> Menus { get => GetValue<ObservableCollection<MenuSelectionItem>>(); set => SetValue(value); }

		/// <summary>
		/// Selecting a main entry moves the preview selection to its first child, or to the entry
		/// itself when it has no children. Selecting a sub entry moves the preview selection to its
		/// parent. m_inSelectionChange stops the SelectedMenuItem setter from writing back.
		/// </summary>
		public MenuItemBaseModel SelectedItem
		{
			get => GetValue<MenuItemBaseModel>();
			set
			{
				if (SetValue(value) && !m_inSelectionChange)
				{
					try
					{
						m_inSelectionChange = true;

						if (value is MainMenuItemBaseModel)
						{
							var main = value as MainMenuItemBaseModel;
							if (main.ItemCollection != null && main.ItemCollection.Count > 0)
							{
								SelectedMenuItem = main.ItemCollection.First();
							}
							else
							{
								SelectedMenuItem = main;
							}
						}

						if (value is SubMenuItemBaseModel)
						{
							SelectedMenuItem = (value as SubMenuItemBaseModel).Parent as IMenuItem;
						}
					}
					finally
					{
						m_inSelectionChange = false;
					}

				}
			}
		}

		/// <summary>
		/// An invisible item is stored as null. A top-level entry becomes SelectedItem, and then a
		/// parent whose ItemCollection holds the value replaces it. When neither applies,
		/// SelectedItem is left unchanged.
		/// </summary>
		public IMenuItem SelectedMenuItem
		{
			get => GetValue<IMenuItem>();
			set
			{
				var setVal = value;
				if (setVal?.IsVisible == false)
				{
					setVal = null;
				}

				if (SetValue(setVal) && !m_inSelectionChange)
				{
					try
					{
						m_inSelectionChange = true;

						if (Items.Contains(setVal))
						{
							SelectedItem = setVal as MainMenuItemBaseModel;
						}

						foreach (var item in Items)
						{
							if (item.ItemCollection != null)
							{
								if (item.ItemCollection.Contains(setVal))
								{
									SelectedItem = item;
									break;
								}
							}
						}
					}
					finally
					{
						m_inSelectionChange = false;
					}
				}
			}
		}

		/// <summary>
		/// The order matters: the current tree is saved into the outgoing menu before SetValue,
		/// then the incoming menu is loaded from its Content, or from OriginalContent if it has
		/// none. After a failed load, the outgoing menu keeps what it already had.
		/// </summary>
		public MenuSelectionItem SelectedMenu
		{
			get => GetValue<MenuSelectionItem>();
			set
			{
				if (value != SelectedMenu)
				{
					if (SelectedMenu != null && !m_loadFailed)
					{
						SelectedMenu.Content = WriteToString();
					}
					SetValue(value);

					LoadFromString(SelectedMenu?.Content ?? SelectedMenu?.OriginalContent);
				}
			}
		}

		public DelegateCommand RemoveCommand { get => GetValue<DelegateCommand>(); set => SetValue(value); }

		#endregion

		public ObservableCollection<BarItem> AddActionItems { get => GetValue<ObservableCollection<BarItem>>(); set => SetValue(value); }

		/// <summary>
		/// Names are "New group", then numbered from 2 until no entry has that name. The new group
		/// goes right after the selected main entry, or at the top when nothing is selected.
		/// CanAddGroupMainItem limits the selection to null or a main entry.
		/// </summary>
		public void AddGroupMainItem()
		{
			var config = new ERPMenu();

			var name = tr._("New group");
			var i = 1;
			while (Items.Any(a => a.Name == name))
			{
				name = tr._("New group {0}", ++i);
			}

			config.Type = MelnoTec.ERP.Connection.MenuConfigType.Group;
			config.Name = name;
			config.ActionName = string.Empty;
			config.TileName = string.Empty;
			config.Icon = "office2013/Action/Icon_catalogstyle_justify_16x16";

			var item = MenuItemFactory.CreateMainItem(this, ElementCache, config);
			if (item != null)
			{
				var idx = 0;

				if (SelectedItem != null)
				{
					idx = Items.IndexOf((MainMenuItemBaseModel)SelectedItem) + 1;
				}

				Items.Insert(idx, item);
				SelectedItem = item;
			}

			ExpandAll?.Invoke(this, EventArgs.Empty);
		}

		public bool CanAddGroupMainItem()
		{
			return !IsReadOnly && (SelectedItem == null || SelectedItem is MainMenuItemBaseModel);
		}

		/// <summary>
		/// The parent is the selected container, or the container of the selected sub entry. The
		/// new action goes right after the selected sub entry, or at position 0 when the container
		/// itself is selected. It takes a new Guid as its Id and the defaults from SetDefaults.
		/// </summary>
		public void AddViewActionItem()
		{
			var config = new MenuItem();

			var name = tr._("New action");

			MainMenuItemWithSubItemsBaseModel parent = (SelectedItem is SubMenuItemBaseModel) ?
				(SelectedItem as SubMenuItemBaseModel).Parent as MainMenuItemWithSubItemsBaseModel
				: SelectedItem as MainMenuItemWithSubItemsBaseModel;

			var i = 1;
			while (parent.Items.Any(a => a.Name == name))
			{
				name = tr._("New Action {0}", ++i);
			}

			config.Name = name;

			config.AppName = m_defaultAppName;
			config.ViewName = m_defaultViewName;
			config.Id = Guid.NewGuid().ToString();
			config.Icon = "office2013/Action/Icon_play_16x16";

			var item = MenuItemFactory.CreateSubItem(parent, ElementCache, config);
			if (item != null && parent != null)
			{
				var idx = 0;
				if (SelectedItem != parent)
				{
					idx = parent.Items.IndexOf(SelectedItem) + 1;
				}

				parent.Items.Insert(idx, item);
				SelectedItem = item;
			}

			ExpandAll?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Adding an action needs a default view and a selection that resolves to a container.
		/// </summary>
		public bool CanAddViewActionItem()
		{
			return !IsReadOnly && m_defaultViewName != null
				&& (SelectedItem is SubMenuItemBaseModel ||
					SelectedItem is MainMenuItemWithSubItemsBaseModel);
		}

		public void UpdatePreview()
		{
		}

		public bool AllowNewMenu => false;

		/// <summary>
		/// After removal, the neighbour is selected: the next sibling, or the previous one when the
		/// removed entry was last. For example, removing index 2 of 3 children selects index 1. A
		/// sub entry with no siblings falls back to its parent. Removing the only main entry leaves
		/// nothing selected.
		/// </summary>
		public void RemoveItem()
		{
			if (SelectedItem is SubMenuItemBaseModel)
			{
				var submenu = (SubMenuItemBaseModel)SelectedItem;
				MenuItemBaseModel next;

				var idx = submenu.Parent.Items.IndexOf(submenu);

				if (idx == submenu.Parent.Items.Count - 1)
				{
					idx--;
				}
				else
				{
					idx++;
				}

				if (idx < 0)
				{
					next = submenu.Parent as MenuItemBaseModel;
				}
				else
				{
					next = (MenuItemBaseModel)submenu.Parent.Items[idx];
				}

				submenu.Parent.Items.Remove(submenu);
				SelectedItem = next;
			}
			else if (SelectedItem is MainMenuItemBaseModel)
			{
				var main = (MainMenuItemBaseModel)SelectedItem;

				MenuItemBaseModel next = null;
				var idx = Items.IndexOf(main);

				if (idx == Items.Count - 1)
				{
					idx--;
				}
				else
				{
					idx++;
				}

				if (idx >= 0)
				{
					next = main.Parent.Items[idx];
				}

				Items.Remove(main);
				SelectedItem = next;
			}
			ExpandAll?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Reference entries to other applications cannot be removed.
		/// </summary>
		public bool CanRemoveItem()
		{
			return !IsReadOnly && SelectedItem != null && !(SelectedItem is RefMainItemModel);
		}

		public void OnExpandAll()
		{
			ExpandAll?.Invoke(this, EventArgs.Empty);
		}

		public string DefaultAppName => m_defaultAppName;

		public string DefaultViewName => m_defaultViewName;

		public bool IsRootModel => m_isRootModel;

		/// <summary>
		/// The current application sorts first, because false orders before true, and the rest
		/// follow by display name. Each application's view groups are searched breadth-first from
		/// its root group, with children ordered by display name. The first group that has a view
		/// supplies both defaults. If no view is found, both defaults stay null.
		/// </summary>
		private void SetDefaults()
		{
			var apps = ElementCache.GetMgmtApplications().OrderBy(a => a.Id != ApplicationId).ThenBy(a => a.DisplayName);

			foreach (var app in apps)
			{
				var queue = new Queue<int>();
				queue.Enqueue(app.RootViewGroupId);

				while (queue.Count > 0)
				{
					var id = queue.Dequeue();
					var groups = ElementCache.GetMgmtViewGroupsByParent(id).OrderBy(a => a.DisplayName);
					foreach (var group in groups)
					{
						if (group.HasView)
						{
							var view = ElementCache.GetView(group.Id);
							m_defaultAppName = app.Name;
							m_defaultViewName = view.Name;
							return;
						}

						queue.Enqueue(group.Id);
					}
				}
			}
		}
	}
}
