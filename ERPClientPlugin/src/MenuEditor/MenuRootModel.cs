/*
 * Backs a menu editor in which a tree of main menu items (Items) drives a flat preview list and a
 * live menu model. Update loads stored menu configs, or ones migrated from legacy json, into
 * Items. In the root case it also appends a reference item for each application that has a menu,
 * and SaveChanges writes configs back through GetMenu, which trims a tail of such reference items.
 * Every change to Items is mirrored into the preview collection by ItemsCollectionChanged, and the
 * menu model resolves its items against that collection through ConvertItem. SelectedItem (tree)
 * and SelectedMenuItem (preview) update each other behind a reentrancy flag, and HasChanges
 * compares the current main-item order with the one recorded at load.
 */
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI;
using DevExpress.Mvvm;
using DevExpress.Xpf.Bars;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Connection = MelnoTec.ERP.Connection;
using IMenuItem = MelnoTec.DMS.ClientPlugin.API.IMenuItem;

namespace MelnoTec.DMS.ClientPlugin.ERP.MenuEditor
{
    using Connection = MelnoTec.ERP.Connection;
    internal class MenuRootModel : ViewModelBase, IMenuRootModel
    {
        /// <summary>
        /// Ids of all main items joined with "|", recorded at the end of each Update; HasChanges
        /// compares against it to detect any reorder, insertion or removal of main items.
        /// </summary>
        private string m_order = string.Empty;
        /// <summary>
        /// True when no application id was passed; it is exposed both as IsRootModel and as
        /// AllowOtherApplications.
        /// </summary>
        private bool m_isRootModel = false;
        /// <summary>
        /// Flat preview list holding, for each main item in Items order, either its ItemCollection
        /// entries or the main item itself. Only AddItems and RemoveItems change it.
        /// </summary>
        private ObservableCollection<IMenuItem> m_previewCollection;
        /// <summary>
        /// Set by Update when the menu came from legacy json rather than a stored Menu. HasChanges
        /// stays true while it is set, and only the next Update resets it.
        /// </summary>
        private bool m_isMigrated = false;
        /// <summary>
        /// SelectedItem and SelectedMenuItem each set the other; this flag stops the second setter
        /// from writing back into the first and looping.
        /// </summary>
        private bool m_inSelectionChange = false;

        public MenuRootModel(MgmtCache cache, int? appId, bool isReadOnly = false)
        {
            ApplicationId = appId;
            m_isRootModel = appId is null;
            IsReadOnly = isReadOnly;
            ElementCache = cache;
            AddActionItems = new ObservableCollection<BarItem>()
            {
                new BarButtonItem()
                {
                    Content = Common.tr._($"Hauptmenü hinzufügen"),
                    Command = new DelegateCommand(AddGroupMainItem, CanAddGroupMainItem),
                },
                new BarButtonItem()
                {
                    Content = Common.tr._($"Gruppe hinzufügen"),
                    Command = new DelegateCommand(AddGroupItem, CanAddGroupItem),
                },
                new BarButtonItem()
                {
                    Content = Common.tr._($"Unterpunkt hinzufügen"),
                    Command = new DelegateCommand(AddViewActionItem, CanAddViewActionItem),
                },
            };
            // ConvertItem is handed to the menu model so it can map each connection menu item to
            // the preview entry with the same id.
            MenuModel = new AppMenuModel(cache.Addon, null, new AppMenuParams(), ConvertItem, true);

            Items = new ObservableCollection<MainMenuItemBaseModel>();
            // Subscribed while Items is still empty, so every later change, including the Reset
            // raised by Clear in Update, reaches the preview collection.
            Items.CollectionChanged += ItemsCollectionChanged;

            m_previewCollection = new ObservableCollection<IMenuItem>();
            RemoveCommand = new DelegateCommand(RemoveItem, CanRemoveItem);

            // Runs last because it reads ElementCache and ApplicationId, which must already be
            // assigned.
            SetDefaults();
        }

        private IMenuItem ConvertItem(Connection.IMenuItem item)
        {
            // Matches by Id only and returns null when no preview entry has that id.
            return FindMenuItem(item.Id, m_previewCollection);
        }

