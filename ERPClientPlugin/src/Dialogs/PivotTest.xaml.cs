using DevExpress.Xpf.PivotGrid;
using System.Windows;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
  /// <summary>
  /// Interaction logic for PivotTest.xaml
  /// </summary>
  public partial class PivotTest : Window
  {
    /// <summary>
    /// Only initialises the XAML-defined content.
    /// </summary>
    public PivotTest()
    {
      InitializeComponent();
    }
  }
}
