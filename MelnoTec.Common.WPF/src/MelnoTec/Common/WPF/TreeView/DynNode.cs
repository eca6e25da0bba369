/*
 * Presents objects that supply their own children as lazily loaded nodes of a DevExpress tree list
 * and keeps those nodes in step with the child collections. A node wraps one item: it watches the
 * item's property changes to update its expand button and icon, and the view calls ReloadChildren
 * to fetch the children on a worker thread. Each reload builds the child node list again inside a
 * data update. It reuses existing nodes for the same items and reloads the expanded ones
 * recursively. It then listens to the child collection's change events and applies adds and
 * removes in place. Work that touches nodes runs on the view's dispatcher.
 */
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using DevExpress.Data.TreeList;
using DevExpress.Utils;

namespace MelnoTec.Common.WPF.TreeView
{
    class DynNode : TreeListNode, IDisposable
    {
        IDynTreeItem m_item;
        DynTreeListView m_parent;
        bool m_loading = false;

        CancellationTokenSource m_cancelSource;

        /// <summary>
        /// Collection that child nodes go into; it is the node's own Nodes unless the constructor
        /// is given another collection.
        /// </summary>
        TreeListNodeCollection m_nodes;

        /// <summary>
        /// Child collection last loaded; its CollectionChanged handler is attached only while it is
        /// the current source.
        /// </summary>
        ObservableCollection<IDynTreeItem> m_nodeSource;

        public DynNode(DynTreeListView parent, IDynTreeItem item, TreeListNodeCollection nodes = null)
        {
            m_parent = parent;
            m_nodes = nodes ?? Nodes;
            Item = item;
            // The weak subscription means the item's event does not keep this node alive; Dispose
            // removes it again.
            WeakEventManager<INotifyPropertyChanged, PropertyChangedEventArgs>.AddHandler(Item, nameof(Item.PropertyChanged), ItemPropertyChanged);

            SetImage();
        }

        void SetImage()
        {
            // The icon is read by reflection, so an item with no Icon property, or one that is not
            // a byte array, gives no image.
            var imgBytes = this.Item.GetType().GetProperty("Icon")?.GetValue(this.Item) as byte[];
            this.Image = ByteToImage(imgBytes);
        }

        public static ImageSource ByteToImage(byte[] imageData)
        {
            if (imageData == null)
            {
                return null;
            }

            var bitmapImage = new BitmapImage();
            var ms = new MemoryStream(imageData);
            bitmapImage.BeginInit();
            bitmapImage.StreamSource = ms;
            bitmapImage.EndInit();
            return bitmapImage;
        }

        public void Dispose()
        {
            // Setting Item to null also hides the expand button through the Item setter.
            WeakEventManager<INotifyPropertyChanged, PropertyChangedEventArgs>.RemoveHandler(Item, nameof(Item.PropertyChanged), ItemPropertyChanged);
            Item = null;
        }

        void ItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Action act = () =>
            {
                // A null property name means all properties changed, so the expand button is
                // updated in that case too.
                if (e.PropertyName == null || e.PropertyName == nameof(IDynTreeItem.HasChildren))
                {
                    IsExpandButtonVisible = m_item?.HasChildren ?? false ? DefaultBoolean.True : DefaultBoolean.False;
                }
                if (e.PropertyName == "Icon")
                {
                    SetImage();
                }
            };
            // The item may raise PropertyChanged from any thread, but node properties must be
            // changed on the view's dispatcher thread.
            if (m_parent.Dispatcher.CheckAccess() == true)
            {
                act();
            }
            else
            {
                m_parent.Dispatcher.BeginInvoke(act);
            }
        }

        public IDynTreeItem Item
        {
            get => m_item;
            set
            {
                if (this.m_item != value)
                {
                    this.m_item = value;
                    if (this.m_item != null)
                    {
                        this.IsExpandButtonVisible = this.m_item.HasChildren ? DefaultBoolean.True : DefaultBoolean.False;
                    }
                    else
                    {
                        this.IsExpandButtonVisible = DefaultBoolean.False;
                    }
                    RaisePropertyChanged(nameof(Item));
                }
                // Content is set on every assignment, even when the item is unchanged, so the grid
                // row always shows the current item.
                this.Content = this.m_item;
            }
        }

        public bool IsLoading
        {
            get => m_loading;
            private set
            {
                if (m_item != null)
                {
                    // The flag is passed to the item on every set, even when the node's own value
                    // does not change.
                    m_item!.IsLoading = value;
                }
                if (m_loading != value)
                {
                    m_loading = value;
                    RaisePropertyChanged(nameof(IsLoading));
                }
            }
        }

