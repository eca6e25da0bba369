/*
 * Represents one application as a configuration tree node. When the cache holds an application
 * configuration, it shows an EditApplicationConfigControlWrapper for it. It also has one
 * StaticViewConfigItem child for each view-bearing group in the application's view-group tree. The
 * application is always read through the IGetConfApp parent, and Reload rebuilds both the control
 * and the child list. Instances are made through Create, which drops a node that would have
 * neither children nor an application configuration.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.Common;
using MelnoTec.ERP.Connection;

namespace MelnoTec.DMS.ClientPlugin.ERP.Configuration
{
    internal class AppConfigItem : ConfigurationItem<ConfViewGroup, StaticViewConfigItem>, IGetConfApp
    {
        private ConnectionAddon _addon;
        private IGetConfApp _parent;
        private ERP.Configuration.ConfCache _cache;
        private Action _acquireLock;
        private Action _releaseLock;
        private Func<ObservableCollection<IContextMenuItemModel>> _additionalContextMenuItems;
        private IConfigItemControlWrapper _controlWrapper;

        /// <summary>
        /// All fields must be set before the Reload call at the end, because Reload reads the
        /// cache, the parent (through ConfApplication), the lock actions and the extra menu items.
        /// </summary>
        private AppConfigItem(ERP.Configuration.ConfCache cache, string parentId, ConnectionAddon addon, IGetConfApp parent, Action acquireLock, Action releaseLock, Func<ObservableCollection<IContextMenuItemModel>> additionalContextMenuItems = null)
        {
            _releaseLock = releaseLock;
            _acquireLock = acquireLock;
            _cache = cache;
            _addon = addon;
            _parent = parent;

            Id = parentId + w.bcm(-643500527);
            ImageName = w.bcm(-643501601);
            Name = tr._(w.bcm(-643501619), System.Array.Empty<object>());
            SortIndex = 10;
            _additionalContextMenuItems = additionalContextMenuItems;

            Reload();
        }

        protected override LinkedCollectionConfigItem<ConfViewGroup, StaticViewConfigItem> GetCollection()
        {
            // Child ids extend this item's Id with the w.bcm(-643501639) value and the group's Id;
            // existing children are refreshed through Update rather than recreated.
            return new LinkedCollectionConfigItem<ConfViewGroup, StaticViewConfigItem>(new ConfViewGroup[0],
                a => { return this.Id + w.bcm(-643501639) + a.Id.ToString(); },
                a => { return InternalCreateChildConfigItem(a); },
                    (a, b) => { b.Update(a); }
            );
        }

        /// <summary>
        /// Falls back to a DummyControlWrapper, created once, when no wrapper has been set. Reload
        /// installs an EditApplicationConfigControlWrapper instead when a configuration exists.
        /// </summary>
        public override IConfigItemControlWrapper ControlWrapper
        {
            get
            {
                if (_controlWrapper == null)
                {
                    _controlWrapper = new DummyControlWrapper(_addon) { AdditionalContextMenuItems = _additionalContextMenuItems };
                }

                return _controlWrapper;
            }
            internal set { _controlWrapper = value; }
        }

        /// <summary>
        /// Delegates to the parent on every read rather than caching the application.
        /// </summary>
        public ConfApplication ConfApplication
        {
            get { return _parent.ConfApplication; }
        }

        /// <summary>
        /// Create 
        /// </summary>
        /// <param name="parentId"></param>
        /// <returns>Gibt Null zurück, wenn für den entsprechenden Server keine Konfiguration zur Verfügung steht</returns>
        public static AppConfigItem Create(ERP.Configuration.ConfCache cache, string parentId, ConnectionAddon addon, IGetConfApp parent, Action acquireLock, Action releaseLock, Func<ObservableCollection<IContextMenuItemModel>> additionalContextMenuItems = null)
        {
            // Both checks rely on Reload having already run in the constructor.
            AppConfigItem item = new AppConfigItem(cache, parentId, addon, parent, acquireLock, releaseLock, additionalContextMenuItems);
            if (!item.ChildItems.Any() && !item.HasAppConfig)
            {
                return null;
            }
            return item;
        }

        private bool _hasAppConfig = false;
        public bool HasAppConfig
        {
            get { return _hasAppConfig; }
            private set { _hasAppConfig = value; }
        }

        public override void Reload()
        {
            // The previous control is disposed first, since a new wrapper may be installed below
            // for the fresh configuration.
            if (_controlWrapper != null) _controlWrapper.DisposeControl();

            MelnoTec.ERP.Connection.ConfApplicationConfiguration cfg = _cache.GetConfiguration(this.ConfApplication.Id);
            this.HasAppConfig = (cfg != null);
            if (cfg != null)
            {
                // The configuration's ConfigurationId serves as the lock id, and the acquire and
                // release actions from the constructor are passed on to the wrapper.
                var ctrl = new ERP.EditApplicationConfigControlWrapper(_cache, cfg) { LockId = cfg.ConfigurationId, AcquireLockCommand = _acquireLock, ReleaseLockCommand = _releaseLock };
                ctrl.AdditionalContextMenuItems = _additionalContextMenuItems;
                this.ControlWrapper = ctrl;
            }

            ChangeCollection(GetViewGroupList(_parent.ConfApplication.RootViewGroup));
        }

        private IEnumerable<ConfViewGroup> GetViewGroupList(ConfViewGroup vg)
        {
            List<ConfViewGroup> result = new List<ConfViewGroup>();
            _Internal_GetViewGroupList(vg, result);
            return result;
        }
        /// <summary>
        /// Walks the tree depth-first. A group with a ViewId is added and its Childs are not
        /// visited; a group without a ViewId is skipped but its Childs are searched. For root (no
        /// view) → A (view 1), B (no view) → C (view 2), the result is [A, C]. Null groups and null
        /// Childs are ignored.
        /// </summary>
        private void _Internal_GetViewGroupList(ConfViewGroup vg, List<ConfViewGroup> target)

        {
            if (vg != null)
            {
                if (vg.ViewId.HasValue) { target.Add(vg); }
                else if (vg.Childs != null) { foreach (var c in vg.Childs) { _Internal_GetViewGroupList(c, target); } }
            }
        }

        /// <summary>
        /// Builds the same id as the key selector in GetCollection.
        /// </summary>
        private string _InternalCreateChildConfigId(ConfViewGroup a)
        {
            return this.Id + w.bcm(-643501639) + a.Id.ToString();
        }
        /// <summary>
        /// Each child gets this item's Id, the shared addon and cache, and the same extra
        /// context-menu items.
        /// </summary>
        private StaticViewConfigItem InternalCreateChildConfigItem(ConfViewGroup a)
        {
            return new StaticViewConfigItem(this.Id, _addon, _cache, a, _additionalContextMenuItems);
        }
    }
}
