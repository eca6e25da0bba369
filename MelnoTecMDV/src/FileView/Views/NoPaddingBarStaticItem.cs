/*
 * Subclasses the DevExpress bar static item, adding nothing beyond a constructor.
 */
using DevExpress.Xpf.Bars;
using System.Windows;


namespace TorroNix.FileView.Views
{
    public class NoPaddingBarStaticItem : BarStaticItem
    {
        public NoPaddingBarStaticItem()
            : base()
        {
        }

    }
}
