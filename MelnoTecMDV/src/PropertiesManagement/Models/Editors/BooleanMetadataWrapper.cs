/*
 * Presents a yes/no field as a choice between two translated captions, while the stored server
 * value stays "1" or "0". Field initializers run before the base constructor, so the captions and
 * values are already set when the base constructor loads data through the LoadFieldData override.
 * The constructor then builds the caption list and a caption-to-icon map from the field's XML
 * selection configuration. GetAsServerData maps a chosen caption back to its server value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

using TorroNix.FieldManagement.Models;

using MelnoTec.Common;
using MelnoTec.DMS.Connection.Types;

using DevExpress.Mvvm.DataAnnotations;

namespace TorroNix.PropertiesManagement.Models.Editors
{
    /// <summary>
    /// Represents a boolean metadata field
    /// </summary>
    internal class BooleanMetadataWrapper : MetadataWrapper
    {
        private readonly string m_yesIcon = "pack://application:,,,/MelnoTecMDV;component/Resources/Spell_Holy_SealOfSacrifice.png";
        private readonly string m_noIcon = "pack://application:,,,/MelnoTecMDV;component/Resources/WhiteX.png";

        private readonly string m_yesText = MelnoTec.Common.tr._("@TorroNix.PropertiesManagement.PropertyEditors.Boolean.YesCaption");
        private readonly string m_yesValue = "1";
        private readonly string m_noText = MelnoTec.Common.tr._("@TorroNix.PropertiesManagement.PropertyEditors.Boolean.NoCaption");
        private readonly string m_noValue = "0";

        internal BooleanMetadataWrapper(string fileId, MetaField field, string data, bool isReadOnly) : base(fileId, field, data, isReadOnly)
        {
            // Exactly these two captions are offered, yes first, and AllowCustomItem false keeps
            // free text out.
            AvailableItems = new List<string>();
            AvailableItems.Add(m_yesText);
            AvailableItems.Add(m_noText);

            AssignedIcons = new Dictionary<string, string>();
            AssignedIcons.Add(m_yesText, null);
            AssignedIcons.Add(m_noText, null);

            ShowIcons = true;
            AllowCustomItem = false;

            // A missing or malformed configuration is logged and leaves configuration null, so
            // both captions fall back to the bundled icons.
            SelectionConfiguration configuration = null;
            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(SelectionConfiguration));
                configuration = (SelectionConfiguration)xmlSerializer.Deserialize(new StringReader(Field.Config));
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }

            if (configuration != null)
            {
                // Images are matched to Values by index; for example Values ["0","1"] with Images
                // [a, b] give the no caption a and the yes caption b, while other values and
                // images past the end are ignored.
                for (int i = 0; i < configuration.Values.Length; i++)
                {
                    var item = configuration.Values[i];
                    if (configuration.Images != null && configuration.Images.Length > i)
                    {
                        if (item.Equals(m_yesValue))
                            AssignedIcons[m_yesText] = configuration.Images[i];
                        else if (item.Equals(m_noValue))
                            AssignedIcons[m_noText] = configuration.Images[i];
                    }
                }
            }

            // Blank entries from the configuration are also replaced, so each caption ends with an
            // icon.
            if (string.IsNullOrWhiteSpace(AssignedIcons[m_yesText]))
                AssignedIcons[m_yesText] = m_yesIcon;

            if (string.IsNullOrWhiteSpace(AssignedIcons[m_noText]))
                AssignedIcons[m_noText] = m_noIcon;
        }

        #region Properties

        public bool ShowIcons { get; private set; }
        public bool AllowCustomItem { get; private set; }
        public Dictionary<string, string> AssignedIcons { get; private set; }
        public List<string> AvailableItems { get; private set; }

        [Command]
        public void Clear()
        {
            DisplayData = null;
        }

        /// <summary>
        /// Shows the caption instead of "1" or "0"; any other value passes through from the base as
        /// stored.
        /// </summary>
        public override string RawData
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(FieldData))
                {
                    if (FieldData.Equals(m_yesValue))
                        return m_yesText;

                    if (FieldData.Equals(m_noValue))
                        return m_noText;
                }

                return base.RawData;
            }
        }

        #endregion

        #region Override

        /// <summary>
        /// Data that is neither "1" nor "0" is flagged invalid and shown empty; copying the result
        /// into InitialDisplayData makes the loaded state count as unchanged.
        /// </summary>
        protected override void LoadFieldData()
        {
            HasInvalidFieldData = false;

            if (!string.IsNullOrWhiteSpace(FieldData))
            {
                if (FieldData.Equals(m_yesValue))
                    DisplayData = m_yesText;
                else if (FieldData.Equals(m_noValue))
                    DisplayData = m_noText;
                else
                {
                    HasInvalidFieldData = true;
                    DisplayData = null;
                }
            }
            else
                DisplayData = null;

            InitialDisplayData = DisplayData;
        }

        /// <summary>
        /// Non-blank text matching neither caption sets HasErrors, which also makes the wrapper
        /// read-only through MandatedReadOnly; null is returned.
        /// </summary>
        protected override string GetAsServerData()
        {
            if (!string.IsNullOrWhiteSpace(DisplayData))
            {
                if (DisplayData.Equals(m_yesText))
                    return m_yesValue;
                else if (DisplayData.Equals(m_noText))
                    return m_noValue;

                HasErrors = true;
            }

            return null;
        }

        /// <summary>
        /// Stops the drop-down from opening while the field is read-only.
        /// </summary>
        [Command]
        public void PopupOpening(DevExpress.Xpf.Editors.OpenPopupEventArgs args)
        {
            args.Cancel = IsReadOnly;
        }

        #endregion
    }
}
