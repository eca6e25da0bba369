/*
 * WPF window whose content and behaviour are defined entirely by its XAML markup.
 */
using DevExpress.Xpf.Editors;
using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
    /// <summary>
    /// Interaktionslogik für EditDialogAction.xaml
    /// </summary>
    public partial class EditDialogAction : Window
    {
        public EditDialogAction()
        {
            // Builds the XAML-declared elements; named fields stay null until this runs.
            InitializeComponent();
        }

    }
}
