/*
 * Holds the metadata editor templates that the template selectors create per thread and fetch by
 * key.
 */
using System.Windows;

namespace TorroNix.PropertiesManagement.Views
{
    /// <summary>
    /// Interaction logic for MetadataEditorTemplates.xaml
    /// </summary>
    public partial class MetadataEditorTemplates : ResourceDictionary
    {
        public MetadataEditorTemplates()
        {
            InitializeComponent();
        }
    }
}
