/*
 * Holds the setting names used by IMAP import entries and loads those entries lazily from the mail
 * section of the shared configuration. LoadImportConfiguration registers defaults for the IMAP
 * subsection and then turns each merged list entry into an ImapImportConfiguration through
 * FromConfig. Entries that FromConfig rejects are dropped without notice. ImportConfiguration
 * builds the list on first access under the shared config lock and then hands the same instance to
 * every later caller; nothing here reloads it, so later configuration changes are not picked up by
 * this list.
 */
using MelnoTec.Common;
using System;
using System.Collections.Generic;

namespace MelnoTec.DMS.ClientPlugin.ERP.IMAP_Import
{
	static class ImapHelper
	{
		/// <summary>
		/// Keys read from each import entry to reach the mail server and pick the view that the
		/// entry belongs to.
		/// </summary>
		public const string SERVER_FIELD = "server";
		public const string PORT_FIELD = "port";
		public const string USERNAME_FIELD = "username";
		public const string PASSWORD_FIELD = "password";
		public const string FOLDER_FIELD = "folder";
		public const string DEST_FOLDER_FIELD = "dest_folder";
		public const string SSL_FIELD = "use_ssl";
		public const string NAME_FIELD = "name";
		public const string POST_OPERATION = "post_operation";
		public const string VIEW_NAME = "view";

		/// <summary>
		/// Keys read per entry by the field properties of ImapImportConfiguration; their values
		/// name the fields that mail data is written to.
		/// </summary>
		public const string ID_FIELD = "mail_id_field";
		public const string SUBJECT_FIELD = "subject_field";
		public const string FROM_FIELD = "from_field";
		public const string FROMNAME_FIELD = "fromname_field";
		public const string TO_FIELD = "to_field";
		public const string DATE_FIELD = "date_field";
		public const string FILE_FIELD = "file_field";
		public const string ATTACHMENT_FIELD = "attachment_field";

		/// <summary>
		/// Cached result of LoadImportConfiguration; null until first access through
		/// ImportConfiguration.
		/// </summary>
		static List<ImapImportConfiguration> _importConfiguration;

		
		private static List<ImapImportConfiguration> LoadImportConfiguration()
		{
			var config = Helper.Config;
			var iconfig = config.GetSection(ERPClientPlugin.MAIL_CONFIG_FIELD);
			iconfig = iconfig.GetSection(ERPClientPlugin.IMAP_CONFIG_SECTION_FIELD);

			// Defaults are registered only when the subsection already defines a name; the
			// password default carries the Encrypted flag so that value is stored encrypted.
			if (iconfig.HasSetting(NAME_FIELD))
			{
				iconfig.SetDefaultSettings(new List<ConfigDefaultSetting>()
				{
					new ConfigDefaultSetting() { Name = ImapHelper.NAME_FIELD, Value = string.Empty },
					new ConfigDefaultSetting() { Name = ImapHelper.SERVER_FIELD, Value = string.Empty },
					new ConfigDefaultSetting() { Name = ImapHelper.SSL_FIELD, Value = "$SSL_DEFAULT$" },
					new ConfigDefaultSetting() { Name = ImapHelper.PORT_FIELD, Value = "$PORT_DEFAULT$" },
					new ConfigDefaultSetting() { Name = ImapHelper.USERNAME_FIELD, Value = string.Empty },
					new ConfigDefaultSetting() { Name = ImapHelper.PASSWORD_FIELD, Value = string.Empty, Flags = ConfigValueFlag.Encrypted },
					new ConfigDefaultSetting() { Name = ImapHelper.POST_OPERATION, Value = string.Empty, Comment = "$POST_OPERATION_COMMENT$" },
					new ConfigDefaultSetting() { Name = ImapHelper.FOLDER_FIELD, Value = string.Empty },
					new ConfigDefaultSetting() { Name = ImapHelper.DEST_FOLDER_FIELD, Value = string.Empty },
					new ConfigDefaultSetting() { Name = ImapHelper.VIEW_NAME, Value = string.Empty },
					new ConfigDefaultSetting() { Name = ImapHelper.ID_FIELD, Value = string.Empty },
					new ConfigDefaultSetting() { Name = ImapHelper.SUBJECT_FIELD, Value = string.Empty },
					new ConfigDefaultSetting() { Name = ImapHelper.FROM_FIELD, Value = string.Empty },
					new ConfigDefaultSetting() { Name = ImapHelper.FROMNAME_FIELD, Value = string.Empty },
					new ConfigDefaultSetting() { Name = ImapHelper.TO_FIELD, Value = string.Empty },
					new ConfigDefaultSetting() { Name = ImapHelper.DATE_FIELD, Value = string.Empty },
					new ConfigDefaultSetting() { Name = ImapHelper.FILE_FIELD, Value = string.Empty },
					new ConfigDefaultSetting() { Name = ImapHelper.ATTACHMENT_FIELD, Value = string.Empty }
				});
			}

			// Stays empty rather than null when no entry is valid, so the cache is not rebuilt on
			// every access.
			List<ImapImportConfiguration> list = new List<ImapImportConfiguration>();

			// Alle Importdefinitionen sammeln.
			foreach (var importConfig in config.GetMergedListSetting(ERPClientPlugin.MAIL_CONFIG_FIELD, ERPClientPlugin.IMAP_CONFIG_SECTION_FIELD))
			{
				// FromConfig returns null for entries missing a name, a server or at least one
				// view; those are skipped.
				var item = ImapImportConfiguration.FromConfig(config, importConfig);
				if (item != null)
				{
					list.Add(item);
				}
			}

			return list;
		}

		public static List<ImapImportConfiguration> ImportConfiguration
		{
			get
			{
				if (_importConfiguration == null)
				{
					// Double-checked lock: the second null test stops two threads that both saw
					// null from loading twice.
					lock (Helper.ConfigLockObj)
					{
						if (_importConfiguration == null)
						{
							_importConfiguration = LoadImportConfiguration();
						}
					}
				}
				// Callers share this list instance, so changes made to it are seen by all of them.
				return _importConfiguration;
			}
		}
	}
}
