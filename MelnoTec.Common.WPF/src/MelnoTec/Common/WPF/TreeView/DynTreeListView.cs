using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DevExpress.Xpf.Grid;

namespace MelnoTec.Common.WPF.TreeView
{
    /// <summary>
    /// Tree list view over <see cref="IDynTreeItem"/> items: the children of <see cref="RootItem"/>
    /// are the top-level rows, a row loads its children (through <see cref="DynNode"/>) when it is
    /// expanded, <see cref="Goto"/> opens a path of items and makes the last one current, and
    /// <see cref="FocusedRowChanging"/> lets a handler keep the focus on the old row.
    /// </summary>
    public class DynTreeListView : TreeListView
    {
        public static readonly DependencyProperty RootItemProperty = DependencyProperty.Register(nameof(RootItem), typeof(IDynTreeItem), typeof(DynTreeListView),
            new FrameworkPropertyMetadata(null, OnRootItemChanged));

        /// <summary>
        /// Holds the root item; it is not shown, its child nodes are the view's own nodes.
        /// </summary>
        private DynNode m_root;

        /// <summary>
        /// Path of a Goto still waiting for nodes that are being loaded.
        /// </summary>
        private IDynTreeItem[] m_gotoPath;

        static DynTreeListView()
        {
            FocusedRowHandleProperty.OverrideMetadata(typeof(DynTreeListView), new FrameworkPropertyMetadata(int.MinValue, null,
                (d, value) => ((DynTreeListView)d).CoerceFocusedRowHandle((int)value)));
        }

        public DynTreeListView()
        {
            NodeExpanded += (s, e) => ExpandNode(e.Node as DynNode);
            NodeCollapsed += (s, e) =>
            {
                if (e.Node is DynNode node && node.Item != null)
                    node.Item.IsExpanded = false;
            };
        }

        /// <summary>
        /// Raised before the focused row changes; setting Cancel keeps the old row focused.
        /// </summary>
        public event EventHandler<CanceledEventArgs> FocusedRowChanging;

        /// <summary>
        /// Raised after the children of a node were loaded again.
        /// </summary>
        public event EventHandler DataChanged;

        public IDynTreeItem RootItem
        {
            get => (IDynTreeItem)GetValue(RootItemProperty);
            set => SetValue(RootItemProperty, value);
        }

        private static void OnRootItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (DynTreeListView)d;
            view.m_root?.RemoveFromView();
            view.m_root?.Dispose();
            view.m_root = null;
            view.Nodes.Clear();

            if (e.NewValue is IDynTreeItem item)
            {
                view.m_root = new DynNode(view, item, view.Nodes);
                _ = view.m_root.ReloadChildren(null);
            }
        }

        /// <summary>
        /// Returning the current handle keeps the focus on the old row when a listener cancels.
        /// </summary>
        private object CoerceFocusedRowHandle(int value)
        {
            if (FocusedRowHandle == value || !IsLoaded || FocusedRowChanging == null)
                return value;

            var args = new CanceledEventArgs(FocusedRowHandle, value);
            FocusedRowChanging(this, args);
            return args.Cancel ? FocusedRowHandle : value;
        }

        private void ExpandNode(DynNode node)
        {
            if (node?.Item == null)
                return;

            node.Item.IsExpanded = true;
            _ = node.ReloadChildren(null);
        }

        /// <summary>
        /// Opens the nodes along the path (root first) and makes the last item the current one.
        /// Nodes that are still loading are waited for: the walk goes on when they are loaded.
        /// </summary>
        public void Goto(IDynTreeItem[] path)
        {
            m_gotoPath = path;
            ContinueGoto();
        }

        private void ContinueGoto()
        {
            var path = m_gotoPath;
            if (path == null)
                return;

            IEnumerable<TreeListNode> nodes = Nodes;
            for (int i = 0; i < path.Length; i++)
            {
                // The root item has no row of its own.
                if (path[i] == RootItem)
                    continue;

                var node = nodes.OfType<DynNode>().FirstOrDefault(a => a.Item == path[i]);
                if (node == null)
                    return;

                if (i == path.Length - 1)
                {
                    m_gotoPath = null;
                    DataControl.CurrentItem = path[i];
                    return;
                }

                if (!node.IsExpanded)
                {
                    node.IsExpanded = true;
                    ExpandNode(node);
                    return;
                }

                nodes = node.Nodes;
            }

            m_gotoPath = null;
        }

        internal void OnNodeLoaded(DynNode node)
        {
            ContinueGoto();
        }

        internal void RaiseDataChanged()
        {
            DataChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
