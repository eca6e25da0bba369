using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using TorroNix.FileView.Models;
using TorroNix.Models;
using TorroNix.SystemItems;
using TorroNix.Views;

namespace TorroNix.FileView.Views
{
    /// <summary>
    /// The folder tree, the content list of the selected folder (or the folder's own view) and the
    /// preview (DataContext: a FileSystemViewModel). The list's selection is the model's SelectedFiles;
    /// its columns follow the content list model's columns. The list has the file view's context menu,
    /// keys, dragging out and dropping in, as the search tab has.
    /// </summary>
    internal partial class FileSystemView : UserControl, IFileSystemDragDropView
    {
        private FileSystemViewModel m_model;
        private FileViewModel m_fileView;
        private bool m_syncingSelection;
        private readonly FileViewMenuActions m_menuActions = new FileViewMenuActions();
        private FileSystemViewHelper m_helper;
        private Point m_startPoint;
        private List<BaseItem> m_dragItems;
        private bool m_dragOut;
        private DndState? m_dropState;
        private DnDStatus m_dndStatus;

        public FileSystemView()
        {
            InitializeComponent();
            // A new DataContext detaches the old model's handlers before attaching the new one.
            DataContextChanged += (s, e) => Attach(e.NewValue as FileSystemViewModel);
        }

        internal FileSystemViewModel Model => m_model;

