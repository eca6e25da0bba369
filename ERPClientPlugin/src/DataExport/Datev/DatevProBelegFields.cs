/*
 * Defines the column layout of ledger-entry lines for a semicolon-separated export. The class
 * plugs a long, fixed-order list of field definitions into the shared DatevProCommon machinery.
 * GetTitleLine uses that list to produce the column-title row, and GetValueLine uses it to turn
 * each ledger object into one data row. Most columns read a property of a DatevProLedger through a
 * lambda. Entries built with DummyFieldDefinition take no extractor and only hold their column
 * position. The IsLedgerExport override also changes how the inherited header line is filled.
 */
using System.Collections.Generic;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.Datev
{
	/// <summary>
	/// Concrete field set for ledger rows. It supplies ValueFields and returns true for
	/// IsLedgerExport, so the base header line fills Datum von, Datum bis and Bezeichnung instead
	/// of leaving them empty.
	/// </summary>
	class DatevProBelegFields : DatevProCommon
	{
		public DatevProBelegFields()
		{

		}

		/// <summary>
		/// List position is column position: GetTitleLine writes each entry's Header and
		/// GetValueLine writes each entry's value in exactly this order, joined by ';'. Inserting,
		/// removing or reordering an entry shifts every later column in both the title and the data
		/// rows. Columns with no data still need their DummyFieldDefinition placeholder so that
		/// later columns keep their place.
		/// </summary>
		public override List<FieldDefinitionBase> ValueFields
		{
			// Each read of the property builds a fresh list. GetTitleLine and GetValueLine read
			// ValueFields again in every loop check and index, so they receive many separate but
			// identical lists. This only works because the entries carry no state beyond their
			// constructor arguments.
			get
			{
				// Every extractor casts with "as DatevProLedger" and "?.", so a null row object or
				// one of another type gives null for every mapped column. Festschreibung is the
				// exception and is always false. The amount column takes AbsAmount, with the sign
				// carried separately in Soll/Haben-Kennzeichen. Belegdatum, KOST-Datum and
				// Leistungsdatum use the DDMM format, while the header dates use YYYYMMDD.
				// Beleglink calls GetDocumentLink once for each row written.
				return new List<FieldDefinitionBase>
				{
					new DecimalFieldDefinition("Umsatz (ohne Soll/Haben-Kz)",obj => (obj as DatevProLedger)?.AbsAmount,new decimal(9999999999),false),
					new TextFieldDefinition("Soll/Haben-Kennzeichen", obj => (obj as DatevProLedger)?.AmountIdentifier,1,false),
					new TextFieldDefinition("Wkz Umsatz",obj => (obj as DatevProLedger)?.CurrenyCode,3,false),
					new DummyFieldDefinition("Kurs",false),
					new DummyFieldDefinition("Basis-Umsatz",false),
					new DummyFieldDefinition("WKZ Basis-Umsatz",true),
					new NumberFieldDefinition("Konto",obj => (obj as DatevProLedger)?.ExportAccountNo,999999999,true),
					new NumberFieldDefinition("Gegenkonto (ohne BU-Schlüssel)",obj => (obj as DatevProLedger)?.ExportCounterAccountNo,999999999,true),
					new TextFieldDefinition("BU-Schlüssel",obj => (obj as DatevProLedger)?.BuCode,4,true),
					new DateFieldDefinition("Belegdatum",objd => (objd as DatevProLedger)?.Date,DateFieldDefinition.DateFormat.DDMM,false),
					new TextFieldDefinition("Belegfeld 1",obj => (obj as DatevProLedger)?.InvoiceId,int.MaxValue,true),
					new TextFieldDefinition("Belegfeld 2",obj => (obj as DatevProLedger)?.InvoiceId2,12,true),
					new DecimalFieldDefinition("Skonto",objx => (objx as DatevProLedger)?.DiscountAmount,new decimal(99999999),true),
					new TextFieldDefinition("Buchungstext",obj => (obj as DatevProLedger)?.BookingText,60,true),
					new DummyFieldDefinition("Postensperre",false),
					new DummyFieldDefinition("Diverse Adressnr.",false),
					new DummyFieldDefinition("Geschäftspartner Bank",false),
					new DummyFieldDefinition("Sachverhalt",false),
					new DummyFieldDefinition("Zinssperre",false),
					new TextFieldDefinition("Beleglink",objx => (objx as DatevProLedger)?.GetDocumentLink(),int.MaxValue,true),
					new DummyFieldDefinition("Beleginfo - Art 1",true),
					new DummyFieldDefinition("Beleginfo – Inhalt 1",true),
					new DummyFieldDefinition("Beleginfo - Art 2",true),
					new DummyFieldDefinition("Beleginfo – Inhalt 2",true),
					new DummyFieldDefinition("Beleginfo - Art 3",true),
					new DummyFieldDefinition("Beleginfo – Inhalt 3",true),
					new DummyFieldDefinition("Beleginfo - Art 4",true),
					new DummyFieldDefinition("Beleginfo – Inhalt 4",true),
					new DummyFieldDefinition("Beleginfo - Art 5",true),
					new DummyFieldDefinition("Beleginfo – Inhalt 5",true),
					new DummyFieldDefinition("Beleginfo - Art 6",true),
					new DummyFieldDefinition("Beleginfo – Inhalt 6",true),
					new DummyFieldDefinition("Beleginfo - Art 7",true),
					new DummyFieldDefinition("Beleginfo – Inhalt 7",true),
					new DummyFieldDefinition("Beleginfo - Art 8",true),
					new DummyFieldDefinition("Beleginfo – Inhalt 8",true),
					new TextFieldDefinition("KOST1 - Kostenstelle",objx => (objx as DatevProLedger)?.Kost1,36,true),
					new TextFieldDefinition("KOST2 - Kostenstelle",objx => (objx as DatevProLedger)?.Kost2,36,true),
					new DecimalFieldDefinition("Kost-Menge",objx => (objx as DatevProLedger)?.KostAmount,new decimal(999999999999),true),
					new TextFieldDefinition("EU-Land u. UStID (Bestimmung)",objx => (objx as DatevProLedger)?.EUState_VatId,15,true),
					new DummyFieldDefinition("EU-Steuersatz (Bestimmung)",false),
					new DummyFieldDefinition("Abw. Versteuerungsart",true),
					new DummyFieldDefinition("Sachverhalt L+L",false),
					new DummyFieldDefinition("Funktionsergänzung L+L",false),
					new DummyFieldDefinition("BU 49 Hauptfunktionstyp",false),
					new DummyFieldDefinition("BU 49 Hauptfunktionsnummer",false),
					new DummyFieldDefinition("BU 49 Funktionsergänzung",false),
					new DummyFieldDefinition("Zusatzinformation - Art 1",true),
					new DummyFieldDefinition("Zusatzinformation- Inhalt 1",true),
					new DummyFieldDefinition("Zusatzinformation - Art 2",true),
					new DummyFieldDefinition("Zusatzinformation- Inhalt 2",true),
					new DummyFieldDefinition("Zusatzinformation - Art 3",true),
					new DummyFieldDefinition("Zusatzinformation- Inhalt 3",true),
					new DummyFieldDefinition("Zusatzinformation - Art 4",true),
					new DummyFieldDefinition("Zusatzinformation- Inhalt 4",true),
					new DummyFieldDefinition("Zusatzinformation - Art 5",true),
					new DummyFieldDefinition("Zusatzinformation- Inhalt 5",true),
					new DummyFieldDefinition("Zusatzinformation - Art 6",true),
					new DummyFieldDefinition("Zusatzinformation- Inhalt 6",true),
					new DummyFieldDefinition("Zusatzinformation - Art 7",true),
					new DummyFieldDefinition("Zusatzinformation- Inhalt 7",true),
					new DummyFieldDefinition("Zusatzinformation - Art 8",true),
					new DummyFieldDefinition("Zusatzinformation- Inhalt 8",true),
					new DummyFieldDefinition("Zusatzinformation - Art 9",true),
					new DummyFieldDefinition("Zusatzinformation- Inhalt 9",true),
					new DummyFieldDefinition("Zusatzinformation - Art 10",true),
					new DummyFieldDefinition("Zusatzinformation- Inhalt 10",true),
					new DummyFieldDefinition("Zusatzinformation - Art 11",true),
					new DummyFieldDefinition("Zusatzinformation- Inhalt 11",true),
					new DummyFieldDefinition("Zusatzinformation - Art 12",true),
					new DummyFieldDefinition("Zusatzinformation- Inhalt 12",true),
					new DummyFieldDefinition("Zusatzinformation - Art 13",true),
					new DummyFieldDefinition("Zusatzinformation- Inhalt 13",true),
					new DummyFieldDefinition("Zusatzinformation - Art 14",true),
					new DummyFieldDefinition("Zusatzinformation- Inhalt 14",true),
					new DummyFieldDefinition("Zusatzinformation - Art 15",true),
					new DummyFieldDefinition("Zusatzinformation- Inhalt 15",true),
					new DummyFieldDefinition("Zusatzinformation - Art 16",true),
					new DummyFieldDefinition("Zusatzinformation- Inhalt 16",true),
					new DummyFieldDefinition("Zusatzinformation - Art 17",true),
					new DummyFieldDefinition("Zusatzinformation- Inhalt 17",true),
					new DummyFieldDefinition("Zusatzinformation - Art 18",true),
					new DummyFieldDefinition("Zusatzinformation- Inhalt 18",true),
					new DummyFieldDefinition("Zusatzinformation - Art 19",true),
					new DummyFieldDefinition("Zusatzinformation- Inhalt 19",true),
					new DummyFieldDefinition("Zusatzinformation - Art 20",true),
					new DummyFieldDefinition("Zusatzinformation- Inhalt 20",true),
					new DummyFieldDefinition("Stück",false),
					new DummyFieldDefinition("Gewicht",false),
					new DummyFieldDefinition("Zahlweise",false),
					new DummyFieldDefinition("Forderungsart",true),
					new NumberFieldDefinition("Veranlagungsjahr",objx => (objx as DatevProLedger)?.AssesmentYear,9999,true),
					new DummyFieldDefinition("Zugeordnete Fälligkeit",false),
					new DummyFieldDefinition("Skontotype",false),
					new DummyFieldDefinition("Auftragsnummer",true),
					new DummyFieldDefinition("Buchungstyp",true),
					new DummyFieldDefinition("Ust-Schlüssel (Anzahlungen)",false),
					new DummyFieldDefinition("EU-Mitgliedstaat (Anzahlungen)",true),
					new DummyFieldDefinition("Sachverhalt L+L (Anzahlungen),",false),
					new DummyFieldDefinition("EU-Steuersatz (Anzahlungen)",false),
					new DummyFieldDefinition("Erlöskonto (Anzahlungen)",false),
					new DummyFieldDefinition("Herkunft-Kz",true),
					new DummyFieldDefinition("Buchungs GUID",true),
					new DateFieldDefinition("KOST-Datum",objb => (objb as DatevProLedger)?.KostDate, DateFieldDefinition.DateFormat.DDMM,true),
					new DummyFieldDefinition("SEPA-Mandatsreferenz",true),
					new DummyFieldDefinition("Skontosperre",false),
					new DummyFieldDefinition("Gesellschaftername",true),
					new DummyFieldDefinition("Beteiligtennummer",false),
					new DummyFieldDefinition("Identifikationsnummer",true),
					new DummyFieldDefinition("Zeichnernummer",true),
					new DummyFieldDefinition("Postensperre bis",false),
					new DummyFieldDefinition("Bezeichnung SoBil-Sachverhalt",true),
					new DummyFieldDefinition("Kennz. SoBil-Buchung",true),
					new BoolFieldDefinition("Festschreibung",obj => false,true),
					new DateFieldDefinition("Leistungsdatum",obj => (obj as DatevProLedger)?.PerformanceDate,DateFieldDefinition.DateFormat.DDMM,true),
					new DummyFieldDefinition("Datum Zuord. Steuerperiode",false),
					new DummyFieldDefinition("Fälligkeit",false),
					new DummyFieldDefinition("Generalumkehr",false),
					new DummyFieldDefinition("Steuersatz",false),
					new DummyFieldDefinition("Land",false),
					new DummyFieldDefinition("Abrechnungsreferenz",false),
					new DummyFieldDefinition("BVV-Position",false),
					new DummyFieldDefinition("EU-Mitgliedstaat u. UStID (Ursprung)",false),
					new DummyFieldDefinition("EU-Steuersatz (Ursprung)",false),
					new DummyFieldDefinition("Abw. Skontokonto",false)
				};
			}
		}

		/// <summary>
		/// Turns on the ledger branches in DatevProCommon. For example, with BatchBegin unset, the
		/// header's Datum von becomes DatevProHeaderInformation.StartDate, which falls back to
		/// MinDate.
		/// </summary>
		protected override bool IsLedgerExport => true;
	}
}
