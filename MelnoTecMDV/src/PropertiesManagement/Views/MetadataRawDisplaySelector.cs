namespace TorroNix.PropertiesManagement.Views
{
    using System.Windows;
    using System.Windows.Controls;

    using TorroNix.PropertiesManagement.Models.Editors;

    /// <summary>
    /// The default metadata editor selector, which delegates to <see cref="MetadataEditorTemplates"/>.
    /// </summary>
    /// <remarks>
    /// As the available field types are well known, we can just as well hardcode this small selector.
    /// </remarks>
    internal class MetadataRawDisplaySelector : DataTemplateSelector
    {
        /// <summary>
        /// Kept per thread because templates cannot be shared across UI threads.
        /// </summary>
        [System.ThreadStatic]
        private static ResourceDictionary s_resourceDictionary;

        public MetadataRawDisplaySelector()
        {
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Built once per thread and reused afterwards.
            if (s_resourceDictionary == null)
            {
                s_resourceDictionary = new MetadataEditorTemplates();
            }

            // Non-wrapper items, null included, get the raw display template.
            if (!(item is MetadataWrapper wrapper))
            {
                return s_resourceDictionary["MetadataDisplayTemplate"] as DataTemplate;
            }

            // Every known field type shows as plain default text here, and only unrecognised types
            // use the raw display template; that is the reverse of the editor selector's fallback.
            switch (wrapper.Type)
            {
                case "date":
                case "dateTime":
                case "long":
                case "text":
                case "multiSelect":
                case "boolean":
                case "stamp":
                case "select":
                    return s_resourceDictionary["defaultMetadata"] as DataTemplate;
                default:
                    return s_resourceDictionary["MetadataDisplayTemplate"] as DataTemplate;
            }
        }
    }
}
