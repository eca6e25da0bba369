using System.Collections.ObjectModel;
using DevExpress.Mvvm;
using MelnoTec.ERP.Connection;
using MelnoTec.DMS.ClientPlugin.API;
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using MelnoTec.Common;
using IMenuItem = MelnoTec.DMS.ClientPlugin.API.IMenuItem;

namespace MelnoTec.DMS.ClientPlugin.ERP.MenuEditor
{
    /// <summary>
    /// Menu entry that embeds another application's menu; its sub-items are built from that
    /// application's menu, or migrated from its extended configuration when that menu is empty.
    /// </summary>
    internal class RefMainItemModel : MainMenuItemBaseModel
    {
        private ObservableCollection<IMenuItem> m_subItems = new ObservableCollection<IMenuItem>();

        public RefMainItemModel(IMenuRootModel parent, MgmtCache cache, IERPMenu config, MgmtApplication app)
            : base(parent, cache, config)
        {
            Application = app;
            // config is dereferenced here, so the null check on the Id line below never takes
            // effect for a null config.
            HideMenu = config.Hidden;
            var subItems = app.Menu;
            Id = config?.Id ?? Guid.NewGuid().ToString();

            // An empty or missing application menu falls back to the menu migrated out of the
            // extended configuration.
            if (subItems == null || !subItems.Any())
            {
                var extended = app.ExtendedConfiguration;
                subItems = MenuRootModel.Migrate(ref extended);
            }

            foreach (var subItem in subItems)
            {
                var itemModel = MenuItemFactory.CreateMainItem(parent, cache, subItem);
                if (itemModel != null)
                {
                    m_subItems.Add(itemModel);
                    // Sub-items start visible only when the referenced menu is not hidden,
                    // matching what the HideMenu setter does later.
                    itemModel.IsVisible = !HideMenu;

                    if (itemModel is MainMenuItemWithSubItemsBaseModel casted)
                    {
                        // Selecting any nested sub-entry selects this reference entry instead,
                        // since the embedded items are not edited on their own.
                        foreach (var item in casted.Items.OfType<SubMenuItemBaseModel>())
                            item.Command = new DelegateCommand(() => parent.SelectedItem = this);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the name of the menu item.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public override string Name 
        { 
            // The name is always derived from the application's display name, so the empty setter
            // drops any edits.
            get => tr._("{0} Connector Menu", Application.DisplayName);
            set { }
        }

        /// <summary>
        /// Gets a value indicating whether this menu item is special.
        /// </summary>
        public override bool IsSpecial => true;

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
                // Only the hidden flag is editable here, so it is the only thing compared with the
                // original configuration.
                if (HideMenu != OriginalConfig.Hidden)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Writes the configuration for this instance of menu item.
        /// </summary>
        protected override void WriteConfig(IERPMenu config)
        {
            // A reference entry stores only the application name; ViewName is cleared so
            // IsValidType accepts the written config.
            config.Type = MenuConfigType.Reference;
            config.AppName = Application.Name;
            config.ViewName = null;
            config.Hidden = HideMenu;
        }

        /// <summary>
        /// Gets or sets the application.
        /// </summary>
        /// <value>
        /// The application.
        /// </value>
        public MgmtApplication Application
        {
            get => GetValue<MgmtApplication>();
            set => SetValue(value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="MainMenuItemBaseModel"/> is hidden.
        /// </summary>
        /// <value>
        ///   <c>true</c> if hidden; otherwise, <c>false</c>.
        /// </value>
        public bool HideMenu
        {
            get => GetValue<bool>();
            set
            {
                // Side effects run only when the value actually changes.
                if (SetValue(value))
                {
                    foreach (var item in m_subItems.OfType<MainMenuItemBaseModel>())
                    {
                        item.IsVisible = !value;
                        // Hiding clears the selection if it points at one of the now invisible
                        // items.
                        if (value && item == Parent.SelectedMenuItem)
                            Parent.SelectedMenuItem = null;
                    }

                    // Unhiding selects the first embedded item, or nothing when there are none.
                    if (!value)
                        Parent.SelectedMenuItem = m_subItems.FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Determines whether the specified config is valid.
        /// </summary>
        /// <param name="config">The config.</param>
        /// <returns>
        ///   <c>true</c> if the specified config is valid; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsValidType(IERPMenu config)
        {
            // Valid only as a reference with an application name and no view name; a view name
            // marks another entry type.
            if (config.Type != MenuConfigType.Reference)
                return false;

            if (string.IsNullOrEmpty(config.AppName))
                return false;

            if (!string.IsNullOrEmpty(config.ViewName))
                return false;

            return true;
        }


        /// <summary>
        /// Gets the menu item collection.
        /// </summary>
        public override ObservableCollection<IMenuItem> ItemCollection => m_subItems;

        /// <summary>
        /// Creates the model.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="cache">The cache.</param>
        /// <param name="config">The config.</param>
        /// <returns></returns>
        public static RefMainItemModel CreateModel(IMenuRootModel parent, MgmtCache cache, IERPMenu config)
        {
            if (parent == null)
                return null;

            var cacheItem = config;

            // The entry is dropped when the referenced application is no longer in the cache.
            var application = cache.GetMgmtApplications()
                .FirstOrDefault(a => a.Name == cacheItem.AppName);

            if (application == null)
                return null;

            var menuToken = application.ExtendedConfiguration?.ToJObject().SelectToken("dmsplugin.menu");
            // Without a menu on the application or a "dmsplugin.menu" token in its extended
            // configuration there is nothing to embed.
            if (application.Menu == null && menuToken == null)
                return null;
           
            return new RefMainItemModel(parent, cache, cacheItem, application);
        }
    }
}
