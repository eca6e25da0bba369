/*
 * Window code-behind that only loads its XAML-defined layout.
 */
using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
    public partial class EditPhoneConfig : Window
    {
        public EditPhoneConfig()
        {
            InitializeComponent();
        }
    }
}
