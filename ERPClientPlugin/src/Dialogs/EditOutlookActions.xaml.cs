/*
 * WPF window with no code-behind logic beyond loading its XAML layout.
 */
using DevExpress.Xpf.Editors;
using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs
{
    /// <summary>
    /// Interaction logic for EditOutlookActions.xaml
    /// </summary>
    public partial class EditOutlookActions : Window
    {
        public EditOutlookActions()
        {
            // Creates the markup's elements, so it must run before any named element is used.
            InitializeComponent();
        }
    }
}
