/*
 * Supplies two fixed catalogues of fields, one for mail items and one for documents. Each entry
 * pairs a field key with a label that comes from tr._. Each call builds new OfficeField objects,
 * so callers can sort or change a returned list without affecting later calls. Compare has the
 * shape of a Comparison<OfficeField>, so it can be passed to List.Sort to order entries by label.
 * No state is shared between the methods.
 */
using System;
using System.Collections.Generic;
using MelnoTec.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelnoTec.DMS {
	/// <summary>
	/// A mutable pair of strings with no constructor, so entries are built with object
	/// initializers; a property left unset stays null.
	/// </summary>
	public class OfficeField {
		/// <summary>
		/// Some keys contain dots or a trailing "+"; they are kept as plain strings and nothing in
		/// this class splits or checks them.
		/// </summary>
		public string FieldName { get; set; }

		public string DisplayName { get; set; }

		/// <summary>
		/// Version 0 returns the base mail fields; version 1 or higher adds six date and duration
		/// fields before the final format field, so the list order depends on version.
		/// </summary>
		internal static IEnumerable<OfficeField> GetMailFieldList(int version) {
			// For version 0, or any negative value, the list holds 24 entries; for version 1 or
			// higher it holds 30, in insertion order.
			List<OfficeField> fields = new List<OfficeField>();
			fields.Add(new OfficeField { FieldName = "Nachrichtenbetreff", DisplayName = tr._("Betreff")});
			// The same key and label appear in the document list, so a caller merging both lists
			// gets "Datum" twice.
			fields.Add(new OfficeField { FieldName = "Datum", DisplayName = tr._("Datum") });
			fields.Add(new OfficeField { FieldName = "Naech-Empfaenger", DisplayName = tr._("Empfänger") });
			fields.Add(new OfficeField { FieldName = "Cc", DisplayName = tr._("Kopieempfänger") });
			fields.Add(new OfficeField { FieldName = "Naech-Absender", DisplayName = tr._("Absender") });
			fields.Add(new OfficeField { FieldName = "Senddatum", DisplayName = tr._("E-Mail-Datum") });
			fields.Add(new OfficeField { FieldName = "Naech-TextGesendet", DisplayName = tr._("E-Mail-gesendet-am") });
			fields.Add(new OfficeField { FieldName = "Naech-Uebermittlungsfehler", DisplayName = tr._("E-Mail-gesendet") });
			fields.Add(new OfficeField { FieldName = "IDBetrefffeld", DisplayName = tr._("Vorgangsnummer") });
			// Shares the display name with the entry above, so a list sorted by display name shows
			// "Vorgangsnummer" twice.
			fields.Add(new OfficeField { FieldName = "IDBetrefffeld+", DisplayName = tr._("Vorgangsnummer") });
			fields.Add(new OfficeField { FieldName = "Naech-BetrefffeldIDFound", DisplayName = tr._("Vorgangsnummer-gefunden") });
			fields.Add(new OfficeField { FieldName = "Naech-AllBetrefffelder", DisplayName = tr._("Betreff-ohne-Vorgangsnummer") });
			fields.Add(new OfficeField { FieldName = "Cmpudl-DMSAddinFileDestination", DisplayName = tr._("Zieldatei") });
			fields.Add(new OfficeField { FieldName = "Naech-HatAnhang", DisplayName = tr._("Hat-Anhang") });
			fields.Add(new OfficeField { FieldName = "Naech-Anhang", DisplayName = tr._("Anhang") });
			fields.Add(new OfficeField { FieldName = "Naech-AnhaengeGesamtgroesse", DisplayName = tr._("Anhang-Gesamtgröße-(Bytes)") });
			fields.Add(new OfficeField { FieldName = "Naech-Anhängeanzahl", DisplayName = tr._("Anhang-Anzahl") });
			fields.Add(new OfficeField { FieldName = "Naech-AnhangGroesse", DisplayName = tr._("Anhang-Größe-(Bytes)") });
			fields.Add(new OfficeField { FieldName = "Naech-Anhang1", DisplayName = tr._("Anhang-1") });
			fields.Add(new OfficeField { FieldName = "Naech-Anhang2", DisplayName = tr._("Anhang-2") });
			fields.Add(new OfficeField { FieldName = "Naech-Anhang3", DisplayName = tr._("Anhang-3") });
			fields.Add(new OfficeField { FieldName = "Naech-Anhang4", DisplayName = tr._("Anhang-4") });
			fields.Add(new OfficeField { FieldName = "cmpudl-MsgConversationTopic", DisplayName = tr._("Nachrichten-Konversationsthema") });
			// Fields in this block are offered only when the caller passes version 1 or higher.
			if (version >= 1) {
				fields.Add(new OfficeField { FieldName = "Naech-Empfangsdatum", DisplayName = tr._("Empfangsdatum") });
				fields.Add(new OfficeField { FieldName = "Naech-Rueckldatum", DisplayName = tr._("Rückleitungsdatum") });
				fields.Add(new OfficeField { FieldName = "Naech-Rueckldauer", DisplayName = tr._("Rückleitungsdauer-(Sekunden)") });
				fields.Add(new OfficeField { FieldName = "Naech-DatumReply"	, DisplayName = tr._("Antwortdatum") });
				fields.Add(new OfficeField { FieldName = "Naech-DatumReplyAll", DisplayName = tr._("Antworten-an-alle-Datum") });
				fields.Add(new OfficeField { FieldName = "Naech-DatumForward", DisplayName = tr._("Weiterleitungsdatum") });
			}
			// Added after the conditional block so it is always the final entry: index 23 for
			// version 0 and index 29 for version 1.
			fields.Add(new OfficeField { FieldName = "Cmpudl-DMSAddinBetreffIDFormat", DisplayName = tr._("Vorgangsnummer-Format") });
			return fields;
		}

		/// <summary>
		/// The version argument does not change the result; every version gets the same nine
		/// fields.
		/// </summary>
		internal static IEnumerable<OfficeField> GetDocumentFieldList(int version) {
			// A collection initializer returns a new list on each call.
			return new List<OfficeField> {
				new OfficeField { FieldName = "UM-IstZuletztGeruempftVon", DisplayName = tr._("ZuletztGeruempftVon")},
				new OfficeField { FieldName = "UserMapping-Kuerzel.InterneBearbeitungsnummer.Wert", DisplayName = tr._("InterneBearbeitungsnummer")},
				new OfficeField { FieldName = "Datum", DisplayName = tr._("Datum") },
				new OfficeField { FieldName = "AktuellesSpeicherOrdnerobjekt.Checkout.ZeitstempelDATETIME", DisplayName = tr._("Checkout-Datum") },
				new OfficeField { FieldName = "AktuellesSpeicherOrdnerobjekt.Checkout.UserNickname", DisplayName = tr._("Checkout-Nickname") },
				new OfficeField { FieldName = "AktuellesSpeicherOrdnerobjekt.Version.Nummer", DisplayName = tr._("Versionsnummer") },
				new OfficeField { FieldName = "AktuellesSpeicherOrdnerobjekt.Version.NummerMitKommentar", DisplayName = tr._("Versionsnummer-mit-Kommentar") },
				new OfficeField { FieldName = "AktuellesSpeicherOrdnerobjekt.Version.Kommentar", DisplayName = tr._("Versionskommentar") },
				new OfficeField { FieldName = "AktuellesSpeicherOrdnerobjekt.Version.Timestamp", DisplayName = tr._("Versionszeitstempel") }
			};
		}

		/// <summary>
		/// Orders by DisplayName with null fields sorted last; a field whose DisplayName is null
		/// throws NullReferenceException when it is x.
		/// </summary>
		internal static int Compare(OfficeField x, OfficeField y) {
			// Treating two nulls as equal keeps the comparison consistent, so a sort does not see
			// contradictory results for the same pair.
			if (x == null && y == null)
				return 0;
			if (x == null)
				return 1;
			if (y == null)
				return -1;
			// string.CompareTo uses the current culture, so the order of labels with umlauts can
			// vary with culture settings. If y.DisplayName is null while x's is not, the result is
			// positive and y sorts first. The two "Vorgangsnummer" entries compare as 0, and
			// List.Sort is not stable, so their relative order after sorting is not fixed.
			return x.DisplayName.CompareTo( y.DisplayName );
		}
	}
}
