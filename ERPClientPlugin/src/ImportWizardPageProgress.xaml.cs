/*
 * Code-behind for the wizard's progress page, defined in XAML.
 */
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
	internal partial class ImportWizardPageProgress : UserControl
	{
		public ImportWizardPageProgress()
		{
			InitializeComponent();
		}
	}
}