        /// <summary>
        /// Depth-first pre-order search through items and their SubItems that returns the first
        /// item whose Id equals id. A null list or no match yields null.
        /// </summary>
        private IMenuItem FindMenuItem(string id, IEnumerable<IMenuItem> items)
        {
            if (items is not null)
            {
                foreach (IMenuItem item in items)
                {
                    if (item.Id == id)
                    {
                        return item;
                    }
                    IMenuItem sub = FindMenuItem(id, item.SubItems);
                    if (sub is not null)
                    {
                        return sub;
                    }
                }
            }
            return null;
        }

        public bool IsReadOnly { get; }

        public int? ApplicationId { get; }

        public void OnExpandAll() => ExpandAll?.Invoke(this, EventArgs.Empty);

        public MgmtCache ElementCache { get; }

        public void RemoveItem()
        {
            // Picks the item to select after removal: the next sibling, or the previous one when
            // the removed item is last. Example: with three main items, removing the second gives
            // idx 2 and selects the third; removing the only one gives idx -1 and clears the
            // selection.
            if (SelectedItem is MainMenuItemBaseModel mainItem)
            {
                MenuItemBaseModel selItem = null;
                int idx = Items.IndexOf(mainItem);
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
                    // The neighbour is read before Remove, so idx still counts positions as they
                    // were with the removed item in place.
                    selItem = mainItem.Parent.Items[idx];
                }

                // Removal raises CollectionChanged, which drops the item's entries from the
                // preview collection.
                Items.Remove(mainItem);

                SelectedItem = selItem;
            }
            else if (SelectedItem is not null)
            {
                // Only group and view-action items have a parent resolved here; any other type
                // leaves parent null, and nothing is removed.
                MenuItemBaseModel item = SelectedItem;
                MenuItemBaseModel sel;
                IMenuItemParentModel parent = null;
                if (item is GroupMenuItemModel group)
                {
                    parent = group.Parent;
                }
                else if (item is ViewActionItemModel action)
                {
                    parent = action.Parent;
                }

                if (parent is not null)
                {
                    int idx = parent.Items.IndexOf(item);
                    if (idx == parent.Items.Count - 1)
                    {
                        idx--;
                    }
                    else
                    {
                        idx++;
                    }
                    // When the removed child was the only one, the selection moves up to the
                    // parent; the as-cast yields null if the parent is not a MenuItemBaseModel.
                    if (idx < 0)
                    {
                        sel = parent as MenuItemBaseModel;
                    }
                    else
                    {
                        sel = (MenuItemBaseModel)parent.Items[idx];
                    }
                    parent.Items.Remove(item);
                    SelectedItem = sel;
                }
            }
            ExpandAll?.Invoke(this, EventArgs.Empty);
        }

        public bool CanRemoveItem()
        {
            // Reference main items cannot be removed, because Update generates them from the
            // applications.
            return !IsReadOnly && SelectedItem is not null && SelectedItem is not RefMainItemModel;
        }

        public DelegateCommand RemoveCommand { get => GetValue<DelegateCommand>(nameof(RemoveCommand)); set => SetValue(value, nameof(RemoveCommand)); }

        public bool AllowNewMenu => true;

        public void UpdatePreview()
        {
            // The config comes only from a main item; for any other selection it is null, and
            // ShowOldMenu also forces a null menu, so the model reloads without a configured menu.
            if (SelectedMenuItem is not null)
            {
                Connection.IERPMenu config = (SelectedMenuItem as MainMenuItemBaseModel)?.GetConfig();
                if (config?.ShowOldMenu ?? false)
                {
                    config = null;
                }
                MenuModel.Reload(new() { Menu = config });
            }
        }

        public ObservableCollection<BarItem> AddActionItems { get => GetValue<ObservableCollection<BarItem>>(nameof(AddActionItems)); set => SetValue(value, nameof(AddActionItems)); }

        public MenuItemBaseModel SelectedItem
        {
            get => GetValue<MenuItemBaseModel>(nameof(SelectedItem));
            set
            {
                // SetValue returns false when the value is unchanged, so reselecting the same item
                // does nothing.
                if (SetValue(value, nameof(SelectedItem)))
                {
                    if(!m_inSelectionChange)
                    {
                        try
                        {
                            m_inSelectionChange = true;
                            // A main item with preview entries selects its first entry; otherwise
                            // the main item itself is selected.
                            if (value is MainMenuItemBaseModel main)
                            {
                                if (main.ItemCollection is not null && main.ItemCollection.Count > 0)
                                {
                                    SelectedMenuItem = main.ItemCollection.First();
                                }
                                else
                                {
                                    SelectedMenuItem = main;
                                }
                            }

                            // For a sub item the preview selection is its parent, or the group's
                            // parent when the sub item sits in a group.
                            if (value is SubMenuItemBaseModel subItem)
                            {
                                IMenuItem parent = subItem.Parent as IMenuItem;
                                if (parent is GroupMenuItemModel group)
                                {
                                    parent = group.Parent;
                                }
                                SelectedMenuItem = parent;
                            }
                        }
                        finally
                        {
                            m_inSelectionChange = false;
                        }
                    }
                }
            }
        }

