/*
 * Picks the properties-dialog template for a tab model by testing its type against a fixed list of
 * keys in a PropertiesTemplates dictionary. Any item that matches no listed type, including null,
 * gets RawPropertyTemplate.
 */
namespace TorroNix.PropertiesManagement.Views
{
	using System.Windows;
	using System.Windows.Controls;

	using TorroNix.PropertiesManagement.Models.TabModels;

	/// <summary>
	/// Selects the correct template for the properties dialog.
	/// </summary>
	internal class PropertiesTabItemSelector : DataTemplateSelector
    {
        /// <summary>
        /// ThreadStatic means each thread builds and keeps its own dictionary, so templates are
        /// never shared across threads.
        /// </summary>
        [System.ThreadStatic]
        static ResourceDictionary s_ResourceDictionary;

        public PropertiesTabItemSelector()
        {
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The dictionary is built on the first call on a thread and reused by every later call
            // on that thread.
            if (s_ResourceDictionary == null)
			{
                s_ResourceDictionary = new PropertiesTemplates();
			}

			// The checks run top to bottom and the first match wins. If one listed type derives
			// from another, it must stay above its base type.
			if (item is MultiFilesPropertiesTabModel)
			{
				return s_ResourceDictionary["multiFileTemplate"] as DataTemplate;
			}

			if (item is MultiFoldersPropertiesTabModel)
			{
				return s_ResourceDictionary["multiFolderTemplate"] as DataTemplate;
			}

			if (item is FileMetadataPropertiesTabModel)
			{
				return s_ResourceDictionary["FileMetadataTemplate"] as DataTemplate;
			}

			// Credential edit models use the auditTemplate key, whose name differs from the
			// model's.
			if (item is CredEditTabModel)
            {
                return s_ResourceDictionary["auditTemplate"] as DataTemplate;
            }

            if (item is VersionPropertiesTabModel)
            {
                return s_ResourceDictionary["versionDescriptionTemplate"] as DataTemplate;
            }

            if (item is MetaFieldsTabModel)
            {
                return s_ResourceDictionary["MetafieldsTemplate"] as DataTemplate;
            }

            if (item is ServerPropertiesTabModel)
            {
                return s_ResourceDictionary["ServerPropertiesTemplate"] as DataTemplate;
            }

            if (item is PacPropertiesTabModel)
            {
                return s_ResourceDictionary["PacPropertiesTemplate"] as DataTemplate;
            }
            if (item is PacConfigurationTabModel)
            {
                return s_ResourceDictionary["PacConfigurationTemplate"] as DataTemplate;
            }

            return s_ResourceDictionary["RawPropertyTemplate"] as DataTemplate;
        }
    }
}
