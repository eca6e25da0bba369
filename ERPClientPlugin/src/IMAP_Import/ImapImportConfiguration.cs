/*
 * Describes one IMAP mail source for import, built from one entry of the merged configuration.
 * FromConfig keeps the main merged config and the entry, and copies only the name and the view
 * list into fields. Every other property reads its entry setting anew on each access, so it
 * reflects the current _config. Update searches the merged config again for the entry with the
 * same raw view string and name and swaps it in. Import runs an ImapImporter for this source
 * behind a wait window and then reports an empty or failed result to the user.
 */
using MelnoTec.Common;
using MelnoTec.SME.GUI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP.IMAP_Import
{
	/// <summary>
	/// Import-Einstellungen für eine IMAP-Email-Quelle
	/// </summary>
	internal class ImapImportConfiguration
	{
		private string _name;
		private string[] _views;
		private string _viewName;
		/// <summary>
		/// Entry that the setting properties read from; set in FromConfig and replaced by Update.
		/// </summary>
		private IConfig _config;
		/// <summary>
		/// Merged configuration that Update searches; stored once by FromConfig.
		/// </summary>
		private MergedConfig _mainConfig;

		public ImapImportConfiguration()
		{

		}

		/// <summary>
		/// Returns null when the entry has no name, no server or no usable view, so callers must
		/// test for null.
		/// </summary>
		public static ImapImportConfiguration FromConfig(MergedConfig config, IConfig subConfig)
		{
			ImapImportConfiguration ic = new ImapImportConfiguration();

			// Leere Passwörter nicht in die Config schreiben!
			if (!string.IsNullOrEmpty(subConfig.GetStringSetting(ImapHelper.PASSWORD_FIELD)))
			{
				// Es wird ein Standardwert definiert. Damit der Wert, der im Client gespeichert wird,
				// erhalten bleibt (Quelle ist nicht OnlineRequired), auch wenn der Import nicht osn kann.
				subConfig.SetDefaultSettings(new List<ConfigDefaultSetting>()
					{
						new ConfigDefaultSetting() { Name = ImapHelper.PASSWORD_FIELD, Value = string.Empty, Flags = ConfigValueFlag.Encrypted }
					});
			}

			ic.SetImportConfiguration(config);
			// Must be set before the validity test below, because Server reads through _config.
			ic._config = subConfig;

			ic.Name = subConfig.GetStringSetting(ImapHelper.NAME_FIELD);
			// The unsplit view string is kept so Update can find the same entry by exact
			// comparison.
			ic._viewName = subConfig.GetStringSetting(ImapHelper.VIEW_NAME);
			// Split on ';', trimmed, lower-cased and stripped of empty items, e.g. " Datei ;
			// Beleg;" gives ["datei", "beleg"].
			ic.Views = subConfig.GetSplitListSetting(ImapHelper.VIEW_NAME, ';')
									.Select(a => a.Trim().ToLower())
									.Where(a => !string.IsNullOrEmpty(a)).ToArray();

			bool ok = true;
			if (string.IsNullOrEmpty(ic.Name))
				ok = false;
			else if (string.IsNullOrEmpty(ic.Server))
				ok = false;
			else if (ic.Views == null || ic.Views.Length == 0)
				ok = false;

			if (!ok)
				return null;

			return ic;
		}

		public void Update()
		{
			// Cleared first so that, when no entry matches, the method throws instead of keeping
			// the old entry.
			_config = null;
			var ss = LoadImportConfiguration().GetMergedListSetting(ERPClientPlugin.MAIL_CONFIG_FIELD, ERPClientPlugin.IMAP_CONFIG_SECTION_FIELD);
			foreach (var c in ss)
			{
				// Case-sensitive exact match on the raw view string and the name; if either was
				// changed in the configuration, the entry is no longer found.
				if (c.GetStringSetting(ImapHelper.VIEW_NAME) == _viewName && c.GetStringSetting(ImapHelper.NAME_FIELD) == Name)
				{
					_config = c;
					break;
				}
			}
			if (_config == null)
				throw new Exception("Fehler bei der Aktualisierung des IMAP-Import-Eintrags");
		}

		#region Felder der Definition

		/// <summary>
		/// Nutzer-Bezeichnung des Eintrags (Tabreiter)
		/// </summary>
		public string Name
		{
			get { return _name; }
			private set { _name = value; }
		}

		public string Server
		{
			get
			{
				return _config.GetStringSetting(ImapHelper.SERVER_FIELD);
			}
		}

		/// <summary>
		/// Operation, die nach dem Import mit einer Mail ausgeführt wird
		/// Dafür kommen MOVE oder DELETE in Frage.
		/// </summary>
		public PostOperationType PostOperation
		{
			get
			{
				// A missing or empty setting, or any value matching neither case, maps to Nothing.
				string postOperation = _config.GetStringSetting(ImapHelper.POST_OPERATION, string.Empty).ToLower();
				switch (postOperation)
				{
					case "$OP_DELETE$":
						return PostOperationType.Delete;
					case "$OP_MOVE$":
						return PostOperationType.Move;
					default:
						return PostOperationType.Nothing;
				}
			}
		}

		public bool UseSSL
		{
			get
			{
				return _config.GetBoolSetting(ImapHelper.SSL_FIELD, false);
			}
		}

		public int Port
		{
			get
			{
				// With no port setting, the port follows UseSSL: 993 when it is true, 143
				// otherwise.
				return _config.GetIntSetting(ImapHelper.PORT_FIELD, UseSSL ? 993 : 143);
			}
		}

		public string Username
		{
			get
			{
				return _config.GetStringSetting(ImapHelper.USERNAME_FIELD);
			}
		}

		public string Password
		{
			get
			{
				return _config.GetStringSetting(ImapHelper.PASSWORD_FIELD);
			}
		}

		public string Folder
		{
			get
			{
				// An unset folder falls back to the default folder constant.
				return _config.GetStringSetting(ImapHelper.FOLDER_FIELD, "$FOLDER_DEFAULT$");
			}
		}

		public string DestFolder
		{
			get
			{
				return _config.GetStringSetting(ImapHelper.DEST_FOLDER_FIELD);
			}
		}

		/// <summary>
		/// Zu welchen Views der Eintrag angezeigt werden soll
		/// (Datei : xyz, Beleg : abc)
		/// </summary>
		public string[] Views
		{
			get
			{
				return _views;
			}
			private set
			{
				_views = value;
			}
		}

		public string IDField
		{
			get
			{
				return _config.GetStringSetting(ImapHelper.ID_FIELD);
			}
		}

		public string SubjectField
		{
			get
			{
				return _config.GetStringSetting(ImapHelper.SUBJECT_FIELD);
			}
		}

		public string FromField
		{
			get
			{
				return _config.GetStringSetting(ImapHelper.FROM_FIELD);
			}
		}

		public string FromNameField
		{
			get
			{
				return _config.GetStringSetting(ImapHelper.FROMNAME_FIELD);
			}
		}

		public string ToField
		{
			get
			{
				return _config.GetStringSetting(ImapHelper.TO_FIELD);
			}
		}

		public string DateField
		{
			get
			{
				return _config.GetStringSetting(ImapHelper.DATE_FIELD);
			}
		}

		public string FileField
		{
			get
			{
				return _config.GetStringSetting(ImapHelper.FILE_FIELD);
			}
		}

		public string AttatchmentField
		{
			get
			{
				return _config.GetStringSetting(ImapHelper.ATTACHMENT_FIELD);
			}
		}

		/// <summary>
		/// Returns the merged config passed to SetImportConfiguration in FromConfig; Update relies
		/// on it being set.
		/// </summary>
		private MergedConfig LoadImportConfiguration()
		{
			return _mainConfig;
		}

		private void SetImportConfiguration(MergedConfig config)
		{
			_mainConfig = config;
		}

		#endregion

		public void Import(MelnoTec.DMS.ClientPlugin.API.IParentWindow pwin, ConnectionAddon addon, MelnoTec.ERP.Connection.ERPViewInfo vInfo, int viewRefPath, int refPathCreate, int refPathEdit)
		{
			// Shared status object through which the importer and the wait window exchange
			// progress.
			var wws = new Common.WPF.Models.WaitWindowStatus();

			var importer = new ImapImporter(pwin, this, addon, wws);
			var work = importer.Import(vInfo, viewRefPath, refPathCreate, refPathEdit);
			Common.WPF.WaitWindow.Show(wws, work, pwin.ToIWindow());
				
			// Read after the wait window, once the import work has produced its result.
			var result = work.Result;
			// No data gives an information message; any other non-OK result shows an error with
			// the error text and count; OK shows nothing.
			if (result.ResultType == ImapImportResult.NO_DATA)
			{
				pwin.ShowMessage(tr._("$KEY$_17781"), tr._("$KEY$_17782"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
			}
			else if (result.ResultType != ImapImportResult.OK)
			{
				pwin.ShowMessage(tr._("$KEY$_17783", result.Error, result.Count.ToString()), tr._("$KEY$_17782"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
			}
		}
	}
}
