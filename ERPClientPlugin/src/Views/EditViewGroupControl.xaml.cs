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

    /// <summary>
    /// A click on the name or icon opens the icon and name dialog (the command reads the mouse event).
    /// </summary>
    private void NameAndIcon_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        (DataContext as Models.MgmtEditViewGroupModel)?.SelectIconCommand?.Execute(e);
    }
}
}
