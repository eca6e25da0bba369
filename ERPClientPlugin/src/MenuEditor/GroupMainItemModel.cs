using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI.Models;
using System;
using System.Collections.Specialized;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP.MenuEditor
{
    /// <summary>
    /// Item model for the <see cref="MenuConfigType.MenuGroup"/> type.
    /// </summary>
    internal class GroupMainItemModel : MainMenuItemWithSubItemsBaseModel
    {
        public GroupMainItemModel(IMenuRootModel parent, MgmtCache cache, IERPMenu config, MgmtApplication app, MgmtViewGroup group, MgmtView view)
            : base(parent, cache, config)
        {
            this.Application = app;
            this.View = view;
            SetValue(group, nameof(ViewGroup));

            m_viewWrapper = new MenuPreviewViewWrapper(cache.Addon);
            // An item counts as an embedded view exactly when the stored config is not a group;
            // the starting state is kept so that switching type later is reported as a change.
            this.m_initialEmbedded = this.IsEmbeddedView = !IsGroupItem(config);
            // config is dereferenced here before the null-conditional on the next line, so a null
            // config fails at this point.
            this.MergeGroup = config.MergeGroup ?? string.Empty;
            this.Id = config?.Id ?? Guid.NewGuid().ToString();
            // The old menu is always shown when the parent disallows the new menu; otherwise only
            // a root parent with the stored flag set shows it.
            this.ShowOldMenu = !this.Parent.AllowNewMenu || (this.Parent.IsRootModel && config.ShowOldMenu);
        }

        private MenuPreviewViewWrapper m_viewWrapper;
        private bool m_initialEmbedded;

        public string MergeGroup
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        /// <summary>
        /// Checks if the configuration is valid for this type of menu item.
        /// </summary>
        /// <param name="config">the configuration to check.</param>
        /// <returns>true if the configuration is valid.</returns>
        public static bool IsValidType(IERPMenu config)
        {
            // Item was of type menu group
            if (config.Type == MenuConfigType.MenuGroup)
            {
                return true;
            }

            // No specific type available and both names empty. Group
            if (config.Type == MenuConfigType.Unknown)
            {
                return true;
            }

            // Old type and empty names = defaults, group
            if (string.IsNullOrEmpty(config.AppName) && string.IsNullOrEmpty(config.ViewName))
            {
                return true;
            }

            // Old type and has names = embedded view
            if (!string.IsNullOrEmpty(config.AppName) && !string.IsNullOrEmpty(config.ViewName))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Create a model item for the given configuration item
        /// </summary>
        /// <param name="cache">element cache containing all loaded views/app/groups</param>
        /// <param name="config">configuration item to load</param>
        /// <returns>a item model for the given configuration</returns>
        public static GroupMainItemModel CreateModel(IMenuRootModel parent, MgmtCache cache, IERPMenu config)
        {
            // Discard old type if dependent views can't be found.
            Tuple<MgmtApplication, MgmtViewGroup, MgmtView> res = null;
            // A group may still carry a view; an Unknown-typed group with both parent defaults set
            // takes the parent's default app and view instead of its own names.
            if (IsGroupItem(config))
            {
                if (config.Type == MenuConfigType.Unknown &&
                    !string.IsNullOrEmpty(parent.DefaultAppName) &&
                    !string.IsNullOrEmpty(parent.DefaultViewName))
                {
                    res = MenuItemFactory.FindView(cache, parent.DefaultAppName, parent.DefaultViewName);
                }
                else
                {
                    res = MenuItemFactory.FindView(cache, config.AppName, config.ViewName);
                }
            }
            else
            {
                // An embedded view whose app and view can no longer be found yields no model, so
                // the entry is dropped from the menu.
                res = MenuItemFactory.FindView(cache, config.AppName, config.ViewName);
                if (res == null)
                {
                    return null;
                }
            }

            // For groups the lookup may fail; application, group and view then stay null.
            return new GroupMainItemModel(parent, cache, config, res?.Item1, res?.Item2, res?.Item3);
        }

        /// <summary>
        /// Check if the current config is a group item
        /// </summary>
        /// <param name="config"></param>
        /// <returns>true if the configuration denotes a menu group </returns>
        private static bool IsGroupItem(IERPMenu config)
        {
            // New style
            if (config.Type == MenuConfigType.MenuGroup)
            {
                return true;
            }

            // Old type and empty names = defaults, group
            if (string.IsNullOrEmpty(config.AppName) && string.IsNullOrEmpty(config.ViewName))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Adding or removing sub-items changes CanBeEmbeddedView for bindings, so it is announced before
        /// the base handling runs.
        /// </summary>
        protected override void SubItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.RaisePropertyChanged(nameof(CanBeEmbeddedView));
            base.SubItemsCollectionChanged(sender, e);
        }

        protected override void WriteConfig(IERPMenu config)
        {
            // An embedded view is written as Unknown with its app and view names, which
            // IsGroupItem then reads back as not a group; its sub-items and merge group are not
            // written.
            if (this.IsEmbeddedView)
            {
                // Clear type back to unknown
                config.Type = MenuConfigType.Unknown;
            }
            else
            {
                config.Type = MenuConfigType.MenuGroup;

                // A blank or whitespace merge group is stored as null rather than an empty string.
                if (!string.IsNullOrWhiteSpace(this.MergeGroup))
                {
                    config.MergeGroup = this.MergeGroup;
                }
                else
                {
                    config.MergeGroup = null;
                }

                base.WriteConfig(config);
            }

            // App and view names are written only while a view is possible; otherwise the values
            // cloned from the original config stay.
            if (this.CanHaveView)
            {
                config.AppName = this.Application?.Name;
                config.ViewName = this.View?.Name;
            }
            config.Id = this.Id;
        }

        /// <summary>
        /// An embedded view shows a single view directly, so it never accepts children.
        /// </summary>
        public override bool CanBeChild(MenuItemBaseModel item)
        {
            if (this.IsEmbeddedView)
            {
                return false;
            }
            return base.CanBeChild(item);
        }

        /// <summary>
        /// If set to true, this menu item will show a view directly without submenu items.
        /// It will hide the options for other items.
        /// </summary>
        public bool CanBeEmbeddedView
        {
            get
            {
                // Only empty groups can be embedded, and only once both an application and a view
                // are resolved.
                if (this.SubItems?.Count > 0)
                {
                    // Only empty groups can be embedded
                    return false;
                }

                if (this.Application == null || this.View == null)
                {
                    return false;
                }

                return true;
            }
        }

        public bool IsEmbeddedView
        {
            get => GetValue<bool>();
            set
            {
                // The preview content is rebuilt only when the value actually changes.
                if (SetValue(value))
                {
                    if (value)
                    {
                        // This assumes View is set; with a null View this line throws, so
                        // CanBeEmbeddedView should gate the switch.
                        var view = ElementCache.Addon.ERPConnection.GetViews(new[] { this.View.Id }).FirstOrDefault();
                        if (view != null)
                        {
                            m_viewWrapper.ContentControl = new ERPTableViewWrapper(this.ElementCache.Addon, view, false, string.Empty) { EmbedEditDialog = true };
                        }
                        else
                        {
                            m_viewWrapper.ContentControl = null;
                        }
                    }
                    else
                    {
                        m_viewWrapper.ContentControl = null;
                    }

                    // Turning embedding on always makes CanHaveView true, so its binding is
                    // refreshed.
                    this.RaisePropertyChanged(nameof(CanHaveView));
                }
            }
        }

        public MgmtApplication Application
        {
            get => GetValue<MgmtApplication>();
            set => SetValue(value);
        }

        public MgmtView View
        {
            get => GetValue<MgmtView>();
            set => SetValue(value);
        }

        public MgmtViewGroup ViewGroup
        {
            get => GetValue<MgmtViewGroup>();
            set
            {
                // Selecting a group resolves its application and view and replaces the preview;
                // when nothing resolves, the preview is cleared.
                if (SetValue(value))
                {
                    var resView = MenuItemFactory.ResolveViewGroup(this.ElementCache, value);
                    this.Application = resView?.Item1;
                    this.View = resView?.Item3;

                    var view = this.View != null ? ElementCache.Addon.ERPConnection.GetViews(new[] { this.View.Id }).FirstOrDefault() : null;
                    if (view != null)
                    {
                        m_viewWrapper.ContentControl = new ERPTableViewWrapper(this.ElementCache.Addon, view, false, string.Empty) { EmbedEditDialog = true };
                    }
                    else
                    {
                        m_viewWrapper.ContentControl = null;
                    }

                }
            }
        }

        public override bool HasChanges
        {
            get
            {
                // Switching between embedded type -> changes!
                if (m_initialEmbedded != this.IsEmbeddedView)
                {
                    return true;
                }

                // Embedded views as actual items
                if (this.CanHaveView)
                {
                    if ((this.View?.Name ?? string.Empty) != (this.OriginalConfig.ViewName ?? string.Empty))
                    {
                        return true;
                    }
                    if ((this.Application?.Name ?? string.Empty) != (this.OriginalConfig.AppName ?? string.Empty))
                    {
                        return true;
                    }
                }

                if ((this.OriginalConfig.MergeGroup ?? string.Empty) != (this.MergeGroup ?? string.Empty))
                {
                    return true;
                }

                return base.HasChanges;
            }
        }

        public override bool HasView => this.IsEmbeddedView;

        /// <summary>
        /// returns true if the item can be showing an embedded view.
        /// </summary>
        public bool CanHaveView => this.HasView || this.Parent.AllowNewMenu;

        public override IViewControlWrapper CreateView()
        {
            if (this.CanHaveView)
            {
                return m_viewWrapper;
            }
            return null;
        }
    }
}
