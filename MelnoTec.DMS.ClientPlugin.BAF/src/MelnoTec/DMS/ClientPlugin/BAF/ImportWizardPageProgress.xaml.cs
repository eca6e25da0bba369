/*
 * Code-behind for the import wizard's progress page; constructing it only loads the content
 * defined in XAML.
 */
using System.Windows;
using System.Windows.Controls;

using MelnoTec.DMS.ClientPlugin.BAF.Models;

using DevExpress.Xpf.Core;

namespace MelnoTec.DMS.ClientPlugin.BAF
{
  internal partial class ImportWizardPageProgress : UserControl
  {
    public ImportWizardPageProgress()
    {
      InitializeComponent();
    }
  }
}
