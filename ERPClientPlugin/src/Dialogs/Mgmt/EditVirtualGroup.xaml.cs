using System.Windows;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs.Mgmt
{
  /// <summary>
  /// Interaction logic for EditVirtualGroup.xaml
  /// </summary>
  public partial class EditVirtualGroup : Window
  {
    /// <summary>
    /// Only initialises the XAML-defined content.
    /// </summary>
    public EditVirtualGroup()
    {
      InitializeComponent();
    }

  }
}
