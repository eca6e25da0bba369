using System.Windows;

namespace TorroNix.Views
{
    /// <summary>The templates of the query builder's field menu; one instance per thread (FieldMenuTemplateSelector).</summary>
    public partial class QueryGeneratorFieldMenuTemplates : ResourceDictionary
    {
        public QueryGeneratorFieldMenuTemplates()
        {
            InitializeComponent();
        }
    }
}
