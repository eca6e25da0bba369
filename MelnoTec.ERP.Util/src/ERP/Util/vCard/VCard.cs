/*
 * Builds a contact card in memory and writes it out as vCard 3.0 text. Callers set the scalar
 * properties and add phone numbers, mail addresses and postal addresses to the exposed lists, then
 * call ToVcf. ToVcf escapes each value, lets AppendLine drop empty lines, and lets Types build the
 * TYPE parameter for each list entry.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace MelnoTec.ERP.Util.vCard {
	public class VCard {
		/// <summary>
		/// A null string means the value is absent: Escape turns it into an empty string, and
		/// AppendLine then writes no line for it.
		/// </summary>
		private string	displayName,
						surname,
						forename,
						title,
						organisation,
						position,
						note,
						url;
		/// <summary>
		/// Null means no birthday is known, distinct from any real date.
		/// </summary>
		private DateTime? birthday;

		/// <summary>
		/// The lists are created once and exposed without setters, so callers add to them in place
		/// and they are never null.
		/// </summary>
		private readonly List<PhoneNumber>	telephone = new List<PhoneNumber>();
		private readonly List<MailAdress>	mails = new List<MailAdress>();
		private readonly List<Adress>		adresses = new List<Adress>();

		public VCard() {}

		public string DisplayName {
			get { return displayName; }
			set { displayName=value; }
		}
		public string Surname {
			get { return surname; }
			set { surname=value; }
		}
		public string Forename {
			get { return forename; }
			set { forename=value; }
		}
		public string Title {
			get { return title; }
			set { title=value; }
		}
		public string Organisation {
			get { return organisation; }
			set { organisation=value; }
		}
		public string Position {
			get { return position; }
			set { position=value; }
		}
		public string Note {
			get { return note; }
			set { note=value; }
		}
		public string Url {
			get { return url; }
			set { url=value; }
		}
		public DateTime? Birthday {
			get { return birthday; }
			set { birthday=value; }
		}
		/// <summary>
		/// Returns the live list; changes through it alter this card.
		/// </summary>
		public List<PhoneNumber> Telephone {
			get { return telephone; }
		}
		public List<MailAdress> Mails {
			get { return mails; }
		}
		public List<Adress> Adresses {
			get { return adresses; }
		}

		/// <summary>
		/// The card as vCard 3.0 text, as VCardParser reads it back.
		/// </summary>
		public string ToVcf() {
			StringBuilder vcf = new StringBuilder();
			vcf.Append("BEGIN:VCARD\r\nVERSION:3.0\r\n");
			// N and FN are written even when empty. Title goes in the fourth component, the
			// honorific prefix, so surname "Smith", forename "Ann" and title "Dr." give
			// "N:Smith;Ann;;Dr.;".
			vcf.Append("N:").Append(Escape(surname)).Append(';').Append(Escape(forename)).Append(";;").Append(Escape(title)).Append(";\r\n");
			vcf.Append("FN:").Append(Escape(displayName)).Append("\r\n");
			AppendLine(vcf, "ORG", null, Escape(organisation));
			AppendLine(vcf, "TITLE", null, Escape(position));
			AppendLine(vcf, "NOTE", null, Escape(note));
			AppendLine(vcf, "URL", null, Escape(url));
			// A null birthday passes null here, so no BDAY line is written.
			AppendLine(vcf, "BDAY", null, birthday?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
			foreach (MailAdress mail in mails) {
				// INTERNET always comes first among the types of an EMAIL line.
				AppendLine(vcf, "EMAIL", Types(mail.Type, false, mail.IsPreferred, "INTERNET"), Escape(mail.Adress));
			}
			foreach (PhoneNumber phone in telephone) {
				AppendLine(vcf, "TEL", Types(phone.Type, phone.IsFax, phone.IsPreferred, null), Escape(phone.Number));
			}
			foreach (Adress adr in adresses) {
				// Each of the seven components is escaped before the join, so a semicolon inside a
				// value cannot be read as a separator.
				string value = string.Join(";", new[] { adr.PostOfficeBox, adr.ExtendedAdress, adr.Street, adr.City, adr.Region, adr.PostalCode, adr.Country }.Select(Escape));
				AppendLine(vcf, "ADR", Types(adr.Type, false, adr.IsPreferred, null), value);
			}
			vcf.Append("END:VCARD\r\n");
			return vcf.ToString();
		}

		private static void AppendLine(StringBuilder vcf, string name, string types, string value) {
			// An address with every part empty joins to ";;;;;;", which trims to nothing and is
			// skipped. An escaped "\;" keeps its backslash, so it is not trimmed away.
			if (!string.IsNullOrEmpty(value) && value.Trim(';').Length > 0) {
				vcf.Append(name);
				if (!string.IsNullOrEmpty(types)) {
					vcf.Append(";TYPE=").Append(types);
				}
				vcf.Append(':').Append(value).Append("\r\n");
			}
		}

		/// <summary>
		/// A work fax marked preferred gives "WORK,FAX,PREF". Other type values add nothing, and an
		/// empty list joins to an empty string, so no TYPE parameter is written.
		/// </summary>
		private static string Types(VSCType type, bool fax, bool preferred, string first) {
			List<string> types = new List<string>();
			if (first != null) {
				types.Add(first);
			}
			// Named here: ToString of a value with two names (CELL, Mobile) may give either.
			switch (type) {
				case VSCType.WORK:
					types.Add("WORK");
					break;
				case VSCType.HOME:
					types.Add("HOME");
					break;
				case VSCType.CELL:
					types.Add("CELL");
					break;
			}
			if (fax) {
				types.Add("FAX");
			}
			if (preferred) {
				types.Add("PREF");
			}
			return string.Join(",", types);
		}

		private static string Escape(string text) {
			// Backslashes are replaced first so the added escapes are not doubled. CRLF is
			// replaced before a lone LF so it becomes a single "\n".
			return (text ?? string.Empty).Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\n", "\\n");
		}
	}
}
