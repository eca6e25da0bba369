/*
 * Wraps a generic CSV data importer built from a configuration string and supplies the option
 * lists a CSV import dialog binds to: encodings, separator characters and, when culture support is
 * on, cultures. Each list is built lazily on first access and then cached. The chosen settings
 * inherited from the base class are serialized back to JSON through ConfigurationJson.
 * DoCreateTemplate writes a header-only CSV file that names the import fields.
 */
using MelnoTec.Common.Base.CSV;
using static MelnoTec.Common.tr;
using MelnoTec.ERP.Util.DataImport;
using MelnoTec.SME.SharedTypes;
using Microsoft.Win32;
using Newtonsoft.Json;
using NGettext;
using System.IO;
using System.Linq;
using System.Text;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class GenericCsvImportModel : CsvImportModelBase
    {
        /// <summary>
        /// Supports culture conversion?
        /// </summary>
        private bool m_cultureSupport;

        /// <summary>
        /// Underlying field for supported <see cref="Encoding"/>s
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<EncodingInfo> m_encodings;

        /// <summary>
        /// Underlying field for defined <see cref="TextSeparator"/>s
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<ItemInfo> m_TextSeparators;

        /// <summary>
        /// Underlying field for supported <see cref="Culture"/>s
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<CultureWrapper> m_cultures;

        /// <summary>
        /// The config string goes to the importer, and isCultureSupported decides whether Cultures
        /// is ever filled and whether ConfigurationJson writes a culture.
        /// </summary>
        public GenericCsvImportModel(string config, bool isCultureSupported) : base(new MelnoTec.ERP.Util.DataImport.GenericCsvDataImporter(config))
        {
            m_cultureSupport = isCultureSupported;
        }


        /// <inheritDoc/>
        public System.Collections.ObjectModel.ObservableCollection<EncodingInfo> Encodings
        {
            get
            {
                if (m_encodings == null)
                {
                    // Lists every encoding known to the runtime, sorted by display name, so the
                    // list order does not depend on code page numbers.
                    m_encodings = new System.Collections.ObjectModel.ObservableCollection<EncodingInfo>(System.Text.Encoding.GetEncodings().OrderBy(a => a.DisplayName));
                }

                return m_encodings;
            }
        }

        /// <inheritDoc/>
        public System.Collections.ObjectModel.ObservableCollection<ItemInfo> TextSeparators
        {
            get
            {
                if (m_TextSeparators == null)
                {
                    // Insertion order is display order. Only the tab and space texts go through
                    // the translation function; the other labels are fixed strings.
                    m_TextSeparators = new System.Collections.ObjectModel.ObservableCollection<ItemInfo>();
                    m_TextSeparators.Add(new ItemInfo { Text = "Semikolon ';'", Value = ';' });
                    m_TextSeparators.Add(new ItemInfo { Text = "Komma ','", Value = ',' });
                    m_TextSeparators.Add(new ItemInfo { Text = "Dezimalpunkt '.'", Value = '.' });
                    m_TextSeparators.Add(new ItemInfo { Text = "Pipe '|'", Value = '|' });
                    m_TextSeparators.Add(new ItemInfo { Text = _("Tabulator"), Value = '\t' });
                    m_TextSeparators.Add(new ItemInfo { Text = _("Leerzeichen"), Value = ' ' });
                }

                return m_TextSeparators;
            }
        }

        // <inheritDoc/>
        public System.Collections.ObjectModel.ObservableCollection<CultureWrapper> Cultures
        {
            get
            {
                // Without culture support the field stays null, so the property returns null
                // rather than an empty list.
                if (m_cultureSupport && m_cultures == null)
                {
                    // The default culture is put in front, then Union drops entries that
                    // CultureWrapper equality treats as duplicates. Everything is sorted by
                    // display name afterwards, so the default entry ends up wherever its name
                    // sorts.
                    m_cultures = new System.Collections.ObjectModel.ObservableCollection<CultureWrapper>(new CultureWrapper[] { CultureWrapper.DefaultCulture }.Union(System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.NeutralCultures | System.Globalization.CultureTypes.SpecificCultures).Select(a => new CultureWrapper(a))).OrderBy(a => a.DisplayName));
                }

                return m_cultures;
            }
        }

        // <summary>
        /// Supports culture conversion?
        /// </summary>
        public bool IsCultureSupported
        {
            get
            {
                return m_cultureSupport;
            }
        }

        /// <summary>
        /// Configuration as JSON
        /// </summary>
        public override string ConfigurationJson
        {
            get
            {
                CsvImportConfiguration config = new CsvImportConfiguration
                {
                    WithHeader = this.WithHeader,
                    Encoding = this.Encoding,
                    Separator = this.Separator,
                    Bracket = this.Bracket,
                    SkipRows = this.SkipRows
                };

                // A culture is written only with culture support, where a blank culture becomes
                // the default culture's Id. Without support it is null, and the Ignore setting on
                // the next line leaves it out of the JSON entirely.
                config.Culture = IsCultureSupported ? string.IsNullOrWhiteSpace(Culture) ? CultureWrapper.DefaultCulture.Id : Culture : null;
                JsonSerializerSettings settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
                return JsonConvert.SerializeObject(config, settings);
            }
        }

        /// <summary>
        /// Creates a template based on the passed fields.
        /// </summary>
        /// <param name="name">Suggested name of the template</param>
        /// <param name="fields">Fields to create the import template for.</param>
        public override void DoCreateTemplate(string name, System.Collections.Generic.IEnumerable<DataImportField> fields)
        {
            System.Collections.Generic.List<string> values = new System.Collections.Generic.List<string>();
            foreach (var f in fields)
            {
                // Each display name is formatted as a CSV field by the helper, using the current
                // separator and bracket.
                values.Add(CSVHelper.GetCSVString(f.DisplayName, Separator, Bracket, false));
            }
            // For fields A and B with separator ';' the template is the single line A;B, with no
            // line ending.
            string line = string.Join(Separator.ToString(), values);
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.DefaultExt = ".csv";
            dialog.FileName = name;
            dialog.Filter = "CSV-Dateien (.csv)|*.csv";
            // ShowDialog returns null or false when the user cancels, and both cases skip writing.
            if (dialog.ShowDialog() ?? false)
            {
                // The encoding is looked up from the selected Encoding value, so a value
                // GetEncoding does not know makes the write throw.
                File.WriteAllText(dialog.FileName, line, System.Text.Encoding.GetEncoding(this.Encoding));
            }


        }
        /// <summary>
        /// Can create import template?
        /// </summary>
        public override bool CanCreateTemplate
        {
            get
            {
                return true;
            }
        }
    }
}
