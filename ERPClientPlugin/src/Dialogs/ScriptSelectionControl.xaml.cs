/*
 * Shows a tree of ERPTreeItem rows supplied through the TreeItems dependency property and passes a
 * double-clicked item to listeners through OnDoubleClick. The constructor creates a
 * ScriptHelperChildSelector with interfaces disallowed and exposes it as ChildSelector.
 */
using MelnoTec.DMS.ClientPlugin.ERP;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
    /// <summary>
    /// Interaktionslogik für ScriptSelectionControl.xaml
    /// </summary>
    internal partial class ScriptSelectionControl : UserControl, INotifyPropertyChanged
    {
        public static readonly DependencyProperty TreeItemsProperty = DependencyProperty.Register("TreeItems", typeof(IEnumerable<ERPTreeItem>), typeof(ScriptSelectionControl));

        /// <summary>
        /// ChildSelector is get-only and raises no change notification, so it is created and
        /// configured before InitializeComponent loads the markup.
        /// </summary>
        public ScriptSelectionControl()
        {
            this.ChildSelector = new ScriptHelperChildSelector();
            this.ChildSelector.AllowInterfaces = false;

            InitializeComponent();
        }

        private void OnPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        public ScriptHelperChildSelector ChildSelector { get; }

        public event System.EventHandler<ERPTreeItem> OnDoubleClick;

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
 
        public IEnumerable<ERPTreeItem> TreeItems
        {
            get { return (IEnumerable<ERPTreeItem>)GetValue(TreeItemsProperty); }
            set { SetValue(TreeItemsProperty, value); }
        }

        /// <summary>
        /// OnDoubleClick is raised only for a double-click on an actual row whose data object is an
        /// ERPTreeItem. Clicks elsewhere, or on rows holding another type, leave the event
        /// unhandled so the grid's default handling goes on.
        /// </summary>
        private void TreeListView_RowDoubleClick(object sender, DevExpress.Xpf.Grid.RowDoubleClickEventArgs e)
        {
            if (e.HitInfo != null && e.HitInfo.InRow)
            {
                DevExpress.Xpf.Grid.TreeListView treeList = sender as DevExpress.Xpf.Grid.TreeListView;
                if (treeList != null)
                {
                    ERPTreeItem item = treeList.DataControl.GetRow(e.HitInfo.RowHandle) as ERPTreeItem;
                    if (item != null)
                    {
                        OnDoubleClick?.Invoke(this, item);
                        e.Handled = true;
                    }
                }
            }
        }
    }
}
