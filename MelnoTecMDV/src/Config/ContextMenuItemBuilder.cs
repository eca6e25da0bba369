/*
 * Turns a tree of APIContextMenuItemWrapper objects into DevExpress bar items for context menus. A
 * separator wrapper becomes a BarItemSeparator. A wrapper with sub-items becomes a BarSubItem
 * whose children are built recursively by the same method. Any other wrapper becomes a
 * BarButtonItem that runs the wrapper's command when clicked. Shared data templates come from a
 * lazily created resource dictionary.
 */
using System.Linq;
using System.Windows;
using TorroNix.FileView.Views;
using MelnoTec.Common;
using DevExpress.Xpf.Bars;

namespace TorroNix.Config {
    /// <summary>
    /// We use a own builder instead of DevExpress CommandBinding, 
    /// because CommandBinding does not support nested menus
    /// </summary>
    internal static class ContextMenuItemBuilder {
        /// <summary>
        /// ThreadStatic gives each thread its own cache, created on that thread's first access and
        /// reused after that.
        /// </summary>
        [System.ThreadStatic]
        private static ResourceDictionary s_resources;
        public static ResourceDictionary Resources {
            get {
                if( s_resources == null )
                    s_resources = new CommonResources();
                return s_resources;
            }
        }

        /// <summary>
        /// Converts a APIContextMenuItemWrapper to a DevExpress BarItem
        /// </summary>
        public static BarItem BuildButton( this APIContextMenuItemWrapper wrapper ) {
            BarItem barItem = null;
            // The separator check comes first, so a separator wrapper never becomes a submenu. Its
            // visibility is later set by the caller's separator pass.
            if( wrapper.IsSeparator ) {
                barItem = new BarItemSeparator() { DataContext = wrapper };
            }
            else if( wrapper.SubItems?.Any() ?? false ) {
                var barSubItem = new BarSubItem() {
                    Content = wrapper.Name,
                    DataContext = wrapper,
                    ToolTip = wrapper.ToolTip
                };
                barSubItem.IsEnabled = wrapper.IsEnabled;
                barSubItem.IsVisible = wrapper.IsVisible;

                // The glyph template is set when either an icon name or an image is present. The
                // "as" cast leaves null if the resource is missing or is not a DataTemplate.
                if( wrapper.IconName != null || wrapper.Image != null )
                    barSubItem.GlyphTemplate = Resources[Res.s[347]] as DataTemplate;
                if( wrapper.Highlight )
                    barSubItem.ContentTemplate = Resources[Res.s[4629]] as DataTemplate;

                // Recursion builds nested menus to any depth, and each child follows the same
                // three-way choice.
                foreach( var item in wrapper.SubItems )
                    barSubItem.Items.Add( BuildButton( item ) );

                barItem = barSubItem;
            }
            else {
                var buttonItem = new BarButtonItem {
                    Content = wrapper.Name,
                    DataContext = wrapper,
                    ToolTip = wrapper.ToolTip,
                };

                if( wrapper.IconName != null || wrapper.Image != null )
                    buttonItem.GlyphTemplate = Resources[Res.s[347]] as DataTemplate;
                if( wrapper.Highlight )
                    buttonItem.ContentTemplate = Resources[Res.s[4629]] as DataTemplate;

                // Enabled and visible states are copied once at build time, so later changes on
                // the wrapper do not reach this item.
                buttonItem.IsEnabled = wrapper.IsEnabled;
                buttonItem.IsVisible = wrapper.IsVisible;

                // Without a command, the button gets no click handler. With one, Execute is called
                // with a null parameter.
                if( wrapper.Command != null )
                    buttonItem.ItemClick += delegate { wrapper.Command.Execute( null ); };

                barItem = buttonItem;
            }

            return barItem;
        }
    }
}
