using System.Windows.Controls;
using System.Windows;

namespace TorroNix.Config.Views
{
    /// <summary>
    /// Interaction logic for OutlookAddinSettings.xaml
    /// </summary>
    public partial class OutlookAddinSettings : UserControl
    {
        public OutlookAddinSettings()
        {
            InitializeComponent();
        }

        private void ListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ListView? listView = sender as ListView;
            GridView? gView = listView?.View as GridView;

            // The first column takes whatever width is left after the scroll bar and every other
            // column, so the list fills the view without a horizontal scroll bar. Example: 600
            // wide, 17 scroll bar, columns of 120 and 80 give the first column 383.
            var workingWidth = listView.ActualWidth - SystemParameters.VerticalScrollBarWidth;
            for (int i = 1; i < gView.Columns.Count; i++)
            {
                workingWidth -= gView.Columns[i].ActualWidth;
            }
            // The result is held at zero when the other columns are wider than the list.
            gView.Columns[0].Width = workingWidth < 0 ? 0 : workingWidth;
        }
    }
}
