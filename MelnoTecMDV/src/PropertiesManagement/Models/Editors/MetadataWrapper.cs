/*
 * Wraps one metadata field's value so it can be shown and edited for one or several files at once.
 * Create picks a subclass from the field type; each subclass converts between FieldData, the
 * server form, and DisplayData, the editor form, through LoadFieldData and GetAsServerData.
 * MultiData holds every file's stored value: the first file added loads the editor, and when files
 * disagree the wrapper sets MixedData, clears the display, shows a static placeholder and turns
 * read-only until multi-edit is switched on. SaveChanges converts the display back, copies it to
 * every file when mixed, and makes the saved state the new baseline.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

using MelnoTec;
using MelnoTec.Common;
using MelnoTec.DMS.Connection.Types;

using DevExpress.Mvvm;

namespace TorroNix.PropertiesManagement.Models.Editors
{
    /// <summary>
    /// A container to enable multi-edit of field values in property editors
    /// </summary>
    public class MetadataWrapper : ViewModelBase
    {
        /// <summary>
        /// The culture is set before AddFileData because loading the first file's data runs the
        /// subclass LoadFieldData, which may format with CurrentCulture; subclasses that set their
        /// own state after this constructor reload their data themselves.
        /// </summary>
        protected MetadataWrapper(string fileId, MetaField field, string data, bool isReadOnly)
        {
            Field = field;
            AdditionalText = null;
            IsReadOnly = isReadOnly;
            MultiEditActive = false;
            UpdateLanguage();

            tr.LanguageChanged += LanguageChanged;
            UpdateAdditionalText();

            AddFileData(fileId, data, isReadOnly);

            FieldHeight = GetControlHeight(Field);
            FieldWidth = GetControlWidth(Field);
            MaxLabelWidth = double.PositiveInfinity;
            WideDisplayMode = false;
            LabelColor = string.Empty;
        }

        /// <summary>
        /// Width given to editors that need little space: dates, selections, decisions and short
        /// lines.
        /// </summary>
        private static readonly double m_smallEditorSize = 400d;

        #region Factory

        public static MetadataWrapper Create(string fileId, MetaField field, string data, bool isReadOnly)
        {

            // Type names are matched exactly; any other type falls back to a plain wrapper that
            // shows the stored text unchanged.
            switch (field.Type)
            {
                case "date":
                    return new DateTimeMetadataWrapper(fileId, field, data, isReadOnly, false);
                case "datetime":
                    return new DateTimeMetadataWrapper(fileId, field, data, isReadOnly, true);
                case "line":
                    return new LineMetadataWrapper(fileId, field, data, isReadOnly);
                case "text":
                    return new TextMetadataWrapper(fileId, field, data, isReadOnly);
                case "select":
                    return new SelectionMetadataWrapper(fileId, field, data, isReadOnly);
                case "mselect":
                    return new MultiSelectionMetadataWrapper(fileId, field, data, isReadOnly);
                case "table":
                    return new TableMetadataWrapper(fileId, field, data, isReadOnly);
                case "decision":
                    return new BooleanMetadataWrapper(fileId, field, data, isReadOnly);
                default:
                    return new MetadataWrapper(fileId, field, data, isReadOnly);
            }
        }

        /// <summary>
        /// Gets the height of a control for the field.
        /// </summary>
        /// <param name="field">The metadata field.</param>
        public static double GetControlHeight(MetaField field)
        {
            // NaN leaves the height to the WPF layout; only multi-line editors get a fixed height.
            switch (field.Type)
            {
                case "datetime":
                case "date":
                case "line":
                case "select":
                case "decision":
                    return double.NaN; // Default
                case "text":
                    return 150;
                case "mselect":
                    return 80;
                case "table":
                    return 150;
                default:
                    return 0; // Invalid
            }
        }

        /// <summary>
        /// Gets the width of a control for the field.
        /// </summary>
        /// <param name="field">The metadata field.</param>
        public static double GetControlWidth(MetaField field)
        {
            switch (field.Type)
            {
                case "datetime":
                case "date":
                case "select":
                    return m_smallEditorSize;
                case "line":
                    // A line that may hold more than 50 characters stretches to the available
                    // width; for example a config "abc|80" gives 80, so the width is unbounded.
                    if (LineMetadataWrapper.GetMaxLength(field) > 50)
                        return double.PositiveInfinity;
                    else
                        return m_smallEditorSize;
                case "text":
                case "mselect":
                    return double.PositiveInfinity;
                case "decision":
                    return m_smallEditorSize;
                case "table":
                    return double.PositiveInfinity;
                default:
                    return double.PositiveInfinity;
            }
        }
        #endregion

        #region Properties

        public virtual string AdditionalText { get; private set; }
        public virtual string DefaultValue { get; private set; }
        public MetaField Field { get; private set; }
        public string Id => Field?.Id;
        public string Name => Field?.Name;
        public string Type => Field?.Type;
        public string FullName
        {
            get
            {
                // For example Name "Title" with the optional indicator gives "Title [indicator
                // text]"; without additional text it is just Name.
                if (!string.IsNullOrWhiteSpace(AdditionalText))
                    return $"{Name} [{AdditionalText}]";

                return Name;
            }
        }

        /// <summary>
        /// The currently used culture.
        /// </summary>
        public CultureInfo CurrentCulture
        {
            get => GetValue<CultureInfo>();
            set => SetValue(value);
        }

        /// <summary>
        /// Determines whether the input produced errors.
        /// </summary>        
        public bool HasErrors
        {
            get { return GetValue<bool>(); }
            set
            {
                SetValue(value, ShowErrorDisplay);
            }
        }

        /// <summary>
        /// Determines whether there are different values for different files.
        /// </summary>        
        public bool MixedData
        {
            get { return GetValue<bool>(); }
            set
            {
                SetValue(value, ShowMixedDataDisplay);
            }
        }

        /// <summary>
        /// Determines whether the field's label should be shown above it.
        /// </summary>
        public bool WideDisplayMode
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        /// <summary>
        /// The color of the label.
        /// </summary>
        public string LabelColor
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        /// <summary>
        /// The maximum width of the label.
        /// </summary>
        public double MaxLabelWidth
        {
            get => GetValue<double>();
            set => SetValue(value);
        }

        /// <summary>
        /// The height of the control.
        /// </summary>
        public double FieldHeight
        {
            get => GetValue<double>();
            protected set => SetValue(value);
        }

        public double FieldWidth
        {
            get => GetValue<double>();
            protected set => SetValue(value);
        }

        /// <summary>
        /// Unchanged, valid data is returned exactly as stored, so reading never reformats it;
        /// edits and invalid data go through GetAsServerData.
        /// </summary>
        public string GetCurrentData()
        {
            if (HasChanges || HasInvalidFieldData)
                return GetAsServerData();
            else
                return FieldData;
        }

        public virtual string DisplayData
        {
            get => GetValue<string>();
            set
            {
                // Every edit runs CheckEditState, which switches multi-edit on once several files
                // are loaded.
                SetValue(value, CheckEditState);
            }
        }

        public string FieldData
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        public virtual bool ShowRawFieldData
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        /// <summary>
        /// Gets the raw data of the metadata field.
        /// </summary>
        public virtual string RawData => FieldData;

        /// <summary>
        /// Determines wether the field data is invalid - a different validation currently in use.
        /// </summary>
        public virtual bool HasInvalidFieldData { get; protected set; }

        /// <summary>
        /// The intial data which initialized this wrapper.
        /// </summary>
        protected string InitialData { get; set; }

        /// <summary>
        /// The intial data which initialized this wrapper.
        /// </summary>
        protected string InitialDisplayData { get; set; }

        /// <summary>
        /// Determines whether the display data has been modified.
        /// </summary>
        public virtual bool HasChanges
        {
            get
            {
                // Read-only wins; with mixed data the display was cleared, so any non-empty text
                // is a change; otherwise a blank initial value counts as empty, so whitespace
                // alone is no change, while initial "a" and display null is one.
                if (IsReadOnly)
                    return false;

                if (MixedData)
                    return !string.IsNullOrEmpty(DisplayData);

                if (string.IsNullOrWhiteSpace(InitialDisplayData))
                    return !string.IsNullOrWhiteSpace(DisplayData);
                else
                    return !InitialDisplayData.Equals(DisplayData);
            }
        }

        public bool HasData
        {
            get
            {
                // Mixed data that cannot be edited reports no data, since nothing common to all
                // files is shown.
                if (MixedData && IsReadOnly)
                    return false;

                return HasDataInternal;
            }
        }

        /// <summary>
        /// For line types with a mask field this should return false if there is just mask content.
        /// </summary>
        protected virtual bool HasDataInternal
        {
            get
            {
                return !string.IsNullOrWhiteSpace(DisplayData);
            }
        }

        public virtual bool CanSave
        {
            get
            {
                return HasChanges && !HasErrors && !IsReadOnly;
            }
        }

        public bool IsReadOnly
        {
            // HasErrors or any file added as read-only makes the wrapper read-only regardless of
            // the stored flag.
            get => GetValue<bool>() || MandatedReadOnly;
            set => SetValue(value, UpdateAdditionalText);
        }

        public bool IsOptional
        {
            get => GetValue<bool>();
            set => SetValue(value, UpdateAdditionalText);
        }

        public bool IsDeleted
        {
            get => GetValue<bool>();
            set => SetValue(value, UpdateAdditionalText);
        }

        public bool ArchiveMode
        {
            get => GetValue<bool>();
            set => SetValue(value, UpdateAdditionalText);
        }

        public bool Continue
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }

        public virtual bool IsInvalid => false;
        #endregion

        #region Functions

        protected virtual void LoadFieldData()
        {
            // The base form shows the stored text unchanged and makes it the baseline for
            // HasChanges.
            DisplayData = FieldData;
            InitialDisplayData = DisplayData;
            CheckCurrentData();
        }

        /// <summary>
        /// Updates depending on data and field data on save.
        /// </summary>
        protected virtual void UpdateOnSave()
        {
            // After a save the current values become the baseline, so HasChanges is false until
            // the next edit.
            InitialData = FieldData;
            InitialDisplayData = DisplayData;

            CheckCurrentData();
        }

        /// <summary>
        /// Sets the initial data and field data from the data parameter.<br/>
        /// This function is used when the data is updated from another source (e.g. on the web based UI).<br/>
        /// This function shouldn't be called when a user makes a change!
        /// </summary>
        /// <param name="data"></param>
        public void LoadData(string data)
        {
            // Both the initial and current stored value are replaced before reloading, so any
            // unsaved edit is discarded.
            InitialData = data;
            FieldData = data;

            LoadFieldData();
        }

        /// <summary>
        /// Checks the current data to see if it is valid for saving.
        /// </summary>
        protected virtual void CheckCurrentData()
        {
        }

        public void SaveChanges()
        {
            // CanSave already excludes read-only, error and unchanged states, so nothing is
            // written in those cases.
            if (!CanSave)
                return;

            UpdateFieldData();

            if (MixedData)
            {
                // The saved value now applies to every file.
                foreach (var key in MultiData.Keys.ToList())
                    MultiData[key] = FieldData;

                // Clearing MixedData runs ShowMixedDataDisplay, which hides the static text unless
                // an error is shown.
                MixedData = false;
            }

            UpdateOnSave();
        }

        /// <summary>
        /// Update the field's language assets (entries, resources, bindings, etc.)
        /// </summary>
        protected virtual void UpdateLanguage()
        {
            CurrentCulture = TranslationManager.CurrentCulture;
        }

        private void LanguageChanged(object sender, EventArgs e)
        {
            UpdateLanguage();
        }

        protected virtual string GetAsServerData()
        {
            return DisplayData;
        }

        private void UpdateFieldData()
        {
            // While HasErrors is set, FieldData keeps its previous value.
            if (HasErrors)
                return;

            FieldData = GetAsServerData();
        }

        protected virtual void SetFieldDataToNull()
        {
            // The display is cleared first, so the base GetAsServerData yields null for FieldData.
            DisplayData = null;

            UpdateFieldData();
        }

        protected virtual void RestoreFieldData()
        {
            // Used when all files agree, so the first entry stands for all; with no files
            // FieldData becomes null.
            FieldData = MultiData?.Any() == true ? MultiData.First().Value : null;

            LoadFieldData();
        }

        public bool ShowMultiEditOption => !MandatedReadOnly && Files?.Length > 1;

        public bool MultiEditActive
        {
            get => GetValue<bool>();
            set => SetValue(value, ToggleMultiEdit);
        }
        public bool ShowStaticTextDisplay
        {
            get => GetValue<bool>();
            set => SetValue(value);
        }
        
        public string StaticText
        {
            get => GetValue<string>();
            set => SetValue(value);
        }
        /// <summary>
        /// Read-only flag per file id as passed to AddFileData; one true entry makes the whole
        /// wrapper read-only.
        /// </summary>
        protected Dictionary<string, bool> m_fixedReadOnly;

        protected bool MandatedReadOnly => HasErrors || m_fixedReadOnly?.Any(a => a.Value) == true;

        public void AddFileData(string fileId, string data, bool isReadOnly = false)
        {
            // Only the first file added loads the editor through LoadData; later files are only
            // recorded, and a repeated id only replaces its stored value.
            if (m_fixedReadOnly == null)
                m_fixedReadOnly = new Dictionary<string, bool>();

            m_fixedReadOnly[fileId] = isReadOnly;

            if (MultiData == null)
                MultiData = new Dictionary<string, string>();

            if (MultiData.ContainsKey(fileId))
                MultiData[fileId] = data;
            else if (MultiData.Count == 0)
            {
                MultiData.Add(fileId, data);

                LoadData(data);
            }
            else
                MultiData.Add(fileId, data);

            // Each file is compared with FieldData, the first file's value; for example files A
            // "x" and B "y" give mixed data, so the field turns read-only and its display is
            // cleared. The flag is only OR-ed here, and since the getter includes
            // MandatedReadOnly, a read-only file also stores true.
            MixedData = MultiData?.Count > 1 && MultiData.Values.Any(e => !string.Equals(e, FieldData));
            IsReadOnly |= MixedData;

            if (MixedData)
                SetFieldDataToNull();

            // IsReadOnly and Files are computed, so their bindings are notified directly.
            RaisePropertiesChanged(nameof(IsReadOnly), nameof(Files));
        }

        public void ClearFileData(string fileId = null)
        {
            if (MultiData == null)
                return;

            // A blank id removes every file; an id not present changes nothing.
            if (string.IsNullOrWhiteSpace(fileId))
            {
                m_fixedReadOnly.Clear();
                MultiData.Clear();
            }
            else
            {
                if (!MultiData.ContainsKey(fileId))
                    return;

                MultiData.Remove(fileId);

                if (m_fixedReadOnly.ContainsKey(fileId))
                    m_fixedReadOnly.Remove(fileId);
            }

            // Compared with the first remaining value rather than FieldData, which may have been
            // cleared while data was mixed.
            MixedData = MultiData?.Count > 1 && MultiData.Values.Any(e => !string.Equals(e, MultiData.Values.First()));
            IsReadOnly |= MixedData;

            // With no files left the display is emptied and reloaded; if the remaining files now
            // agree and the value had been cleared, their shared value is restored.
            if (MultiData.Count == 0)
            {
                SetFieldDataToNull();

                LoadFieldData();
            }
            else if (!MixedData && FieldData == null)
                RestoreFieldData();

            RaisePropertiesChanged(nameof(IsReadOnly), nameof(Files));
        }

        public string[] Files => MultiData?.Keys.ToArray();

        public ReadOnlyDictionary<string, string> FilesWithData => new ReadOnlyDictionary<string, string>(MultiData ?? new Dictionary<string, string>());

        protected void CheckEditState()
        {
            // Only a real change on a multi-file wrapper switches multi-edit on, which runs
            // ToggleMultiEdit.
            if (HasChanges)
            {
                if (MultiData?.Count > 1)
                    MultiEditActive = true;
            }
        }

        private void ToggleMultiEdit()
        {
            // Only acts for several files that are not forced read-only.
            if (MandatedReadOnly || !(MultiData?.Count > 1))
                return;

            if (MultiEditActive)
            {
                // Switching on over mixed data unlocks the editor with an empty value, which
                // SaveChanges then writes to every file.
                if (MixedData)
                {
                    ShowStaticTextDisplay = false;
                    IsReadOnly = false;

                    SetFieldDataToNull();
                }
            }
            else
            {
                // Switching off locks mixed data behind the placeholder again; for agreeing files
                // the shared stored value is reloaded, discarding the edit.
                if (MixedData)
                {
                    ShowStaticTextDisplay = true;
                    IsReadOnly = true;

                    SetFieldDataToNull();
                }
                else
                    RestoreFieldData();
            }
        }
        #endregion

        #region Translatable properties

        /// <summary>
        /// Maps each file id to its stored value in server form.
        /// </summary>
        protected Dictionary<string, string> MultiData
        {
            get => GetValue<Dictionary<string, string>>();
            set => SetValue(value);
        }
        #endregion

        #region Additional text functions

        private void UpdateAdditionalText()
        {
            // Only one note is shown: field read-only first, then deleted, then optional.
            if (Field?.ReadOnly == true)
                AdditionalText = tr._("@TorroNix.PropertiesManagement.PropertyEditors.ReadOnlyText");
            else if (IsDeleted)
                AdditionalText = tr._("@TorroNix.PropertiesManagement.PropertyEditors.DeletedText");
            else if (IsOptional)
                AdditionalText = tr._("@MelveVo.General.FieldIsOptionalIndicator");
            else
                AdditionalText = null;
        }
        #endregion

        #region Static display functions

        protected virtual void ShowErrorDisplay()
        {
            // HasErrors feeds MandatedReadOnly, so IsReadOnly bindings are refreshed along with
            // the error text.
            if (HasErrors)
            {
                StaticText = ErrorText;
                ShowStaticTextDisplay = true;
                RaisePropertyChanged(nameof(IsReadOnly));
            }
        }

        protected virtual void ShowMixedDataDisplay()
        {
            // Mixed data replaces the editor with an angle-bracketed placeholder and clears the
            // display; the static text is hidden again only when no error is showing.
            if (MixedData)
            {
                StaticText = MixedDataText;
                ShowStaticTextDisplay = true;
                SetFieldDataToNull();
            }
            else if (!HasErrors)
                ShowStaticTextDisplay = false;
        }

        protected virtual string ErrorText => tr._("@TorroNix.PropertiesManagement.PropertyEditors.InvalidDataText");

        protected virtual string MixedDataText => $"<{tr._("@TorroNix.PropertiesManagement.PropertyEditors.MixedDataText")}>";
        #endregion
    }
}
