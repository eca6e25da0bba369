/*
 * Code-behind for the exported-function editor that gives keyboard focus to the name input once
 * the view has loaded.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP
{
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for EditExportedFunction.xaml
    /// </summary>
    internal partial class EditExportedFunction
    {
        public EditExportedFunction()
        {
            InitializeComponent();
            // Focus is deferred to Loaded because an element must be part of a shown visual tree
            // before it can take keyboard focus.
            Loaded += EditExportFunction_Loaded;
        }

        private void EditExportFunction_Loaded(object sender, RoutedEventArgs e)
        {
            Keyboard.Focus(nameInput);
        }
    }
}
