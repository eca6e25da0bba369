namespace MelnoTec.DMS.ClientPlugin.ERP.Properties
{
	[global::System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
	[global::System.Diagnostics.DebuggerNonUserCode]
	internal class Resources
	{
		private static global::System.Resources.ResourceManager resourceManager;
		private static global::System.Globalization.CultureInfo resourceCulture;

		internal Resources()
		{
		}

		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (resourceManager == null)
				{
					resourceManager = new global::System.Resources.ResourceManager("MelnoTec.DMS.ClientPlugin.ERP.Properties.Resources", typeof(Resources).Assembly);
				}
				return resourceManager;
			}
		}

		[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Globalization.CultureInfo Culture
		{
			get { return resourceCulture; }
			set { resourceCulture = value; }
		}

		internal static byte[] Belegverwaltung_online_ledger_import_v050
		{
			get { return (byte[])ResourceManager.GetObject("Belegverwaltung_online_ledger_import_v050", resourceCulture); }
		}

		internal static byte[] Belegverwaltung_online_ledger_types_v050
		{
			get { return (byte[])ResourceManager.GetObject("Belegverwaltung_online_ledger_types_v050", resourceCulture); }
		}

		internal static string counter_help
		{
			get { return ResourceManager.GetString("counter_help", resourceCulture); }
		}

		internal static string date_fns
		{
			get { return ResourceManager.GetString("date_fns", resourceCulture); }
		}

		internal static string decimal_help
		{
			get { return ResourceManager.GetString("decimal_help", resourceCulture); }
		}

		internal static byte[] Document_types_v050
		{
			get { return (byte[])ResourceManager.GetObject("Document_types_v050", resourceCulture); }
		}

		internal static byte[] Document_v050
		{
			get { return (byte[])ResourceManager.GetObject("Document_v050", resourceCulture); }
		}

		internal static string mask_help
		{
			get { return ResourceManager.GetString("mask_help", resourceCulture); }
		}

		internal static byte[] pain_001_001_09_GBIC_5
		{
			get { return (byte[])ResourceManager.GetObject("pain_001_001_09_GBIC_5", resourceCulture); }
		}

		internal static byte[] pain_008_001_08_GBIC_5
		{
			get { return (byte[])ResourceManager.GetObject("pain_008_001_08_GBIC_5", resourceCulture); }
		}

		internal static string DatevExportedField
		{
			get { return ResourceManager.GetString("DatevExportedField", resourceCulture); }
		}

		internal static string EK
		{
			get { return ResourceManager.GetString("EK", resourceCulture); }
		}

		internal static string VK
		{
			get { return ResourceManager.GetString("VK", resourceCulture); }
		}

		internal static string MaxReceiptFieldLengthDefault
		{
			get { return ResourceManager.GetString("MaxReceiptFieldLengthDefault", resourceCulture); }
		}

		internal static string DEFAULT_ENTITYACTION
		{
			get { return ResourceManager.GetString("DEFAULT_ENTITYACTION", resourceCulture); }
		}

		internal static string ERPMinAppMenu
		{
			get { return ResourceManager.GetString("ERPMinAppMenu", resourceCulture); }
		}

		internal static string ViewGroup
		{
			get { return ResourceManager.GetString("ViewGroup", resourceCulture); }
		}

		internal static string text_default_value
		{
			get { return ResourceManager.GetString("text_default_value", resourceCulture); }
		}

		internal static string text_spellchecking
		{
			get { return ResourceManager.GetString("text_spellchecking", resourceCulture); }
		}

		internal static string text_mandatory
		{
			get { return ResourceManager.GetString("text_mandatory", resourceCulture); }
		}

		internal static string text_uncloneable
		{
			get { return ResourceManager.GetString("text_uncloneable", resourceCulture); }
		}

		internal static string textline_mask
		{
			get { return ResourceManager.GetString("textline_mask", resourceCulture); }
		}

		internal static string textline_max_length
		{
			get { return ResourceManager.GetString("textline_max_length", resourceCulture); }
		}

		internal static string datetime_min_value
		{
			get { return ResourceManager.GetString("datetime_min_value", resourceCulture); }
		}

		internal static string datetime_max_value
		{
			get { return ResourceManager.GetString("datetime_max_value", resourceCulture); }
		}

		internal static string time_default_value
		{
			get { return ResourceManager.GetString("time_default_value", resourceCulture); }
		}

		internal static string datetime_mandatory
		{
			get { return ResourceManager.GetString("datetime_mandatory", resourceCulture); }
		}

		internal static string datetime_uncloneable
		{
			get { return ResourceManager.GetString("datetime_uncloneable", resourceCulture); }
		}

		internal static string SystemFields
		{
			get { return ResourceManager.GetString("SystemFields", resourceCulture); }
		}

		/// <summary>
		/// Texts the dialog script host writes into the script and into its error message.
		/// </summary>
		internal static class Messages
		{
			internal const string LOG_SCRIPTED_ERROR = "Fehler in onLoad:";
			internal const string SCRIPT_AT_LOAD_FILE_CONTENT_ERRORMSG = "Das Skript des Dialogs '";
			internal const string SCRIPT_AT_LOAD_FILE_CONTENT_SPLIT_ERRORMSG = "' konnte nicht geladen werden: ";
		}
	}
}
