/*
 * Code-behind for a wizard page whose content is defined in XAML.
 */
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
	internal partial class ImportWizardPage : UserControl
	{
		public ImportWizardPage()
		{
			InitializeComponent();
		}
	}
}
