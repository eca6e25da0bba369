using System.Windows;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
	/// <summary>
	/// Interaction logic for ExpressionMaskSettings.xaml
	/// </summary>
	public partial class ExpressionMaskSettings : UserControl
	{
		/// <summary>
		/// This control contains only XAML.
		/// </summary>
		public ExpressionMaskSettings()
		{
			InitializeComponent();
		}
	}
}
