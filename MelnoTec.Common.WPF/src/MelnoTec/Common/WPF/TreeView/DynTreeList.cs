/*
 * Adds a two-way bindable SelectedNode to a DevExpress tree list control and keeps it in step with
 * the control's current item. When the grid's current item changes, SelectedNode is updated later
 * on the dispatcher. When SelectedNode is set from outside, the control builds the path from the
 * root to that item and asks its DynTreeListView to go there.
 */
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace MelnoTec.Common.WPF.TreeView
{
    public class DynTreeList : DevExpress.Xpf.Grid.TreeListControl
    {
        public DynTreeList()
            : base()
        {
            this.CurrentItemChanged += new CurrentItemChangedEventHandler((s, a) =>
            {
                // Deferring the update lets the grid finish changing its current item before the
                // binding is updated.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    SelectedNode = this.CurrentItem as IDynTreeItem;
                }));
            });
        }

        public static readonly DependencyProperty SelectedNodeProperty =
                    DependencyProperty.Register(nameof(SelectedNode), typeof(IDynTreeItem), typeof(DynTreeList),
                        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                        OnSelectedNodeChanged));

        public IDynTreeItem SelectedNode
        {
            get => (IDynTreeItem)GetValue(SelectedNodeProperty);
            set => SetValue(SelectedNodeProperty, value);
        }

        static void OnSelectedNodeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = d as DynTreeList;
            var node = e.NewValue as IDynTreeItem;
            // The check skips navigation when the change came from the grid itself, because the
            // item is already current.
            if (ctrl!.CurrentItem != node)
            {
                // Construct List of IDynTreeItems from Bottom of Nodes - to root
                var recItems = new List<IDynTreeItem>();
                while (node != null)
                {
                    // Walking up the Parent links and inserting at the front gives a root-first
                    // path: C, whose parent is B and grandparent A, gives [A, B, C].
                    recItems.Insert(0, node);
                    node = node.Parent;
                }
                ((ctrl!.View as DynTreeListView)!).Goto(recItems.ToArray());
            }
        }
    }
}
