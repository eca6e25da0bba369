using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using TorroNix.FieldManagement.Models;
using TorroNix.SystemItems;

namespace TorroNix.FieldManagement.Views
{
    /// <summary>
    /// The field management window: the field tree (groups and fields; with check boxes in the
    /// multiple selection mode; kept up to date with the server), the toolbar and the editor of the selected entry.
    /// </summary>
    internal partial class FieldManagement : Window
    {
        public FieldManagement()
        {
            InitializeComponent();
        }

        private FieldManagementModel Model => DataContext as FieldManagementModel;

        private readonly Dictionary<BaseItem, ItemCollection> m_Nodes = new Dictionary<BaseItem, ItemCollection>();
        private (BaseItem Parent, string Id)? m_PendingSelection;

        private async void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The management closes itself when the session is lost.
            (e.OldValue as FieldManagementModel)?.RemoveListeners();
            if (Model?.IsManagement == true)
                Model.AddListeners();
            Unwatch();
            tree.Items.Clear();
            if (Model?.RootItem != null)
                await Fill(tree.Items, Model.RootItem);
        }

        /// <summary>
        /// Shows the children of an item as the model gives them (the tree's structure), keeping the nodes that
        /// are still there; a node whose entry is gone is handed to the model first (RemovingItem). When the
        /// item's children change (a field created, removed, renamed), they are shown again.
        /// </summary>
        private async Task Fill(ItemCollection nodes, BaseItem parent)
        {
            if (!m_Nodes.ContainsKey(parent))
                parent.StructureChanged += Item_StructureChanged;
            m_Nodes[parent] = nodes;

            var children = (await Model.GetChildren(parent)).OfType<BaseItem>().OrderBy(a => a, new FolderViewComparer()).ToList();
            foreach (var node in nodes.OfType<TreeViewItem>().ToArray())
            {
                var item = (BaseItem)node.Tag;
                if (!children.Any(a => a.Id == item.Id))
                {
                    Model.RemovingItem(new TreeListNodeEventArgs { Node = new FSNode(item) });
                    nodes.Remove(node);
                }
            }
            for (int i = 0; i < children.Count; i++)
            {
                var child = children[i];
                if (nodes.OfType<TreeViewItem>().Any(a => ((BaseItem)a.Tag).Id == child.Id))
                    continue;
                var node = new TreeViewItem { Tag = child, Header = CreateHeader(child) };
                nodes.Insert(Math.Min(i, nodes.Count), node);
                if (Model.HasChildren(child))
                    await Fill(node.Items, child);
            }

            if (m_PendingSelection != null)
                TrySelectItem(m_PendingSelection.Value.Parent, m_PendingSelection.Value.Id);
        }

        private void Item_StructureChanged(object sender, EventArgs e)
        {
            Dispatcher.InvokeAsync(async () =>
            {
                if (sender is BaseItem item && Model != null && m_Nodes.TryGetValue(item, out var nodes))
                    await Fill(nodes, item);
            });
        }

        private void Unwatch()
        {
            foreach (var item in m_Nodes.Keys)
                item.StructureChanged -= Item_StructureChanged;
            m_Nodes.Clear();
        }

        protected override void OnClosed(EventArgs e)
        {
            Model?.RemoveListeners();
            Unwatch();
            base.OnClosed(e);
        }

        private object CreateHeader(BaseItem item)
        {
            if (!(item is FieldItem) || !Model.ShowCheckBoxes)
                return item.DisplayName;
            var box = new CheckBox
            {
                Content = item.DisplayName,
                IsChecked = Model.SelectedItems.Contains(item.Id),
                IsEnabled = !Model.IsBlockedForSelection(item.Id),
            };
            box.Checked += (s, e) => Model.SetSelection(item.Id, true);
            box.Unchecked += (s, e) => Model.SetSelection(item.Id, false);
            return box;
        }

        private void Tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (Model != null)
                Model.SelectedItem = (e.NewValue as TreeViewItem)?.Tag as BaseItem;
        }

        private void Tree_FocusChanged(object sender, RoutedEventArgs e)
        {
            if (Model != null)
                Model.IsKeyFocussed = tree.IsKeyboardFocusWithin;
        }

        /// <summary>Selects the entry with the given id below the given parent (the whole tree when the parent is the root or null).</summary>
        internal void TrySelectItem(BaseItem parent, string id)
        {
            // An entry just created is shown once its parent's children are loaded again: it is selected then.
            var node = Find(tree.Items, parent, id);
            m_PendingSelection = node == null ? (parent, id) : ((BaseItem, string)?)null;
            if (node != null)
                node.IsSelected = true;
        }

        private static TreeViewItem Find(ItemCollection nodes, BaseItem parent, string id)
        {
            foreach (TreeViewItem node in nodes)
            {
                var item = (BaseItem)node.Tag;
                if (item.Id == id && (parent == null || item.Parent == null || item.Parent.Id == parent.Id))
                    return node;
                var found = Find(node.Items, parent, id);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
