using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using DevExpress.Xpf.Core;
using TorroNix.Models;

namespace TorroNix.Views
{
    /// <summary>The licence agreement at the first start (RTF text, or plain text, from StartupModel.EULA).</summary>
    internal partial class Startup : ThemedWindow
    {
        public Startup()
        {
            InitializeComponent();
        }

        private StartupModel Model => DataContext as StartupModel;

        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var text = Model?.EULA ?? string.Empty;
            var range = new TextRange(eulaText.Document.ContentStart, eulaText.Document.ContentEnd);
            // Text starting with the RTF header after leading whitespace loads as RTF; anything
            // else, even empty, is shown as plain text.
            if (text.TrimStart().StartsWith(@"{\rtf"))
            {
                // The RTF is read from the string's UTF-8 bytes.
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(text)))
                    range.Load(stream, DataFormats.Rtf);
            }
            else
            {
                range.Text = text;
            }
        }

        private void EulaText_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // The model always holds the current selection.
            if (Model != null) Model.SelectedText = eulaText.Selection.Text;
        }
    }
}
