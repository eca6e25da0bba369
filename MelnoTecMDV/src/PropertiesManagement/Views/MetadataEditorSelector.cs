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
	internal class MetadataEditorSelector : DataTemplateSelector
    {
        /// <summary>
        /// Each UI thread gets its own dictionary, because WPF templates belong to the thread that
        /// created them.
        /// </summary>
        [System.ThreadStatic]
        private static ResourceDictionary s_resourceDictionary;

		public MetadataEditorSelector()
        {
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			// Created lazily on first use per thread and then reused for every item.
			if (s_resourceDictionary == null)
			{
                s_resourceDictionary = new MetadataEditorTemplates();
			}

			// Anything that is not a MetadataWrapper, null included, gets the fallback template.
			if (!(item is MetadataWrapper wrapper))
			{
				return s_resourceDictionary["defaultMetadata"] as DataTemplate;
			}

			switch (wrapper.Type)
			{
				// "date" and "dateTime" share one date editor.
				case "date":
				case "dateTime":
					return s_resourceDictionary["dateMetadata"] as DataTemplate;
				case "long":
					return s_resourceDictionary["numericMetadata"] as DataTemplate;
				case "text":
					return s_resourceDictionary["textMetadata"] as DataTemplate;
				// "multiSelect" and "select" both map to the multi-value editor.
				case "multiSelect":
					return s_resourceDictionary["multiValueMetadata"] as DataTemplate;
				case "stamp":
					return s_resourceDictionary["stampMetadata"] as DataTemplate;
				case "boolean":
                    // "boolean" uses the key/value template rather than a dedicated checkbox
                    // editor.
                    return s_resourceDictionary["keyValueMetadata"] as DataTemplate;
				case "select":
				// the DMS field types (MetadataWrapper.Create): a yes/no field is a choice of two, a date with time the date editor
				case "decision":
					return s_resourceDictionary["multiValueMetadata"] as DataTemplate;
				case "datetime":
					return s_resourceDictionary["dateMetadata"] as DataTemplate;
				case "mselect":
					return s_resourceDictionary["multiSelectMetadata"] as DataTemplate;
				case "table":
					return s_resourceDictionary["tableMetadata"] as DataTemplate;
				// Unknown field types fall back to the default template instead of returning null.
				default:
					return s_resourceDictionary["defaultMetadata"] as DataTemplate;
			}
		}
	}
}
