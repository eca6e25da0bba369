/*
 * Edits a single-line text field that is either limited in length or shaped by an input mask from
 * the field's configuration; a mask sets MaxLength to 0, so at most one of the two checks applies.
 * Masked text is converted between stored and displayed form with the current culture, and changes
 * to HasMaskErrors or HasUserContent rerun validation. IsInvalid and CanSave revalidate on every
 * read.
 */
using System;

using TorroNix.FieldManagement.Models;

using MelnoTec.Common;
using MelnoTec.DMS.Connection.Types;

namespace TorroNix.PropertiesManagement.Models.Editors
{
    /// <summary>
    /// Represents a line metadata field
    /// </summary>
    internal class LineMetadataWrapper : MetadataWrapper
    {
        internal LineMetadataWrapper(string fileId, MetaField field, string data, bool isReadOnly) : base(fileId, field, data, isReadOnly)
        {
            MetaDataLineConfiguration configuration = new MetaDataLineConfiguration(null, isReadOnly, Field.Config);
            if (string.IsNullOrEmpty(configuration.Mask))
            {
                InputMask = null;
                MaxLength = configuration.Length;
            }
            else
            {
                InputMask = configuration.Mask;
                MaxLength = 0;
            }

            // The base constructor loaded the data before InputMask was set; reloading applies the
            // mask, and UpdateMaskState then validates and refreshes ShowMaskError.
            LoadFieldData();
            UpdateMaskState();
        }

        /// <summary>
        /// Gets the maximum length for a line metadata field.
        /// </summary>
        /// <param name="field">The field to read the length from.</param>
        /// <returns>The length of the fields Config.</returns>
        public static int GetMaxLength(MetaField field)
        {
            // The result is the larger of the text length before the last '|' and the number after
            // it; "abcd|20" gives 20, "abcdef|3" gives 6, and a config without '|' gives 0.
            string config = field?.Config;

            int length = 0;
            if (string.IsNullOrWhiteSpace(config))
                return length;

            int separator = config.LastIndexOf('|');
            if (separator >= 0)
            {
                if (separator > 0)
                    length = config.Substring(0, separator).Length;

                if (separator < config.Length - 1)
                {
                    if (int.TryParse(config.Substring(separator + 1), out int v))
                        length = Math.Max(length, v);
                }
            }

            return length;
        }

        #region Properties

        public string InputMask { get; private set; }
        public int MaxLength { get; private set; }

        public bool IsMaskedLine => !string.IsNullOrWhiteSpace(InputMask);

        public bool HasMaskErrors
        {
            get { return GetValue<bool>(); }
            set
            {
                SetValue(value, OnHasMaskErrorsChanged);
            }
        }

        public bool HasUserContent
        {
            get { return GetValue<bool>(); }
            set
            {
                SetValue(value, OnHasUserContentChanged);
            }
        }

        private void OnHasMaskErrorsChanged()
        {
            UpdateMaskState();
        }

        private void OnHasUserContentChanged()
        {
            UpdateMaskState();
        }

        private void UpdateMaskState()
        {
            CheckCurrentData();

            RaisePropertyChanged(nameof(ShowMaskError));
        }

        /// <summary>
        /// An error is only shown for editable masked lines.
        /// </summary>
        public bool ShowMaskError => IsMaskedLine && !IsReadOnly && HasInvalidFieldData;

        public override bool IsInvalid
        {
            get
            {
                CheckCurrentData();

                return HasInvalidFieldData;
            }
        }

        public override bool CanSave
        {
            get
            {
                CheckCurrentData();

                // A masked line with mask errors blocks saving even when the base rules would
                // allow it.
                if (IsMaskedLine && HasInvalidFieldData)
                    return false;

                return base.CanSave;
            }
        }

        protected override bool HasDataInternal
        {
            get
            {
                // Masked display text can hold only mask content, so masked lines rely on
                // HasUserContent instead of non-blank text.
                if (IsMaskedLine)
                    return HasUserContent;
                else
                    return base.HasDataInternal;
            }
        }

        #endregion

        #region Overrides

        protected override void CheckCurrentData()
        {
            // For example MaxLength 10 and 11 characters is invalid, while null text is valid; a
            // masked line is invalid only with both mask errors and user content, so an untouched
            // empty mask passes. With neither limit nor mask the flag is left as it was.
            if (MaxLength > 0)
                HasInvalidFieldData = DisplayData?.Length > MaxLength;
            else if (IsMaskedLine)
                HasInvalidFieldData = HasMaskErrors && HasUserContent;

            RaisePropertyChanged(nameof(Name));
        }

        protected override void LoadFieldData()
        {
            if (IsMaskedLine)
            {
                // No validation happens here; CheckCurrentData runs from the constructor and on
                // each read of IsInvalid and CanSave.
                DisplayData = LocalizedMaskedStringConverter.ConvertFromDb(FieldData, InputMask, CurrentCulture);
                InitialDisplayData = DisplayData;
            }
            else
                base.LoadFieldData();
        }

        protected override string GetAsServerData()
        {
            if (IsMaskedLine)
            {
                // A masked line holding only mask content is stored as null.
                if (!HasUserContent)
                    return null;
                
                return LocalizedMaskedStringConverter.ConvertToDb(DisplayData, InputMask, CurrentCulture);
            }

            return DisplayData;
        }

        #endregion
    }
}
