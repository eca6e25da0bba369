/*
 * Code-behind that only loads the control's XAML-defined content in its constructor.
 */
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.Views
{
public partial class ExportFieldAssignmentControl : System.Windows.Controls.UserControl
{
    public ExportFieldAssignmentControl()
    {
        this.InitializeComponent();
    }
}
}
