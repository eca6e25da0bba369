using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace MelnoTec.ERP.Util.vCard {
	/// <summary>
	/// Reads the cards of a vCard file (versions 2.1, 3.0 and 4.0): name, organisation, e-mail
	/// addresses, telephone and fax numbers, postal addresses, web address and birthday. Other
	/// properties are skipped. The stream is read from its current position and left open.
	/// </summary>
	public static class VCardParser {
		public static List<VCard> Parse(Stream stream) {
			List<VCard> cards = new List<VCard>();
			VCard card = null;
			// A BOM overrides UTF-8; leaveOpen keeps the caller's stream open after the reader is
			// disposed.
			using (StreamReader reader = new StreamReader(stream, Encoding.UTF8, true, 4096, true)) {
				foreach (string line in ReadLines(reader)) {
					// The first colon outside quotes ends the name, as quoted parameter values may
					// hold colons; lines without one are skipped.
					int colon = IndexOfUnquoted(line, ':');
					if (colon < 0) {
						continue;
					}
					List<string> nameAndParams = SplitUnquoted(line.Substring(0, colon), ';');
					// A group prefix ("item1.EMAIL") does not change the meaning of the property.
					string name = nameAndParams[0].Substring(nameAndParams[0].LastIndexOf('.') + 1).Trim().ToUpperInvariant();
					string value = line.Substring(colon + 1);

					// A second BEGIN drops the unfinished card; a card without END is never
					// returned.
					if (name == "BEGIN" && value.Trim().Equals("VCARD", StringComparison.OrdinalIgnoreCase)) {
						card = new VCard();
						continue;
					}
					// Lines outside a card are ignored.
					if (card == null) {
						continue;
					}
					if (name == "END" && value.Trim().Equals("VCARD", StringComparison.OrdinalIgnoreCase)) {
						cards.Add(card);
						card = null;
						continue;
					}

					HashSet<string> types = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
					bool preferred = false;
					string encoding = null;
					string charset = null;
					foreach (string param in nameAndParams.Skip(1)) {
						int eq = param.IndexOf('=');
						// A parameter without '=' is a 2.1 bare type.
						string key = eq < 0 ? "TYPE" : param.Substring(0, eq).Trim().ToUpperInvariant();
						string paramValue = (eq < 0 ? param : param.Substring(eq + 1)).Trim().Trim('"');
						switch (key) {
							case "TYPE":
								// Version 2.1 names the types bare ("TEL;WORK;FAX"), later versions as
								// a list ("TYPE=work,voice").
								foreach (string type in paramValue.Split(',')) {
									types.Add(type.Trim().Trim('"'));
								}
								break;
							case "PREF":
								preferred = true;
								break;
							case "ENCODING":
								encoding = paramValue.ToUpperInvariant();
								break;
							case "CHARSET":
								charset = paramValue;
								break;
						}
					}
					// 3.0 marks preference as TYPE=pref; any PREF parameter value counts, even
					// PREF=100.
					preferred |= types.Contains("PREF");
					if (types.Contains("QUOTED-PRINTABLE")) {
						encoding = "QUOTED-PRINTABLE";
					}
					if (encoding == "B" || encoding == "BASE64") {
						// Photos, sounds and keys.
						continue;
					}
					if (encoding == "QUOTED-PRINTABLE") {
						value = DecodeQuotedPrintable(value, charset);
					}
					// Quotes are not honoured in values; escaped semicolons stay in their part, so
					// Doe\;Jr;John gives Doe;Jr and John.
					string[] parts = SplitUnquoted(value, ';', false).Select(Unescape).ToArray();
					string text = Unescape(value);

					switch (name) {
						case "FN":
							card.DisplayName = Nullify(text);
							break;
						case "N":
							// family name; given name; additional names; honorific prefixes; suffixes
							card.Surname = Part(parts, 0);
							card.Forename = Part(parts, 1);
							card.Title = Part(parts, 3);
							break;
						case "ORG":
							// organisation name; units
							card.Organisation = Part(parts, 0);
							break;
						case "TITLE":
							card.Position = Nullify(text);
							break;
						case "NOTE":
							card.Note = Nullify(text);
							break;
						case "URL":
							// The first URL wins; FN, N, TITLE, NOTE and BDAY keep the last one,
							// and an unparseable BDAY clears it.
							if (card.Url == null) {
								card.Url = Nullify(text);
							}
							break;
						case "BDAY":
							card.Birthday = ParseDate(text);
							break;
						case "EMAIL":
							if (Nullify(text) != null) {
								card.Mails.Add(new MailAdress { Adress = StripScheme(text, "mailto:"), Type = GetType(types, false), IsPreferred = preferred });
							}
							break;
						case "TEL":
							if (Nullify(text) != null) {
								// A work fax keeps type WORK and sets IsFax.
								card.Telephone.Add(new PhoneNumber { Number = StripScheme(text, "tel:"), Type = GetType(types, true), IsPreferred = preferred, IsFax = types.Contains("FAX") });
							}
							break;
						case "ADR":
							// post office box; extended address; street; locality; region; postal code; country
							card.Adresses.Add(new Adress {
								PostOfficeBox = Part(parts, 0),
								ExtendedAdress = Part(parts, 1),
								Street = Part(parts, 2),
								City = Part(parts, 3),
								Region = Part(parts, 4),
								PostalCode = Part(parts, 5),
								Country = Part(parts, 6),
								Type = GetType(types, false),
								IsPreferred = preferred
							});
							break;
					}
				}
			}
			return cards;
		}

		/// <summary>
		/// Joins folded lines (a line starting with a space or tab continues the one before) and the
		/// soft line breaks of quoted-printable values (a line ending with '=').
		/// </summary>
		private static IEnumerable<string> ReadLines(TextReader reader) {
			StringBuilder current = null;
			string line;
			while ((line = reader.ReadLine()) != null) {
				if (current != null && line.Length > 0 && (line[0] == ' ' || line[0] == '\t')) {
					current.Append(line, 1, line.Length - 1);
					continue;
				}
				// The '=' of a soft break is dropped before the next line is joined.
				if (current != null && IsSoftBreak(current)) {
					current.Length--;
					current.Append(line);
					continue;
				}
				if (current != null) {
					yield return current.ToString();
				}
				current = new StringBuilder(line);
			}
			if (current != null) {
				yield return current.ToString();
			}
		}

		private static bool IsSoftBreak(StringBuilder line) {
			if (line.Length == 0 || line[line.Length - 1] != '=') {
				return false;
			}
			// Only a QUOTED-PRINTABLE property is soft-broken, so a value ending in '=', such as
			// base64 padding, is not joined.
			string text = line.ToString();
			int colon = IndexOfUnquoted(text, ':');
			return colon > 0 && text.Substring(0, colon).IndexOf("QUOTED-PRINTABLE", StringComparison.OrdinalIgnoreCase) >= 0;
		}

		private static int IndexOfUnquoted(string text, char separator) {
			bool quoted = false;
			for (int i = 0; i < text.Length; i++) {
				if (text[i] == '"') {
					quoted = !quoted;
				}
				else if (text[i] == separator && !quoted) {
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Splits at each separator that is neither quoted nor escaped with a backslash; the escapes
		/// stay in the parts.
		/// </summary>
		private static List<string> SplitUnquoted(string text, char separator, bool honourQuotes = true) {
			List<string> parts = new List<string>();
			StringBuilder part = new StringBuilder();
			bool quoted = false;
			for (int i = 0; i < text.Length; i++) {
				char c = text[i];
				// An escaped character is copied with its backslash, so an escaped separator never
				// splits.
				if (c == '\\' && i + 1 < text.Length) {
					part.Append(c).Append(text[++i]);
				}
				else if (c == '"' && honourQuotes) {
					quoted = !quoted;
					part.Append(c);
				}
				else if (c == separator && !quoted) {
					parts.Add(part.ToString());
					part.Clear();
				}
				else {
					part.Append(c);
				}
			}
			// Empty text still gives one empty part, so nameAndParams[0] always exists.
			parts.Add(part.ToString());
			return parts;
		}

		private static string Unescape(string text) {
			StringBuilder result = new StringBuilder(text.Length);
			for (int i = 0; i < text.Length; i++) {
				if (text[i] == '\\' && i + 1 < text.Length) {
					char next = text[++i];
					// Backslash-n or N gives a line break; other escapes give the character
					// itself.
					result.Append(next == 'n' || next == 'N' ? '\n' : next);
				}
				else {
					result.Append(text[i]);
				}
			}
			return result.ToString();
		}

		private static string DecodeQuotedPrintable(string text, string charset) {
			Encoding encoding = Encoding.UTF8;
			if (!string.IsNullOrEmpty(charset)) {
				try {
					// An unknown charset raises ArgumentException and leaves UTF-8.
					encoding = Encoding.GetEncoding(charset);
				}
				catch (ArgumentException) {
				}
			}
			List<byte> bytes = new List<byte>();
			for (int i = 0; i < text.Length; i++) {
				int code;
				if (text[i] == '=' && i + 2 < text.Length && int.TryParse(text.Substring(i + 1, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code)) {
					bytes.Add((byte)code);
					i += 2;
				}
				else {
					// Plain characters use the same charset so their bytes join the decoded ones;
					// =C3=A9 in UTF-8 gives é.
					bytes.AddRange(encoding.GetBytes(text[i].ToString()));
				}
			}
			return encoding.GetString(bytes.ToArray());
		}

		/// <summary>
		/// A date with a year (2.1 and 3.0: 1970-01-31 or 19700131, possibly with a time); a date
		/// without a year (4.0: --0131) or text gives null.
		/// </summary>
		private static DateTime? ParseDate(string text) {
			string date = text.Trim();
			int time = date.IndexOf('T');
			if (time >= 0) {
				date = date.Substring(0, time);
			}
			DateTime result;
			if (DateTime.TryParseExact(date, new[] { "yyyy-MM-dd", "yyyyMMdd" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out result)) {
				return result;
			}
			return null;
		}

		private static VSCType GetType(HashSet<string> types, bool withCell) {
			// CELL, then WORK, then HOME: TYPE=work,cell gives CELL for a TEL, WORK for an EMAIL.
			if (withCell && types.Contains("CELL")) {
				return VSCType.CELL;
			}
			if (types.Contains("WORK")) {
				return VSCType.WORK;
			}
			if (types.Contains("HOME")) {
				return VSCType.HOME;
			}
			return VSCType.OTHER;
		}

		private static string StripScheme(string text, string scheme) {
			string value = text.Trim();
			return value.StartsWith(scheme, StringComparison.OrdinalIgnoreCase) ? value.Substring(scheme.Length) : value;
		}

		private static string Part(string[] parts, int index) {
			// Missing or blank fields give null.
			return index < parts.Length ? Nullify(parts[index]) : null;
		}

		private static string Nullify(string text) {
			return string.IsNullOrWhiteSpace(text) ? null : text.Trim();
		}
	}
}
