/*
 * Attached bool? property "Updating" that XAML can bind on a GridControl or LookUpEdit. Setting it
 * true calls BeginDataUpdate and setting it false calls EndDataUpdate. Null and any other element
 * type are ignored.
 */
using System.Windows;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.LookUp;
using DevExpress.Xpf.Editors;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    /// Helper class adding process dependency properties. 
    /// </summary>
    public class DataUpdateHelper
    {
        /// <summary>
        /// WPF runs OnDataUpdate only when the value actually changes, so setting true twice calls
        /// BeginDataUpdate once.
        /// </summary>
        public static readonly DependencyProperty UpdatingProperty = DependencyProperty.RegisterAttached("Updating", typeof(bool?), typeof(DataUpdateHelper), new FrameworkPropertyMetadata(OnDataUpdate));

        public static void SetUpdating(UIElement element, bool? value)
        {
            element.SetValue(UpdatingProperty, value);
        }
        public static bool? GetUpdatting(UIElement element)
        {
            return (bool?)element.GetValue(UpdatingProperty);
        }

        /// <summary>
        /// Begins or ends a data update on a GridControl or LookUpEdit depending on the new value.
        /// </summary>
        private static void OnDataUpdate(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            if (element is GridControl gc)
            {
                // A change to null matches neither branch, so any update already begun stays open.
                if ((bool?)e.NewValue == true)
                    gc.BeginDataUpdate();
                else if ((bool?)e.NewValue == false)
                    gc.EndDataUpdate();
            }
            else if (element is LookUpEdit le)
            {
                if ((bool?)e.NewValue == true)
                    le.BeginDataUpdate();
                else if((bool?)e.NewValue == false)
                    le.EndDataUpdate();
            }
        }
    }
}
