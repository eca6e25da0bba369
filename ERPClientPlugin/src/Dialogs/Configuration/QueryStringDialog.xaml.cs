/*
 * Dialog that asks for one or more string values, each described by a QueryStringValuesProperties
 * entry with its own check. OK is enabled only while every entry's Criteria accepts its NewValue,
 * and executing it closes the dialog with a true result. The caller must set Values before the
 * command is queried.
 */
using DevExpress.Mvvm;
namespace MelnoTec.DMS.ClientPlugin.ERP.Dialogs.Configuration
{
    /// <summary>
    /// Interaction logic for QueryStringDialog.xaml
    /// </summary>
    public partial class QueryStringDialog : DevExpress.Xpf.Core.ThemedWindow
    {
        public QueryStringDialog()
        {
            InitializeComponent();

            DataContext = this;
            OkCommand = new DelegateCommand(OkCommand_Executed, OkCommand_CanExecute);
        }

        public string DialogTitle { get; set; }
        public QueryStringValuesProperties[] Values { get; internal set; }

        private bool OkCommand_CanExecute()
        {
            // An empty Values array passes the check, which enables OK at once.
            foreach (var value in Values)
            {
                if (!value.Criteria(value.NewValue))
                    return false;
            }
            return true;
        }

        public DelegateCommand OkCommand { get; private set; }

        private void OkCommand_Executed()
        {
            DialogResult = true;
        }
        private bool m_inputIsFocused = false;

        private void input_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Each input's Loaded event runs this handler; the flag gives focus to the first
            // TextEdit that loads and leaves later ones alone.
            if (!m_inputIsFocused)
            {
                var editor = sender as DevExpress.Xpf.Editors.TextEdit;
                if (editor != null)
                {
                    editor.Focus();
                    m_inputIsFocused = true;
                }
            }
        }
    }

    public class QueryStringValuesProperties
    {
        public delegate bool CheckDelegate(string valueToCheck);

        public QueryStringValuesProperties() { }

        public string ValueName { get; set; }
        public string NewValue { get; set; }
        public string AdditionalText { get; set; }
        
        /// <summary>
        /// Returns true when the given text is acceptable; the dialog calls it with NewValue.
        /// </summary>
        public CheckDelegate Criteria { get; set; }
    }
}
