/*
 * Service attached to a DevExpress LookUpEdit. RefreshData forwards to the editor. Destroy finds
 * the first GridControl in the popup's visual tree, detaches its async list wrapper and clears its
 * items. LookUpEditTemplate lazily loads a geometry resource dictionary.
 */
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Helpers;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.LookUp;
using System;
using System.Windows;
using System.Windows.Media;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal static class LookUpEditTemplate
    {
        /// <summary>
        /// Because the field is thread-static, each thread creates and keeps its own dictionary on
        /// first access.
        /// </summary>
        [ThreadStaticAttribute]
        private static ResourceDictionary _Resources;

        public static ResourceDictionary Resources
        {
            get
            {
                if (_Resources == null)
                {
                    _Resources = new ResourceDictionary();
                    _Resources.Source = new Uri("/ERPPlugin;Component/Assets/Geometry.xaml", UriKind.RelativeOrAbsolute);
                }
                return _Resources;
            }
        }
    }

    public class LookUpService : ServiceBase, ILookUpService
    {
        public LookUpService () : base()
        {
        }

        public void RefreshData()
        {
            ((LookUpEdit)AssociatedObject).RefreshData();
        }

        public void Destroy()
        {
            // If the popup has no Child, GetChildOfType returns null and nothing is cleared.
            var grid = GetChildOfType<GridControl>(((IPopupContentOwner)AssociatedObject).Child);
            if (grid != null)
            {
                var gridWrapper = grid.ItemsSource as AsyncVisibleListWrapper;
                // The receiver is detached from the async wrapper before the grid drops its
                // ItemsSource.
                if (gridWrapper != null)
                    gridWrapper.Wrapper.SetReceiver(null);
                grid.ItemsSource = null;
            }
        }

        /// <summary>
        /// Depth-first search that checks each child before descending into it and returns the
        /// first match in child order.
        /// </summary>
        private T GetChildOfType<T>(DependencyObject depObj) where T : class
        {
            if (depObj == null) return default(T);

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);

                var result = (child as T) ?? GetChildOfType<T>(child);
                if (result != null) return result;
            }
            return default(T);
        }
    }
}
