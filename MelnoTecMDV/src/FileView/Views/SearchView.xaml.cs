/*
 * Code-behind for a WPF search-results control built around a DevExpress grid. Whenever
 * DataContext changes, it picks up the view model and rebuilds a helper and the menu actions
 * around it. It subscribes to a search view model's request to select the first visible row.
 * Double-clicks and hyperlinks open items through FileSystemActions, and key presses go to the
 * helper. Mouse-down stores the start point and the selected items, which the following mouse-move
 * needs in order to start a drag. Filter popups get per-column value lists, context menus are
 * rebuilt on each show, and the Name and version columns sort by version.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using TorroNix.FileView.Models;
using TorroNix.SystemItems;
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Text.RegularExpressions;
using System.Reflection;

namespace TorroNix.FileView.Views
{
    /// <summary>
    /// SearchView displaying the search results.
    /// </summary>
    public partial class SearchView : UserControl, ICopyData, IDisposable
    {
        /// <summary>
        /// Null whenever DataContext is not an IFileSystemView; it is replaced, not updated, each
        /// time the context changes.
        /// </summary>
        FileSystemViewHelper FSViewHelper;

        private IFileSystemView fileSystemView;

        private FileViewMenuActions viewMenuActions;

        /// <summary>
        /// Each match is a single character at the start of the text or right after a ';', as long
        /// as it is neither '*' nor ';'. For "Smith;*Jones;Lee" the matches are "S" and "L";
        /// entries starting with '*' and empty entries yield nothing.
        /// </summary>
        private Regex sRegExFieldMatching = new Regex(@"(?<=^|;)[^*;]");

        public SearchView()
        {
            InitializeComponent();

            viewMenuActions = new FileViewMenuActions();
            // FileView_DataContextChanged repeats this wiring, so the helper and menu actions
            // follow any later context change.
            fileSystemView = DataContext as IFileSystemView;
            viewMenuActions.FileSystemView = fileSystemView;
            if (fileSystemView != null)
            {
                FSViewHelper = new FileSystemViewHelper(fileSystemView);
            }
            else FSViewHelper = null;
        }

        /// <summary>
        /// Null when there is no view model, so callers that pass it on may hand null to
        /// FileSystemActions.
        /// </summary>
        public IParentWindow Window { get { return fileSystemView?.Window; } }

        /// <summary>
        /// The old model is unhooked before the new one is hooked, so a replaced model can no
        /// longer move the grid selection.
        /// </summary>
        private void FileView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var oldSearchViewModel = e.OldValue as SearchViewModel;
            if (oldSearchViewModel != null)
            {
                oldSearchViewModel.SelectFirstVisibleRow -= SearchViewModel_SelectFirstVisibleRow;
            }


            fileSystemView = DataContext as IFileSystemView;
            viewMenuActions.FileSystemView = fileSystemView;
            if (fileSystemView != null)
            {
                FSViewHelper = new FileSystemViewHelper(fileSystemView);
            }
            else FSViewHelper = null;

            // Only a SearchViewModel raises SelectFirstVisibleRow; any other IFileSystemView
            // context gets a helper but no subscription.
            var newSearchViewModel = fileSystemView as SearchViewModel;
            if (newSearchViewModel != null)
            {
                newSearchViewModel.SelectFirstVisibleRow += SearchViewModel_SelectFirstVisibleRow;
            }
        }

        #region Double Click
        private void SearchGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e != null)
            {
                var grid = searchGrid.View;
                // The click point is hit-tested against the view, so only double-clicks that land
                // on a row are acted on.
                var hitInfo = grid.CalcHitInfo(e.GetPosition(searchGrid.View));
                if (hitInfo.InRow)
                {
                    object item = searchGrid.GetRow(hitInfo.RowHandle);
                    if (item is BaseItem)
                    {
                        var list = new List<BaseItem> { item as BaseItem };
                        FileSystemActions.ProcessAction(Window, FileSystemActions.ActionType.None, list);
                    }
                    // Marked handled for any row hit, including rows whose object is not a
                    // BaseItem and is therefore not opened.
                    e.Handled = true;
                }
            }
        }
        #endregion

        #region ShowFilterPopup
        /// <summary>
        /// Only Name, Title and Author get the custom value list; every other column keeps the
        /// grid's default filter popup.
        /// </summary>
        private void TableView_ShowFilterPopup(object sender, FilterPopupEventArgs e)
        {
            string columnName = e.Column.FieldName;

            if (columnName == "Name" || columnName == "Title" || columnName == "Author")
            {
                var distinctItems = new List<string>();
                SearchGridItemsSource source = searchGrid.ItemsSource as SearchGridItemsSource;
                
                #region Get Single Filters
                if (source != null)
                {
                    // The column's field name is looked up as a property of SearchGridItem by
                    // reflection; if there is none, only the two fixed entries are offered.
                    var propertyInfo = typeof(SearchGridItem).GetProperty(columnName);
                    if (propertyInfo != null)
                    {
                        foreach (SearchGridItem sourceItem in source)
                        {
                            // A failure reading one row is swallowed, so that row adds nothing and
                            // the rest of the rows are still collected.
                            try
                            {
                                var value = propertyInfo.GetValue(sourceItem) as string;
                                if (!string.IsNullOrEmpty(value))
                                {
                                    foreach (Match nameMatch in sRegExFieldMatching.Matches(value))
                                    {
                                        // Duplicates are dropped by a linear search, so each
                                        // distinct match appears once before sorting.
                                        if (!distinctItems.Contains(nameMatch.Value))
                                            distinctItems.Add(nameMatch.Value);
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    distinctItems.Sort();
                }
                #endregion

                // The first two entries always lead the list; "Custom" carries a criterion that
                // holds only the column reference.
                var customComboBoxItems = new List<CustomComboBoxItem> 
                { 
                    new CustomComboBoxItem() { DisplayValue = tr._("Show All"), EditValue = new CustomComboBoxItem() },
                    new CustomComboBoxItem() { DisplayValue = tr._("Custom"), EditValue = CriteriaOperator.Parse("["+columnName+"] ") }
                };
                foreach (var singleItem in distinctItems)
                {
                    // Each value becomes a contains-style LIKE, passed as a parameter rather than
                    // spliced into the text; "S" on Name gives [Name] LIKE '%S%', which matches
                    // any row whose name holds an S anywhere.
                    customComboBoxItems.Add(new CustomComboBoxItem() { DisplayValue = singleItem, EditValue = CriteriaOperator.Parse("["+columnName+"] LIKE ?", "%" + singleItem + "%") });
                }

                e.ComboBoxEdit.ItemsSource = customComboBoxItems;
            }
        }
        #endregion

        private void ToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            var toolBar = sender as ToolBar;
            if (toolBar != null)
            {
                // Hides the template part named "OverflowGrid" if the toolbar's template has one;
                // otherwise the toolbar is left as it is.
                var panel = toolBar.Template.FindName("OverflowGrid", toolBar) as FrameworkElement;
                if (panel != null)
                {
                    panel.Visibility = Visibility.Collapsed;
                }
            }
        }

        private void SearchViewModel_SelectFirstVisibleRow(object sender, EventArgs e)
        {
            if (searchGrid != null)
            {
                // Dispatcher.Invoke runs the selection on the grid's thread and blocks the caller
                // until it finishes, so the model can raise the event from any thread.
                searchGrid.Dispatcher.Invoke(() =>
                {
                    if (searchGrid.VisibleItems != null && searchGrid.VisibleItems.Count > 0)
                    {
                        var firstItem = searchGrid.VisibleItems[0];
                        // The existing selection is cleared first so that only the first row ends
                        // up selected; with no visible rows, nothing changes.
                        searchGrid.SelectedItems?.Clear();
                        searchGrid.CurrentItem = firstItem;
                        searchGrid.SelectedItem = firstItem;
                    }
                });
            }
        }

        #region CopyData
        void ICopyData.CopyData(object selectedContext)
        {
            // Delegates to the helper with the given context; the remaining arguments are fixed as
            // false and null.
            FSViewHelper.ActionCopyData(selectedContext, false, null, null);
        }
        #endregion

        private void TableView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // If sub control has focus - do nothing
            if (tableView.IsEditing ||
                (tableView.DataControlMenu?.IsOpen ?? false))
                return;

            // Keys reach the helper only when no cell editor or grid menu is open, so typing in
            // those is not treated as a list command.
            FSViewHelper?.ListKeyDown(this, sender, e);
        }

        #region Dispose
        /// <summary>
        /// Dispose only records that it has run; repeated calls leave the flag set and do nothing
        /// further.
        /// </summary>
        private bool m_bDisposed = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!m_bDisposed)
            {
                m_bDisposed = true;
            }
        }
        public void Dispose()
        {
            Dispose(true /* Dispose managed resources */);
        }

        #endregion

        private void SearchView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter anywhere in the control runs the search button's command with a null
            // parameter. The event is not marked handled, so other handlers still see the key.
            if (e.Key == Key.Return)
            {
                searchButton.Command?.Execute(null);
            }
        }

        #region PreviewMove
        /// <summary>
        /// Written by TableView_PreviewMouseDown and read by TableView_PreviewMouseMove, so a drag
        /// depends on a prior left-button press on a selected row.
        /// </summary>
        private Point m_startPoint;
        List<BaseItem> m_DragItems;
        private IFileSystemDragDropView m_DragDropView;

        /// <summary>
        /// Both points come from GetPosition(null), so they share one frame of reference. A press
        /// at (10,10) followed by a move to (11.5,10) exceeds the 1-unit threshold and starts a
        /// drag.
        /// </summary>
        private void TableView_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            var position = e.GetPosition(null);
            if (e != null &&
                e.LeftButton == MouseButtonState.Pressed &&
                IsOverRowData(e))
            {
                // Check if the position of the mouse has moved a certain amount away from the original
                // start position.
                if (Math.Abs(position.X - m_startPoint.X) > 1 ||
                    Math.Abs(position.Y - m_startPoint.Y) > 1)
                {
                    e.Handled = true;
                    // The drag-drop view is created once, on the first drag, and reused for every
                    // later drag.
                    if (m_DragDropView == null)
                        m_DragDropView = new FileSystemDragDropView(Window, searchGrid);
                    // Empty or null when the press was off the selection or during editing; then
                    // nothing is dragged, but the move is still marked handled.
                    if (m_DragItems?.Any() ?? false)
                    {
                        BaseItem dragFrom = null;
                        // The progress job is switched on when the drop starts and off again in
                        // OnDropFinished.
                        FileSystemDragDrop.StartDrag(m_DragDropView, dragFrom, m_DragItems, () => fileSystemView?.Progress?.SetJobRunning(true), () => OnDropFinished(), false, null);
                    }
                }
            }
        }
        #endregion

        #region DragDrop start

        private void TableView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
                return;
            // Record the mouse start position.
            m_startPoint = e.GetPosition(null);
            // Cleared on every left press, so a press that misses the selection cannot drag items
            // left over from an earlier press.
            m_DragItems = null;
            if (!tableView.IsEditing)
            {
                var hitInfo = tableView.CalcHitInfo(e.GetPosition(tableView));

                // Only a press on an already selected row arms a drag, and then every selected row
                // is dragged, not only the pressed one.
                if (hitInfo.InRow && searchGrid.GetSelectedRowHandles().Contains(hitInfo.RowHandle))
                {
                    m_DragItems = searchGrid.GetSelectedRowHandles().Select(x => searchGrid.GetRow(x)).OfType<BaseItem>().ToList();
                    // When exactly one item is selected and the press is on its Name cell, the
                    // item's PDF attachment is dragged in its place. For example, one document
                    // with a PDF attachment, pressed on its Name, drags the attachment.
                    if (hitInfo.InRowCell &&
                                 hitInfo.Column.FieldName.Equals("Name") &&
                                    m_DragItems.Count == 1 &&
                                    m_DragItems[0].PdfAttachment != null)
                    {
                        m_DragItems[0] = m_DragItems[0].PdfAttachment;
                    }
                }
            }
        }

        private void OnDropFinished()
        {
            // Ends the progress state that the drag's start callback set.
            fileSystemView?.Progress?.SetJobRunning(false);
        }

        #endregion

        private void TableView_ShowGridMenu(object sender, GridMenuEventArgs e)
        {
            try
            {
                // With no helper, the menu is suppressed entirely.
                if (FSViewHelper == null)
                {
                    e.Handled = true;
                    return;
                }
                if (e.MenuType == GridMenuType.RowCell)
                {
                    // The set of allowed actions depends on the clicked column and includes the
                    // go-to action.
                    var allowedActions = FSViewHelper.AllowedActions(e.MenuInfo.Column, AllowedActionFlags.AllowGoto);

                    viewMenuActions.UpdateMenuActions(allowedActions);

                    int i = 0;
                    foreach (var m in viewMenuActions.Items)
                    {
                        // Each action is inserted at an increasing index, so the actions lead the
                        // row menu in their own order.
                        e.Customizations.Add(new InsertBarItemAction() { Item = m, ItemIndex = i++ });
                    }


                    // Both menus carry the clicked column in Tag, so the actions can tell which
                    // column they were invoked on.
                    e.MenuInfo.Menu.Tag = e.MenuInfo.Column;
                    if (viewMenuActions?.PopupMenu != null)
                        viewMenuActions.PopupMenu.Tag = e.MenuInfo.Column;
                }

                if (e.MenuType == GridMenuType.Column)
                {
                    // Every default column-menu item is removed by reading each public static
                    // string property of DefaultColumnMenuItemNames as an item name.
                    foreach (var p in typeof(DefaultColumnMenuItemNames).GetProperties(BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy).Where(cs => cs.PropertyType == typeof(String)))
                    {
                        e.Customizations.Add(new RemoveBarItemAndLinkAction() { ItemName = (string)p.GetValue(null) });
                    }

                    var column = e.MenuInfo.Column;
                    var items = new List<BarItem>();
                    var subMenuItems = new List<BarSubItem>();

                    BarItem itemVisible = null;
                    FileViewSystemColumn viewDef = null;

                    // Search button
                    var itemSearch = new BarButtonItem() { Content = tr._("Search") };
                    // The Search item gets its command through a binding whose source is the
                    // grid's DataContext, not through a direct assignment.
                    System.Windows.Data.BindingOperations.SetBinding(itemSearch, BarButtonItem.CommandProperty, new System.Windows.Data.Binding("DataContext.SearchCommand") { Source = searchGrid.DataContext });
                    items.Add(itemSearch);

                    items.Add(new BarItemSeparator());

                    foreach (ColumnBase setupColumn in searchGrid.Columns)
                    {
                        // Columns without a DataContext, tree columns and the GUID column get no
                        // visibility toggle.
                        if (setupColumn.DataContext == null || 
                            setupColumn.DataContext is FileViewSystemTreeColumn ||
                            setupColumn.FieldName == "GUID")
                            continue;

                        viewDef = setupColumn.DataContext as FileViewSystemColumn;
                        var group = viewDef?.Group;

                        var itemCheckVisible = new BarCheckItem()
                        {
                            Content = setupColumn.Header,
                            IsChecked = setupColumn.Visible,
                            IsEnabled = viewDef?.Type != FileViewSystemColumn.ColumnType.State
                        };
                        itemCheckVisible.ItemClick += (ct, cx) =>
                                                      {
                                                          setupColumn.Visible = !setupColumn.Visible;
                                                          if (setupColumn.Visible)
                                                          {
                                                              // A newly shown column is placed right after the
                                                              // column whose header was clicked; with the clicked
                                                              // column at VisibleIndex 2, it goes to 3.
                                                              setupColumn.VisibleIndex = column.VisibleIndex + 1;
                                                          }
                                                      };

                        // Ungrouped columns go straight into the menu; grouped ones go into one
                        // submenu per group name, created on first use so that submenus keep the
                        // column order.
                        if (string.IsNullOrWhiteSpace(group))
                        {
                            items.Add(itemCheckVisible);
                            if (viewDef != null)
                            {
                                // Remembers the last ungrouped item that has a view definition;
                                // the submenus are placed after it.
                                itemVisible = itemCheckVisible;
                            }
                        }
                        else
                        {
                            var submenu = subMenuItems.FirstOrDefault(cy => (cy.Content as string) is var xn && string.Equals(xn, group));
                            if (submenu == null)
                            {
                                submenu = new BarSubItem() { Content = group };
                                subMenuItems.Add(submenu);
                            }

                            submenu.Items.Add(itemCheckVisible);
                        }
                    }

                    // The submenus go right after that item. The list is reversed because every
                    // insert uses the same index: inserting [B,A] at k leaves A,B. When there is
                    // no such item, or it is the last one (index equals Count), the submenus are
                    // appended, which gives the same place in the latter case.
                    var itemVisibleIndex = (itemVisible != null) ? (items.IndexOf(itemVisible) + 1) : -1;
                    if ((itemVisibleIndex >= 0) && (itemVisibleIndex < items.Count))
                    {
                        subMenuItems.Reverse();
                        foreach (var sub in subMenuItems)
                        {
                            items.Insert(itemVisibleIndex, sub);
                        }
                    }
                    else
                    {
                        items.AddRange(subMenuItems);
                    }

                    var args = new UpdateContextMenuEventArgs(UpdateContextMenuEventArgs.MenuType.Column, e.MenuInfo.Column, items);
                    int idx = 0;
                    // Inserted from position 0 upward, so the built items lead the column menu in
                    // list order.
                    foreach (var i in args.Items)
                    {
                        e.Customizations.Add(new InsertBarItemAction() { Item = i, ItemIndex = idx++ });
                    }


                    // Six DevExpress sort-by entries are removed by their string ID names.
                    foreach (var removeAction in new[]{
                            GridControlStringId.MenuColSortByCustomOrderUp,
                            GridControlStringId.MenuColSortByCustomOrderDown,
                            GridControlStringId.MenuColSortByGreaterType,
                            GridControlStringId.MenuColSortByLessType,
                            GridControlStringId.MenuColSortByGroupSummarySortingRemove,
                            GridControlStringId.MenuColSortBySummary }.Select(a => new RemoveAction { ElementName = a.ToString() }))
                        e.Customizations.Add(removeAction);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown; any customizations added before the failure
                // still apply.
                Logging.WriteException(ex);
            }
        }

        private void TableView_MouseRightButtonUp(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the grid's data-control menu over the element that raised the event.
                tableView?.DataControlMenu?.ShowPopup(sender as UIElement);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }

        private bool IsOverRowData(MouseEventArgs e)
        {
            if (e != null)
            {
                var view = searchGrid.View;
                if (view != null)
                {
                    // The hit test uses the element under the mouse rather than coordinates, and
                    // counts any part of a row as a hit.
                    var hitInfo = view.CalcHitInfo(e.OriginalSource as DependencyObject);
                    if (hitInfo != null && hitInfo.InRow)
                        return true;
                }
            }
            return false;
        }

        private bool IsNameColumn(MouseEventArgs e)
        {
            if (e != null)
            {
                var view = searchGrid.View;
                if (view != null)
                {
                    // Returns true only when the element under the mouse belongs to the Name
                    // column; it returns false when there is no view or no column.
                    var hitInfo = view.CalcHitInfo(e.OriginalSource as DependencyObject);
                    if (hitInfo         != null && 
                        hitInfo.Column  != null)
                        return hitInfo.Column.FieldName.Equals("Name");
                }
            }
            return false;
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            var link = sender as Hyperlink;
            // Only links whose Tag is a FileAttachmentItemBase open anything; other clicks are
            // ignored.
            var item = link.Tag as FileAttachmentItemBase;
            if (item !=null)
            {
                var items = new List<BaseItem>() { item };
                FileSystemActions.ActionOpenFiles(Window, items, false);
            }
        }

        private void searchGrid_CustomColumnSort(object sender, CustomColumnSortEventArgs e)
        {
            // Version strings are compared as CKVersion values, with null treated as empty text.
            if(e.Column.FieldName == nameof(SearchGridItem.VersionString))
            {
                CKVersion v1 = new CKVersion((string)e.Value1 ?? String.Empty);
                CKVersion v2 = new CKVersion((string)e.Value2 ?? String.Empty);

                e.Result = v1.CompareTo(v2);
                e.Handled = true;
            }
            else if(e.Column.FieldName == nameof(SearchGridItem.Name))
            {
                // Names are compared as strings. Equal names are ordered by the versions of their
                // source rows, looked up by list index. If the source is not a
                // SearchGridItemsSource, the tie stays 0.
                var result = ((string)e.Value1 ?? string.Empty).CompareTo((string)e.Value2 ?? string.Empty);
                if (result==0)
                {
                    var src = e.Source.ItemsSource as SearchGridItemsSource;
                    if (src !=null)
                    {
                        var si1 = src[e.ListSourceRowIndex1];
                        var si2 = src[e.ListSourceRowIndex2];

                        CKVersion v1 = new CKVersion(si1?.VersionString ?? String.Empty);
                        CKVersion v2 = new CKVersion(si2?.VersionString ?? String.Empty);
                        result = v1.CompareTo(v2);
                    }
                }
                e.Result = result;
                // For any other column, Handled stays false and the grid sorts by its default
                // rules.
                e.Handled = true;
            }
        }

        /// <summary>
        /// A drag-drop view in which ClearSelection and SelectItem leave the grid unchanged; only
        /// Focus acts, passing focus to the element given at construction, here the search grid.
        /// </summary>
        private sealed class FileSystemDragDropView : IFileSystemDragDropView
        {
            private IInputElement m_FocusElement;

            internal FileSystemDragDropView(IParentWindow window, IInputElement focusElement)
            {
                Window = window;
                m_FocusElement = focusElement;
            }

            public IParentWindow Window { get; private set; }

            public void ClearSelection()
            {
            }

            public void Focus()
            {
                if (m_FocusElement != null)
                {
                    m_FocusElement.Focus();
                }
            }

            public void SelectItem(BaseItem item)
            {
            }
        }
    }
}
