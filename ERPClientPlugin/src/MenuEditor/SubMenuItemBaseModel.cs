using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI;
using MelnoTec.SME.GUI.Models;
using MelnoTec.SME.GUI.Views;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace MelnoTec.DMS.ClientPlugin.ERP.MenuEditor
{
    /// <summary>
    /// Base for editable sub-menu entries: name and icon, reordering among siblings, change
    /// tracking and writing back to configuration.
    /// </summary>
    internal abstract class SubMenuItemBaseModel : MenuIndicatorBaseModel
    {
        /// <summary>
        /// Takes the entry's name and icon from its configuration; the configuration is kept (cloned) as the baseline
        /// for HasChanges and GetConfig.
        /// </summary>
        protected SubMenuItemBaseModel(IMenuItemParentModel parent, MgmtCache cache, MelnoTec.ERP.Connection.IMenuItem config)
            : base(cache, () => parent?.ParentModel?.HelperService, config)
        {
            Parent = parent;
            OriginalConfig = config.Clone(cache.Addon.ERPConnection);
            Name = config.Name;
            IconName = config.Icon;
            ChangeIconCommand = new DelegateCommand(PerformChangeIcon);
        }

        /// <summary>
        /// Gets the application identifier.
        /// </summary>
        /// <value>
        /// The application identifier.
        /// </value>
        public int? ApplicationId => Parent?.ApplicationId;

        /// <summary>
        /// Gets or sets the parent.
        /// </summary>
        /// <value>
        /// The parent.
        /// </value>
        public IMenuItemParentModel Parent { get; set; }

        /// <summary>
        /// Gets the original configuration.
        /// </summary>
        /// <value>
        /// The original configuration.
        /// </value>
        protected MelnoTec.ERP.Connection.IMenuItem OriginalConfig { get; }

        /// <summary>
        /// Updates the parent indicator.
        /// </summary>
        protected override void UpdateParentIndicator()
            => Parent?.UpdateIndicator();

        /// <summary>
        /// Gets a value indicating whether this item has changes.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this item has changes; otherwise, <c>false</c>.
        /// </value>
        public override bool HasChanges
        {
            get
            {
                if (base.HasChanges)
                    return true;

                // Name and icon are compared with the configuration loaded at creation, so editing
                // them back to their original values clears the change state.
                if (OriginalConfig.Name != Name)
                    return true;

                if (OriginalConfig.Icon != IconName)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public override string Name
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        /// <summary>
        /// Gets or sets the icon.
        /// </summary>
        /// <value>
        /// The name of the icon.
        /// </value>
        public override string IconName
        {
            get => GetValue<string>();
            set => SetValue(value);
        }


        /// <summary>
        /// Gets or sets the change icon command.
        /// </summary>
        /// <value>
        /// The change icon command.
        /// </value>
        public DelegateCommand ChangeIconCommand { get => GetValue<DelegateCommand>(); set => SetValue(value); }

        /// <summary>
        /// Performs the change icon.
        /// </summary>
        private void PerformChangeIcon()
        {
            var window = new IconNameSelection();
            var viewModel = new IconNameSelectionModel(IconName, window, true);
            window.DataContext = viewModel;
            // The icon is changed only when the dialog returns true; cancelling keeps the current
            // icon.
            if (Parent.ParentModel.HelperService.HostDialog(window) == true)
            {
                // A cleared selection is stored as an empty string rather than null.
                IconName = viewModel.SelectedIconName ?? string.Empty;
            }
        }

        /// <summary>
        /// Gets the configuration for this instance of menu item.
        /// </summary>
        public MelnoTec.ERP.Connection.IMenuItem GetConfig()
        {
            // Works on a clone, so OriginalConfig stays the baseline that HasChanges compares
            // against.
            var config = OriginalConfig.Clone(ElementCache.Addon.ERPConnection);
            config.Name = Name;
            config.Icon = IconName;

            // Name and icon are set first, so ModifiyConfig and WriteConfig can override them.
            ModifiyConfig(config);
            WriteConfig(config);

            return config;
        }

        /// <summary>
        /// Writes the configuration for this instance of menu item.
        /// </summary>
        /// <param name="config"></param>
        protected abstract void WriteConfig(MelnoTec.ERP.Connection.IMenuItem config);

        public override void RemoveFromParent()
        {
            // Parent is cleared after removal, so calling this twice dereferences null.
            Parent.Items.Remove(this);
            Parent = null;
        }

        public override bool CanBeSibling(MenuItemBaseModel item)
        {
            return item is SubMenuItemBaseModel && item != this;
        }

        public override void AddSibling(MenuItemBaseModel item, bool before)
        {
            // The item is detached first so that its old position does not shift the index looked
            // up next.
            item.RemoveFromParent();
            var index = Parent.Items.IndexOf(this);
            // When this item is not among its parent's items the index is -1, and the insert falls
            // through to position 0.
            if (before && index >= 0)
                Parent.Items.Insert(index, (SubMenuItemBaseModel)item);
            else
                Parent.Items.Insert(index + 1, (SubMenuItemBaseModel)item);

            ((SubMenuItemBaseModel)item).Parent = Parent;
        }
    }
}
