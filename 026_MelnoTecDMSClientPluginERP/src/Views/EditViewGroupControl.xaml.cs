using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.Views {
/// <summary>
/// Interaktionslogik für EditViewGroupControl.xaml
/// </summary>
internal partial class EditViewGroupControl : UserControl
{
    /// <summary>
    /// No logic beyond the XAML it loads.
    /// </summary>
    public EditViewGroupControl()
    {
        InitializeComponent();
    }
}
}
