/*
 * Lets the user pick a table column, possibly reached through a chain of reference columns, and
 * keeps three values in step: the dotted path in ColumnName, the readable DisplayName and the
 * resolved TableColumn. When ColumnName, Table or ChildSelector changes, ResolveColumn queues
 * SetColumn on the dispatcher. SetColumn walks the path through the children that ChildSelector
 * returns and selects the matching tree item. When the user picks an item, SelectTreeItem writes
 * the values back the other way. The shared _updatingColumn flag stops the two directions from
 * triggering each other.
 */
using MelnoTec.Common;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using DevExpress.Utils;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
    /// <summary>
    /// Interaction logic for SelectTableColumnControl.xaml
    /// </summary>
    internal partial class SelectTableColumnControl
    {
        public SelectTableColumnControl()
            : base()
        {
            InitializeComponent();
            // After loading, a ColumnName that arrived without display text (DisplayName still
            // empty, its default) is resolved so that the text and column get filled in.
            this.Loaded += delegate
            {
                if (String.IsNullOrEmpty(this.DisplayName) && !String.IsNullOrEmpty(this.ColumnName))
                {
                    ResolveColumn();
                }
            };

            // The flag is raised first so that setting ColumnName to null does not queue a resolve
            // through OnColumnNameChanged. Clearing SelectedTreeItem passes null to
            // SelectTreeItem, which ignores it. The command can run only while the control is not
            // read-only and a column name or display text is present.
            ResetCommand = new DelegateCommand(() =>
            {
                _updatingColumn = true;

                try
                {
                    this.SelectedTreeItem = null;
                    this.ColumnName = null;
                    this.DisplayName = null;
                    this.TableColumn = null;
                }
                finally
                {
                    _updatingColumn = false;
                }
            }, () => !this.IsReadOnly && (!String.IsNullOrEmpty(this.ColumnName) || !String.IsNullOrEmpty(this.DisplayName)));
        }

        #region ResetCommand

        private DelegateCommand _resetCommand;
        public DelegateCommand ResetCommand
        {
            get
            {
                return _resetCommand;
            }
            private set
            {
                _resetCommand = value;
            }
        }
        #endregion

        #region DisplayName

        public static readonly DependencyProperty DisplayNameProperty =
                DependencyProperty.Register(nameof(DisplayName), typeof(string), typeof(SelectTableColumnControl),
                new PropertyMetadata(String.Empty));

        public string DisplayName
        {
            get { return (string)GetValue(DisplayNameProperty); }
            set { SetValue(DisplayNameProperty, value); }
        }
        #endregion

        #region ColumnName

        /// <summary>
        /// Dotted path such as "Customer.Name", where each part before the last must name a
        /// reference column. It binds two-way by default, and each change re-resolves the column.
        /// </summary>
        public static readonly DependencyProperty ColumnNameProperty =
                DependencyProperty.Register(nameof(ColumnName), typeof(string), typeof(SelectTableColumnControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnColumnNameChanged));

        public string ColumnName
        {
            get { return (string)GetValue(ColumnNameProperty); }
            set { SetValue(ColumnNameProperty, value); }
        }

        /// <summary>
        /// Also serves as the change callback of Table, so switching the table re-resolves the
        /// current path against it.
        /// </summary>
        private static void OnColumnNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SelectTableColumnControl selectColumn = d as SelectTableColumnControl;
            if (selectColumn != null)
            {
                selectColumn.ResolveColumn();
            }
        }

        #endregion ColumnName

        #region TableColumn

        /// <summary>
        /// Column wrapper found for the path. It becomes null when the last segment cannot be
        /// resolved or the selection is reset.
        /// </summary>
        public static readonly DependencyProperty TableColumnProperty =
                DependencyProperty.Register(nameof(TableColumn), typeof(MgmtFieldWrapperBase), typeof(SelectTableColumnControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public MgmtFieldWrapperBase TableColumn
        {
            get { return (MgmtFieldWrapperBase)GetValue(TableColumnProperty); }
            set { SetValue(TableColumnProperty, value); }
        }

        #endregion TableColumn

        #region ChildSelector

        public static readonly DependencyProperty ChildSelectorProperty =
                DependencyProperty.Register(nameof(ChildSelector), typeof(TableColumnChildSelector), typeof(SelectTableColumnControl),
                new FrameworkPropertyMetadata((d, e) =>
                {
                    if (d is SelectTableColumnControl)
                    {
                        ((SelectTableColumnControl)d).ResolveColumn();
                    }
                }));

        public TableColumnChildSelector ChildSelector
        {
            get { return (TableColumnChildSelector)GetValue(ChildSelectorProperty); }
            set { SetValue(ChildSelectorProperty, value); }
        }

        #endregion ChildSelector

        #region Table

        public static readonly DependencyProperty TableProperty =
                DependencyProperty.Register(nameof(Table), typeof(MgmtTableWrapperBase), typeof(SelectTableColumnControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnColumnNameChanged));

        public MgmtTableWrapperBase Table
        {
            get { return (MgmtTableWrapperBase)GetValue(TableProperty); }
            set { SetValue(TableProperty, value); }
        }
        #endregion Table

        #region AllowReferenceFieldSelection

        /// <summary>
        /// When false, reference columns cannot be committed by picking them in the tree, but a
        /// typed path can still pass through them.
        /// </summary>
        public static readonly DependencyProperty AllowReferenceFieldSelectionProperty =
                DependencyProperty.Register(nameof(AllowReferenceFieldSelection), typeof(bool), typeof(SelectTableColumnControl),
                new PropertyMetadata(false));

        public bool AllowReferenceFieldSelection
        {
            get { return (bool)GetValue(AllowReferenceFieldSelectionProperty); }
            set { SetValue(AllowReferenceFieldSelectionProperty, value); }
        }
        #endregion AllowReferenceFieldSelection

        /// <summary>
        /// _updatingColumn is true while a resolve is queued or running and while values are
        /// written from the tree or by reset, so nested change callbacks return early.
        /// _showingParentItem is true only while SetColumn selects a parent, so SelectTreeItem does
        /// not commit it.
        /// </summary>
        private bool _updatingColumn = false;
        private bool _showingParentItem = false;

        /// <summary>
        /// Setting the flag before queuing makes further changes that arrive before SetColumn runs,
        /// such as Table and ColumnName being set together, collapse into one resolve that reads
        /// the values present when it runs.
        /// </summary>
        private void ResolveColumn()
        {
            if (_updatingColumn)
            {
                return;
            }
            _updatingColumn = true;
            Dispatcher.BeginInvoke(DispatcherPriority.DataBind, () => SetColumn());
        }

        /// <summary>
        /// Each segment is looked up first among the application columns of the current level, then
        /// among its system columns. A reference match that is not the last segment is expanded,
        /// and its referenced table becomes the next level. Example: "Customer.Name" finds
        /// Customer, loads the children of its referenced table, finds Name there and selects it.
        /// The finally block releases the flag set by ResolveColumn.
        /// </summary>
        private void SetColumn()
        {
            try
            {
                // Without a selector, a table or a path nothing can be resolved, so the else
                // branch clears both the display text and the column.
                if (ChildSelector != null &&
                    Table != null &&
                    !String.IsNullOrEmpty(ColumnName))
                {
                    // Get better column info
                    var splittet = ColumnName.Split('.');

                    // Get children
                    var systemCoulmns =
                        ChildSelector.GetChildren(Table, ERPTableColumnTreeItem.GetSystemGroupItem(Table.ElementCache, Table, null), true);

                    // Root application columns are fetched with a null parent; the system columns
                    // above use the table's system group item as parent.
                    var appColumns =
                        ChildSelector.GetChildren(Table, null, false);

                    ERPTableColumnTreeItem currentItem = null;
                    ERPTableColumnTreeItem parentItem = null;
                    for (int i = 0; i < splittet.Length; i++)
                    {
                        var colName = splittet[i];
                        // parentItem trails currentItem by one segment, so the last level reached
                        // can be shown when the walk stops.
                        parentItem = currentItem;
                        // Check app columns
                        currentItem = appColumns.FirstOrDefault(x => !x.IsSystemGroup && x.Column.ColumnName == colName);
                        // If not found, check system columns
                        if (currentItem == null && systemCoulmns != null)
                        {
                            currentItem = systemCoulmns.FirstOrDefault(x => x.Column.ColumnName == colName);
                        }

                        // On the last segment the match is kept as the result whatever its type;
                        // only earlier segments need a non-group reference to go deeper.
                        if (currentItem != null && !currentItem.IsSystemGroup && currentItem.Type == ERPDataType.Reference && i < splittet.Length - 1)
                        {
                            // Column was found. Set it's children as base for the next round
                            currentItem.IsExpanded = true;
                            appColumns =
                                ChildSelector.GetChildren(currentItem.Column.ReferencedTable, currentItem, false);

                            systemCoulmns =
                                ChildSelector.GetChildren(currentItem.Column.ReferencedTable,
                                    ERPTableColumnTreeItem.GetSystemGroupItem(currentItem.ElementCache, currentItem.Column.ReferencedTable, currentItem), true);
                        }
                        else
                        {
                            // The walk stopped early because a segment was missing or was not a
                            // reference. The parent is selected under _showingParentItem so it is
                            // not committed, and currentItem is cleared so TableColumn becomes
                            // null. At i = 0 the parent is null, which clears the selection.
                            if (i != splittet.Length - 1)
                            {
                                currentItem = null;
                                _showingParentItem = true;
                                try
                                {
                                    SelectedTreeItem = parentItem;
                                }
                                finally
                                {
                                    _showingParentItem = false;
                                }
                                break;
                            }
                        }
                    }

                    if (currentItem != null)
                    {
                        // DisplayName and TableColumn are set here even when SelectTreeItem
                        // refuses the item, so a reference column reached by path is shown
                        // although AllowReferenceFieldSelection is false.
                        SelectedTreeItem = currentItem;
                        DisplayName = currentItem.FullDisplayName;
                        TableColumn = currentItem.Column;
                    }
                    else
                    {
                        // Only TableColumn is cleared; DisplayName keeps its previous text.
                        TableColumn = null;
                    }
                }
                else
                {
                    DisplayName = null;
                    TableColumn = null;
                }
            }
            finally
            {
                _updatingColumn = false;
            }
        }

        #region SelectedTreeItem

        public static readonly DependencyProperty SelectedTreeItemProperty =
                DependencyProperty.Register(nameof(SelectedTreeItem), typeof(ERPTreeItem), typeof(SelectTableColumnControl),
                new PropertyMetadata(OnSelectedTreeItemChanged));

        public ERPTreeItem SelectedTreeItem
        {
            get { return (ERPTreeItem)GetValue(SelectedTreeItemProperty); }
            set { SetValue(SelectedTreeItemProperty, value); }
        }

        private static void OnSelectedTreeItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is SelectTableColumnControl)
            {
                ((SelectTableColumnControl)d).SelectTreeItem(e.NewValue as ERPTreeItem);
            }
        }

        /// <summary>
        /// Only column items that are not system groups qualify, and reference columns only when
        /// AllowReferenceFieldSelection is true. Other items, null, or a parent shown by SetColumn
        /// leave the values unchanged and the popup open. The flag stops the ColumnName change from
        /// queuing a resolve of the value just written.
        /// </summary>
        private void SelectTreeItem(ERPTreeItem selectedTreeItem)
        {
            if (!_showingParentItem &&
                selectedTreeItem is ERPTableColumnTreeItem &&
                !(selectedTreeItem as ERPTableColumnTreeItem).IsSystemGroup &&
                ((selectedTreeItem as ERPTableColumnTreeItem).Type != ERPDataType.Reference || AllowReferenceFieldSelection))
            {
                _updatingColumn = true;

                try
                {
                    var tableTreeItem = (selectedTreeItem as ERPTableColumnTreeItem);
                    this.ColumnName = tableTreeItem.ColumnName;
                    this.DisplayName = tableTreeItem.FullDisplayName;
                    this.TableColumn = tableTreeItem.Column;
                    this.ClosePopup();
                }
                finally
                {
                    _updatingColumn = false;
                }
            }
        }
        #endregion SelectedTreeItem

        /// <summary>
        /// Root columns of Table for the popup tree. A missing ChildSelector or Table is logged on
        /// each read, and with no ChildSelector the result is null.
        /// </summary>
        public IEnumerable ColumnsList
        {
            get
            {
                if (ChildSelector == null)
                {
                    Logging.WriteError($"Missing {nameof(ChildSelector)} for {nameof(SelectTableColumnControl)}");
                }
                if (Table == null)
                {
                    Logging.WriteError($"Missing {nameof(Table)} for {nameof(SelectTableColumnControl)}");
                }

                return ChildSelector?.GetChildren(Table, null, false);
            }
        }

        /// <summary>
        /// Moves focus one step forward from the element that holds keyboard focus when the popup
        /// opens; if nothing has focus, nothing happens.
        /// </summary>
        private void popupEdit_PopupOpened(object sender, RoutedEventArgs e)
        {
            // Set cursor focus to search phrase if opened via keyboard
            TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);

            var control = Keyboard.FocusedElement as UIElement;
            if (control != null)
            {
                control.MoveFocus(request);
            }
        }

        /// <summary>
        /// Opening is cancelled while the control is read-only.
        /// </summary>
        private void popupEdit_PopupOpening(object sender, OpenPopupEventArgs e)
        {
            e.Cancel = IsReadOnly;
        }
    }
}
