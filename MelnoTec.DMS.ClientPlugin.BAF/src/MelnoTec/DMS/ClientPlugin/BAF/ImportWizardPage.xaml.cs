/*
 * Code-behind for the import wizard page; its constructor only loads the layout defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;

using MelnoTec.DMS.ClientPlugin.BAF.Models;
using DevExpress.Xpf.Core;

namespace MelnoTec.DMS.ClientPlugin.BAF
{
  internal partial class ImportWizardPage : UserControl
  {
    public ImportWizardPage()
    {
      InitializeComponent();
    }
  }
}
