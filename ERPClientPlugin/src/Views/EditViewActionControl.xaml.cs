/*
 * Opens an EditViewDialogAction dialog for the dialog action model in DataContext. StartEdit is
 * called first, then the helper service three Parent levels up hosts the dialog. Only a true
 * result raises OnValueChanged on the model's grandparent.
 */
using System.Windows;
using System.Windows.Controls;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs;
using MelnoTec.DMS.ClientPlugin.ERP.Models.Mgmt;

namespace MelnoTec.DMS.ClientPlugin.ERP.Views {
/// <summary>
/// Interaktionslogik für EditViewActionControl.xaml
/// </summary>
public partial class EditViewActionControl : UserControl
{
    public EditViewActionControl()
    {
        InitializeComponent();
    }

    private void sbx_Click(object sender, RoutedEventArgs e)
    {
        MgmtDialogViewActionModelBase model = this.DataContext as MgmtDialogViewActionModelBase;
        if (model != null)
        {
            EditViewDialogAction form = new EditViewDialogAction();
            form.DataContext = model;
            model.StartEdit();
            // HostDialog's result is compared with true, so both false and null skip the change
            // notification.
            if (model.Parent.Parent.Parent.HelperService.HostDialog(form) == true)
            {
                model.Parent.Parent.OnValueChanged();
            }
        }
    }
}
}
