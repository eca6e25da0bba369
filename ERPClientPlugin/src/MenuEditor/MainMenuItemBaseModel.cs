using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI;
using DevExpress.Mvvm;
using System.Collections.ObjectModel;
using IMenuItem = MelnoTec.DMS.ClientPlugin.API.IMenuItem;

namespace MelnoTec.DMS.ClientPlugin.ERP.MenuEditor
{
    /// <summary>
    /// Base class for all main menu items, containing common data structures.
    /// </summary>
    internal abstract class MainMenuItemBaseModel : MenuIndicatorBaseModel
    {
        private bool m_loaded;

        /// <summary>
        /// Takes the entry's name, tile, main item and icon from its configuration; the configuration is kept (cloned)
        /// as the baseline for HasChanges and GetConfig.
        /// </summary>
        protected MainMenuItemBaseModel(IMenuRootModel parent, MgmtCache cache, IERPMenu config)
            : base(cache, () => parent?.HelperService, config)
        {
            Parent = parent;
            OriginalConfig = config.Clone(cache.Addon.ERPConnection);
            Name = config.Name;
            TileName = config.TileName;
            MainItemName = config.ActionName;
            IconName = config.Icon;
            ChangeIconCommand = new DelegateCommand(PerformChangeIcon);
            m_loaded = true;
        }

        protected abstract void WriteConfig(IERPMenu config);

        /// <summary>
        /// Access the item collection if it exists. Otherwise null.
        /// </summary>
        public virtual ObservableCollection<IMenuItem> ItemCollection => null;

        /// <summary>
        /// Access the application id of the configured menu item.
        /// </summary>
        public int? ApplicationId => Parent?.ApplicationId;

        public IMenuRootModel Parent { get; set; }

        /// <summary>
        /// Keep the original item config for reference
        /// </summary>
        protected IERPMenu OriginalConfig { get; }

        /// <summary>
        /// The stored names and icon are compared directly, so null and empty count as different
        /// here, unlike the merge-group checks.
        /// </summary>
        public override bool HasChanges
        {
            get
            {
                if (base.HasChanges)
                {
                    return true;
                }
                if (OriginalConfig.Name != Name)
                {
                    return true;
                }
                if (OriginalConfig.TileName != TileName)
                {
                    return true;
                }
                if (OriginalConfig.ActionName != MainItemName)
                {
                    return true;
                }
                if (OriginalConfig.Icon != IconName)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Generate a new config tree with all information.
        /// </summary>
        public IERPMenu GetConfig()
        {
            // The original config is cloned so fields not edited here are kept; shared fields are
            // set first, then ModifiyConfig, then the subclass's own fields.
            IERPMenu newConfig = OriginalConfig.Clone(this.ElementCache.Addon.ERPConnection);
            newConfig.Name = this.Name;
            newConfig.TileName = this.TileName;
            newConfig.ActionName = this.MainItemName;
            newConfig.Icon = this.IconName;

            this.ModifiyConfig(newConfig);
            this.WriteConfig(newConfig);

            return newConfig;
        }

        /// <inheritdoc/>
        protected override void OnPropertyChanged()
        {
            base.OnPropertyChanged();

            // Until m_loaded is set, property changes do not update the root preview.
            if (m_loaded)
                Parent?.UpdatePreview();
        }

        public override string Name
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        /// <summary>
        /// Name of the tile to navigate to
        /// </summary>
        public string TileName
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        /// <inheritdoc/>
        public override string IconName
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        /// <summary>
        /// Command to override the change icon
        /// </summary>
        public DelegateCommand ChangeIconCommand
        {
            get => GetValue<DelegateCommand>();
            set => SetValue(value);
        }

        /// <summary>
        /// Change the used icon name via the icon selector dialog.
        /// </summary>
        private void PerformChangeIcon()
        {
            var dlg = new SME.GUI.Views.IconNameSelection();
            var model = new SME.GUI.Models.IconNameSelectionModel(this.IconName, dlg, true);
            dlg.DataContext = model;

            // Only a confirmed dialog changes the icon; a null selection is stored as an empty
            // string.
            if (Parent.HelperService.HostDialog(dlg) == true)
            {
                this.IconName = model.SelectedIconName ?? string.Empty;
            }
        }

        #region Behavior

        /// <inheritdoc/>
        public override void RemoveFromParent()
        {
            Parent.Items.Remove(this);
            Parent = null;
        }

        /// <inheritdoc/>
        public override bool CanBeSibling(MenuItemBaseModel item)
        {
            return item is MainMenuItemBaseModel && item != this;
        }

        /// <inheritdoc/>
        public override void AddSibling(MenuItemBaseModel item, bool before)
        {
            item.RemoveFromParent();

            // If this item is not found, idx is -1 and the new item goes to the front.
            int idx = Parent.Items.IndexOf(this);
            if (before && idx >= 0)
            {
                Parent.Items.Insert(idx, (MainMenuItemBaseModel)item);
            }
            else
            {
                Parent.Items.Insert(idx + 1, (MainMenuItemBaseModel)item);
            }
            ((MainMenuItemBaseModel)item).Parent = Parent;

            // Make sure everything is fully updated
            Parent.OnExpandAll();
        }


        /// <summary>
        /// Allow editing only if the menu is not marked re/readonly.
        /// </summary>
        public bool IsReadOnly => Parent?.IsReadOnly ?? false;
        #endregion
    }
}
