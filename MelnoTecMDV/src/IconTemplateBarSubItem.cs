/*
 * Bar sub-item that draws its glyph with the shared icon template but, unlike IconBarSubItem, sets
 * no DataContext or IconName.
 */
using DevExpress.Xpf.Bars;
using MelnoTec.Common.WPF.Toolbar;

namespace TorroNix
{
    internal class IconTemplateBarSubItem : BarSubItem
    {
        public IconTemplateBarSubItem()
        {
            GlyphTemplate = BarItemEx.IconTemplate;
        }
    }
}