        public AppMenuModel MenuModel { get; }

        public IMenuItem SelectedMenuItem
        {
            get => GetValue<IMenuItem>(nameof(SelectedMenuItem));
            set
            {
                IMenuItem sel = value;
                // A hidden item is stored as null, so the preview never shows an invisible item as
                // selected.
                if (sel is not null && sel.IsVisible == false)
                {
                    sel = null;
                }
                if (SetValue(sel, nameof(SelectedMenuItem)))
                {
                    // Same rule as UpdatePreview: only main items supply a config, and ShowOldMenu
                    // turns it into a null menu.
                    Connection.IERPMenu config = (sel as MainMenuItemBaseModel)?.GetConfig();
                    if ((config?.ShowOldMenu ?? false) == true)
                    {
                        config = null;
                    }
                    MenuModel.Reload(new() { Menu = config });

                     if(!m_inSelectionChange)
                     {
                         try
                         {
                             m_inSelectionChange = true;
                             // Maps the preview selection back to the tree. A main item that is
                             // itself in Items is selected directly; otherwise the main item whose
                             // ItemCollection holds sel is selected. The loop runs in both cases
                             // and can override the first assignment.
                             if (Items.Contains(sel))
                             {
                                 SelectedItem = sel as MenuItemBaseModel;
                             }
                             foreach (MainMenuItemBaseModel i in Items)
                             {
                                 if (i.ItemCollection is not null && i.ItemCollection.Contains(sel))
                                 {
                                     SelectedItem = i;
                                     break;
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
        }

        public event EventHandler ExpandAll;

        public ObservableCollection<MainMenuItemBaseModel> Items { get => GetValue<ObservableCollection<MainMenuItemBaseModel>>(nameof(Items)); set => SetValue(value, nameof(Items)); }

        public ISMEHelperService HelperService => this.GetService<ISMEHelperService>();

        /* To ensure that there is always a main menu item that the main item list is more than one entry, the last item is only taken, if it is a normal MainItem:
                If the menu is used in a app, then the referenced main items are removed completely and the DB only has the normal main items.
                If the menu is used in root, then:
                    - If the list has only one entry and it is a ref item, then the menu config is empty, but the migration value is set
                    - If the list has more than one item and th last item is a ref then, then the ref menu item is removed
        */
        private Connection.IERPMenu[] GetMenu()
        {
            List<MainMenuItemBaseModel> idList = Items.OfType<MainMenuItemBaseModel>().ToList();

            // Walks back from the end and drops reference items while each one is visible and
            // follows another reference whose display name sorts before it. That is the ascending
            // order in which Update appends them. Example: [Main, RefA, RefB] loses RefB and then
            // RefA and keeps [Main]. [RefB, RefA] stops at once and keeps both. A lone [RefA] is
            // dropped, which gives an empty menu.
            for (int i = idList.Count - 1; i >= 0; i--)
            {
                if (idList[i] is not RefMainItemModel reference || reference.HideMenu || i > 0 && idList[i - 1] is RefMainItemModel w && w.Application.DisplayName.CompareTo(reference.Application.DisplayName) >= 0)
                {
                    break;
                }
                idList.RemoveAt(i);
            }

            // Each remaining main item contributes its own config, in tree order.
            return idList.Select(a => a.GetConfig()).ToArray();
        }

        public void SaveChanges(MgmtRootProperties dest)
        {
            dest.Menu = GetMenu();
        }

        public void SaveChanges(MgmtApplication dest)
        {
            dest.Menu = GetMenu();
        }

        public void Update(MgmtRootProperties props)
        {
            Connection.IERPMenu[] menus;
            // With no stored Menu, the legacy config is cut out of ExtendedConfiguration, and the
            // trimmed json is written back to props.
            if (props.Menu is null || !props.Menu.Any())
            {
                string json = props.ExtendedConfiguration;
                menus = Migrate(ref json);
                props.ExtendedConfiguration = json;
                // Migrate never returns null, so the flag is set only when legacy entries were
                // actually found.
                m_isMigrated = menus is not null && menus.Any();
            }
            else
            {
                menus = props.Menu;
                m_isMigrated = false;
            }

            // Clear raises Reset, which empties the preview collection before the items are
            // rebuilt.
            Items.Clear();

            if (menus is not null && menus.Any())
            {
                foreach (Connection.IERPMenu item in menus)
                {
                    MainMenuItemBaseModel main = MenuItemFactory.CreateMainItem(this, ElementCache, item);
                    // The factory may return null; such configs are skipped.
                    if (main is not null)
                    {
                        Items.Add(main);
                    }
                }
            }

            // Adds a reference item, in display-name order, for each application with a Menu that
            // has no reference item yet. GetMenu trims this same tail when saving.
            foreach (MgmtApplication app in ElementCache.GetMgmtApplications().OrderBy(a => a.DisplayName))
            {
                if (app.Menu is not null && !Items.OfType<RefMainItemModel>().Any(r => r.Application.Name == app.Name))
                {
                    ERPMenu erpMenu = new() { Type = MenuConfigType.Reference, Icon = "AddonIcon", AppName = app.Name };
                    MainMenuItemBaseModel main = MenuItemFactory.CreateMainItem(this, ElementCache, erpMenu);
                    if (main is not null)
                    {
                        Items.Add(main);
                    }
                }
            }

            // The baseline is recorded after the references are appended, so generated references
            // alone do not make HasChanges true.
            m_order = string.Join("|", Items.Select(a => a.Id));

            OnExpandAll();
        }

        public void Update(MgmtApplication app)
        {
            Connection.IERPMenu[] menus;
            // Same migration as the root overload, applied to the application's own
            // ExtendedConfiguration.
            if (app.Menu is null || !app.Menu.Any())
            {
                string json = app.ExtendedConfiguration;
                menus = Migrate(ref json);
                app.ExtendedConfiguration = json;
                m_isMigrated = menus is not null && menus.Any();
            }
            else
            {
                menus = app.Menu;
                m_isMigrated = false;
            }

            Items.Clear();
            // Cleared so that the first main item the loop creates becomes the preview selection.
            SelectedMenuItem = null;

            if (menus is not null && menus.Any())
            {
                foreach (Connection.IERPMenu item in menus)
                {
                    MainMenuItemBaseModel main = MenuItemFactory.CreateMainItem(this, ElementCache, item);
                    if (main is not null)
                    {
                        Items.Add(main);
                    }
                    // If the factory returned null, this assigns null again, and the next created
                    // item gets the chance to become the selection.
                    if (SelectedMenuItem is null)
                    {
                        SelectedMenuItem = main;
                    }
                }
            }

            m_order = string.Join("|", Items.Select(a => a.Id));
            OnExpandAll();
        }

        public string DefaultAppName { get; private set; }

        public string DefaultViewName { get; private set; }

        public bool IsRootModel => m_isRootModel;

        public bool AllowOtherApplications => m_isRootModel;

        public string AddonId => ElementCache.Addon.AddonId;

        public bool HasChanges
        {
            get
            {
                // Order is checked first, then migration, then each main item's own changes; the
                // first hit returns true.
                if (string.Join("|", Items.Select(a => a.Id)) != m_order)
                {
                    return true;
                }
                if (m_isMigrated)
                {
                    return true;
                }

                if (Items.OfType<MainMenuItemBaseModel>().Any(a => a.HasChanges))
                {
                    return true;
                }

                return false;
            }
        }

        public ObservableCollection<IMenuItem> MenuItems => m_previewCollection;

        /// <summary>
        /// Always returns an array and never null. Unreadable legacy json is logged and yields an
        /// empty array, and json keeps the property, so saving does not drop the stored menu.
        /// </summary>
        public static Connection.IERPMenu[] Migrate(ref string json)
        {
            // Keeps the untouched json so the catch block can restore it.
            string stored = json;
            // Remove menu config from json, because it is not needed anymore
            string res = Helper.RemovePropertyFromJson("MenuConfig", ref json);

            // When the json has no such property, an empty array is returned.
            if (!string.IsNullOrEmpty(res))
            {
                try
                {
                    // Legacy entries are read as the shared menu type and each one is converted to
                    // a connection menu config.
                    SME.SharedTypes.Menu.MainMenuConfig[] mc = JsonConvert.DeserializeObject<SME.SharedTypes.Menu.MainMenuConfig[]>(res);
                    if (mc is null)
                    {
                        // JSON whose content is null deserializes to null, which is treated like
                        // no entries.
                        return System.Array.Empty<Connection.IERPMenu>();
                    }
                    return mc.Select(a => MenuConverter.Convert(a)).ToArray();
                }
                catch (System.Exception ex)
                {
                    Common.Logging.WriteException(ex);
                    json = stored;
                }
            }
            return System.Array.Empty<Connection.IERPMenu>();
        }

        public void AddGroupItem()
        {
            IMenuGroup g = new MenuGroup();
            g.Name = Common.tr._($"Gruppe");
            int i = 1;
            // The name is made unique against the names of the main items in Items, not the
            // groups. Each clash bumps the numeric suffix, starting at _2.
            while (Items.Any(a => a.Name == g.Name))
            {
                g.Name = Common.tr._($"Gruppe_{++i}");
            }

            MainMenuItemWithSubItemsBaseModel mainItem = null;

            // A selected main item receives the group at position 0. A selected group places the
            // new group right after itself within the same main item. Any other selection adds
            // nothing and raises no ExpandAll.
            if (SelectedItem is MainMenuItemWithSubItemsBaseModel main)
            {
                mainItem = main;
            }
            else if (SelectedItem is GroupMenuItemModel group)
            {
                mainItem = group.Parent;
            }
            else
            {
                return;
            }

            GroupMenuItemModel model = MenuItemFactory.CreateGroupItem(mainItem, this.ElementCache, g);

            if (model is not null && mainItem is not null)
            {
                int idx = 0;
                if (SelectedItem != mainItem)
                {
                    // Example: with groups [G1, G2] and G1 selected, IndexOf gives 0, so the new
                    // group is inserted at 1, between G1 and G2.
                    idx = mainItem.Items.IndexOf(SelectedItem) + 1;
                }
                mainItem.Items.Insert(idx, model);
                SelectedItem = model;
            }
            ExpandAll?.Invoke(this, EventArgs.Empty);
        }

        public bool CanAddGroupItem()
        {
            return !IsReadOnly && (SelectedItem is GroupMenuItemModel || SelectedItem is MainMenuItemWithSubItemsBaseModel);
        }

        public void AddGroupMainItem()
        {
            Connection.IERPMenu m = new ERPMenu();
            string tileName = Common.tr._($"Neue Gruppe");
            int i = 1;
            // The tile name and the menu name are each made unique among the main items with the
            // same numbered-suffix scheme. The app and view come from the defaults found by
            // SetDefaults.
            while (Items.Any(a => a.TileName == tileName))
            {
                tileName = Common.tr._($"Neue Gruppe_{++i}");
            }

            string menuName = Common.tr._($"Neues Hauptmenü");
            i = 1;
            while (Items.Any(a => a.Name == menuName))
            {
                menuName = Common.tr._($"Neues Hauptmenü_{++i}");
            }

            m.Type = MenuConfigType.Item;
            m.TileName = tileName;
            m.Name = menuName;
            m.ActionName = Common.tr._($"{menuName} anzeigen");
            m.Icon = "MenuItemIcon";
            m.AppName = DefaultAppName;
            m.ViewName = DefaultViewName;

            MainMenuItemBaseModel model = MenuItemFactory.CreateMainItem(this, ElementCache, m);

            if (model is not null)
            {
                int idx = 0;
                if (SelectedItem != null)
                {
                    // Inserts after the selected main item, or at the top when nothing is
                    // selected. CanAddGroupMainItem allows only those two selections, so the cast
                    // holds when the command is used.
                    idx = Items.IndexOf((MainMenuItemBaseModel)SelectedItem) + 1;
                }
                Items.Insert(idx, model);
                SelectedItem = model;
            }
            ExpandAll?.Invoke(this, EventArgs.Empty);
        }

        public bool CanAddGroupMainItem()
        {
            return !IsReadOnly && (SelectedItem is null || SelectedItem is MainMenuItemBaseModel);
        }

        public void AddViewActionItem()
        {
            Connection.IMenuItem item = new MenuItem();
            string str = Common.tr._($"Neuer Unterpunkt");
            int i = 1;
            GroupMenuItemModel groupModel = null;
            // The target is the selected group, or the group that holds the selected sub item.
            // Other selections, and sub items whose parent is not a group, return without adding.
            if (SelectedItem is GroupMenuItemModel group)
            {
                groupModel = group;
            }
            else if (SelectedItem is SubMenuItemBaseModel subModel)
            {
                groupModel = subModel.Parent as GroupMenuItemModel;
                if (groupModel is null)
                {
                    return;
                }
            }
            else
            {
                return;
            }

            // Uniqueness is checked only within the target group's items.
            while (groupModel.Items.Any(a => a.Name == str))
            {
                str = Common.tr._($"Neuer Unterpunkt_{++i}");
            }

            item.Name = str;
            item.Id = System.Guid.NewGuid().ToString();
            item.Name = Common.tr._($"Unterpunkt hinzufügen");
            item.AppName = DefaultAppName;
            item.ViewName = DefaultViewName;
            item.Icon = "MenuViewGroupIcon";
            SubMenuItemBaseModel model = MenuItemFactory.CreateSubItem(groupModel, this.ElementCache, item);

            if (model is not null)
            {
                int idx = 0;
                // Placed right after the selected sibling, or first when the group itself is
                // selected.
                if (SelectedItem != groupModel)
                {
                    idx = groupModel.Items.IndexOf(SelectedItem) + 1;
                }
                groupModel.Items.Insert(idx, model);
                SelectedItem = model;
            }
            ExpandAll?.Invoke(this, EventArgs.Empty);
        }

        public bool CanAddViewActionItem()
        {
            // Needs DefaultViewName, which stays null when SetDefaults finds no view in any
            // application.
            return !IsReadOnly && DefaultViewName is not null && (SelectedItem is SubMenuItemBaseModel || SelectedItem is GroupMenuItemModel);
        }

        private void SetDefaults()
        {
            // The own application sorts first, because false orders before true; the rest follow
            // by display name. Each application's view groups are walked breadth-first from its
            // root, children by display name, and the first group with a view sets both defaults
            // and ends the search.
            foreach (MgmtApplication app in ElementCache.GetMgmtApplications().OrderBy(a => a.Id != ApplicationId).ThenBy(a => a.DisplayName))
            {
                Queue<int> men = new();
                men.Enqueue(app.RootViewGroupId);
                while (men.Count > 0)
                {
                    foreach (MgmtViewGroup viewGroup in ElementCache.GetMgmtViewGroupsByParent(men.Dequeue()).OrderBy(a => a.DisplayName))
                    {
                        if (viewGroup.HasView)
                        {
                            MgmtView view = ElementCache.GetView(viewGroup.Id);
                            DefaultAppName = app.Name;
                            DefaultViewName = view.Name;
                            return;
                        }

                        men.Enqueue(viewGroup.Id);
                    }
                }
            }
        }

        private void ItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Move and Replace are handled as a remove followed by an insert at the new index.
            // Reset rebuilds the whole preview from Items.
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
            }
        }

        private void AddItems(IEnumerable<MainMenuItemBaseModel> items, int idx)
        {
            // The preview position is the total of the preview entries of the main items before
            // idx: the ItemCollection count, or 1 when it is null. Example: with A holding 3
            // entries and B having none, inserting at idx 2 starts at preview index 3 + 1 = 4.
            int preIdx = Items.Take(idx).Sum(a => a.ItemCollection is null ? 1 : a.ItemCollection.Count);

            foreach (MainMenuItemBaseModel item in items)
            {
                if (item.ItemCollection is not null)
                {
                    foreach (IMenuItem model in item.ItemCollection)
                    {
                        // Entries are inserted one after another from preIdx, keeping the main
                        // item's own order.
                        m_previewCollection.Insert(preIdx++, model);
                    }
                }
                else
                {
                    m_previewCollection.Insert(preIdx++, item);
                }
            }
        }

        private void RemoveItems(IEnumerable<MainMenuItemBaseModel> items)
        {
            // Entries are removed by instance, using each main item's current ItemCollection;
            // entries not found are left as they are.
            foreach (MainMenuItemBaseModel item in items)
            {
                if (item.ItemCollection is not null)
                {
                    foreach (IMenuItem model in item.ItemCollection)
                    {
                        m_previewCollection.Remove(model);
                    }
                }
                else
                {
                    m_previewCollection.Remove(item);
                }
            }
        }
    }
}