        public async Task ReloadChildren(CancellationToken? parentToken)
        {
            // Any load already running for this node is cancelled before a new one starts.
            m_cancelSource?.Cancel();
            this.IsLoading = true;
            try
            {
                m_cancelSource = new CancellationTokenSource();
                var ct = m_cancelSource.Token;
                if (parentToken != null)
                {
                    // Linking to the parent's token means that cancelling a parent's reload also
                    // stops the recursive reloads of its expanded children.
                    ct = CancellationTokenSource.CreateLinkedTokenSource(m_cancelSource.Token, parentToken.Value).Token;
                }

                await LoadChildren(ct);
                this.IsExpandButtonVisible = m_item?.HasChildren ?? false ? DefaultBoolean.True : DefaultBoolean.False;
            }
            catch (OperationCanceledException)
            {

            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
            finally
            {
                this.IsLoading = false;
            }
            m_parent.OnNodeLoaded(this);
        }

        /// <summary>
        /// Detaches a node that a reload dropped: its children are cleared, the collection handler
        /// is removed and the item reference is dropped.
        /// </summary>
        public void RemoveFromView()
        {
            m_nodes.Clear();
            if (m_nodeSource != null)
            {
                m_nodeSource.CollectionChanged -= NodeSourceCollectionChanged;
            }
            m_nodeSource = null;
            m_item = null;
        }

        async Task LoadChildren(CancellationToken ct)
        {
            // Unsubscribing first keeps changes to the old collection from being applied while the
            // new children are fetched.
            if (m_nodeSource != null)
            {
                m_nodeSource.CollectionChanged -= NodeSourceCollectionChanged;
            }

            var childItems = await Task.Run(() =>
            {
                var childItems = Item?.ChildItems;
                if (childItems != null)
                {
                    foreach (var ci in childItems)
                    {
                        // HasChildren is read for each child on the worker thread, so that getter
                        // is evaluated before any node is built on the UI thread.
                        _ = ci.HasChildren;
                    }
                }
                return childItems;
            }, ct);
            // A cancellation that arrives after the fetch still stops the method before it changes
            // any nodes.
            ct.ThrowIfCancellationRequested();

            var nodesRemove = m_nodes.OfType<DynNode>().ToList();
            var nodesReload = new List<DynNode>();
            // Remove and Add to preserve cusror position
            m_parent.DataControl.BeginDataUpdate();
            m_nodes.Clear();
            m_nodeSource = childItems;

            if (childItems != null)
            {
                m_nodeSource.CollectionChanged += NodeSourceCollectionChanged;

                // Iterates over a snapshot. Items are matched to old nodes by reference, so old
                // A,B,C against new B,D keeps B, creates D, and removes A and C.
                foreach (var item in childItems.ToArray())
                {
                    var node = nodesRemove.FirstOrDefault(a => a.Item == item);
                    if (node != null)
                    {
                        nodesRemove.Remove(node);
                        if (node.IsExpanded)
                        {
                            // Reused nodes that were expanded are reloaded after the update, so
                            // their subtrees reflect the new data.
                            nodesReload.Add(node);
                        }
                    }
                    else
                    {
                        node = new DynNode(m_parent, item);
                    }
                    m_nodes.Add(node);
                }
            }
            m_parent.DataControl.EndDataUpdate();

            // Dropped nodes are detached after EndDataUpdate, once they are no longer in the
            // collection.
            foreach (var nodeRemove in nodesRemove)
            {
                nodeRemove.RemoveFromView();
            }
            foreach (var node in nodesReload)
            {
                try
                {
                    await node.ReloadChildren(ct);
                }
                catch (OperationCanceledException)
                {
                }
                // After each child's reload, a cancellation stops the remaining siblings from
                // reloading.
                ct.ThrowIfCancellationRequested();
            }
            m_parent.RaiseDataChanged();

        }

        void NodeSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Replace:
                case NotifyCollectionChangedAction.Move:
                    {
                        // Replace and Move are handled as a Remove of the old items followed by an
                        // Add of the new items at their new index.
                        var stepArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, e.OldItems, e.OldStartingIndex);
                        NodeSourceCollectionChanged(sender, stepArgs);
                        stepArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, e.NewItems, e.NewStartingIndex);
                        NodeSourceCollectionChanged(sender, stepArgs);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    {
                        Action actRem = () =>
                        {
                            foreach (var item in e.OldItems.Cast<IDynTreeItem>())
                            {
                                var node = m_nodes.OfType<DynNode>().FirstOrDefault(a => a.Item == item);
                                if (node != null)
                                {
                                    // When the removed node is the current row and also the last
                                    // child, the current item moves to the parent's item.
                                    if (m_parent.DataControl.CurrentItem == node.Item
                                        && m_nodes.Last() == node)
                                    {
                                        m_parent.DataControl.CurrentItem = (node.ParentNode as DynNode)?.Item;
                                    }

                                    m_nodes.Remove(node);
                                    // Clearing Item hides the removed node's expand button and
                                    // sets its content to null.
                                    node.Item = null;
                                }

                            }
                        };
                        if (m_parent.Dispatcher.CheckAccess() == true)
                        {
                            actRem();
                        }
                        else
                        {
                            m_parent.Dispatcher.BeginInvoke(actRem);
                        }
                        break;
                    }

                case NotifyCollectionChangedAction.Add:
                    {

                        Action act = () =>
                        {
                            var index = e.NewStartingIndex;
                            foreach (var item in e.NewItems.Cast<IDynTreeItem>())
                            {
                                var node = m_nodes.OfType<DynNode>().FirstOrDefault(a => a.Item == item);
                                if (node == null)
                                {
                                    node = new DynNode(m_parent, item);
                                    // The insert position starts at NewStartingIndex and advances
                                    // for each new item. With index 2 and items X,Y, X goes to 2
                                    // and Y to 3; an index of -1 or beyond Count appends.
                                    if (index >= 0 && index <= m_nodes.Count)
                                    {
                                        m_nodes.Insert(index, node);
                                    }
                                    else
                                    {
                                        m_nodes.Add(node);
                                    }
                                }
                                // The index advances even for an item that already has a node, so
                                // the items that follow keep their relative positions.
                                if (index >= 0)
                                {
                                    index++;
                                }
                            }
                        };
                        if (m_parent.Dispatcher.CheckAccess() == true)
                        {
                            act();
                        }
                        else
                        {
                            m_parent.Dispatcher.BeginInvoke(act);
                        }
                        break;
                    }

                case NotifyCollectionChangedAction.Reset:
                    // A reset always reloads all children from the current source, posted to the
                    // dispatcher with no parent token.
                    m_parent.Dispatcher.BeginInvoke(new Action(async () =>
                    {
                        await ReloadChildren(null);
                    }));
                    break;
            }
        }
    }
}
