/*
 * Passes the time-span list's selection changes to the configuration tab model's
 * SelectedArchiveTimeSpans via SelectionSync; if the DataContext is another type, null is passed
 * instead.
 */
namespace TorroNix.PropertiesManagement.Views
{
    /// <summary>
    /// Interaction logic for PacConfigurationControl.xaml
    /// </summary>
    public partial class PacConfigurationControl
    {
        public PacConfigurationControl()
        {
            InitializeComponent();
        }

        private void TimeSpans_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
            => SelectionSync.Apply(e, (DataContext as Models.TabModels.PacConfigurationTabModel)?.SelectedArchiveTimeSpans);
    }
}
