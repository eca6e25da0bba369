/*
 * Edits a date or date-and-time field through a nullable SelectedDate, storing it as invariant
 * "yyyy-MM-dd" or "yyyyMMddHHmmss" text and displaying it in the current culture's short pattern.
 * Each SelectedDate change rewrites DisplayData, which drives the base change tracking.
 */
using System;
using System.Globalization;

using DevExpress.Mvvm.DataAnnotations;

namespace TorroNix.PropertiesManagement.Models.Editors
{
    /// <summary>
    /// Represents a date time metadata field
    /// </summary>
    internal class DateTimeMetadataWrapper : MetadataWrapper
    {
        internal DateTimeMetadataWrapper(string fileId, MelnoTec.DMS.Connection.Types.MetaField field, string data, bool isReadOnly, bool includeTimeOfDay) : base(fileId, field, data, isReadOnly)
        {
            IncludeTimeOfDay = includeTimeOfDay;

            InputMask = includeTimeOfDay ? "g" : "d";

            // The base constructor already loaded the data before IncludeTimeOfDay was set, so it
            // is parsed again with the right format.
            LoadFieldData();
        }

        #region Properties

        public bool IncludeTimeOfDay { get; private set; }
        public string InputMask { get; private set; }

        public DateTime? SelectedDate
        {
            get { return GetValue<DateTime?>(); }
            set
            {
                SetValue(value, UpdateDisplayData);
            }
        }

        #endregion

        #region Overrides

        protected override string GetAsServerData()
        {
            if (SelectedDate.HasValue)
            {
                // A value with a time of day becomes fourteen digits, year through second; without
                // one only the dashed date is kept.
                if (!IncludeTimeOfDay)
                    return SelectedDate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                else
                    return SelectedDate.Value.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            }

            return null;
        }

        private void UpdateDisplayData()
        {
            if (SelectedDate.HasValue)
                DisplayData = IncludeTimeOfDay ? SelectedDate.Value.ToString("g") : SelectedDate.Value.ToString("d");
            else
                DisplayData = null;
        }

        [Command]
        public void Clear()
        {
            SetFieldDataToNull();
        }

        /// <summary>
        /// Fills in the current moment only when the field is empty and editable, so an existing
        /// value is never overwritten.
        /// </summary>
        [Command]
        public void SetValueOnSelection()
        {
            if (!SelectedDate.HasValue && !IsReadOnly)
                SelectedDate = DateTime.Now;
        }

        protected override void LoadFieldData()
        {
            HasInvalidFieldData = false;

            if (string.IsNullOrWhiteSpace(FieldData))
                SelectedDate = null;
            else
            {
                // The stored text must match the format exactly; anything else is flagged invalid
                // and shown empty.
                if (DateTime.TryParseExact(FieldData, IncludeTimeOfDay ? "yyyyMMddHHmmss" : "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
                    SelectedDate = date;
                else
                {
                    HasInvalidFieldData = true;
                    SelectedDate = null;
                }
            }

            InitialDisplayData = DisplayData;
        }

        /// <summary>
        /// Unlike the base version, only the selection is cleared here and FieldData is left as it
        /// is.
        /// </summary>
        protected override void SetFieldDataToNull()
        {
            SelectedDate = null;
        }

        #endregion
    }
}
