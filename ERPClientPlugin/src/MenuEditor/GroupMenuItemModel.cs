/*
 * Models an editable menu group in the menu editor tree: it loads its sub-items from an IMenuGroup
 * configuration, checks edits against a clone of that configuration, and writes a new
 * configuration back out. The constructor fills Items through MenuItemFactory.CreateSubItem, then
 * subscribes to collection changes and records the initial id order, which HasChanges later
 * compares along with name, merge name and child changes. Property changes made after loading
 * refresh the root model's preview. The move methods shift items between this group's Items and
 * its parent's Items and keep each moved item's Parent pointing at its new owner.
 */
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI.Models;
using DevExpress.Mvvm.DataAnnotations;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using IMenuItem = MelnoTec.DMS.ClientPlugin.API.IMenuItem;

namespace MelnoTec.DMS.ClientPlugin.ERP.MenuEditor
{
    internal class GroupMenuItemModel : MenuItemBaseModel, IMenuItemParentModel
    {
        /// <summary>
        /// Set only at the end of the constructor, so property setters that run while loading do
        /// not trigger preview updates in OnPropertyChanged.
        /// </summary>
        private bool m_loaded;

        public ObservableCollection<IMenuItem> Items { get; private set; } = new ObservableCollection<IMenuItem>();

        public GroupMenuItemModel(MainMenuItemWithSubItemsBaseModel parent, MgmtCache cache, IMenuGroup config) : base(cache)
        {
            this.IconName = "menu_group.png";
            // The clone is the baseline for HasChanges and the starting point of GetConfig; the
            // passed-in config is kept separately as Config.
            this.OriginalConfig = config.Clone(cache.Addon.ERPConnection);
            Parent = parent;
            Config = config;

            Name = config.Name;
            MergeName = config.MergeName;
            if (config.Items != null)
            {
                foreach (var configItem in config.Items)
                {
                    // Configuration items for which the factory returns null are skipped, so they
                    // are absent from Items and from any config later built by GetConfig.
                    var item = MenuItemFactory.CreateSubItem(this, cache, configItem);
                    if (item != null)
                    {
                        Items.Add(item);
                    }
                }
            }
            // Subscribed only after the load loop, so the initial Adds do not fire UpdateIndicator
            // or the expand-all call.
            Items.CollectionChanged += this.SubItemsCollectionChanged;

            // Remeber order to check for modifications.
            PreviousOrder = string.Join("|", Items.Select(n => n.Id));

            m_loaded = true;
        }

        protected override void OnPropertyChanged()
        {
            base.OnPropertyChanged();

            if (m_loaded)
                Parent?.ParentModel?.UpdatePreview();
        }

        protected virtual void SubItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateIndicator();
            // BeginInvoke queues the expand-all on the dispatcher instead of running it inside the
            // collection change notification.
            Parent.Parent.HelperService.ThreadDispatcher.BeginInvoke(new Action(() => Parent.Parent.OnExpandAll()));
        }

        /// <summary>
        /// Checks if the configuration is valid for this type of menu item.
        /// </summary>
        /// <param name="config">the configuration to check.</param>
        /// <returns>true if the configuration is valid.</returns>
        public static bool IsValidType(IMenuGroup config)
        {
            // The old standard for groups.
            return true;
        }

        /// <summary>
        /// Keep the original config
        /// </summary>
        protected IMenuGroup OriginalConfig { get; }

        /// <summary>
        /// Create a model item for the given configuration item
        /// </summary>
        /// <param name="cache">element cache containing all loaded views/app/groups</param>
        /// <param name="config">configuration item to load</param>
        /// <returns>a item model for the given configuration</returns>
        public static GroupMenuItemModel CreateModel(MainMenuItemWithSubItemsBaseModel parent, MgmtCache cache, IMenuGroup config)
        {
            return new GroupMenuItemModel(parent, cache, config);
        }

        /// <inheritdoc/>
        public override ObservableCollection<IMenuItem> SubItems => Items;

