/*
 * Imports a general CSV file whose format comes from a JSON configuration. If the configuration is
 * missing, fails to deserialize or fails to apply, the reader's own encoding, separator and
 * bracket are used, with a header row and no skipped rows. Column names are taken from the file's
 * header row.
 */
using System.Linq;
using MelnoTec.Common.Base.CSV;
using MelnoTec.ERP.Util.DataImport;
using MelnoTec.Common;
using Newtonsoft.Json;

namespace MelnoTec.ERP.Util.DataImport
{
	public class GenericCsvDataImporter : CsvDataImporterBase
	{
		public GenericCsvDataImporter(string config)
		{
			bool imported = false;
			if (!string.IsNullOrEmpty(config))
			{
				try
				{
					CsvImportConfiguration c = JsonConvert.DeserializeObject<CsvImportConfiguration>(config);
					setEncoding(c.Encoding);
					Separator = c.Separator;
					Bracket = c.Bracket;
					WithHeader = c.WithHeader;
					SkipRows = c.SkipRows;
					// An unparsable culture name is logged as a warning and the default culture is
					// kept, so the rest of the configuration still applies.
					CultureWrapper theCulture = CultureWrapper.DefaultCulture;
					if (!string.IsNullOrWhiteSpace(c.Culture))
					{
						try
						{
							theCulture = new CultureWrapper(System.Globalization.CultureInfo.CreateSpecificCulture(c.Culture));
						}
						catch
						{
							Logging.WriteWarn("CsvDataImporter invalid Culture {0}", c.Culture);
						}
					}
					Culture = theCulture.Id;
					// Set only after every setting has been applied. Any exception before this
					// point logs the error and triggers the fallback below.
					imported = true;
				}
				catch (System.Exception e)
				{
					Logging.WriteException(e);
				}
			} 
			if (!imported)
			{
				setEncoding(Reader.Encoding);
				Separator = Reader.Separator;
				Bracket = Reader.Bracket;
				WithHeader = true;
				SkipRows = 0;
			}
		}

		private void setEncoding(string encoding)
		{
			System.Text.Encoding enc = System.Text.Encoding.GetEncoding(encoding);
			// Code page 1252 is stored under the fixed name "Windows-1252". Any other encoding is
			// stored by its BodyName.
			if (enc != null && enc.CodePage != 1252)
			{
				Encoding = enc.BodyName;
			}
			else
			{
				Encoding = "Windows-1252";
			}
		}

		public override bool CanCreateTemplate
		{
			get
			{
				return true;
			}
		}

		protected override void GetDataInternal(int? maxCount, out string[][] data, out DataImportField[] fields)
		{
			Stream.Seek(0, System.IO.SeekOrigin.Begin);
			UpdateReader();
			CsvData readData = new CsvData();
			Reader.Read(Stream, ref readData, false, maxCount);
			fields = readData.Headers.Select(s => new DataImportField(s)).ToArray();
			// Header names from the file always go through ModifyHeaders with invalid-character
			// replacement turned on.
			ModifyHeaders(ref fields, true);
			data = readData.Data;
		}
	}
}
