/*
 * Keeps the expansion of DevExpress TreeListView nodes and the IsExpanded property of each bound
 * IExpandableTreeItem in step, in both directions. When a node is added, it takes its item's
 * IsExpanded and subscribes to the item's PropertyChanged. A removed node unsubscribes. An expand
 * or collapse in the view is written back to the item. Item property changes are moved to the
 * behavior's dispatcher thread before the node is looked up and updated.
 */
using DevExpress.Data.TreeList;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Xaml.Behaviors;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    public class ExpandTreeHelper: Behavior<TreeListView>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            // Removed again in OnDetaching, so the view stops calling this behavior once it is
            // detached.
            this.AssociatedObject.NodeChanged += AssociatedObjectOnNodeChanged;

        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.NodeChanged -= AssociatedObjectOnNodeChanged;
        }

        private void AssociatedObjectOnNodeChanged(object sender, TreeListNodeChangedEventArgs treeListNodeChangedEventArgs)
        {
            // Nodes whose content is not an IExpandableTreeItem are ignored for every change type.
            var item = treeListNodeChangedEventArgs.Node.Content as IExpandableTreeItem;

            if (item != null)
            {
                switch (treeListNodeChangedEventArgs.ChangeType)
                {
                    case NodeChangeType.CheckBox:
                        break;
                    case NodeChangeType.Content:
                        break;
                    case NodeChangeType.IsCheckBoxEnabled:
                        break;
                    case NodeChangeType.Image:
                        break;
                    case NodeChangeType.ExpandButtonVisibility:
                        break;
                    case NodeChangeType.Add:
                        // Subscribing on Add and unsubscribing on Remove pairs one handler with
                        // each node's item. The node's initial expansion is copied from the item.
                        item.PropertyChanged += TreeItemOnPropertyChanged;
                        treeListNodeChangedEventArgs.Node.IsExpanded = item.IsExpanded;
                        break;
                    case NodeChangeType.Remove:
                        item.PropertyChanged -= TreeItemOnPropertyChanged;
                        break;
                    case NodeChangeType.Expand:
                        item.IsExpanded = treeListNodeChangedEventArgs.Node.IsExpanded;
                        break;
                    default:
                        // Any NodeChangeType value not listed above throws.
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        private void TreeItemOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // PropertyChanged may be raised on any thread. The handler posts itself to the UI
            // dispatcher and returns, so the node update runs on that second call.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => this.TreeItemOnPropertyChanged(sender, propertyChangedEventArgs)));
                return;
            }

            var node = this.AssociatedObject.GetNodeByContent(sender);
            if (node != null)
            {
                var item = sender as IExpandableTreeItem;
                // Changes to any property other than IsExpanded are ignored.
                if (item != null && propertyChangedEventArgs.PropertyName == nameof(IExpandableTreeItem.IsExpanded))
                {
                    node.IsExpanded = item.IsExpanded;
                }
            }

        }
    }
}
