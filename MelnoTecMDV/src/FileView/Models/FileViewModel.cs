using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using DevExpress.Mvvm;
using MelnoTec.Common;
using MelnoTec.DMS;
using MelnoTec.DMS.ClientPlugin.API;
using TorroNix.Collections;
using TorroNix.SystemItems;

namespace TorroNix.FileView.Models
{
    /// <summary>
    /// The content list of a folder: its items (filtered), their columns (the system columns and the
    /// folder's field columns, laid out as the folder or the user left them) and the selection, which
    /// is the file view's SelectedFiles.
    /// </summary>
    internal class FileViewModel : ViewModelBase, IDisposable
    {
        private readonly IFileViewParent m_parent;
        private readonly Func<BaseItem, bool> m_filter;
        private readonly ItemObservableCollection<BaseItem> m_ownSelection = new ItemObservableCollection<BaseItem>();
        private readonly IList<string> m_ownAutoselect = new ObservableCollection<string>();
        private IBaseItemCollection m_source;
        private bool m_disposed;

        public FileViewModel(IFileViewParent parent, BaseItem rootItem, Func<BaseItem, bool> filter)
        {
            m_parent = parent;
            RootItem = rootItem;
            m_filter = filter;
            TreeColumn = (FileViewSystemTreeColumn)FileViewSystemColumn.SystemColumns[FileViewSystemColumn.ColumnType.Tree].Clone(this);
            SystemColumns = FileViewSystemColumn.SystemColumns.Values.Where(a => a.Type != FileViewSystemColumn.ColumnType.Tree).Select(a => a.Clone(this)).ToArray();
            LoadingTask = LoadAsync();
            RestoreColumns(false);
            RootItem.StructureChanged += RootItem_StructureChanged;
        }

        /// <summary>The folder's content changed (UpdateCache): the items are read again.</summary>
        private void RootItem_StructureChanged(object sender, EventArgs e)
        {
            BaseItem.Dispatcher.BeginInvoke(() =>
            {
                if (m_disposed)
                    return;
                if (m_source != null)
                    m_source.CollectionChanged -= Source_CollectionChanged;
                m_source = null;
                _ = LoadAsync();
            });
        }

        public BaseItem RootItem { get; }

        public IParentWindow Window => m_parent.Window;

        /// <summary>The folder's items the filter lets through (filled when loaded).</summary>
        public ObservableCollection<BaseItem> Items { get; } = new ObservableCollection<BaseItem>();

        public Task LoadingTask { get; }

        public FileViewSystemTreeColumn TreeColumn { get; }

        public FileViewSystemColumn[] SystemColumns { get; }

        /// <summary>The folder's field columns.</summary>
        public FileViewCustomColumn[] FieldColumns
        {
            get => GetValue<FileViewCustomColumn[]>() ?? new FileViewCustomColumn[0];
            private set => SetValue(value);
        }

        /// <summary>The selected items (the file view's SelectedFiles).</summary>
        public IList<BaseItem> SelectedItems => (m_parent as FileSystemViewModel)?.SelectedFiles ?? (IList<BaseItem>)m_ownSelection;

        /// <summary>Ids of items to select once they are shown.</summary>
        public IList<string> AutoselectNodes => (m_parent as IFileSystemView)?.AutoselectNodes ?? m_ownAutoselect;

        public bool MultiSelection { get => GetValue<bool>(); set => SetValue(value); }

        /// <summary>The list has the keyboard focus (set by the view).</summary>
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

        /// <summary>The view is asked to let the user rename the item in place.</summary>
        public event EventHandler<DataEventArgs<BaseItem>> RenameRequested;

        /// <summary>The columns' layout changed (RestoreColumns); the view rebuilds its columns.</summary>
        public event EventHandler ColumnsChanged;

        private async Task LoadAsync()
        {
            try
            {
                m_source = await RootItem.GetChildItems(ViewMode.ContentView);
                if (m_disposed || m_source == null)
                    return;
                m_source.CollectionChanged += Source_CollectionChanged;
                Refill();
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }

        private void Source_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            BaseItem.Dispatcher.BeginInvoke(Refill);
        }

        private IEnumerable<BaseItem> Visible(IEnumerable<BaseItem> items, BaseItem folder) =>
            items?.Where(a => a != null && folder.VisibleChild(ViewMode.ContentView, a) && (m_filter == null || m_filter(a))) ?? Enumerable.Empty<BaseItem>();

        /// <summary>An item's children in the tree column's structure (a file's versions and version groups), each followed by its own.</summary>
        private static async Task<IEnumerable<BaseItem>> Structure(BaseItem item)
        {
            try
            {
                if (!(item is FileItem || item is VersionGroupItem) || !item.HasChildren(ViewMode.ContentViewStructure))
                    return Enumerable.Empty<BaseItem>();
                var children = ((await item.GetChildItems(ViewMode.ContentViewStructure))?.ToArray() ?? new BaseItem[0]).Where(a => item.VisibleChild(ViewMode.ContentViewStructure, a)).ToArray();
                return await WithStructure(children);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                return Enumerable.Empty<BaseItem>();
            }
        }

