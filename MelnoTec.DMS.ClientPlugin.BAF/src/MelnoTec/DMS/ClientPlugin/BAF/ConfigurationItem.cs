using MelnoTec.DMS.ClientPlugin.API;
using DevExpress.Mvvm;
using System;
using System.Collections.ObjectModel;

namespace MelnoTec.DMS.ClientPlugin.BAF
{
    /// <summary>
    /// An item in the Documentman-Connect Configuration
    /// </summary>
    public class ConfigurationItem : ViewModelBase, IConfigItem
    {
        #region Public members

        /// <summary>
        /// Event raised when RaiseUpdateItem is called. The application should then update
        /// the embedded control.
        /// </summary>
        public event EventHandler UpdateItem;

        /// <summary>
        /// Collection of child items
        /// </summary>
        public virtual ObservableCollection<IConfigItem> ChildItems { get { return _childItems; } }

        /// <summary>
        /// Path to the icon that should be shown for this item
        /// </summary>
        public string ImageName { get { return GetValue<string>(); } internal set { SetValue(value); } }

        /// <summary>
        /// Unique ID. Main Connect items have IDs starting with dmsConnect.
        /// For your own config items, call the root element "vendor.your-vendor-name"
        /// </summary>
        public string Id { get { return GetValue<string>(); } internal set { SetValue(value); } }

        /// <summary>
        /// Reload the item
        /// </summary>
        public virtual void Reload()
        {            
        }

        /// <summary>
        /// Name of the config item, which will be shown
        /// </summary>
        public string Name { get { return GetValue<string>(); } internal set { SetValue(value); } }

        /// <summary>
        /// Index where the item is to be sorted
        /// </summary>
        public int SortIndex { get { return GetValue<int>(); } internal set { SetValue(value); } }

        /// <summary>
        /// Wrapper about the embedded control, which is shown if the config  item is selected
        /// </summary>
        public virtual IConfigItemControlWrapper ControlWrapper
        {
            get
            {
                return GetValue<IConfigItemControlWrapper>();
            }
            // Internal so only this assembly assigns the wrapper; SetValue raises PropertyChanged
            // only when the new value differs from the stored one.
            internal set
            {
                SetValue(value);
            }
        }

        #endregion

        #region private members

        /// <summary>
        /// Readonly and created once in the constructor, so ChildItems is never null and a bound
        /// view keeps the same collection; children are added or removed in place.
        /// </summary>
        readonly ObservableCollection<IConfigItem> _childItems;

        /// <summary>
        /// Internal so only this assembly can create items.
        /// </summary>
        internal ConfigurationItem()
        {
            _childItems = new ObservableCollection<IConfigItem>();
        }

        internal void RaiseUpdateItem()
        {
            // Passes null instead of EventArgs.Empty, so handlers must not read members of the
            // args. The null-conditional call makes raising with no subscribers a no-op, and
            // copying the delegate first keeps an unsubscribe on another thread from causing a
            // NullReferenceException.
            UpdateItem?.Invoke(this, null);
        }
        #endregion
    }
}
