/*
 * Reads DATEV-style CSV exports in which the first row carries file-level values and the real
 * header row follows it. GetDataInternal reads the stream twice, once for that first row alone and
 * once for the data, then glues the first-row values onto the front of every data row. Fields
 * follows the same layout: the fixed DATEV booking columns, then the subclass columns from
 * GetDatevFields, built once under a lock and cached. Columns beyond the known list get generic
 * names.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.Common.Base.CSV;


namespace MelnoTec.ERP.Util.DataImport
{
	public abstract class DatevCsvDataImporterBase : CsvDataImporterBase
	{
		/// <summary>
		/// Defaults are Windows-1252 text, semicolon separator, double-quote brackets, a header
		/// row, and one leading row skipped, which is the first row read separately in
		/// GetDataInternal.
		/// </summary>
		public DatevCsvDataImporterBase()
		{
			WithHeader = true;
			Encoding = "Windows-1252";
			Separator = ';';
			Bracket = '"';
			SkipRows = 1;
		}

		#region "Datev Columns"
		
		/// <summary>
		/// Fixed leading columns shared by all DATEV imports. The subclass fields from
		/// GetDatevFields are appended after them in Fields.
		/// </summary>
		private static readonly DataImportField[] datevColumns = new DataImportField[]
		{
			new DataImportField("Umsatz (ohne Soll/Haben-Kz)", Translator._("Umsatz (ohne Soll/Haben-Kz)")),
			new DataImportField("Soll/Haben-Kennzeichen", Translator._("Soll/Haben-Kennzeichen")),
			new DataImportField("WKZ Umsatz", Translator._("WKZ Umsatz")),
			new DataImportField("Kurs", Translator._("Kurs")),
			new DataImportField("Basis-Umsatz", Translator._("Basis-Umsatz")),
			new DataImportField("WKZ Basis-Umsatz", Translator._("WKZ Basis-Umsatz")),
			new DataImportField("Konto", Translator._("Konto")),
			new DataImportField("Gegenkonto (ohne BU-Schlüssel)", Translator._("Gegenkonto (ohne BU-Schlüssel)")),
			new DataImportField("BU-Schlüssel", Translator._("BU-Schlüssel")),
			new DataImportField("Belegdatum", Translator._("Belegdatum")),
			new DataImportField("Belegfeld 1", Translator._("Belegfeld 1")),
			new DataImportField("Belegfeld 2", Translator._("Belegfeld 2")),
			new DataImportField("Skonto", Translator._("Skonto")),
			new DataImportField("Buchungstext", Translator._("Buchungstext")),
			new DataImportField("Postensperre", Translator._("Postensperre")),
			new DataImportField(" Diverse Adressnummer", Translator._(" Diverse Adressnummer")),
			new DataImportField(" Geschäftspartnerbank", Translator._(" Geschäftspartnerbank")),
			new DataImportField(" Sachverhalt", Translator._(" Sachverhalt")),
			new DataImportField(" Zinssperre", Translator._(" Zinssperre")),
			new DataImportField(" Beleglink", Translator._(" Beleglink")),
			new DataImportField(" Beleginfo - Art 1", Translator._(" Beleginfo - Art 1")),
			new DataImportField(" Beleginfo - Inhalt 1", Translator._(" Beleginfo - Inhalt 1")),
			new DataImportField(" Beleginfo - Art 2", Translator._(" Beleginfo - Art 2")),
			new DataImportField(" Beleginfo - Inhalt 2", Translator._(" Beleginfo - Inhalt 2")),
			new DataImportField(" Beleginfo - Art 3", Translator._(" Beleginfo - Art 3")),
			new DataImportField(" Beleginfo - Inhalt 3", Translator._(" Beleginfo - Inhalt 3")),
			new DataImportField(" Beleginfo - Art 4", Translator._(" Beleginfo - Art 4")),
			new DataImportField(" Beleginfo - Inhalt 4", Translator._(" Beleginfo - Inhalt 4")),
			new DataImportField(" Beleginfo - Art 5", Translator._(" Beleginfo - Art 5")),
			new DataImportField(" Beleginfo - Inhalt 5", Translator._(" Beleginfo - Inhalt 5")),
			new DataImportField(" Beleginfo - Art 6", Translator._(" Beleginfo - Art 6")),
		};

		protected override void GetDataInternal(int? maxCount, out string[][] data, out DataImportField[] fields)
		{
			// First pass: rewind and read only one row, with no skipping and no header handling,
			// so the leading row comes back as plain values.
			Stream.Seek(0, SeekOrigin.Begin);
			UpdateReader();
			Reader.SkipRows = 0;
			Reader.Header = false;
			CsvData headerData = new CsvData();
			Reader.Read(Stream, ref headerData, false, 1);
			string[] headers = headerData.Data.FirstOrDefault();
			Stream.Seek(0, SeekOrigin.Begin);
			// Rewind and call UpdateReader again before the main read, so that read does not use
			// the zero skip and no-header settings set for the first pass.
			UpdateReader();
			CsvData readData = new CsvData();
			Reader.Read(Stream, ref readData, false, maxCount);
			fields = Fields;
			// Each output row has the first-row values followed by the data values, so the field
			// list must cover both widths.
			int neededColumns = headers.Length + readData.Headers.Length;
			if (neededColumns > fields.Length)
			{
				List<DataImportField> dif = new List<DataImportField>(fields);
				for (int i = fields.Length; i < neededColumns; i++)
				{
					// Extra names are numbered from the data part. With 3 first-row values, 5 data
					// headers and 6 known fields, i runs 6 and 7, giving "Field 4" and "Field 5".
					int val = i - headers.Length;
					string field = "Field " + (val + 1);
					dif.Add(new DataImportField(field));
				}
				fields = dif.ToArray();
			}
			data = new string[readData.Data.Length][];
			for (int i = 0; i < readData.Data.Length; i++)
			{
				string[] dat = readData.Data[i];
				// The same first-row values are copied in front of every data row.
				List<string> temp = new List<string>(headers);
				temp.AddRange(dat);
				data[i] = temp.ToArray();
			}
		}

		private DataImportField[] _fields;
		public override DataImportField[] Fields
		{
			get
			{
				// The lock makes concurrent callers build the list once; later calls return the
				// cached array.
				lock (_l)
				{
					if (_fields == null)
					{
						List<DataImportField> dif = new List<DataImportField>(datevColumns);
						dif.AddRange(GetDatevFields());
						_fields = dif.ToArray();
						// ModifyHeaders runs on the combined list, and ReplaceInvalidHeaderChars
						// controls whether invalid header characters are replaced.
						ModifyHeaders(ref _fields, ReplaceInvalidHeaderChars);
					}
				}
				return _fields;
			}
		}
		protected virtual bool ReplaceInvalidHeaderChars
		{
			get
			{
				return true;
			}
		}

		private object _l = new object();
		protected abstract DataImportField[] GetDatevFields();

		#endregion
	}

	public class DatevBPLegacyImportModel : DatevBPImportModel
	{
		public DatevBPLegacyImportModel() : base() { }
		/// <summary>
		/// Keeps header names unchanged by turning off invalid-character replacement.
		/// </summary>
		protected override bool ReplaceInvalidHeaderChars => false;
	}
}
