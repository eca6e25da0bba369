using DevExpress.Xpf.Bars;
using System;
using System.Windows;

namespace MelnoTec.Common.WPF.Toolbar
{
    /// <summary>The icon of DevExpress bar items (026's and 017's icon bar items): an attached icon name shown through the toolbar's image template.</summary>
    public static class BarItemEx
    {
        /// <summary>
        /// Attached icon name for toolbar bar items; the owner type is BarItem.
        /// </summary>
        public static readonly DependencyProperty IconNameProperty = DependencyProperty.Register("IconName", typeof(string), typeof(BarItem));

        /// <summary>
        /// ThreadStatic gives each thread its own dictionary, since WPF resources belong to the
        /// thread that created them.
        /// </summary>
        [ThreadStatic]
        private static ResourceDictionary _Resources;

        public static DataTemplate IconTemplate
        {
            get
            {
                // Loaded lazily once per thread.
                if (_Resources == null)
                {
                    _Resources = new ToolbarItemTemplates();
                }

                return _Resources["ImageButtonStyle"] as DataTemplate;
            }
        }
    }
}
