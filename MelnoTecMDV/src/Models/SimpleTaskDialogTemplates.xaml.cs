using System.Windows;

namespace TorroNix.Models
{
    /// <summary>Templates of the log-mailing dialog's task items; one instance per UI thread.</summary>
    public partial class SimpleTaskDialogTemplates : ResourceDictionary
    {
        public SimpleTaskDialogTemplates()
        {
            InitializeComponent();
        }
    }
}
