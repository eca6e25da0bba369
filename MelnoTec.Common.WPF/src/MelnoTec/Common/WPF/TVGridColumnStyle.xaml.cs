using System.Windows;
using System.Windows.Controls;


namespace MelnoTec.Common.WPF
{
	/// <summary>
	/// Interaction logic for TVGridColumnStyle.xaml
	/// </summary>
    public partial class TVGridColumnStyle : ResourceDictionary
	{
		/// <summary>
		/// The constructor does nothing and never calls InitializeComponent, so no entries are
		/// loaded by it.
		/// </summary>
		public TVGridColumnStyle()
		{
		}
	}
}
