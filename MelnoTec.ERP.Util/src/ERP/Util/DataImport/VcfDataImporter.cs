/*
 * Reads vCard data from the stream and turns it into a table of strings for the import framework.
 * GetDataInternal rewinds the stream when it can and parses every card with VCardParser. It then
 * flattens each card into one row whose cells follow vcfFields position by position. Both the
 * fields returned there and the Fields property are that same static array. SetStream decides
 * whether the importer reads the caller's stream directly or a memory copy of it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.ERP.Util.DataImport;
using MelnoTec.ERP.Util.vCard;

namespace MelnoTec.ERP.Util.DataImport
{
	public class VcfDataImporter : DataImporterBase
	{
		public VcfDataImporter()
		{
		}

		/// <summary>
		/// Fields are matched by position. Entry N names cell N of every row built in
		/// GetDataInternal, so adding, removing or reordering an entry needs the same change to the
		/// strList.Add sequence. The 36 entries are 6 name and organisation cells, 4 mail, 5 phone,
		/// 4 fax, 3 addresses of 5 cells each, the URL and the birthdate.
		/// </summary>
		private static readonly DataImportField[] vcfFields =
		{
			new DataImportField("DisplayName", Translator._("DisplayName")),
			new DataImportField("Name", Translator._("Name")),
			new DataImportField("First Name", Translator._("First Name")),
			new DataImportField("Title", Translator._("Title")),
			new DataImportField("Organization", Translator._("Organization")),
			new DataImportField("Position", Translator._("Position")),
			new DataImportField("E-mail PRF", Translator._("E-mail PRF")),
			new DataImportField("E-mail WORK", Translator._("E-mail WORK")),
			new DataImportField("E-mail HOME", Translator._("E-mail HOME")),
			new DataImportField("E-mail", Translator._("E-mail")),
			new DataImportField("Phone PREF", Translator._("Phone PREF")),
			new DataImportField("Phone WORK", Translator._("Phone WORK")),
			new DataImportField("Phone CELL", Translator._("Phone CELL")),
			new DataImportField("Phone HOME", Translator._("Phone HOME")),
			new DataImportField("Phone", Translator._("Phone")),
			new DataImportField("Fax PREF", Translator._("Fax PREF")),
			new DataImportField("Fax WORK", Translator._("Fax WORK")),
			new DataImportField("Fax HOME", Translator._("Fax HOME")),
			new DataImportField("Fax", Translator._("Fax")),
			new DataImportField("Street PREF", Translator._("Street PREF")),
			new DataImportField("PostalCode PREF", Translator._("PostalCode PREF")),
			new DataImportField("City PREF", Translator._("City PREF")),
			new DataImportField("Region PREF", Translator._("Region PREF")),
			new DataImportField("Country PREF", Translator._("Country PREF")),
			new DataImportField("Street WORK", Translator._("Street WORK")),
			new DataImportField("PostalCode WORK", Translator._("PostalCode WORK")),
			new DataImportField("City WORK", Translator._("City WORK")),
			new DataImportField("Region WORK", Translator._("Region WORK")),
			new DataImportField("Country WORK", Translator._("Country WORK")),
			new DataImportField("Street HOME", Translator._("Street HOME")),
			new DataImportField("PostalCode HOME", Translator._("PostalCode HOME")),
			new DataImportField("City HOME", Translator._("City HOME")),
			new DataImportField("Region HOME", Translator._("Region HOME")),
			new DataImportField("Country HOME", Translator._("Country HOME")),
			new DataImportField("URL", Translator._("URL")),
			new DataImportField("Birthdate", Translator._("Birthdate"))
		};

		/// <summary>
		/// When copying, the source is read from its current position and is not rewound. The copy
		/// is left positioned at its end, but GetDataInternal seeks back to the start.
		/// </summary>
		public override void SetStream(Stream str, bool copyStream = false)
		{
			if (copyStream)
			{
				Stream = new MemoryStream();
				str.CopyTo(Stream);
			}
			else
			{
				// Without copying, the importer shares the caller's stream and its position, and
				// GetDataInternal may seek it back to the start.
				Stream = str;
			}
		}
		public override string Extension
		{
			get
			{
				return ".vcf";
			}
		}

		public override string FileFilter
		{
			get
			{
				// The text before the bar is the translated description and the part after it is
				// the file pattern, as in file dialog filters.
				return Translator._("tr.str.libraryType.vcf") + "|*.vcf";
			}
		}


		protected override void GetDataInternal(int? maxCount, out string[][] data, out DataImportField[] fields)
		{
			// Non-seekable streams are parsed from their current position.
			if (Stream.CanSeek)
			{
				Stream.Seek(0, SeekOrigin.Begin);
			}
			// Every card yields exactly one row, so the number of rows equals the number of parsed
			// cards.
			List<VCard> cards = VCardParser.Parse(Stream);
			List<string[]> dataList = new List<string[]>();
			foreach (VCard card in cards)
			{
				List<string> strList = new List<string>();
				strList.Add(card.DisplayName);
				// Surname fills the "Name" column and Forename fills "First Name".
				strList.Add(card.Surname);
				strList.Add(card.Forename);
				strList.Add(card.Title);
				strList.Add(card.Organisation);
				strList.Add(card.Position);
				// The preferred mail address is used. If none is preferred and there is only one,
				// that one is used. With several and none preferred, the column stays empty.
				MailAdress preferredMail = card.Mails.FirstOrDefault(s => s.IsPreferred);
				if (preferredMail == null && card.Mails.Count == 1)
				{
					preferredMail = card.Mails.FirstOrDefault();
				}
				strList.Add(preferredMail?.Adress);
				// The WORK and HOME columns may repeat the preferred address, because only the
				// generic column excludes it.
				strList.Add(card.Mails.FirstOrDefault(s => s.Type == VSCType.WORK)?.Adress);
				strList.Add(card.Mails.FirstOrDefault(s => s.Type == VSCType.HOME)?.Adress);
				// The generic column skips the address already used as preferred, so the same
				// address does not appear twice.
				strList.Add(card.Mails.FirstOrDefault(s => s.Type == VSCType.OTHER && s != preferredMail)?.Adress);
				// Faxes are left out here. The single-entry fallback needs the only telephone
				// entry to be a non-fax. Example: a card whose one entry is a fax gets no
				// preferred phone, and that fax instead falls back as the preferred fax.
				PhoneNumber preferredPhone = card.Telephone.FirstOrDefault(s => !s.IsFax && s.IsPreferred);
				if (preferredPhone == null && card.Telephone.Count == 1)
				{
					preferredPhone = card.Telephone.FirstOrDefault(s => !s.IsFax);
				}
				strList.Add(preferredPhone?.Number);
				strList.Add(card.Telephone.FirstOrDefault(s => !s.IsFax && s.Type == VSCType.WORK)?.Number);
				strList.Add(card.Telephone.FirstOrDefault(s => !s.IsFax && s.Type == VSCType.CELL)?.Number);
				strList.Add(card.Telephone.FirstOrDefault(s => !s.IsFax && s.Type == VSCType.HOME)?.Number);
				strList.Add(card.Telephone.FirstOrDefault(s => !s.IsFax && s.Type == VSCType.OTHER && s != preferredPhone)?.Number);
				PhoneNumber preferredFax = card.Telephone.FirstOrDefault(s => s.IsFax && s.IsPreferred);
				// Count includes phone numbers as well as faxes, so a card with one phone and one
				// fax gets no fallback for either.
				if (preferredFax == null && card.Telephone.Count == 1)
				{
					preferredFax = card.Telephone.FirstOrDefault(s => s.IsFax);
				}
				strList.Add(preferredFax?.Number);
				strList.Add(card.Telephone.FirstOrDefault(s => s.IsFax && s.Type == VSCType.WORK)?.Number);
				strList.Add(card.Telephone.FirstOrDefault(s => s.IsFax && s.Type == VSCType.HOME)?.Number);
				strList.Add(card.Telephone.FirstOrDefault(s => s.IsFax && s.Type == VSCType.OTHER && s != preferredFax)?.Number);
				// Preferred addresses use the same rule as mail: the preferred one first,
				// otherwise the only one. Each of the three address blocks writes five cells in
				// the order Street, PostalCode, City, Region, Country.
				Adress address = card.Adresses.FirstOrDefault(s => s.IsPreferred);
				if (address == null && card.Adresses.Count == 1)
				{
					address = card.Adresses.FirstOrDefault();
				}
				strList.Add(address?.Street);
				strList.Add(address?.PostalCode);
				strList.Add(address?.City);
				strList.Add(address?.Region);
				strList.Add(address?.Country);
				// The variable is reused. A WORK address that is also the preferred one therefore
				// appears in both blocks.
				address = card.Adresses.FirstOrDefault(s => s.Type == VSCType.WORK);
				strList.Add(address?.Street);
				strList.Add(address?.PostalCode);
				strList.Add(address?.City);
				strList.Add(address?.Region);
				strList.Add(address?.Country);
				address = card.Adresses.FirstOrDefault(s => s.Type == VSCType.HOME);
				strList.Add(address?.Street);
				strList.Add(address?.PostalCode);
				strList.Add(address?.City);
				strList.Add(address?.Region);
				strList.Add(address?.Country);
				strList.Add(card.Url);
				// A short date in the current culture.
				strList.Add(card.Birthday?.ToString("d"));
				// Every row has exactly as many cells as vcfFields, in the same order, with nulls
				// turned into empty strings.
				dataList.Add(strList.Select(s => s ?? string.Empty).ToArray());
			}
			data = dataList.ToArray();
			// The caller receives the shared static array itself, the same instance that Fields
			// returns.
			fields = vcfFields;
		}

		public override DataImportField[] Fields
		{
			get
			{
				return vcfFields;
			}
		}
	}
}
