/*
 * Code-behind for the translation editor; CreateCounter_Loaded moves keyboard focus to the
 * language input once the view is loaded.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP
{
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for EditTranslation.xaml
    /// </summary>
    internal partial class EditTranslation
    {
        public EditTranslation()
        {
            InitializeComponent();
        }

        private void CreateCounter_Loaded(object sender, RoutedEventArgs e)
        {
            Keyboard.Focus(languageEdit);
        }
    }
}
