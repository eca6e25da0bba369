using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Mvvm;
using TorroNix.Models;

namespace TorroNix.Views
{
    /// <summary>Asks for one or more texts; OK only when each passes its check.</summary>
    public partial class QueryStringDialog : Window
    {
        private bool m_inputIsFocused;

        public QueryStringDialog()
        {
            InitializeComponent();
            DataContext = this;
            OkCommand = new DelegateCommand(() => DialogResult = true, () => Values?.All(a => a.Criteria == null || a.Criteria(a.NewValue, a.ExistingValues)) == true);
        }

        public string DialogTitle { get; set; }

        public QueryStringValuesProperties[] Values { get; set; }

        public DelegateCommand OkCommand { get; }

        /// <summary>The first input takes the focus, with the selection its value asks for.</summary>
        private void Input_Loaded(object sender, RoutedEventArgs e)
        {
            if (m_inputIsFocused || !(sender is TextBox box) || !(box.DataContext is QueryStringValuesProperties value))
                return;
            m_inputIsFocused = true;
            box.Focus();
            if (value.SelectionStart.HasValue)
                box.Select(value.SelectionStart.Value, value.SelectionLength ?? 0);
            else
                box.SelectAll();
        }
    }
}