        private void Attach(FileSystemViewModel model)
        {
            if (m_model != null)
            {
                // The weak event manager keeps the model from holding the view alive. An empty
                // name means all properties.
                PropertyChangedEventManager.RemoveHandler(m_model, Model_PropertyChanged, string.Empty);
                // Strong handler, so it is removed before m_model is replaced.
                m_model.SelectedFiles.CollectionChanged -= SelectedFiles_CollectionChanged;
            }
            m_model = model;
            m_menuActions.FileSystemView = m_model;
            // Null without a model, so the menu, key and drop handlers return early.
            m_helper = m_model != null ? new FileSystemViewHelper(m_model) : null;
            if (m_model != null)
            {
                PropertyChangedEventManager.AddHandler(m_model, Model_PropertyChanged, string.Empty);
                m_model.SelectedFiles.CollectionChanged += SelectedFiles_CollectionChanged;
            }
            AttachFileView(m_model?.FileViewModel);
            UpdateContentView();
        }

        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(FileSystemViewModel.FileViewModel))
                AttachFileView(m_model?.FileViewModel);
            else if (e.PropertyName == nameof(FileSystemViewModel.ContentView))
                UpdateContentView();
        }

        private void AttachFileView(FileViewModel fileView)
        {
            if (m_fileView != null)
            {
                m_fileView.ColumnsChanged -= FileView_ColumnsChanged;
                m_fileView.RenameRequested -= FileView_RenameRequested;
            }
            m_fileView = fileView;
            if (m_fileView != null)
            {
                m_fileView.ColumnsChanged += FileView_ColumnsChanged;
                m_fileView.RenameRequested += FileView_RenameRequested;
                // Single or multiple selection is set only when a file view is attached.
                fileList.SelectionMode = m_fileView.MultiSelection ? SelectionMode.Extended : SelectionMode.Single;
            }
            // Also runs for a null file view, which leaves the list without columns.
            BuildColumns();
        }

        private void UpdateContentView()
        {
            var control = m_model?.ContentView?.Control;
            contentView.Content = control;
            contentView.Visibility = control != null ? Visibility.Visible : Visibility.Collapsed;
            // A control from the model takes the list's place.
            fileList.Visibility = control != null ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Queued on the dispatcher, so the rebuild runs on the UI thread after the raiser is done.
        /// </summary>
        private void FileView_ColumnsChanged(object sender, EventArgs e) => Dispatcher.BeginInvoke(BuildColumns);

        /// <summary>The list's columns: the shown system and field columns in their order and width.</summary>
        private void BuildColumns()
        {
            columns.Columns.Clear();
            if (m_fileView == null)
                return;
            // Only visible columns, by Index. At equal Index, system columns stay before field
            // columns because OrderBy is stable.
            var all = m_fileView.SystemColumns.Cast<FileViewColumnBase>().Concat(m_fileView.FieldColumns).Where(a => a.Visible).OrderBy(a => a.Index);
            foreach (var column in all)
            {
                // A field column has its own header; a system column's header is its translated
                // Id.
                string header = column is FileViewFieldColumn field ? field.Header : tr._(column.Id ?? string.Empty);
                columns.Columns.Add(new GridViewColumn
                {
                    Header = header,
                    Width = column.Width > 0 ? column.Width : double.NaN,
                    DisplayMemberBinding = new Binding { Converter = new ColumnValueConverter(column) },
                });
            }
        }

        private void SelectedFiles_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // The flag stops the two selection handlers from feeding each other. Setting the list
            // from the model raises SelectionChanged, which would write back.
            if (m_syncingSelection || m_model == null)
                return;
            m_syncingSelection = true;
            try
            {
                fileList.SelectedItems.Clear();
                // Selected items not shown in the list stay selected in the model only.
                foreach (var item in m_model.SelectedFiles.Where(a => fileList.Items.Contains(a)))
                    fileList.SelectedItems.Add(item);
            }
            finally
            {
                m_syncingSelection = false;
            }
        }

        private void FileList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_syncingSelection || m_model == null)
                return;
            m_syncingSelection = true;
            try
            {
                // Removals first; additions are added only if missing, so the model never holds an
                // item twice.
                foreach (BaseItem item in e.RemovedItems)
                    m_model.SelectedFiles.Remove(item);
                foreach (BaseItem item in e.AddedItems)
                    if (!m_model.SelectedFiles.Contains(item))
                        m_model.SelectedFiles.Add(item);
            }
            finally
            {
                m_syncingSelection = false;
            }
            // Runs only for changes made in the list, never for changes the model pushed in.
            m_model.OnSelectionChanged();
        }

        /// <summary>A folder opens in the tree; anything else runs its default action as in the search tab (edit or open).</summary>
        private void FileList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click on the free area finds no BaseItem and is left unhandled.
            if (m_model == null || !((e.OriginalSource as FrameworkElement)?.DataContext is BaseItem item))
                return;
            e.Handled = true;
            if (item is FolderItem || item is FolderLinkItem)
            {
                // When the tree cannot reach the folder, the item's own path is used; that task is
                // not awaited.
                if (m_model.FolderViewModel?.TryGotoFolder(item) != true && item is IActionItem action)
                    _ = m_model.GotoPath(action.GotoPath);
                return;
            }
            try
            {
                // ActionType.None runs the item's default action.
                FileSystemActions.ProcessAction(m_model.Window, FileSystemActions.ActionType.None, new System.Collections.Generic.List<BaseItem> { item });
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                Message.ErrorBox(m_model.Window, ex.Unwrap().Message);
            }
        }

        private void Tree_FocusChanged(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (m_model?.FolderViewModel != null)
                m_model.FolderViewModel.IsKeyFocussed = tree.IsKeyboardFocusWithin;
        }

        private void FileList_FocusChanged(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (m_fileView != null)
                m_fileView.IsKeyFocussed = fileList.IsKeyboardFocusWithin;
        }

        /// <summary>Renames through a dialog asking for the new name.</summary>
        private void FileView_RenameRequested(object sender, DataEventArgs<BaseItem> e)
        {
            var item = e.Data;
            // The item's own right (FileItem's CanRename hides BaseItem's, which answers false).
            if (item == null || !((item as IActionItem)?.CanRename ?? item.CanRename) || m_model == null)
                return;
            var value = new QueryStringValuesProperties
            {
                ValueName = tr._("Name"),
                NewValue = item.Name,
                Criteria = (s, existing) => UtilityFunctions.ValidFileSystemName(s),
                SelectionStart = 0,
                SelectionLength = System.IO.Path.GetFileNameWithoutExtension(item.Name ?? string.Empty).Length,
            };
            var dlg = new QueryStringDialog { DialogTitle = tr._("Rename"), Values = new[] { value } };
            // An unchanged name leads to no rename.
            if (m_model.Window.HostDialog(dlg) == true && value.NewValue != item.Name)
                item.SetName(m_model.Window, value.NewValue);
        }

        /// <summary>The context menu of the selection (or of the folder, on the free area).</summary>
        private void FileList_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (m_helper == null)
                return;
            try
            {
                if (m_menuActions.UpdateMenuActions(m_helper.AllowedActions(fileList, AllowedActionFlags.None)))
                {
                    // The popup is built with the base entries; Items also holds the plug-ins' entries.
                    var menu = m_menuActions.PopupMenu;
                    menu.Items.Clear();
                    foreach (var item in m_menuActions.Items)
                        menu.Items.Add(item);
                    menu.ShowPopup(fileList);
                }
                // Handled even when no menu was shown, so no other menu opens.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }

        /// <summary>F9 properties, Ctrl+C copy, Ctrl+X cut, Del delete (as the search tab's keys).</summary>
        private void FileList_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keys typed into a TextBox, such as an in-place edit, stay with the box.
            if (m_helper == null || e.OriginalSource is TextBox)
                return;
            m_helper.ListKeyDown(this, sender, e);
        }

        /// <summary>A press on a selected row takes the selection for dragging.</summary>
        private void FileList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            m_startPoint = e.GetPosition(null);
            var row = ItemsControl.ContainerFromElement(fileList, e.OriginalSource as DependencyObject) as ListViewItem;
            // A press on an unselected row takes nothing, so that press selects the row instead of
            // dragging.
            m_dragItems = row != null && row.IsSelected ? fileList.SelectedItems.OfType<BaseItem>().ToList() : null;
        }

        /// <summary>Drags the taken items out as files (FileSystemDragDrop, as the search tab and the plug-ins do).</summary>
        private void FileList_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed || !(m_dragItems?.Any() ?? false) || m_model == null)
                return;
            var position = e.GetPosition(null);
            // The move must exceed the system drag distance on either axis.
            if (Math.Abs(position.X - m_startPoint.X) <= SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(position.Y - m_startPoint.Y) <= SystemParameters.MinimumVerticalDragDistance)
                return;
            var items = m_dragItems;
            // Cleared before the drag, so one press starts at most one drag.
            m_dragItems = null;
            e.Handled = true;
            // The drag runs until it is dropped; meanwhile the list takes no drop of its own items.
            m_dragOut = true;
            try
            {
                // The two callbacks mark drag and drop active and the progress bar running while
                // the drag lasts.
                FileSystemDragDrop.StartDrag(this, m_model.SelectedFolder, items,
                    () => { Helper.DnDActive = true; m_model?.Progress?.SetJobRunning(true); },
                    () => { Helper.DnDActive = false; m_model?.Progress?.SetJobRunning(false); }, false, null);
            }
            finally
            {
                m_dragOut = false;
            }
        }

        /// <summary>A drop goes into the folder shown, if it may be pasted there (FileSystemViewHelper.CanPasteData).</summary>
        private void FileList_DragEnter(object sender, DragEventArgs e)
        {
            Helper.DnDActive = true;
            // Decided once on entering; DragOver reuses it. A drag started from this list is never
            // accepted here.
            m_dropState = !m_dragOut && m_helper?.CanPasteData(fileList, e.Data, false) == true ? GetDropState(e.Data) : (DndState?)null;
            FileList_DragOver(sender, e);
        }

        private void FileList_DragOver(object sender, DragEventArgs e)
        {
            // Only copying is offered.
            e.Effects = m_dropState != null ? DragDropEffects.Copy : DragDropEffects.None;
            ShowDndStatus(m_dropState, e.GetPosition(this));
            e.Handled = true;
        }

        /// <summary>Leaving one of the list's rows for another is no leaving of the list.</summary>
        private void FileList_DragLeave(object sender, DragEventArgs e)
        {
            var p = e.GetPosition(fileList);
            // Still inside the list's bounds: the leave came from one of its rows.
            if (p.X >= 0 && p.Y >= 0 && p.X < fileList.ActualWidth && p.Y < fileList.ActualHeight)
                return;
            Helper.DnDActive = false;
            ShowDndStatus(null, default);
        }

        private void FileList_Drop(object sender, DragEventArgs e)
        {
            // The status window closes before pasting, so an error box is not covered by it.
            Helper.DnDActive = false;
            ShowDndStatus(null, default);
            e.Handled = true;
            try
            {
                // Asked again, now for the actual drop.
                if (!m_dragOut && m_helper?.CanPasteData(fileList, e.Data, true) == true)
                    m_helper.PasteData(fileList, e.Data);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                Message.ErrorBox(m_model?.Window, ex.Unwrap().Message);
            }
        }

        /// <summary>Files and folders dropped from the disk are added (one or more of each); other data counts as files.</summary>
        private static DndState GetDropState(IDataObject data)
        {
            var paths = data.GetDataPresent(DataFormats.FileDrop) ? data.GetData(DataFormats.FileDrop) as string[] : null;
            if (paths == null)
                return DndState.Add | DndState.Files;
            // Only paths that exist as folders count as folders; everything else counts as files.
            // Two files and one folder give Add | Files | Folder; an empty array gives Add alone.
            int folders = paths.Count(Directory.Exists);
            int files = paths.Length - folders;
            return DndState.Add
                | (files == 1 ? DndState.File : files > 1 ? DndState.Files : 0)
                | (folders == 1 ? DndState.Folder : folders > 1 ? DndState.Folders : 0);
        }

        /// <summary>The drop's status window beside the mouse; null closes it.</summary>
        private void ShowDndStatus(DndState? state, Point position)
        {
            if (state == null)
            {
                m_dndStatus?.Close();
                m_dndStatus = null;
                return;
            }
            if (m_dndStatus == null)
            {
                // Not activated and not hit-testable, so it takes neither focus nor the drop.
                m_dndStatus = new DnDStatus
                {
                    WindowStyle = WindowStyle.None, ResizeMode = ResizeMode.NoResize, ShowInTaskbar = false, ShowActivated = false,
                    Topmost = true, SizeToContent = SizeToContent.WidthAndHeight, IsHitTestVisible = false,
                };
                m_dndStatus.Show();
            }
            m_dndStatus.State = state.Value;
            var screen = PointToScreen(position);
            // PointToScreen gives device pixels, but Left and Top are device-independent. At 150%
            // scaling, 300 px becomes 200. The 16-unit offset keeps the window off the cursor.
            screen = PresentationSource.FromVisual(this)?.CompositionTarget?.TransformFromDevice.Transform(screen) ?? screen;
            m_dndStatus.Left = screen.X + 16;
            m_dndStatus.Top = screen.Y + 16;
        }

        IParentWindow IFileSystemDragDropView.Window => m_model?.Window;

        /// <summary>
        /// These change the list's selection; SelectionChanged then carries it to the model.
        /// </summary>
        void IFileSystemDragDropView.ClearSelection() => fileList.SelectedItems.Clear();

        void IFileSystemDragDropView.Focus() => fileList.Focus();

        void IFileSystemDragDropView.SelectItem(BaseItem item) => fileList.SelectedItems.Add(item);

        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again after the view is re-added, so this can run more than once.
            m_model?.FSViewLoaded();
        }

        /// <summary>Shows a column's value of an item (a system column's text, a field's value).</summary>
        private sealed class ColumnValueConverter : IValueConverter
        {
            private readonly FileViewColumnBase m_column;

            public ColumnValueConverter(FileViewColumnBase column)
            {
                m_column = column;
            }

            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                if (!(value is BaseItem item))
                    return null;
                // A custom column supplies its own value before the system types are checked.
                if (m_column is FileViewCustomColumn custom)
                    return custom.GetValue(item);
                // Any other column, or a system type not listed here, shows nothing.
                switch ((m_column as FileViewSystemColumn)?.Type)
                {
                    case FileViewSystemColumn.ColumnType.Name: return item.DisplayName;
                    case FileViewSystemColumn.ColumnType.State: return item.StateString;
                    case FileViewSystemColumn.ColumnType.Version: return item.VersionString;
                    // A size appears only for files that have one.
                    case FileViewSystemColumn.ColumnType.Size: return (item as FileItem)?.SizeValue is long size ? UtilityFunctions.FormatSize((ulong)size) : null;
                    case FileViewSystemColumn.ColumnType.Type: return item.Type;
                    case FileViewSystemColumn.ColumnType.Modified: return item.DateString;
                    case FileViewSystemColumn.ColumnType.ModifiedBy: return item.UserString;
                    default: return null;
                }
            }

            /// <summary>
            /// One-way only; the list never edits values.
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotSupportedException();
        }
    }
}
