using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using TorroNix.FieldManagement.Models;
using TorroNix.SystemItems;

namespace TorroNix.FieldManagement.Views
{
    /// <summary>
    /// The field management window: the field tree (groups and fields; with check boxes in the
    /// multiple selection mode), the toolbar and the editor of the selected entry.
    /// </summary>
    internal partial class FieldManagement : Window
    {
        public FieldManagement()
        {
            InitializeComponent();
        }

        private FieldManagementModel Model => DataContext as FieldManagementModel;

        private async void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            tree.Items.Clear();
            if (Model?.RootItem != null)
                await Fill(tree.Items, Model.RootItem);
        }

        private async Task Fill(ItemCollection nodes, BaseItem parent)
        {
            var children = await parent.GetChildItems(ViewMode.TreeView);
            foreach (BaseItem child in children.OfType<BaseItem>().OrderBy(a => a, new FolderViewComparer()))
            {
                var node = new TreeViewItem { Tag = child, Header = CreateHeader(child) };
                nodes.Add(node);
                if (child.HasChildren(ViewMode.TreeView))
                    await Fill(node.Items, child);
            }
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
            var node = Find(tree.Items, parent, id);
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
