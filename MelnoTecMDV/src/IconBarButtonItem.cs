using DevExpress.Xpf.Bars;
using MelnoTec.Common.WPF.Toolbar;

namespace TorroNix
{
    internal class IconBarButtonItem : BarButtonItem
    {
        public IconBarButtonItem()
        {
            // The glyph template binds to this item, so the item is its own data context. This
            // lets IconName reach the template.
            GlyphTemplate = BarItemEx.IconTemplate;
            DataContext = this;
        }

        /// <summary>
        /// Gets or sets the name of the icon.
        /// </summary>
        /// <value>
        /// The name of the icon.
        /// </value>
        public string IconName { get { return (string)GetValue(BarItemEx.IconNameProperty); } set { SetValue(BarItemEx.IconNameProperty, value); } }
    }
}
