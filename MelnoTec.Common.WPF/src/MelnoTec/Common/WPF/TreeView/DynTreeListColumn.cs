/*
 * Defines a tree list column with a bindable ContentTemplate and its own default style key.
 * Because of that key, a style written for DynTreeListColumn in a theme or resource applies to it
 * instead of the base column's style.
 */
using DevExpress.Xpf.Grid;
using System.Windows;

namespace MelnoTec.Common.WPF.TreeView
{
    public class DynTreeListColumn : DevExpress.Xpf.Grid.TreeListColumn
    {
        public static readonly DependencyProperty ContentTemplateProperty =
            DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(DynTreeListColumn),
                new UIPropertyMetadata(null));
        static DynTreeListColumn()
        {
            // The default style key is overridden so that styles are looked up by this type and
            // not by TreeListColumn.
            FrameworkContentElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DynTreeListColumn), new FrameworkPropertyMetadata(typeof(DynTreeListColumn)));
        }

        public DynTreeListColumn()
            : base()
        {

        }

        public DataTemplate ContentTemplate
        {
            get { return (DataTemplate)GetValue(ContentTemplateProperty); }
            set { SetValue(ContentTemplateProperty, value); }
        }
    }
}
