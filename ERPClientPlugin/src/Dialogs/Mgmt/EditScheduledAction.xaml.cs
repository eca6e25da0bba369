/*
 * Code-behind for the scheduled action edit window. It only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using MelnoTec.DMS.ClientPlugin.ERP.Models;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs.Mgmt
{
  /// <summary>
  /// Interaction logic for EditScheduledAction.xaml
  /// </summary>
  public partial class EditScheduledAction : Window
  {
    public EditScheduledAction()
    {
      InitializeComponent();
    }

  }
}
