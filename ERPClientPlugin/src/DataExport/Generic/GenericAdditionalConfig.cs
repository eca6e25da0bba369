/*
 * Settings of the generic export, written to and read from JSON by GenericAdditionalConfigModel.
 * They hold a date-time format key, an export format key and a read-only request flag. The static
 * option lists are built on first access, and PerformReadOnlyExport honours the request only for a
 * format that supports it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;
using Newtonsoft.Json;

namespace MelnoTec.DMS.ClientPlugin.ERP.DataExport.Generic
{
    internal class GenericAdditionalConfig
    {
        public const string SYSTEM_LANGUAGE = "SYS";
        public const string APP_LANGUAGE = "APP";
        public const string CSV_EXPORT = "CSV";
        public const string PAC_EXPORT = "PAC";

        private string m_dateTimeFormat;
        private string m_exportFormat;
        private bool m_readOnlyExportRequested;
        
        public GenericAdditionalConfig()
        {
        }

        public string DateTimeFormat
        {
            get { return m_dateTimeFormat; }
            set { m_dateTimeFormat = value; }
        }

        public string ExportFormat
        {
            get { return m_exportFormat; }
            set { m_exportFormat = value; }
        }

        /// <summary>
        /// Flag indicating whether the export should be a read-only export
        /// </summary>
        public bool ReadOnlyExportRequested
        {
            get { return m_readOnlyExportRequested; }
            set { m_readOnlyExportRequested = value; }
        }

        /// <summary>
        /// For example, a request with ExportFormat "CSV" gives false, and with "PAC" gives true.
        /// </summary>
        public bool PerformReadOnlyExport => ReadOnlyExportRequested && SupportsReadOnly(ExportFormat);

        /// <summary>
        /// Built on first access and then returned as the same list instance each time. SYS comes
        /// first because the model uses the first entry as the default.
        /// </summary>
        public static List<string> AvailableDateTimeFormats
        {
            get
            {
                if (availableDateTimeFormats == null)
                {
                    availableDateTimeFormats = new List<string>();
                    availableDateTimeFormats.Add(SYSTEM_LANGUAGE);
                    availableDateTimeFormats.Add(APP_LANGUAGE);
                }

                return availableDateTimeFormats;
            }
        }

        public static List<string> AvailableExportFormats
        {
            get
            {
                if (availableExportFormats == null)
                {
                    availableExportFormats = new List<string>();
                    availableExportFormats.Add(CSV_EXPORT);
                    availableExportFormats.Add(PAC_EXPORT);
                }

                return availableExportFormats;
            }
        }

        private static List<string> availableDateTimeFormats = null;
        private static List<string> availableExportFormats = null;

        /// <summary>
        /// Null, whitespace or unlisted values return false, and only an exact, case-sensitive
        /// "PAC" returns true; "pac" is rejected.
        /// </summary>
        public static bool SupportsReadOnly(string export)
        {
            if (string.IsNullOrWhiteSpace(export) ||
                !AvailableExportFormats.Contains(export))
            {
                return false;
            }

            if (export.Equals(PAC_EXPORT))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A null other always returns false: even if both format strings are null, a bool compared
        /// with a null bool? is unequal.
        /// </summary>
        public bool EqualSettings(GenericAdditionalConfig other)
        {
            if (!string.Equals(DateTimeFormat, other?.DateTimeFormat))
            {
                return false;
            }

            if (!string.Equals(ExportFormat, other?.ExportFormat))
            {
                return false;
            }

            if (ReadOnlyExportRequested != other?.ReadOnlyExportRequested)
            {
                return false;
            }

            return true;
        }
    }
}
