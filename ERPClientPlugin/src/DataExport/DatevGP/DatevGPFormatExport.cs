/*
 * Defines the DATEV GP (PRO) address export and carries it out. DatevGPFormatExportType.Create
 * returns a definition that lists the values each address must supply and names
 * DatevGPFormatExporter as the class that runs it. For each entity, the exporter reads those
 * values and checks the four header settings and the account number. It then cleans and cuts the
 * address fields and groups entities whose header data is equal. DoTheExport renders one CSV text
 * per group, asks for a target folder through the dispatcher and writes the files there.
 */
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.ERP.DataExport.Datev;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.ERP.Connection;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Forms;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.DatevGP
{
    /// <summary>
    /// Holds the field names and builds the export definition. The constants are the keys that
    /// DoExport passes to ExportHelper to read each entity's values.
    /// </summary>
    class DatevGPFormatExportType
    {
		#region Fields

		public const string EXPORTED_AT_FIELD = "exportiert_am";
		public const string ACCOUNT_NO_FIELD = "kontonummer";
		public const string NAME_FIELD = "name";
		public const string SHORT_NAME_FIELD = "short_name";
		public const string VAT_ID_FIELD = "vat_id";
		public const string VAT_COUNTRY_FIELD = "vat_coutry";
		public const string NO_FREMD_FIELD = "no_foreign";
		public const string CLIENT_NUMBER = "client_number";
		public const string BANK_NAME_FIELD = "bank_name";
		public const string IBAN_FIELD = "iban";
		public const string SWIFT_FIELD = "swift";
		public const string TYPE_FIELD = "type";
		public const string STREET_FIELD = "street";
		public const string POSTFACH_FIELD = "postfach";
		public const string ZIP_FIELD = "zip_code";
		public const string CITY_FIELD = "city";
		public const string COUNTRY_FIELD = "country";
		public const string PHONE_FIELD = "telephone";
		public const string MAIL_FIELD = "e_mail";
		public const string FAX_FIELD = "fax";
		public const string CONTACT_PERSON_FIELD = "contact_perston";
		public const string CONSULTANT_ID_FIELD = "Beraternummer";
		public const string CLIENT_ID_FIELD = "Mandantennummer";
		public const string FY_BEGIN_FIELD = "Beginn Wirtschaftsjahr";
		public const string LEDGER_ACCOUNT_LENGTH = "Sachkontennummernlänge";

		#endregion

		#region Constants

		public const string EXPORT_TYPE_NAME = "datev_gp_pro";
		/// <summary>
		/// Fixed identifier that Create places in the definition as ExportTypeId.
		/// </summary>
		public const string EXPORT_TYPE_ID = "50809a8f-7189-455a-a4cb-105b813d2645";

		#endregion

		#region Constructors
		public DatevGPFormatExportType()
		{
		}

		#endregion

		#region Other Methods

		/// <summary>
		/// Field list that Create hands to the definition. The first four entries carry the header
		/// settings, and all but the fiscal-year start map to DATEV export fields through DMSField.
		/// Besides these four, only the account number is required. Every field except the export
		/// date may be an expression, a reference or a system field.
		/// </summary>
		private static readonly ExportField[] Fields = new ExportField[]
		{
			new ExportField
			{
				// The consultant number is read in DoExport as int?. A value that yields none
				// stops the export with a message.
				Name = CONSULTANT_ID_FIELD,
				DMSField = DatevFormatExportType.BEZ_BERATERNR_FIELD,
				Optional = false,
				CanBeExpression = true,
				CanBeRef = true,
				CanBeSystemField = true,
				DataType = ERPDataType.String
			},
			new ExportField
			{
				Name = CLIENT_ID_FIELD,
				DMSField = DatevFormatExportType.BEZ_MANDANTENNR_FIELD,
				Optional = false,
				CanBeExpression = true,
				CanBeRef = true,
				CanBeSystemField = true,
				DataType = ERPDataType.String
			},
			new ExportField
			{
				Name = LEDGER_ACCOUNT_LENGTH,
				DMSField = DatevFormatExportType.BEZ_KONTENRLAENGE_FIELD,
				Optional = false,
				CanBeExpression = true,
				CanBeRef = true,
				CanBeSystemField = true,
				DataType = ERPDataType.Int
			},
			new ExportField
			{
				Name = FY_BEGIN_FIELD,
				DMSField = null,
				Optional = false,
				CanBeExpression = true,
				CanBeRef = true,
				CanBeSystemField = true,
				DataType = ERPDataType.Date
			},
			new ExportField
			{
				Name = ACCOUNT_NO_FIELD,
				DisplayName = "Kontonummer",
				Optional = false,
				CanBeExpression = true,
				CanBeRef = true,
				CanBeSystemField = true,
				DataType = ERPDataType.String
			},
			new ExportField
			{
				Name = NAME_FIELD,
				DisplayName = "Name",
				Optional = true,
				CanBeExpression = true,
				CanBeRef = true,
				CanBeSystemField = true,
				DataType = ERPDataType.String
			},
			new ExportField
			{
				Name = SHORT_NAME_FIELD,
				DisplayName = "KOST2 – Kostenstelle",
				Optional = true,
				CanBeExpression = true,
				CanBeRef = true,
				CanBeSystemField = true,
				DataType = ERPDataType.String
			},
			new ExportField
			{
				Name = TYPE_FIELD,
				DisplayName = "Adresstyp",
				Optional = true,
				CanBeExpression = true,
				CanBeRef = true,
				CanBeSystemField = true,
				DataType = ERPDataType.Bool
			},
			new ExportField
			{
				Name = NO_FREMD_FIELD,
				DisplayName = "Unbenutzt",
				Optional = true,
				CanBeExpression = true,
				CanBeRef = true,
				CanBeSystemField = true,
				DataType = ERPDataType.String
			},
			new ExportField
			{
				Name = CLIENT_NUMBER,
				DisplayName = "KOST-Stelle Mandant",
				Optional = true,
				CanBeExpression = true,
				CanBeRef = true,
				CanBeSystemField = true,
				DataType = ERPDataType.String
			},
			new ExportField
			{
				Name = CONTACT_PERSON_FIELD,
				DisplayName = "Ansprechpartner",
				Optional = true,
				CanBeExpression = true,
				CanBeRef = true,
				CanBeSystemField = true,
				DataType = ERPDataType.String
			},
			new ExportField()
			{
				Name = VAT_COUNTRY_FIELD,
				DisplayName = "Land der USt-ID",
				Optional = true,
				CanBeExpression = true,
				CanBeRef = true,
				CanBeSystemField = true,
				DataType = ERPDataType.String
			},
			new ExportField
			{
				Name = VAT_ID_FIELD,
				DisplayName = "UST-ID-Nr",
				Optional = true,
				CanBeExpression = true,
				CanBeRef = true,
				CanBeSystemField = true,
				DataType = ERPDataType.String
			},
			new ExportField
			{
				Name = STREET_FIELD,
				DisplayName = "Straße",
				Optional = true,
				CanBeExpression = true,
				CanBeRef = true,
				CanBeSystemField = true,
				DataType = ERPDataType.String
			},
			new ExportField
			{
				Name = POSTFACH_FIELD,
				DisplayName = "Postfach",
				Optional = true,
				CanBeExpression = true,
				CanBeRef = true,
				CanBeSystemField = true,
				DataType = ERPDataType.String
			},
			new ExportField
			{
				Name = ZIP_FIELD,
				DisplayName = "Postleitzahl",
				Optional = true,
				CanBeExpression = true,
				CanBeRef = true,
				CanBeSystemField = true,
				DataType = ERPDataType.String
			},
			new ExportField
			{
				Name = CITY_FIELD,
				DisplayName = "Stadt",
				Optional = true,
				CanBeExpression = true,
				CanBeRef = true,
				CanBeSystemField = true,
				DataType = ERPDataType.String
			},
			new ExportField
			{
				Name = COUNTRY_FIELD,
				DisplayName = "Land",
				Optional = true,
				CanBeExpression = true,
				CanBeRef = true,
				CanBeSystemField = true,
				DataType = ERPDataType.String
			},
			new ExportField
			{
				Name = BANK_NAME_FIELD,
				DisplayName = "Kreditinstitut",
				Optional = true,
				CanBeExpression = true,
				CanBeRef = true,
				CanBeSystemField = true,
				DataType = ERPDataType.String
			},
			new ExportField()
			{
				Name = IBAN_FIELD,
				DisplayName = "IBAN",
				Optional = true,
				CanBeExpression = true,
				CanBeRef = true,
				CanBeSystemField = true,
				DataType = ERPDataType.String
			},
			new ExportField()
			{
				Name = SWIFT_FIELD,
				DisplayName = "BIC / SWIFT",
				Optional = true,
				CanBeExpression = true,
				CanBeRef = true,
				CanBeSystemField = true,
				DataType = ERPDataType.String
			},
			new ExportField
			{
				Name = PHONE_FIELD,
				DisplayName = "Telefon",
				Optional = true,
				CanBeExpression = true,
				CanBeRef = true,
				CanBeSystemField = true,
				DataType = ERPDataType.String
			},
			new ExportField
			{
				Name = MAIL_FIELD,
				DisplayName = "EMail",
				Optional = true,
				CanBeExpression = true,
				CanBeRef = true,
				CanBeSystemField = true,
				DataType = ERPDataType.String
			},
			new ExportField
			{
				Name = FAX_FIELD,
				DisplayName = "Telefax",
				Optional = true,
				CanBeExpression = true,
				CanBeRef = true,
				CanBeSystemField = true,
				DataType = ERPDataType.String
			},
			new ExportField
			{
				Name = EXPORTED_AT_FIELD,
				DisplayName = "Adresse am",
				DMSField = ExportHelper.EXPORTED_AT_FIELD,
				Optional = true,
				CanBeExpression = false,
				CanBeRef = false,
				CanBeSystemField = false,
				DataType = ERPDataType.DateTime,
				ShowInDialog = true
			}
		};

		/// <summary>
		/// Builds a new definition on each call. Version 2 is the highest configuration version
		/// that DoExport accepts, and ExporterType ties the definition to DatevGPFormatExporter
		/// below.
		/// </summary>
		public static ExportTypeDefinition Create()
		{
			return new ExportTypeDefinition
			{
				DisplayName = "Datev GP Adressen (PRO)",
				InternalName = EXPORT_TYPE_NAME,
				Version = 2,
				ExportTypeId = EXPORT_TYPE_ID,
				MultiExport = true,
				Fields = Fields,
				ExporterType = typeof(DatevGPFormatExporter),
				FieldLabel = "Unternehmen",
				ActionName = "Adresse Datev GP (PRO)",
				IconName = "DatevGP"
			};
		}

		#endregion
	}

	/// <summary>
	/// Turns the selected entities into DATEV GP CSV files. DoExport collects and checks the data,
	/// then DoTheExport renders and writes it.
	/// </summary>
	class DatevGPFormatExporter : BaseExporter
	{
		/// <summary>
		/// Settings key under which GetDirectory remembers the last folder that was chosen.
		/// </summary>
		private const string S_INITIAL_OUTPUT_FOLDER = "DatevGPInitialOutputFolder";

		#region Constructors
		public DatevGPFormatExporter()
		{
		}
		#endregion

		#region Face Methods

		public override bool DoExport(EntityEditModel editModel, out string message)
		{
			// Refuses configurations saved with a version above 2, because Create defines version
			// 2.
			if (Action.ExportConfig.Version > 2)
			{
				message = tr._("Die Konfiguration wurde mit einer zu neuen Version des Clients erstellt");
				return false;
			}
			message = null;

			WindowStatus.WaitMessage = tr._("Prüfe, ob Adresse auswertbar ist...");
			// Stops before any data is read when CheckExportedOrArchived rejects the entity.
			if (!CheckExportedOrArchived(editModel))
				return false;

			WindowStatus.WaitMessage = tr._("Sammle Adressdaten...");
			// Groups entities by header data. Entities whose DatevProHeaderInformation keys
			// compare equal share one list and later one file, so the grouping depends on how that
			// type defines equality.
			Dictionary<DatevProHeaderInformation, List<DatevGP>> headerTable = new Dictionary<DatevProHeaderInformation, List<DatevGP>>();
			foreach (var expEntity in ExportEntities)
			{
				// Reads the account number as text only to prefix error messages. An empty one
				// leaves the prefix empty.
				var entityEntry = ExportHelper.GetStringValue(expEntity, DatevGPFormatExportType.ACCOUNT_NO_FIELD);
				string tracePrefix = String.Empty;
				if (!String.IsNullOrEmpty(entityEntry))
				{
					tracePrefix = tr._("Adresse") + " " + entityEntry + ": ";
				}

				// Check settings
				var clientId = ExportHelper.GetValue<int?>(expEntity, DatevGPFormatExportType.CLIENT_ID_FIELD);
				// Each of the four header settings must yield a value. The first entity missing
				// one ends the whole export with a message, before any file is written or any
				// export date is set.
				if (!clientId.HasValue)
				{
					message = tracePrefix + tr._("Es muss eine gültige Mandantennummer angegeben sein!");
					return false;
				}
				var consultantId = ExportHelper.GetValue<int?>(expEntity, DatevGPFormatExportType.CONSULTANT_ID_FIELD);
				if (!consultantId.HasValue)
				{
					message = tracePrefix + tr._("Es muss eine gültige Beraternummer angegeben sein!");
					return false;
				}
				var fybegin = ExportHelper.GetValue<DateTime?>(expEntity, DatevGPFormatExportType.FY_BEGIN_FIELD);
				if (!fybegin.HasValue)
				{
					message = tracePrefix + tr._("Es muss ein gültiges Wirtschaftsjahr angegeben sein!");
					return false;
				}
				var ledgerAccountLength = ExportHelper.GetValue<int?>(expEntity, DatevGPFormatExportType.LEDGER_ACCOUNT_LENGTH);
				if (!ledgerAccountLength.HasValue)
				{
					message = tracePrefix + tr._("Es muss eine gültige Sachkontennummernlänge angegeben sein!");
					return false;
				}

				var gpEntity = new DatevGP();
				// NaturalPerson is set first because it decides the name limit below. A missing
				// type counts as false.
				gpEntity.NaturalPerson = ExportHelper.GetValue<bool?>(expEntity, DatevGPFormatExportType.TYPE_FIELD) ?? false;
				// The account number must convert to int here. Text read above can be present and
				// still yield no value here, for example when it holds letters, and that aborts
				// the export.
				var accountNo = ExportHelper.GetValue<int?>(expEntity, DatevGPFormatExportType.ACCOUNT_NO_FIELD);
				if (!accountNo.HasValue)
				{
					message = tracePrefix + tr._("Es muss eine gültige Kontennummer angegeben sein!");
					return false;
				}
				gpEntity.AccountNo = accountNo.Value;
				// The limit passed to TrimString is 30 characters for a natural person and 50
				// otherwise.
				gpEntity.Name = TrimString(ExportHelper.GetStringValue(expEntity, DatevGPFormatExportType.NAME_FIELD), gpEntity.NaturalPerson ? 30 : 50, TrimMode.TrimEnd);
				gpEntity.ShortName = TrimString(ExportHelper.GetStringValue(expEntity, DatevGPFormatExportType.SHORT_NAME_FIELD), 15, TrimMode.TrimEnd);
				gpEntity.VatCountry = TrimString(ExportHelper.GetStringValue(expEntity, DatevGPFormatExportType.VAT_COUNTRY_FIELD), 2, TrimMode.TrimEnd);
				gpEntity.VatID = ExportHelper.GetStringValue(expEntity, DatevGPFormatExportType.VAT_ID_FIELD);
				if (!String.IsNullOrEmpty(gpEntity.VatID))
				{
					// Non-word characters are removed before the 13-character limit is applied.
					// For example, "DE 123.456.789" becomes "DE123456789", which is 11 characters
					// and passes the limit whole.
					gpEntity.VatID = TrimString(Regex.Replace(gpEntity.VatID, @"[\W]", string.Empty), 13, TrimMode.TrimEnd);
				}
				gpEntity.BankName = TrimString(ExportHelper.GetStringValue(expEntity, DatevGPFormatExportType.BANK_NAME_FIELD), 30, TrimMode.TrimEnd);
				gpEntity.IBAN = ExportHelper.GetStringValue(expEntity, DatevGPFormatExportType.IBAN_FIELD);
				if (!string.IsNullOrEmpty(gpEntity.IBAN))
				{
					// The IBAN gets the same cleanup but no length limit.
					gpEntity.IBAN = Regex.Replace(gpEntity.IBAN, @"[\W]", string.Empty);
				}
				gpEntity.Swift = TrimString(ExportHelper.GetStringValue(expEntity, DatevGPFormatExportType.SWIFT_FIELD), 11, TrimMode.TrimEnd);
				gpEntity.ContactPerson = TrimString(ExportHelper.GetStringValue(expEntity, DatevGPFormatExportType.CONTACT_PERSON_FIELD), 40, TrimMode.TrimEnd);
				gpEntity.NoForeign = TrimString(ExportHelper.GetStringValue(expEntity, DatevGPFormatExportType.NO_FREMD_FIELD), 15, TrimMode.TrimEnd);
				gpEntity.ClientNumber = TrimString(ExportHelper.GetStringValue(expEntity, DatevGPFormatExportType.CLIENT_NUMBER), 15, TrimMode.TrimEnd);
				gpEntity.Street = TrimString(ExportHelper.GetStringValue(expEntity, DatevGPFormatExportType.STREET_FIELD), 36, TrimMode.TrimEnd);
				gpEntity.Postfach = TrimString(ExportHelper.GetStringValue(expEntity, DatevGPFormatExportType.POSTFACH_FIELD), 10, TrimMode.TrimEnd);
				gpEntity.Zip = TrimString(ExportHelper.GetStringValue(expEntity, DatevGPFormatExportType.ZIP_FIELD), 10, TrimMode.TrimEnd);
				gpEntity.City = TrimString(ExportHelper.GetStringValue(expEntity, DatevGPFormatExportType.CITY_FIELD), 30, TrimMode.TrimEnd);
				gpEntity.Country = TrimString(ExportHelper.GetStringValue(expEntity, DatevGPFormatExportType.COUNTRY_FIELD), 2, TrimMode.TrimEnd);
				gpEntity.Phone = TrimString(ExportHelper.GetStringValue(expEntity, DatevGPFormatExportType.PHONE_FIELD), 60, TrimMode.TrimEnd);
				gpEntity.Fax = TrimString(ExportHelper.GetStringValue(expEntity, DatevGPFormatExportType.FAX_FIELD), 60, TrimMode.TrimEnd);
				gpEntity.Mail = TrimString(ExportHelper.GetStringValue(expEntity, DatevGPFormatExportType.MAIL_FIELD), 60, TrimMode.TrimEnd);
				// Only the four settings vary per entity. The remaining header values are fixed,
				// so they never split a group.
				var headerInfo = new DatevProHeaderInformation()
				{
					ClientID = clientId.Value,
					ConsultantID = consultantId.Value,
					FYBegin = fybegin.Value,
					LedgerAccountLength = ledgerAccountLength.Value,
					HeaderVersion = 700,
					Category = 16,
					FormatName = "Stammdatenus",
					FormatVersion = 5
				};

				List<DatevGP> entityTable = null;
				// Reuses the list for an equal header or registers a new one, so each entity lands
				// in exactly one group.
				if (headerTable.ContainsKey(headerInfo)) entityTable = headerTable[headerInfo];
				else
				{
					entityTable = new List<DatevGP>();
					headerTable[headerInfo] = entityTable;
				}

				entityTable.Add(gpEntity);
			}

			// The export date is set before the folder dialog opens. The entities are saved only after
			// a successful export (ExportHelper.RunExport), so a cancel stores no date.
			if (!SetExportedDate(editModel, out message, true))
			{
				return false;
			}

			// Building, the folder choice and writing all happen in DoTheExport. Its result and
			// message become the result of the export.
			return DoTheExport(headerTable, out message);
		}

		private bool DoTheExport(Dictionary<DatevProHeaderInformation, List<DatevGP>> headerTable, out string message)
		{
			// Maps each file name to its text and encoding. All text is built before the folder
			// dialog opens, so a cancel simply discards it.
			Dictionary<string, Tuple<string, Encoding>> fileTable = new Dictionary<string, Tuple<string, Encoding>>();
			// One timestamp is used per run. {0} is the client ID and {1} a three-digit running
			// number, so client 12345 in the third group gives E<timestamp>-12345-003.csv.
			string namePattern = "E" + DateTime.Now.ToString("yyMMdd-HHmmssff") + "-{0}-{1:000}.csv";
			int headerNumber = 0;

			//create all text data
			DatevGPFormat format = new DatevGPFormat();
			// Groups are numbered in ascending order of their key's StartDate.
			foreach (var kvp in headerTable.OrderBy(kvp => kvp.Key.StartDate))
			{
				headerNumber++;
				var fileName = String.Format(namePattern, kvp.Key.ClientID, headerNumber);
				StringBuilder sb = new StringBuilder();
				// The header line ends with a newline and the title line does not. Each value line
				// is preceded by a newline, so the text never has a trailing one.
				sb.AppendLine(format.GetHeaderLine(kvp.Key));
				sb.Append(format.GetTitleLine());
				foreach (var entity in kvp.Value.OrderBy(gp => gp.AccountNo))
				{
					sb.AppendLine();
					sb.Append(format.GetValueLine(entity));
				}
				// Every file is encoded with Windows code page 1250.
				fileTable[fileName] = new Tuple<string, Encoding>(sb.ToString(), Encoding.GetEncoding(1250));
			}

			string exportDir = null;
			// The folder dialog runs through the helper's thread dispatcher, and the lambda stores
			// the chosen folder in exportDir.
			HelperService.ThreadDispatcher.Invoke(() => exportDir = GetDirectory());

			message = null;
			// A cancelled or empty choice returns false with a null message, and no file is
			// written.
			if (String.IsNullOrEmpty(exportDir))
				return false;

			Logging.WriteInfo("Starte Export für andere Schnittstellen {0}, interner Name:{1}", Action.ExportConfig.DisplayName, Action.ExportConfig.InternalName);
			Logging.WriteInfo("Ausgabeordner für Exportdateien ist {0}", exportDir);
			WindowStatus.WaitMessage = tr._("Schreibe Exportdateien...");

			//write text files
			int fileNumber = 0;
			foreach (var item in fileTable)
			{
				var fileSpec = UtilityFunctions.PathFileCombine(exportDir, item.Key);
				// FileMode.Create overwrites any existing file of the same name in the chosen
				// folder.
				using (var outputStream = File.Open(fileSpec, FileMode.Create))
				using (var textWriter = new StreamWriter(outputStream, item.Value.Item2))
				{
					Logging.WriteInfo("Schreibe Textdatei {0}", fileSpec);
					textWriter.Write(item.Value.Item1);
					// Counts the written files for the summary line logged below.
					++fileNumber;
				}
			}

			Logging.WriteInfo("{0} {1} in den Exportordner geschrieben", fileNumber, 1 == fileNumber ? "Datei" : "Dateien");
			Logging.WriteInfo("Export für andere Schnittstellen beendet");

			return true;
		}

		private string GetDirectory()
		{
			using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog())
			{
				// Preselects the folder saved from the last confirmed choice, if there is one.
				string initialOuputFolder = this.GetStringSetting(S_INITIAL_OUTPUT_FOLDER);

				if (!String.IsNullOrEmpty(initialOuputFolder))
				{
					folderBrowserDialog.SelectedPath = initialOuputFolder;
				}

				// Only OK saves the path and returns it. Any other result falls through to null,
				// which DoTheExport treats as a cancel.
				if (folderBrowserDialog.ShowDialog(this.HelperService) == DialogResult.OK)
				{
					if (null != folderBrowserDialog.SelectedPath)
						this.SaveStringSetting(S_INITIAL_OUTPUT_FOLDER, folderBrowserDialog.SelectedPath);
					return folderBrowserDialog.SelectedPath;
				}
			}

			return null;
		}

		#endregion

		/// <summary>
		/// Field name the base class uses for the export date. It matches the last entry in Fields.
		/// </summary>
		protected override string ExportedAtField => DatevGPFormatExportType.EXPORTED_AT_FIELD;
	}
}
