using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using static MelnoTec.Common.tr;

namespace TorroNix.FieldManagement.Models
{
    /// <summary>
    /// The configuration of a table field: its columns by name (TableConfiguration as XML). Columns are
    /// added by name (not empty, no repeat), removed, and kept in the order they were added.
    /// </summary>
    internal class MetaDataTableConfiguration : ViewModelBase, IConfigModel
    {
        private readonly IParentWindow m_ParentWindow;
        private readonly string[] m_InitialColumns;

        /// <summary>Invalid XML is logged and read as a table without columns.</summary>
        public MetaDataTableConfiguration(IParentWindow parentWindow, bool isReadOnly, string config)
        {
            m_ParentWindow = parentWindow;
            IsReadOnly = isReadOnly;

            // A null or empty config gives a table without columns, without trying to parse it.
            TableConfiguration configuration = null;
            if (!string.IsNullOrEmpty(config))
            {
                try
                {
                    configuration = (TableConfiguration)new XmlSerializer(typeof(TableConfiguration)).Deserialize(new StringReader(config));
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
            }
            // Null entries and null names become empty strings, which IsValid rejects until they
            // are removed. This array is the baseline for HasChanges.
            m_InitialColumns = (configuration?.Columns ?? new ColumnConfig[0]).Select(a => a?.Name ?? string.Empty).ToArray();
            Columns = new ObservableCollection<string>(m_InitialColumns);
        }

        public ObservableCollection<string> Columns
        {
            get { return GetValue<ObservableCollection<string>>(); }
            private set { SetValue(value); }
        }

        public string SelectedColumn
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public bool IsReadOnly
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        /// <summary>At least one column, each with a name.</summary>
        public bool IsValid => Columns.Count > 0 && Columns.All(a => !string.IsNullOrWhiteSpace(a));

        /// <summary>
        /// Order counts. Moving a column, or removing and re-adding it at the end, is a change.
        /// </summary>
        public bool HasChanges => !Columns.SequenceEqual(m_InitialColumns);

        public string GetConfig()
        {
            try
            {
                var configuration = new TableConfiguration { Columns = Columns.Select(a => new ColumnConfig { Name = a }).ToArray() };
                var writer = new StringWriter();
                new XmlSerializer(typeof(TableConfiguration)).Serialize(writer, configuration);
                return writer.ToString();
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
            // Reached only when serializing failed, after logging.
            return string.Empty;
        }

        [Command]
        public void Add()
        {
            var valueProperties = new List<TorroNix.Models.QueryStringValuesProperties>
            {
                new TorroNix.Models.QueryStringValuesProperties
                {
                    ValueName = _("New column"),
                    ExistingValues = Columns.ToArray(),
                    Criteria = (value, existing) => !string.IsNullOrWhiteSpace(value) && (existing == null || !existing.Contains(value))
                }
            };
            var dialog = new TorroNix.Views.QueryStringDialog
            {
                DialogTitle = _("Add column"),
                Values = valueProperties.ToArray(),
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            // Only a confirmed dialog (true) adds a column; cancel or null does nothing.
            if (m_ParentWindow.HostDialog(dialog) == true)
            {
                Columns.Add(valueProperties[0].NewValue);
                // The new column becomes the selection, so Remove applies to it next.
                SelectedColumn = valueProperties[0].NewValue;
            }
        }

        public bool CanAdd() => !IsReadOnly;

        [Command]
        public void Remove() => Columns.Remove(SelectedColumn);

        public bool CanRemove() => !IsReadOnly && SelectedColumn != null;
    }
}
