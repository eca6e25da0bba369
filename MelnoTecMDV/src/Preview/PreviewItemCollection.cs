/*
 * Holds a named, displayable group of preview items and keeps its tab state in step with them. The
 * items live in a private observable list that subscribes to each added item's PropertyChanged.
 * That list calls UpdateTabState when items are added, removed, replaced or reset, or when an
 * item's Visible flag changes. UpdateTabState then repairs the selection and raises notifications
 * for Items and ShowTabs. Changing the group's own Visible flag notifies the controller, and
 * disposing the group disposes the items it still holds.
 */
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace TorroNix.Preview
{
    internal class PreviewItemCollection : ViewModelBase, IPreviewItemCollection
    {
        private PreviewController m_controller;

        public IList<IPreviewItem> Items { get { return m_items; } }
        public IPreviewItem SelectedItem { get { return GetValue<IPreviewItem>(); } set { SetValue<IPreviewItem>(value); } }
        public String Name { get { return GetValue<String>(); } set { SetValue<String>(value); } }
        public String DisplayName { get { return GetValue<String>(); } set { SetValue<String>(value); } }
        /// <summary>
        /// SetValue reports whether the value changed, so the controller is only asked to update
        /// when Visible actually flips. Because the constructor assigns m_controller before
        /// Visible, this already happens once during construction.
        /// </summary>
        public Boolean Visible { get { return GetValue<Boolean>(); } set { if (SetValue<Boolean>(value)) { m_controller?.UpdateVisible(); } } }
        /// <summary>
        /// Tabs are shown only when more than one item is visible. Three items with one hidden
        /// leave two visible, giving true; an empty list gives false.
        /// </summary>
        public Boolean ShowTabs => (m_items?.Where(a => a.Visible)?.Count() ?? 0) > 1;

        private ObservableCollectionExtended m_items;
        private Boolean disposedValue;

        public PreviewItemCollection(PreviewController controller, String name, String displayName = null)
        {
            m_controller = controller;
            Name = name;
            // A null or empty display name falls back to the name.
            DisplayName = !String.IsNullOrEmpty(displayName) ? displayName : name;
            Visible = true;
            InitItems();
        }

        private void InitItems()
        {
            // UpdateTabState is passed in as the change callback, so every later item change runs
            // through it.
            m_items = new ObservableCollectionExtended(UpdateTabState);
            RaisePropertyChanged(nameof(Items));
        }

        private void UpdateTabState()
        {
            UpdateSelection();
            RaisePropertyChanged(nameof(Items));
            RaisePropertyChanged(nameof(ShowTabs));
        }

        /// <summary>
        /// A null or hidden selection is replaced by the first visible item, or by null when none
        /// is visible. A visible selection is left alone.
        /// </summary>
        private void UpdateSelection()
        {
            if (SelectedItem?.Visible != true)
            {
                SelectedItem = m_items?.FirstOrDefault(a => a.Visible);
            }
        }


        /// <summary>
        /// Failures while disposing the items are logged rather than rethrown, so the group is
        /// still marked disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    try
                    {
                        m_items?.Dispose();
                    }
                    catch (Exception ex)
                    {
                        MelnoTec.Common.Logging.WriteError($"Failed to dispose {GetType().Name}", ex);
                    }
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }

        /// <summary>
        /// An observable list that also follows its items' Visible changes and disposes the items
        /// along with itself.
        /// </summary>
        private sealed class ObservableCollectionExtended : ObservableCollection<IPreviewItem>, IDisposable
        {
            private Action m_onChange;
            private Boolean m_isDisposed;

            public ObservableCollectionExtended() : base() { }
            public ObservableCollectionExtended(Action a) : this() { m_onChange = a; }


            public void Dispose()
            {
                Dispose(disposing: true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// The base call raises CollectionChanged first; the callback runs afterwards.
            /// </summary>
            protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs a)
            {
                base.OnCollectionChanged(a);
                OnItemsChanged(a);
            }

            private void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs a)
            {
                // Move is not handled, so reordering items neither rewires handlers nor calls the
                // callback. After disposal, all changes are ignored.
                switch (a?.Action)
                {
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                        if (!m_isDisposed)
                        {
                            // Detaching before attaching means a Replace of an item with itself
                            // ends up subscribed exactly once.
                            DetachHandler(a.OldItems);
                            AttachHandler(a.NewItems);
                            m_onChange?.Invoke();
                        }
                        break;
                }
            }

            private void AttachHandler(System.Collections.IList items)
            {
                if (items != null && items.Count > 0)
                {
                    // Items that do not implement INotifyPropertyChanged are skipped.
                    foreach (INotifyPropertyChanged item in items.OfType<INotifyPropertyChanged>())
                    {
                        item.PropertyChanged += OnItemPropertyChanged;
                    }
                }
            }

            private void DetachHandler(System.Collections.IList items)
            {
                if (items != null && items.Count > 0)
                {
                    foreach (INotifyPropertyChanged item in items.OfType<INotifyPropertyChanged>())
                    {
                        item.PropertyChanged -= OnItemPropertyChanged;
                    }
                }
            }

            /// <summary>
            /// Only Visible changes trigger the callback; other property changes are ignored.
            /// </summary>
            private void OnItemPropertyChanged(Object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == nameof(IPreviewItem.Visible))
                {
                    m_onChange?.Invoke();
                }
            }

            protected void Dispose(Boolean disposing)
            {
                if (!m_isDisposed)
                {
                    // The flag is set before cleanup, so any later collection change skips handler
                    // wiring and the callback.
                    m_isDisposed = true;

                    if (disposing)
                    {
                        // Handlers are detached and items disposed from a snapshot copy; the items
                        // themselves stay in the collection.
                        var items = Items.ToList();
                        DetachHandler(items);
                        foreach (var item in items)
                        {
                            item.Dispose();
                        }
                    }
                }
            }
        }

    }
}
