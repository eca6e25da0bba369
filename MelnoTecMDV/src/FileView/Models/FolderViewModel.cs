using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using DevExpress.Mvvm;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using TorroNix.Collections;
using TorroNix.SystemItems;

namespace TorroNix.FileView.Models
{
    /// <summary>
    /// The folder tree of a file view: nodes under the root item (the connections' roots, then their
    /// folders), loaded when a node is expanded. Selecting a node sets the file view's SelectedPath.
    /// </summary>
    internal class FolderViewModel : ViewModelBase, IDisposable
    {
        internal const ViewMode TreeMode = ViewMode.ContentViewStructure;

        public FolderViewModel(IParentWindowEx pwin, BaseItem rootItem)
        {
            Window = pwin;
            RootItem = rootItem;
            RootNode = new FolderNode(this, null, rootItem);
            RootNode.IsExpanded = true;
        }

        public IParentWindowEx Window { get; }

        public BaseItem RootItem { get; }

        /// <summary>The (hidden) node of the root item; its children are the tree's first level.</summary>
        public FolderNode RootNode { get; }

        public ObservableCollection<FolderNode> Nodes => RootNode.Children;

        /// <summary>The tree may show no selected folder.</summary>
        public bool AllowNoSelection { get; set; }

        /// <summary>The file view the tree belongs to (its SelectedPath follows the tree's selection).</summary>
        public FileSystemViewModel ParentFileSystemView { get; set; }

