using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using DevExpress.Mvvm.DataAnnotations;
using MelnoTec.Common;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.Common.Base.CSV;
using TorroNix.FieldManagement.Models;

namespace TorroNix.PropertiesManagement.Models.Editors
{
    /// <summary>A multi-line text field ("text"): the text as it is.</summary>
    internal class TextMetadataWrapper : MetadataWrapper
    {
        /// <summary>
        /// This loads the stored text into the editor once the base has taken the field and data.
        /// </summary>
        internal TextMetadataWrapper(string fileId, MetaField field, string data, bool isReadOnly) : base(fileId, field, data, isReadOnly)
        {
            LoadFieldData();
        }
    }

    /// <summary>
    /// A choice field ("select"): one of the field's values (its SelectionConfiguration: values, their icons, sort
    /// order, whether other texts are allowed). A stored value not among them is kept and marked as invalid unless
    /// other texts are allowed.
    /// </summary>
    internal class SelectionMetadataWrapper : MetadataWrapper
    {
        internal SelectionMetadataWrapper(string fileId, MetaField field, string data, bool isReadOnly) : base(fileId, field, data, isReadOnly)
        {
            // A missing or unreadable configuration gives a default one, so the field still opens
            // with no values.
            var configuration = ReadConfiguration(Field.Config);
            var values = configuration.Values ?? new string[0];
            // Custom keeps the configured order. Otherwise values are sorted ignoring case in the
            // current culture: "beta", "Alpha" gives "Alpha", "beta".
            AvailableItems = (configuration.SortOrder == ValueSortOrder.Custom ? values.AsEnumerable() : values.OrderBy(a => a, StringComparer.CurrentCultureIgnoreCase)).ToList();
            AssignedIcons = new Dictionary<string, string>();
            // Icons pair with values by their configured position, not the sorted one. Values past
            // the end of Images get null, and a repeated value keeps the icon of its last
            // occurrence.
            for (int i = 0; i < values.Length; i++)
                AssignedIcons[values[i]] = configuration.Images != null && i < configuration.Images.Length ? configuration.Images[i] : null;
            // The icon column appears only when at least one value has an icon.
            ShowIcons = AssignedIcons.Values.Any(a => !string.IsNullOrEmpty(a));
            AllowCustomItem = configuration.AllowCustom;
            // This comes last, so the lists and AllowCustomItem already exist when the stored data
            // is loaded.
            LoadFieldData();
        }

        internal static SelectionConfiguration ReadConfiguration(string config)
        {
            try
            {
                // Both an empty or whitespace config and one that fails to deserialise end in the
                // default configuration; the failure is logged.
                if (!string.IsNullOrWhiteSpace(config))
                    return (SelectionConfiguration)new XmlSerializer(typeof(SelectionConfiguration)).Deserialize(new StringReader(config));
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
            return new SelectionConfiguration();
        }

        public bool ShowIcons { get; }
        public bool AllowCustomItem { get; }
        public Dictionary<string, string> AssignedIcons { get; }
        public List<string> AvailableItems { get; }

        [Command]
        public void Clear() => DisplayData = null;

        protected override void CheckCurrentData()
            => HasInvalidFieldData = !AllowCustomItem && !string.IsNullOrEmpty(DisplayData) && AvailableItems?.Contains(DisplayData) == false;

        public override bool IsInvalid
        {
            get
            {
                // This is checked again on every read, so it follows the current DisplayData.
                CheckCurrentData();
                return HasInvalidFieldData;
            }
        }
    }

    /// <summary>A multiple choice field ("mselect"): the chosen values, stored joined by '|'.</summary>
    internal class MultiSelectionMetadataWrapper : MetadataWrapper
    {
        public const char Separator = '|';

        internal MultiSelectionMetadataWrapper(string fileId, MetaField field, string data, bool isReadOnly) : base(fileId, field, data, isReadOnly)
        {
            var configuration = SelectionMetadataWrapper.ReadConfiguration(Field.Config);
            AvailableItems = (configuration.Values ?? new string[0]).ToList();
            SelectedItems = new ObservableCollection<string>();
            LoadFieldData();
            // The handler is attached after the first load, and m_loading mutes it on later
            // reloads, so loading never writes DisplayData back. Selecting "A" and "B" stores
            // "A|B".
            SelectedItems.CollectionChanged += (s, e) => { if (!m_loading) DisplayData = string.Join(Separator.ToString(), SelectedItems); };
        }

        private bool m_loading;

        public List<string> AvailableItems { get; }

        /// <summary>The chosen values (the editor's selection).</summary>
        public ObservableCollection<string> SelectedItems { get; }

        protected override void LoadFieldData()
        {
            base.LoadFieldData();
            // SelectedItems is null until the constructor has created it. A call before that only
            // loads the base data.
            if (SelectedItems == null) return;
            m_loading = true;
            try
            {
                SelectedItems.Clear();
                // RemoveEmptyEntries drops empty parts: "A||B" gives two items. A value containing
                // '|' cannot be stored intact.
                foreach (var v in (DisplayData ?? string.Empty).Split(new[] { Separator }, StringSplitOptions.RemoveEmptyEntries))
                    SelectedItems.Add(v);
            }
            finally
            {
                m_loading = false;
            }
        }
    }

    /// <summary>
    /// A table field ("table"): the rows as CSV with a header row (as the server keeps them); shown as a table, edited
    /// as the CSV text.
    /// </summary>
    internal class TableMetadataWrapper : MetadataWrapper
    {
        internal TableMetadataWrapper(string fileId, MetaField field, string data, bool isReadOnly) : base(fileId, field, data, isReadOnly)
        {
            LoadFieldData();
        }

        /// <summary>The CSV as a table (columns from the header row).</summary>
        public DataTable Table
        {
            get
            {
                // The table is rebuilt from DisplayData on every read and not cached.
                var table = new DataTable();
                try
                {
                    if (!string.IsNullOrWhiteSpace(DisplayData))
                    {
                        var csv = new CsvData();
                        new MelnoTec.Common.Base.CSV.CsvReader().Read(DisplayData, ref csv);
                        foreach (var h in csv.Headers ?? new string[0])
                            table.Columns.Add(table.Columns.Contains(h) ? h + " " + table.Columns.Count : h);
                        foreach (var row in csv.Data ?? new string[0][])
                            table.Rows.Add(row.Take(table.Columns.Count).Cast<object>().ToArray());
                    }
                }
                catch (Exception ex)
                {
                    // A CSV that fails to read is logged, and the columns and rows added before
                    // the failure stay in the table.
                    Logging.WriteException(ex);
                }
                return table;
            }
        }

        public override string DisplayData
        {
            get => base.DisplayData;
            set
            {
                base.DisplayData = value;
                // The grid bound to Table rebuilds whenever the text changes.
                RaisePropertyChanged(nameof(Table));
            }
        }
    }
}
