/*
 * View model behind the generic export's additional settings control. SetData reads the stored
 * JSON into a GenericAdditionalConfig, fills blank formats with the first list entries, keeps the
 * result as the snapshot and copies it into the bindable properties. GetData serializes the
 * current values back to JSON. HasChanged compares those values against the snapshot. Changing
 * ExportFormat re-evaluates whether the read-only option may be selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;
using Mvvm = DevExpress.Mvvm;
using Newtonsoft.Json;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.Generic
{
    internal class GenericAdditionalConfigModel : AdditionalConfigModelBase
    {
        public GenericAdditionalConfigModel()
        {
        }
        
        public string DateTimeFormat
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public List<string> AvailableDateTimeFormats => GenericAdditionalConfig.AvailableDateTimeFormats;

        public string ExportFormat
        {
            get { return GetValue<string>(); }
            // The callback runs after a changed value is stored, so the UI re-reads
            // EnableReadOnlySelection.
            set { SetValue(value, UpdateExportProperties); }
        }

        private void UpdateExportProperties()
        {
            RaisePropertyChanged(nameof(EnableReadOnlySelection));
        }

        public List<string> AvailableExportFormats => GenericAdditionalConfig.AvailableExportFormats;
        
        public bool ReadOnlyExportSelected
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public bool EnableReadOnlySelection => GenericAdditionalConfig.SupportsReadOnly(ExportFormat);

        private GenericAdditionalConfig m_initialData;


        /// <summary>
        /// Reports a change before SetData has run, because no snapshot exists yet.
        /// </summary>
        public override bool HasChanged
        {
            get
            {
                if (m_initialData == null)
                {
                    return true;
                }

                if (!string.Equals(m_initialData.DateTimeFormat, DateTimeFormat))
                {
                    return true;
                }

                if (!string.Equals(m_initialData.ExportFormat, ExportFormat))
                {
                    return true;
                }

                if (ReadOnlyExportSelected != m_initialData.ReadOnlyExportRequested)
                {
                    return true;
                }

                return false;
            }
        }



        /// <summary>
        /// The read-only choice is written as requested even for CSV; PerformReadOnlyExport decides
        /// later whether it applies.
        /// </summary>
        public override string GetData()
        {
            return JsonConvert.SerializeObject(new GenericAdditionalConfig()
            {
                DateTimeFormat = DateTimeFormat,
                ExportFormat = ExportFormat,
                ReadOnlyExportRequested = ReadOnlyExportSelected
            });
        }

        /// <summary>
        /// Invalid JSON is logged and replaced by an empty config. With JSON that sets only
        /// ExportFormat "PAC", the result is SYS and PAC. The defaults are filled into the snapshot
        /// itself, so a config missing them shows no change right after loading.
        /// </summary>
        public override void SetData(MgmtExportConfiguration config, MgmtEditExportConfigModel parent)
        {
            var json = config.AdditioanlConfigJson;

            Parent = parent;

            GenericAdditionalConfig cfg = null;
            if (!string.IsNullOrEmpty(json))
            {
                try
                {
                    cfg = JsonConvert.DeserializeObject<GenericAdditionalConfig>(json);
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
            }

            if (cfg == null)
            {
                cfg = new GenericAdditionalConfig();
            }

            if (string.IsNullOrWhiteSpace(cfg.DateTimeFormat))
            {

                cfg.DateTimeFormat = AvailableDateTimeFormats.First();
            }

            if (string.IsNullOrWhiteSpace(cfg.ExportFormat))
            {
                cfg.ExportFormat = AvailableExportFormats.First();
            }

            m_initialData = cfg;
            LoadConfig(m_initialData);
        }

        private void LoadConfig(GenericAdditionalConfig cfg)
        {
            DateTimeFormat = cfg?.DateTimeFormat;
            ExportFormat = cfg?.ExportFormat;
            // The flag is kept even when the format does not support read-only, and defaults to
            // false if cfg is null.
            ReadOnlyExportSelected = cfg?.ReadOnlyExportRequested ?? false;
        }
    }
}
