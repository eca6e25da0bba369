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
	}
}
