/*
 * Tree list editor for choosing table columns, bound to a MgmtTableColumnSelectorColumn array with
 * an MgmtEditViewModelBase as DataContext. Node check boxes are enabled only while a model exists
 * and is not read-only, and this is reapplied on load and whenever a node expands. Setting
 * SelectedColumn focuses the tree node whose ColumnName matches, marshalled to the UI thread when
 * needed. Editing is limited to rows that carry a ViewColumn, and errors while changing focus or
 * showing an editor are logged rather than thrown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;
using TreeListView = DevExpress.Xpf.Grid.TreeListView;

namespace MelnoTec.DMS.ClientPlugin.ERP.Views
{
    internal partial class EditColumnsControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EditColumnsControl"/> class.
        /// </summary>
        public EditColumnsControl()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty ColumnListProperty =
            DependencyProperty.Register(nameof(ColumnList), typeof(MgmtTableColumnSelectorColumn[]),
                typeof(EditColumnsControl));

        public static readonly DependencyProperty SelectedColumnProperty
            = DependencyProperty.Register(nameof(SelectedColumn), typeof(ColumnInfoBase), typeof(EditColumnsControl),
                new PropertyMetadata(OnSelectedColumnChanged));

        public MgmtTableColumnSelectorColumn[] ColumnList
        {
            get => (MgmtTableColumnSelectorColumn[])GetValue(ColumnListProperty);
            set => SetValue(ColumnListProperty, value);
        }

        /// <summary>
        /// Null when the DataContext is not an edit model; the check-box code then compares null
        /// with false and disables every check box.
        /// </summary>
        public MgmtEditViewModelBase Model => DataContext as MgmtEditViewModelBase;

        private void treeView_NodeExpanded(object sender, TreeListNodeEventArgs e)
        {
            var iter = new TreeListNodeIterator(columnListView.Nodes, true);
            while (iter.MoveNext())
            {
                // Reapplied to every node the iterator yields after an expansion, so newly shown
                // children get the same state they would get at load.
                iter.Current.IsCheckBoxEnabled = Model?.IsReadOnly == false;
            }
        }

        public ColumnInfoBase SelectedColumn
        {
            get => (ColumnInfoBase)GetValue(SelectedColumnProperty);
            set => SetValue(SelectedColumnProperty, value);
        }

        private static void OnSelectedColumnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is EditColumnsControl control)
            {
                control.OnSelectedColumnChanged(e.NewValue as ColumnInfoBase);
            }
        }

        private void OnSelectedColumnChanged(ColumnInfoBase column)
        {
            // A null selection leaves the focus where it is.
            if (column == null)
            {
                return;
            }

            // The tree may only be touched on its dispatcher thread, so calls from other threads
            // are queued with BeginInvoke.
            if (CheckAccess())
            {
                ChangeFocusedItem(column);
            }
            else
            {
                Dispatcher.BeginInvoke(() => { ChangeFocusedItem(column); });
            }
        }

        private void ChangeFocusedItem(ColumnInfoBase column)
        {
            try
            {
                // Matches on the ColumnName cell value; when no node matches, the focus stays
                // unchanged.
                var node = columnListView.GetNodeByCellValue("ColumnName", column.ColumnName);
                if (node != null)
                {
                    columnListView.FocusedNode = node;
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }

        private void TreeControl_Loaded(object sender, RoutedEventArgs e)
        {
            OnLoaded();
        }

        public void OnLoaded()
        {
            var iter = new TreeListNodeIterator(columnListView.Nodes, true);
            while (iter.MoveNext())
            {
                // Example: a top-level table node is expanded while its level 1 column nodes stay
                // collapsed.
                iter.Current.IsExpanded = iter.Current.Level == 0; //expand only the parents
                iter.Current.IsCheckBoxEnabled = Model?.IsReadOnly == false;
            }
        }

        private void TreeListView_ShowingEditor(object sender, TreeListShowingEditorEventArgs e)
        {
            try
            {
                // Rows that are not column entries skip the ViewColumn check but still reach the
                // posting setting below.
                var col = treeControl.GetRow(e.RowHandle) as MgmtTableColumnSelectorColumn;
                if (col != null)
                {
                    // A column entry without a ViewColumn cannot be edited.
                    e.Cancel = col.ViewColumn == null;
                }

                // Immediate posting is turned off only while the IsSearched column is being
                // edited; every other column posts its value as soon as it changes.
                columnListView.EnableImmediatePosting = e.Column?.FieldName != "IsSearched";
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }
    }
}
