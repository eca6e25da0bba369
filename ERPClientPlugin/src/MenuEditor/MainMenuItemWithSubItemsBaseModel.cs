/*
 * Models a main menu entry whose children are built from the config's groups. When the root allows
 * the new menu layout, each group becomes a GroupMenuItemModel child. Otherwise the items of all
 * groups are flattened into direct sub-item children. The constructor records the initial child
 * order, and HasChanges compares against that record later. Changes to the collection recompute
 * the summed indicator and ask the root to expand its tree. WriteConfig rebuilds the config's
 * groups from the current children in the same two layouts.
 */
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.ERP.Connection;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using IMenuItem = MelnoTec.DMS.ClientPlugin.API.IMenuItem;

namespace MelnoTec.DMS.ClientPlugin.ERP.MenuEditor
{
	abstract class MainMenuItemWithSubItemsBaseModel : MainMenuItemBaseModel, IMenuItemParentModel
	{
		/// <summary>
		/// Space-joined child ids captured after construction; HasChanges compares the current
		/// order against it.
		/// </summary>
		private string m_order;

        public ObservableCollection<IMenuItem> Items { get; private set; } = new ObservableCollection<IMenuItem>();

        public MainMenuItemWithSubItemsBaseModel(IMenuRootModel parent, MgmtCache cache, IERPMenu config)
			: base(parent, cache, config)
		{
			if(config?.Groups != null)
			{
				// In group mode a null group config is skipped, because CreateGroupItem returns
				// null for it.
				if(parent.AllowNewMenu) {
					foreach(IMenuGroup groupConfig in config.Groups) {
						GroupMenuItemModel subItem = MenuItemFactory.CreateGroupItem(this, cache, groupConfig);
						if(subItem != null) {
							Items.Add(subItem);
						}
					}
				} else {
					// Groups with a null Items list contribute nothing. CreateSubItem throws for
					// an unsupported item, so one bad entry fails the whole constructor.
					foreach(MelnoTec.ERP.Connection.IMenuItem itemConfig in config.Groups.SelectMany((a) => a.Items ?? Enumerable.Empty<MelnoTec.ERP.Connection.IMenuItem>())) {
						SubMenuItemBaseModel subItem = MenuItemFactory.CreateSubItem(this, cache, itemConfig);
						if(subItem != null) {
							Items.Add(subItem);
						}
					}
				}
			}
			// For example, children with ids a, b and c give "a b c". After a move the order "b a
			// c" no longer matches, and HasChanges reports true.
			m_order = string.Join(" ", Items.Select((a) => a.Id));
			UpdateIndicator();
			// Subscribed only after the initial fill, so building the children neither recomputes
			// the indicator per item nor requests an expand.
			Items.CollectionChanged += SubItemsCollectionChanged;
		}

		protected virtual void SubItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			UpdateIndicator();
			// Expanding is posted to the dispatcher, so it runs after the current collection
			// change has finished.
			Parent.HelperService.ThreadDispatcher.BeginInvoke(new System.Action(() =>
			{
				Parent.OnExpandAll();
			}));
		}

		public override ObservableCollection<IMenuItem> EditorSubItems
		{
			get
			{
				return Items;
			}
		}

		public override ObservableCollection<IMenuItem> SubItems
		{
			get
			{
                if(Parent.AllowNewMenu) {
                    // In group mode the result is a new flattened collection of each group's
                    // sub-items on every call. Adding to or removing from it does not change
                    // Items.
                    return new ObservableCollection<IMenuItem>(Items.SelectMany((a) => a.SubItems));
                }
                return Items;
			}
		}

		public void UpdateIndicator()
		{
			// The sum is computed only when no own Indicator is set. For example, visible children
			// with 3 and 5 plus a hidden child with 7 give 8.
			if(Indicator == null) {
				IndicatorValue = SubItems.Where((a) => a.ShowIndicator && a.IndicatorValue > 0).Sum((a) => a.IndicatorValue);
                ShowIndicator = IndicatorValue > 0;
			}
		}

		public override bool HasChanges
		{
			get
			{
				if(base.HasChanges) {
					return true;
				}
				if(Items.OfType<MenuItemBaseModel>().Any((a) => a.HasChanges)) {
					return true;
				}

				string order = string.Join(" ", Items.Select((a) => a.Id));

				if(m_order != order) {
                    return true;
                }

                return false;
			}
		}

		public IMenuRootModel ParentModel
		{
			get
			{
				return Parent;
			}
		}

		protected override void WriteConfig(IERPMenu config)
		{
			if(Parent.AllowNewMenu) {
				// Children that are not GroupMenuItemModel are left out of the written groups.
				config.Groups = Items.OfType<GroupMenuItemModel>().Select(a => a.GetConfig()).ToArray();
			} else {
				// In flat mode all sub-items are written into one group named after the menu
				// itself.
				IMenuGroup group = new MenuGroup();
				group.Name = config.Name;
				group.Items = Items.OfType<SubMenuItemBaseModel>().Select(a => a.GetConfig()).ToArray();
				config.Groups = new IMenuGroup[] { group };
			}
		}

		public override bool CanBeChild(MenuItemBaseModel item)
		{
			if(Parent.AllowNewMenu) {
				return item is GroupMenuItemModel;
			}

			return item is SubMenuItemBaseModel;
		}

		public override void AddChild(MenuItemBaseModel item)
		{
			// The item is detached first so it never sits in two parent collections. Adding it to
			// Items raises the change handler.
			item.RemoveFromParent();
			Items.Add(item);
			if(item is SubMenuItemBaseModel subMenuItem) {
				subMenuItem.Parent = this;
			}
			else if(item is GroupMenuItemModel groupItem) {
                groupItem.Parent = this;
			}
		}
	}
}
