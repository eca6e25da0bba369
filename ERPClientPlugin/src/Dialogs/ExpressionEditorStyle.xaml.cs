/*
 * Resource dictionary code-behind for the expression editor style. It exposes a per-thread, lazily
 * loaded copy of the style dictionary. It also has handlers that sort search tree lists and set
 * the startup expansion of tree nodes.
 */
using System;
using System.Linq;
using System.Windows;
using DevExpress.Xpf.Grid;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
	public partial class ExpressionEditorStyle : ResourceDictionary
    {
        /// <summary>
        /// Each thread builds and caches its own dictionary on first access instead of sharing one
        /// instance across threads.
        /// </summary>
        [ThreadStatic]
        static System.Windows.ResourceDictionary resources;
		public static ResourceDictionary Resources
		{
			get
			{
				if (resources == null)
					resources = new System.Windows.ResourceDictionary() { Source = new System.Uri("pack://application:,,,/DMS.ClientPlugin.ERP;component/EntityEdit/Controls/ExpressionEditorStyle.xaml", System.UriKind.RelativeOrAbsolute) };
				return resources;
			}
		}
		public ExpressionEditorStyle()
		{
		}
        void SearchTreeListBoxDataSource_ItemsSourceChanged(object sender, ItemsSourceChangedEventArgs e)
        {
			if (sender is TreeListControl tree)
			{
				// When Tag is true and there is at least one column, the column with the lowest
				// VisibleIndex sorts ascending. Otherwise any sorting is cleared.
				if (tree.Tag as bool? == true && tree.Columns.Count > 0)
					tree.Columns.OrderBy((x) => x.VisibleIndex).First().SortOrder = DevExpress.Data.ColumnSortOrder.Ascending;
				else
					tree.ClearSorting();
			}
        }
		void SearchTreeListBoxDataSource_Loaded(object sender, RoutedEventArgs e)
		{
			if (sender is TreeListControl tree)
			{
				if (tree.Tag as bool? == true && tree.Columns.Count > 0)
					tree.Columns.OrderBy((x) => x.VisibleIndex).First().SortOrder = DevExpress.Data.ColumnSortOrder.Ascending;
				else
					tree.ClearSorting();
			}
		}
        void TreeListView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
			if (sender is TreeListView tree)
			{
				// Walks the tree's nodes and sets each ERPDataInfo node's expansion from
				// ExpandedOnStartup. Nodes with other content keep their state.
				var nit = new DevExpress.Xpf.Grid.TreeListNodeIterator(tree.Nodes, true);
				while (nit.MoveNext())
				{
					if (nit.Current.Content is ERPDataInfo info)
					{
						nit.Current.IsExpanded = info.ExpandedOnStartup;
					}
				}
			}
        }
	}
}
