/*
 * Exposes the CSV settings of a wrapped importer as observable properties for editing. The
 * constructor seeds each property from the importer. Each setter writes the new value back to the
 * importer only when SetValue reports a change, and it passes OnUpdateNeeded as the change
 * callback.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    internal abstract class CsvImportModelBase : ImportModelBase
    {
        private MelnoTec.ERP.Util.DataImport.CsvDataImporterBase ImportModel { get; }

        /// <summary>
        /// The importer must be non-null, and its current values become the initial property
        /// values.
        /// </summary>
        public CsvImportModelBase(MelnoTec.ERP.Util.DataImport.CsvDataImporterBase importer)
        {
            ImportModel = importer;
            WithHeader = ImportModel.WithHeader;
            SkipRows = ImportModel.SkipRows;
            Bracket = ImportModel.Bracket;
            Encoding = ImportModel.Encoding;
            Culture = ImportModel.Culture;
            Separator = ImportModel.Separator;
        }

        public override bool HasFields => false;

        public bool WithHeader
        {
            get => GetValue<bool>();
            set
            {
                // The importer is left untouched when the value did not change.
                if (SetValue(value, OnUpdateNeeded))
                {
                    ImportModel.WithHeader = value;
                }
            }
        }

        public int SkipRows
        {
            get => GetValue<int>();
            set
            {
                if (SetValue(value, OnUpdateNeeded))
                {
                    ImportModel.SkipRows = value;
                }
            }
        }

        public char Bracket
        {
            get => GetValue<char>();
            set
            {
                if (SetValue(value, OnUpdateNeeded))
                {
                    ImportModel.Bracket = value;
                }
            }
        }

        public char Separator
        {
            get => GetValue<char>();
            set
            {
                if (SetValue(value, OnUpdateNeeded))
                {
                    ImportModel.Separator = value;
                }
            }
        }

        public string Encoding
        {
            get => GetValue<string>();
            set
            {
                if (SetValue(value, OnUpdateNeeded))
                {
                    ImportModel.Encoding = value;
                }
            }
        }

        public string Culture
        {
            get => GetValue<string>();
            set
            {
                if (SetValue(value, OnUpdateNeeded))
                {
                    ImportModel.Culture = value;
                }
            }
        }

        /// <summary>
        /// Encoding must be non-empty and both characters must be set. A char still at
        /// char.MinValue counts as unset, so an importer whose Separator was never assigned makes
        /// the model invalid.
        /// </summary>
        public override bool IsValid => !string.IsNullOrEmpty(Encoding)
            && Bracket != char.MinValue
            && Separator != char.MinValue;

        public override string ImportType => "CSV";
    }
}
