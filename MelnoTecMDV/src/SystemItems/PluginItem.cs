/*
 * Wraps an item supplied by a plug-in as a tree node. Name, view control, properties and actions
 * are forwarded to the wrapped instance, and its PropertyChanged events are mirrored into this
 * node's state. Children are built lazily on the first GetChildItems call as a proxy that wraps
 * each plug-in child in a new PluginItem with this node as parent. They are then filtered per view
 * mode through VisibleIn. Name, view-control and child-list changes, or an empty property name,
 * drop the cached children so the next request rebuilds them. Dispose unsubscribes from the
 * instance and releases the children.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

using TorroNix.Collections;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;

namespace TorroNix.SystemItems
{

    internal partial class PluginItem : BaseItem, IDisposable
    {
        private ISystemItem _instance;
        /// <summary>
        /// Null until LoadChildren runs, and set back to null by ClearChildren, which forces a
        /// rebuild on the next request.
        /// </summary>
        private IBaseItemCollection _children;
        private string _pluginName;
        private bool _disposedValue;

        /// <summary>An item a plug-in's add-on shows in the tree; it follows the add-on item's changes.</summary>
        public PluginItem(SystemConnection conn, string pluginName, ISystemItem instance)
            : base(conn, instance.Id)
        {
            _instance = instance;
            PluginName = pluginName;
            IconName = instance.IconName;
            // The icon bytes are decoded only when the plug-in supplies them; IconName is copied
            // in either case.
            if (instance.Icon != null)
                LoadImageFromIconData();
            // The instance holds a reference to this handler until Dispose(true) removes it.
            instance.PropertyChanged += Instance_PropertyChanged;
        }

        #region Properties

        public string PluginName { get => _pluginName; private set => _pluginName = value; }

        public override bool ShowViewControl => Instance.ShowViewControl;
        public override IViewControlWrapper ViewControl => Instance.ViewControl;

        /// <summary>
        /// With no instance the result falls back to the empty flag value 0.
        /// </summary>
        public SystemItemProperties ItemProperties => Instance?.ItemProperties ?? 0;

        #endregion

        #region Cleanup

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                // Managed cleanup runs only on an explicit Dispose call; the finalizer path only
                // marks the object disposed.
                if (disposing)
                {
                    // Dispose managed state (managed objects).
                    Instance.PropertyChanged -= Instance_PropertyChanged;

                    ClearChildren();
                }

                _disposedValue = true;
            }

        }

        ~PluginItem()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: false);
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region BaseItem Implementation

        public override String Name => Instance.Name;

        public override void SetName(IParentWindow pwin, string value)
        {
            Instance.Name = value;
        }

        public ISystemItem Item => Instance;

        protected override uint SortLevel => 0x102BC;

        public bool VisibleIn(ViewMode mode)
        {
            // The view mode is mapped to the plug-in's flag type, and the item is visible if any
            // of those flags is also set in its VisibleIn value.
            return (Item.VisibleIn & mode.ToPlugin()) != 0;
        }

        public override Task<IBaseItemCollection> GetChildItems(ViewMode mode)
        {
            if (_children == null)
                LoadChildren();

            // Each call returns a new filtered view over the same cached collection, so a change
            // of mode needs no rebuild.
            return Task.FromResult<IBaseItemCollection>(new FilteredBaseItemCollection(_children, item => (item as PluginItem).VisibleIn(mode), false));
        }

        private void LoadChildren()
        {
            // This quick check returns early when another call has already built the collection.
            lock (this)
            {
                if (_children != null)
                    return;
            }

            try
            {
                if (_children == null)
                {
                    lock (this)
                    {
                        // A plug-in item without a child list gets an empty collection instead of
                        // a proxy.
                        if (Instance.ChildItems == null)
                            _children = new BaseItemCollection();
                        else
                            _children = new ProxyBaseItemCollection<ISystemItem>(Instance.ChildItems,
                                                                                a => new PluginItem(Connection, PluginName, a) { Parent = this });
                    }

                    // The failure state is copied from the plug-in only after the collection has
                    // been built.
                    LoadFailed = Instance.LoadFailed;
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // Any other exception is logged and marks the node as failed; a thread abort is
                // swallowed without setting LoadFailed.
                Logging.WriteException(ex);
                LoadFailed = true;
            }
        }

        public override bool HasChildren(ViewMode mode)
        {
            return Instance.HasChildItems(mode.ToPlugin());
        }

        public override bool VisibleChild(ViewMode mode, BaseItem item)
        {
            // Any child that is not a PluginItem is never shown.
            return (item as PluginItem)?.VisibleIn(mode) ?? false;
        }

        #endregion

        #region Message handlers

        private void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ISystemItem.LoadFailed))
            {
                LoadFailed = Instance.LoadFailed;
            }
            else if (e.PropertyName == nameof(ISystemItem.ItemProperties))
            {
                OnPropertiesChanged(new[] { nameof(ISystemItem.ItemProperties) });
            }
            else if (String.IsNullOrEmpty(e.PropertyName))
            {
                ClearChildren();
                OnStructureChanged();
            }
            else
            {
                switch (e.PropertyName)
                {
                    case nameof(ISystemItem.Name):
                    case nameof(ISystemItem.ShowViewControl):
                        ClearChildren();
                        break;
                    case nameof(ISystemItem.Icon):
                        LoadImageFromIconData();
                        break;
                    case nameof(ISystemItem.IconName):
                        IconName = Instance.IconName;
                        break;
                    case nameof(ISystemItem.ChildItems):
                        ClearChildren();
                        OnStructureChanged();
                        break;
                }
            }
        }

        #endregion

        #region Helper Functions

        private void LoadImageFromIconData()
        {
            // The icon bytes are read through a memory stream into a bitmap frame.
            Image = BitmapFrame.Create(new System.IO.MemoryStream(Instance.Icon));
        }

        private void ClearChildren()
        {
            lock (this)
            {
                // Errors from disposing the old collection are ignored, so the cache is always
                // reset.
                if (_children != null)
                    try { _children.Dispose(); }
                    catch { }
                _children = null;
            }

            // A structure change is raised even when no children were cached.
            OnStructureChanged();
        }

        private ISystemItem Instance
        {
            get
            {
                return _instance;
            }
        }

        #endregion

        #region Action handlers

        public override Task<IEnumerable<IExtAction>> GetExternalActions()
        {
            // A null task from the plug-in is replaced by a completed task holding no actions.
            return Instance.GetExternalActions() ?? Task.FromResult(Enumerable.Empty<IExtAction>());
        }

        #endregion
    }
}