        /// <summary>The tree has the keyboard focus (set by the view).</summary>
        public bool IsKeyFocussed
        {
            get => GetValue<bool>();
            set
            {
                if (SetValue(value))
                    UpdateActions?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler UpdateActions;

        public FolderNode SelectedNode
        {
            get => GetValue<FolderNode>();
            set
            {
                if (!SetValue(value))
                    return;
                if (ParentFileSystemView != null && (value != null || AllowNoSelection))
                    ParentFileSystemView.SelectedPath = value?.Path;
                UpdateActions?.Invoke(this, EventArgs.Empty);
            }
        }

        public void ClearSelection()
        {
            if (SelectedNode != null)
                SelectedNode.IsSelected = false;
            SelectedNode = null;
        }

        /// <summary>Selects the node of an item already in the tree (loaded nodes only); false when there is none.</summary>
        public bool TryGotoFolder(BaseItem item)
        {
            var node = RootNode.Find(item);
            if (node == null)
                return false;
            node.Select();
            return true;
        }

        /// <summary>
        /// Opens the path: the connection's root, then the folders of StructurePath (loading them), and
        /// asks the content list to select ContentPath's items. Gives the last item found (null when the
        /// connection's root is not in the tree).
        /// </summary>
        public async Task<BaseItem> GotoPath(GotoPath path)
        {
            if (path == null)
                return null;
            var conn = path.Server;
            if (conn != null && !conn.Connected && !conn.Connect(Window, false, false, false))
                return null;

            FolderNode node = RootNode;
            if (conn != null)
            {
                // Every connection's root has the DMS root's id (""): the node is matched by its item.
                await RootNode.LoadAsync();
                node = RootNode.Children.FirstOrDefault(c => c.Item == conn.RootItem);
            }
            if (node == null && conn != null && RootItem == conn.RootItem)
                node = RootNode;
            if (node == null)
                return null;

            foreach (var id in path.StructurePath ?? new string[0])
            {
                if (string.IsNullOrEmpty(id) || id == node.Item.Id)
                    continue;
                var next = await node.FindChildAsync(id);
                if (next == null)
                    break;
                node = next;
            }

            if (node != RootNode)
                node.Select();

            BaseItem result = node.Item;
            var content = path.ContentPath?.Where(a => !string.IsNullOrEmpty(a)).ToArray();
            if (content?.Length > 0 && ParentFileSystemView != null)
            {
                ParentFileSystemView.AutoselectNodes.Clear();
                ParentFileSystemView.AutoselectNodes.Add(content.Last());
                var children = await node.Item.GetChildItems(ViewMode.ContentView);
                result = children?.FirstOrDefault(a => a.Id == content.Last()) ?? children?.FirstOrDefault(a => a.Id == content.First()) ?? result;
            }
            return result;
        }

        public void Reload()
        {
            RootNode.Reload();
        }

        public void Dispose()
        {
            RootNode.Dispose();
        }
    }

    /// <summary>A folder in the tree: its item and, once expanded, its sub folders.</summary>
    internal class FolderNode : BindableBase, IDisposable
    {
        private readonly FolderViewModel m_tree;
        private IBaseItemCollection m_source;
        private bool m_loaded;

        public FolderNode(FolderViewModel tree, FolderNode parent, BaseItem item)
        {
            m_tree = tree;
            Parent = parent;
            Item = item;
            if (item.HasChildren(FolderViewModel.TreeMode))
                Children.Add(Placeholder);
            item.StructureChanged += Item_StructureChanged;
        }

        /// <summary>The item's children changed (UpdateCache): loaded sub folders are read again.</summary>
        private void Item_StructureChanged(object sender, EventArgs e)
        {
            BaseItem.Dispatcher.BeginInvoke(() =>
            {
                if (!m_loaded)
                {
                    if (Children.Count == 0 && Item.HasChildren(FolderViewModel.TreeMode))
                        Children.Add(Placeholder);
                    return;
                }
                if (m_source != null)
                    m_source.CollectionChanged -= Source_CollectionChanged;
                m_source = null;
                m_loaded = false;
                _ = LoadAsync();
            });
        }

        private static readonly FolderNode Placeholder = new FolderNode();

        private FolderNode()
        {
        }

        public FolderNode Parent { get; }

        public BaseItem Item { get; }

        public ObservableCollection<FolderNode> Children { get; } = new ObservableCollection<FolderNode>();

        /// <summary>The items from the root's first level down to this node.</summary>
        public BaseItem[] Path
        {
            get
            {
                var path = new System.Collections.Generic.List<BaseItem>();
                for (var n = this; n?.Parent != null; n = n.Parent)
                    path.Insert(0, n.Item);
                return path.ToArray();
            }
        }

        public bool IsExpanded
        {
            get => GetValue<bool>();
            set
            {
                if (SetValue(value) && value)
                    _ = LoadAsync();
            }
        }

        public bool IsSelected
        {
            get => GetValue<bool>();
            set
            {
                if (SetValue(value) && value && m_tree != null)
                    m_tree.SelectedNode = this;
            }
        }

        public void Select()
        {
            for (var n = Parent; n != null; n = n.Parent)
                n.IsExpanded = true;
            IsSelected = true;
            if (m_tree != null)
                m_tree.SelectedNode = this;
        }

        /// <summary>Loads the sub folders (once; Reload loads them again); a load under way is waited for.</summary>
        public Task LoadAsync()
        {
            if (Item == null)
                return Task.FromResult(0);
            if (m_loaded)
                return m_loading ?? Task.FromResult(0);
            m_loaded = true;
            return m_loading = LoadChildrenAsync();
        }

        private Task m_loading;

        private async Task LoadChildrenAsync()
        {
            try
            {
                // A connection's root lists nothing for the structure mode itself (its content list is
                // read instead, VisibleChild keeps its folders).
                m_source = await Item.GetChildItems(Item is ServerItem ? ViewMode.ContentView : FolderViewModel.TreeMode);
                if (m_source != null)
                    m_source.CollectionChanged += Source_CollectionChanged;
                Refill();
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                m_loaded = false;
                Children.Clear();
            }
        }

        private void Source_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            BaseItem.Dispatcher.BeginInvoke(Refill);
        }

        private void Refill()
        {
            var items = m_source?.Where(a => a != null && Item.VisibleChild(FolderViewModel.TreeMode, a)).ToArray() ?? new BaseItem[0];
            foreach (var gone in Children.Where(c => c != Placeholder && !items.Contains(c.Item)).ToArray())
            {
                Children.Remove(gone);
                gone.Dispose();
            }
            Children.Remove(Placeholder);
            foreach (var item in items)
            {
                if (!Children.Any(c => c.Item == item))
                    Children.Add(new FolderNode(m_tree, this, item));
            }
        }

        /// <summary>The child with the id, loading the children first.</summary>
        public async Task<FolderNode> FindChildAsync(string id)
        {
            await LoadAsync();
            return Children.FirstOrDefault(c => c.Item?.Id == id);
        }

        /// <summary>The loaded node of the item (this node or below), or null.</summary>
        public FolderNode Find(BaseItem item)
        {
            if (Item == item)
                return this;
            foreach (var child in Children.Where(c => c != Placeholder))
            {
                var found = child.Find(item);
                if (found != null)
                    return found;
            }
            return null;
        }

        public void Reload()
        {
            foreach (var child in Children.Where(c => c != Placeholder))
                child.Reload();
            if (!m_loaded)
                return;
            if (m_source != null)
                m_source.CollectionChanged -= Source_CollectionChanged;
            m_source = null;
            m_loaded = false;
            if (IsExpanded)
                _ = LoadAsync();
        }

        public void Dispose()
        {
            if (Item != null)
                Item.StructureChanged -= Item_StructureChanged;
            if (m_source != null)
                m_source.CollectionChanged -= Source_CollectionChanged;
            m_source = null;
            foreach (var child in Children.Where(c => c != Placeholder))
                child.Dispose();
        }

        public override string ToString() => Item?.DisplayName ?? string.Empty;
    }
}
