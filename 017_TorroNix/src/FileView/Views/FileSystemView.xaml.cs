using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using MelnoTec.Common;
using TorroNix.FileView.Models;
using TorroNix.Models;
using TorroNix.SystemItems;
using TorroNix.Views;

namespace TorroNix.FileView.Views
{
    /// <summary>
    /// The folder tree, the content list of the selected folder (or the folder's own view) and the
    /// preview (DataContext: a FileSystemViewModel). The list's selection is the model's SelectedFiles;
    /// its columns follow the content list model's columns.
    /// </summary>
    internal partial class FileSystemView : UserControl
    {
        private FileSystemViewModel m_model;
        private FileViewModel m_fileView;
        private bool m_syncingSelection;

        public FileSystemView()
        {
            InitializeComponent();
            DataContextChanged += (s, e) => Attach(e.NewValue as FileSystemViewModel);
        }

        internal FileSystemViewModel Model => m_model;

        private void Attach(FileSystemViewModel model)
        {
            if (m_model != null)
            {
                PropertyChangedEventManager.RemoveHandler(m_model, Model_PropertyChanged, string.Empty);
                m_model.SelectedFiles.CollectionChanged -= SelectedFiles_CollectionChanged;
            }
            m_model = model;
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
                fileList.SelectionMode = m_fileView.MultiSelection ? SelectionMode.Extended : SelectionMode.Single;
            }
            BuildColumns();
        }

        private void UpdateContentView()
        {
            var control = m_model?.ContentView?.Control;
            contentView.Content = control;
            contentView.Visibility = control != null ? Visibility.Visible : Visibility.Collapsed;
            fileList.Visibility = control != null ? Visibility.Collapsed : Visibility.Visible;
        }

        private void FileView_ColumnsChanged(object sender, EventArgs e) => Dispatcher.BeginInvoke((Action)BuildColumns);

        /// <summary>The list's columns: the shown system and field columns in their order and width.</summary>
        private void BuildColumns()
        {
            columns.Columns.Clear();
            if (m_fileView == null)
                return;
            var all = m_fileView.SystemColumns.Cast<FileViewColumnBase>().Concat(m_fileView.FieldColumns).Where(a => a.Visible).OrderBy(a => a.Index);
            foreach (var column in all)
            {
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
            if (m_syncingSelection || m_model == null)
                return;
            m_syncingSelection = true;
            try
            {
                fileList.SelectedItems.Clear();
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
            m_model.OnSelectionChanged();
        }

        /// <summary>A folder opens in the tree; anything else runs its default action (open).</summary>
        private void FileList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (m_model == null || !((e.OriginalSource as FrameworkElement)?.DataContext is BaseItem item))
                return;
            e.Handled = true;
            if (item is FolderItem || item is FolderLinkItem)
            {
                if (m_model.FolderViewModel?.TryGotoFolder(item) != true && item is IActionItem action)
                    _ = m_model.GotoPath(action.GotoPath);
                return;
            }
            try
            {
                FileSystemActions.ActionOpenFiles(m_model.Window, new System.Collections.Generic.List<BaseItem> { item }, false);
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
            if (m_model.Window.HostDialog(dlg) == true && value.NewValue != item.Name)
                item.SetName(m_model.Window, value.NewValue);
        }

        private void View_Loaded(object sender, RoutedEventArgs e)
        {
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
                if (m_column is FileViewCustomColumn custom)
                    return custom.GetValue(item);
                switch ((m_column as FileViewSystemColumn)?.Type)
                {
                    case FileViewSystemColumn.ColumnType.Name: return item.DisplayName;
                    case FileViewSystemColumn.ColumnType.State: return item.StateString;
                    case FileViewSystemColumn.ColumnType.Version: return item.VersionString;
                    case FileViewSystemColumn.ColumnType.Size: return (item as FileItem)?.SizeValue is long size ? UtilityFunctions.FormatSize((ulong)size) : null;
                    case FileViewSystemColumn.ColumnType.Type: return item.Type;
                    case FileViewSystemColumn.ColumnType.Modified: return item.DateString;
                    case FileViewSystemColumn.ColumnType.ModifiedBy: return item.UserString;
                    default: return null;
                }
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) => throw new NotSupportedException();
        }
    }
}