        public override string Name
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string MergeName
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string PreviousOrder
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public string Order
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public override bool HasChanges
        {
            get
            {
                if (OriginalConfig.Name != Name)
                {
                    return true;
                }

                // Null and empty merge names count as equal here, while Name on the line above is
                // compared exactly, so null versus empty there counts as a change.
                if ((OriginalConfig.MergeName ?? string.Empty) != (MergeName ?? string.Empty))
                {
                    return true;
                }

                if (Items.OfType<MenuItemBaseModel>().Any(n => n.HasChanges))
                {
                    return true;
                }

                // Order is recomputed as a side effect of reading HasChanges. Example: items with
                // ids a and b load as PreviousOrder "a|b"; after swapping them Order is "b|a", so
                // a pure reorder is reported as a change.
                Order = string.Join("|", Items.Select(n => n.Id));
                if (PreviousOrder != Order)
                {
                    return true;
                }

                return false;
            }
        }

        [Command]
        public void ChangeIcon()
        {
        }

        /// <summary>
        /// By the DevExpress convention for a [Command] method, this Can-method belongs to
        /// ChangeIcon, and since it returns false the command cannot run.
        /// </summary>
        public bool CanChangeIcon()
        {
            return false;
        }

        /// <summary>
        /// Generate a new config tree with all information.
        /// </summary>
        public IMenuGroup GetConfig()
        {
            // Starting from the original clone carries over fields this model does not edit;
            // WriteConfig then replaces Items.
            IMenuGroup newConfig = OriginalConfig.Clone(this.ElementCache.Addon.ERPConnection);
            newConfig.Name = this.Name;
            newConfig.MergeName = this.MergeName;

            this.WriteConfig(newConfig);

            return newConfig;
        }

        /// <summary>
        /// Write type specific information
        /// </summary>
        /// <param name="config"></param>
        protected virtual void WriteConfig(IMenuGroup config)
        {
            // Only SubMenuItemBaseModel entries are written; any other item type in Items is left
            // out of the resulting config.
            config.Items = this.Items.OfType<SubMenuItemBaseModel>().Select(n => n.GetConfig()).ToArray();
        }

        public MainMenuItemWithSubItemsBaseModel Parent { get; set; }
        public IMenuGroup Config { get; }

        /// <summary>
        /// Access the parent model (type of <see cref="IMenuRootModel"/>)
        /// </summary>
        public IMenuRootModel ParentModel => Parent.Parent;

        /// <summary>
        /// Access the application id of the configured menu item.
        /// </summary>
        public int? ApplicationId => Parent?.ApplicationId;

        #region Menu behavior

        /// <inheritdoc/>
        public override bool CanBeChild(MenuItemBaseModel item)
        {
            return item is SubMenuItemBaseModel;
        }

        /// <inheritdoc/>
        public override void AddChild(MenuItemBaseModel item)
        {
            // Detaching first keeps the item from sitting in two collections; the Add then raises
            // SubItemsCollectionChanged.
            item.RemoveFromParent();
            this.Items.Add(item);
            if (item is SubMenuItemBaseModel smi)
            {
                smi.Parent = this;
            }
        }

        /// <inheritdoc/>
        public override bool CanBeSibling(MenuItemBaseModel item)
        {
            return item is GroupMenuItemModel && item != this;
        }

        /// <inheritdoc/>
        public override void AddSibling(MenuItemBaseModel item, bool before)
        {
            item.RemoveFromParent();

            // If this group is not found, idx is -1 and both branches insert at index 0; otherwise
            // idx places the item before this group and idx + 1 after it.
            int idx = Parent.Items.IndexOf(this);
            if (before && idx >= 0)
            {
                Parent.Items.Insert(idx, (GroupMenuItemModel)item);
            }
            else
            {
                Parent.Items.Insert(idx + 1, (GroupMenuItemModel)item);
            }
            ((GroupMenuItemModel)item).Parent = Parent;
            Parent?.Parent?.OnExpandAll();
        }

        /// <inheritdoc/>
        public override void RemoveFromParent()
        {
            Parent.Items.Remove(this);
            Parent = null;
        }

        #endregion

        #region Indicator handling

        /// <inheritdoc/>
        public void UpdateIndicator()
        {
            // The indicator belongs to the parent main item, so the group only forwards the
            // update.
            Parent?.UpdateIndicator();
        }
        #endregion
    }

}
