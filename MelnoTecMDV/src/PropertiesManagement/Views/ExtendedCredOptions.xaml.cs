/*
 * Code-behind for a themed dialog with a tri-state checkbox that its label also toggles; OK and
 * Cancel set DialogResult to true or false.
 */
using DevExpress.Xpf.Core;
using System.Windows;
using System.Windows.Input;

namespace TorroNix.PropertiesManagement.Views
{
	public partial class ExtendedCredOptions : ThemedWindow
	{
		public ExtendedCredOptions()
		{
			InitializeComponent();
		}

		private void CheckHideInaccessible_Checked(object sender, RoutedEventArgs e)
		{
			// Once the box holds a definite value, three-state mode is turned off so clicks stop
			// returning to indeterminate.
			if (CheckHideInaccessible.IsChecked != null) CheckHideInaccessible.IsThreeState = false;
		}
		private void CheckHideInaccessibleLabel_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (CheckHideInaccessible.IsEnabled)
			{
				CheckHideInaccessible.IsThreeState = false;
				CheckHideInaccessible.IsChecked = !(CheckHideInaccessible.IsChecked ?? false);
			}
		}
		private void OkButton_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}
	}
}
