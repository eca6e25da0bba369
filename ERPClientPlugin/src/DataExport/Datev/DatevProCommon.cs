/*
 * Builds the three kinds of text line in the export, each a ';'-joined sequence of field strings.
 * GetHeaderLine renders a fixed header field list against a DatevProHeaderInformation.
 * GetTitleLine and GetValueLine walk the subclass's ValueFields, so title and data columns line up
 * index by index. The virtual IsLedgerExport flag, read inside header lambdas and
 * GetOutputBatchName, decides whether date range and batch name are filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.Datev
{
	abstract class DatevProCommon
	{
		/// <summary>
		/// Header fields in output order. Format is the constant "EXTF" and Erzeugt am is the
		/// current local time. Datum von and Datum bis give null unless IsLedgerExport, and their
		/// last constructor argument is the negated flag. Entries with a null extractor or an
		/// empty-string dummy keep column positions.
		/// </summary>
		private List<FieldDefinitionBase> GetHeaderFields()
		{
			return new List<FieldDefinitionBase>
			{
				new TextFieldDefinition("Format",obj => "EXTF",4,false),
				new NumberFieldDefinition("Versionsnummer",obj => (obj as DatevProHeaderInformation)?.HeaderVersion,999,false),
				new NumberFieldDefinition("Formatkategorie",obj => (obj as DatevProHeaderInformation)?.Category,99,false),
				new TextFieldDefinition("Formatname",obj => (obj as DatevProHeaderInformation)?.FormatName,int.MaxValue,false),
				new NumberFieldDefinition("Formatversion",obj => (obj as DatevProHeaderInformation)?.FormatVersion,999,false),
				new DateFieldDefinition("Erzeugt am",obj => DateTime.Now,DatevProCSV.DateOnlyFormat,true),
				new DummyFieldDefinition("Importiert",false),
				new TextFieldDefinition("Herkunft",null,2,true),
				new DummyFieldDefinition("Exportiert von",true),
				new DummyFieldDefinition("Importiert von",true),
				new NumberFieldDefinition("Beraternummer",obj => (obj as DatevProHeaderInformation)?.ConsultantID,9999999,false),
				new NumberFieldDefinition("Mandantennummer",obj => (obj as DatevProHeaderInformation)?.ClientID,99999,false),
				new DateFieldDefinition("WJ-Beginn",obj => (obj as DatevProHeaderInformation)?.FYBegin,DateFieldDefinition.DateFormat.YYYYMMDD,false),
				new NumberFieldDefinition("Sachkontenlänge",obj => (obj as DatevProHeaderInformation)?.LedgerAccountLength,9,false),
				new DateFieldDefinition("Datum von",obj => IsLedgerExport ? (obj as DatevProHeaderInformation)?.StartDate : null, DateFieldDefinition.DateFormat.YYYYMMDD,!IsLedgerExport),
				new DateFieldDefinition("Datum bis",obj => IsLedgerExport ? (obj as DatevProHeaderInformation)?.EndDate : null, DateFieldDefinition.DateFormat.YYYYMMDD,!IsLedgerExport),
				new TextFieldDefinition("Bezeichnung",GetOutputBatchName,30,true),
				new TextFieldDefinition("Diktatkürzel",obj => (obj as DatevProHeaderInformation)?.Initials,2,true),
				new NumberFieldDefinition("Buchungstyp",null,2,true),
				new NumberFieldDefinition("Rechnungslegungszweck",null,99,true),
				new BoolFieldDefinition("Festschreibung",obj => false,false),
				new TextFieldDefinition("WKZ",null,3,true),
				new DummyFieldDefinition(string.Empty,false),
				new TextFieldDefinition("Reserviert3",null,int.MaxValue,true),
				new DummyFieldDefinition(string.Empty,false),
				new DummyFieldDefinition(string.Empty,false),
				new TextFieldDefinition("Derivatskennzeichen",null,int.MaxValue,true),
				new NumberFieldDefinition("Reserviert4",null,int.MaxValue,true),
				new DummyFieldDefinition(string.Empty,false),
				new DummyFieldDefinition(string.Empty,true),
				new TextFieldDefinition("Reserviert5",null,16,true),
			};
		}

		/// <summary>
		/// Defaults to false; DatevProBelegFields overrides it with true.
		/// </summary>
		protected virtual bool IsLedgerExport { get { return false; } }

		/// <summary>
		/// GetHeaderFields builds a new list on each call, including each loop check and index, so
		/// the lambdas are re-created per field.
		/// </summary>
		public string GetHeaderLine(DatevProHeaderInformation info)
		{
			List<string> headerInformations = new List<string>(GetHeaderFields().Count);

			for (int i = 0; i < GetHeaderFields().Count; i++)
			{
				FieldDefinitionBase entry = GetHeaderFields()[i];

				headerInformations.Add(entry.GetCSVString(info));
			}

			return String.Join(";", headerInformations);
		}

		/// <summary>
		/// Emits only the Header text of each ValueFields entry; no row object is involved.
		/// </summary>
		public string GetTitleLine()
		{
			List<string> headerInformations = new List<string>(ValueFields.Count);

			for (int i = 0; i < ValueFields.Count; i++)
			{
				FieldDefinitionBase entry = ValueFields[i];

				headerInformations.Add(entry.Header);
			}

			return String.Join(";", headerInformations);
		}

		public abstract List<FieldDefinitionBase> ValueFields { get; }

		/// <summary>
		/// Passes the same obj to every entry, leaving type checking to each extractor.
		/// </summary>
		public string GetValueLine(object obj)
		{
			List<string> valueFields = new List<string>(ValueFields.Count);

			for (int i = 0; i < ValueFields.Count; i++)
			{
				FieldDefinitionBase entry = ValueFields[i];

				valueFields.Add(entry.GetCSVString(obj));
			}

			return String.Join(";", valueFields);
		}

		/// <summary>
		/// Returns an empty string for non-ledger exports, otherwise OutputBatchName, or null when
		/// obj is not a DatevProHeaderInformation.
		/// </summary>
		private object GetOutputBatchName(object obj)
		{
			if (!IsLedgerExport)
			{
				return string.Empty;
			}
			return (obj as DatevProHeaderInformation)?.OutputBatchName;
		}
	}
}