        /// <summary>Each item followed by its children in the tree column's structure.</summary>
        private static async Task<BaseItem[]> WithStructure(BaseItem[] items)
        {
            var below = await Task.WhenAll(items.Select(Structure));
            return items.SelectMany((a, i) => new[] { a }.Concat(below[i])).ToArray();
        }

        /// <summary>The folder's items, each file followed by its versions.</summary>
        private async void Refill()
        {
            if (m_disposed)
                return;
            var items = await WithStructure(Visible(m_source?.ToArray(), RootItem).ToArray());
            if (m_disposed)
                return;
            foreach (var gone in Items.Where(a => !items.Contains(a)).ToArray())
            {
                Items.Remove(gone);
                SelectedItems.Remove(gone);
            }
            for (int i = 0; i < items.Length; i++)
                if (!Items.Contains(items[i]))
                    Items.Insert(Math.Min(i, Items.Count), items[i]);
            var select = Items.Where(a => AutoselectNodes.Contains(a.Id)).ToArray();
            if (select.Length > 0)
            {
                SelectedItems.Clear();
                foreach (var item in select)
                    SelectedItems.Add(item);
            }
        }

        /// <summary>The items a folder shows here (the loaded ones for this list's folder).</summary>
        public async Task<IEnumerable<BaseItem>> GetChildren(BaseItem folder)
        {
            if (folder == null)
                return Enumerable.Empty<BaseItem>();
            if (folder == RootItem)
            {
                await LoadingTask;
                return Visible(m_source?.ToArray(), RootItem).ToArray();
            }
            return Visible((await folder.GetChildItems(ViewMode.ContentView))?.ToArray(), folder).ToArray();
        }

        /// <summary>
        /// The folder and the selected items; false when the list has neither focus nor selection
        /// (unless ignoreNoFocus).
        /// </summary>
        public bool GetSelectedItem(object sender, bool ignoreNoFocus, out BaseItem folder, out List<BaseItem> files)
        {
            folder = RootItem;
            files = SelectedItems.ToList();
            return ignoreNoFocus || IsKeyFocussed || files.Count > 0;
        }

        public void ClearSelection()
        {
            SelectedItems.Clear();
        }

        public void RenameSelectedElement(BaseItem item)
        {
            RenameRequested?.Invoke(this, new DataEventArgs<BaseItem>(item ?? SelectedItems.FirstOrDefault()));
        }

        /// <summary>
        /// Lays out the columns as the folder or the user keeps them (reset: drops the user's layout);
        /// the folder's field columns come with it.
        /// </summary>
        public async void RestoreColumns(bool reset)
        {
            if (!(m_parent is FileSystemViewModel fsv))
                return;
            try
            {
                var state = await fsv.GetCurrentColumnState(RootItem, TreeColumn, reset);
                if (state == null || m_disposed)
                    return;
                FieldColumns = state.Item1 ?? new FileViewCustomColumn[0];
                ApplyColumnStates(state.Item2);
                ColumnsChanged?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }

        private IEnumerable<FileViewColumnBase> AllColumns => SystemColumns.Cast<FileViewColumnBase>().Concat(FieldColumns);

        private void ApplyColumnStates(ColumnStates states)
        {
            if (states?.Columns == null || states.Columns.Count == 0)
                return;
            int index = 1;
            foreach (var column in AllColumns)
                column.Visible = false;
            foreach (var state in states.Columns)
            {
                var column = AllColumns.FirstOrDefault(a => a.Id == state.Id);
                if (column == null)
                    continue;
                column.Visible = true;
                column.Index = index++;
                if (state.Width > 0)
                    column.Width = (int)state.Width;
                column.SortOrder = state.SortOrder;
            }
        }

        /// <summary>The shown columns in their order, as kept in a ColumnStates.</summary>
        public List<ColumnState> GetCurrentColumnStates() =>
            AllColumns.Where(a => a.Visible).OrderBy(a => a.Index).Select(a => new ColumnState
            {
                Id = a.Id,
                IsSystemColumn = a is FileViewSystemColumn,
                SortOrder = a.SortOrder,
                Width = a.Width,
            }).ToList();

        /// <summary>
        /// Loads the full info of the items that have only their list entry (rights, metadata), before
        /// actions that read it.
        /// </summary>
        public static void UpdateToFullInfo(SystemConnection connection, IEnumerable<BaseItem> items)
        {
            foreach (var item in items?.OfType<FileSystemEntryItem>().Where(a => !a.HasInfo).ToArray() ?? new FileSystemEntryItem[0])
            {
                try
                {
                    item.UpdateInfo(true);
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
            }
        }

        public void Dispose()
        {
            if (m_disposed)
                return;
            m_disposed = true;
            RootItem.StructureChanged -= RootItem_StructureChanged;
            if (m_source != null)
                m_source.CollectionChanged -= Source_CollectionChanged;
            m_source = null;
        }
    }
}
