/*
 * Wraps one metadata field for a field-configuration tab. It tracks the field's flags and default
 * value against the values passed to the constructor, so it can report whether they changed.
 * Optional and Continue are boolean views of single bits in Flags, and each has a yes or no image
 * name for display. Read-only state comes from the parent tab, and value changes on the wrapped
 * field are passed on as property change notifications.
 */
using System;
using MelnoTec.Common;
using MelnoTec.DMS.Connection.Types;
using DevExpress.Mvvm;

namespace TorroNix.PropertiesManagement.Models.TabModels
{
    class MetaFieldModel : ViewModelBase
    {
        private MetaFieldsTabModel m_parent;
        private FieldFlags m_flags;

        private FieldFlags m_InitialFlags;
        private String m_InitialDefaultValue;

        /// <summary>
        /// The initial values are stored before the properties are assigned, so HasChanges starts
        /// out false.
        /// </summary>
        public MetaFieldModel(MetaFieldsTabModel parent, MetadataField field, FieldFlags flags, string defaultValue, bool added = false)
        {
            m_parent = parent;
            Added = added;
            MetadataField = field;
            field.ValuesChanged += Field_ValuesChanged;

            m_InitialFlags = flags;
            Flags = flags;

            m_InitialDefaultValue = defaultValue;
            DefaultValue = defaultValue;
        }

        private void Field_ValuesChanged(object sender, EventArgs e)
        {
            RaisePropertiesChanged();
        }

        public bool IsReadOnly
        {
            get
            {
                return m_parent.IsReadOnly;
            }
        }

        /// <summary>
        /// Compares only against the constructor values, so a change that is reverted reports no
        /// change. For example, turning Optional on and then off again restores the same Flags.
        /// Added and the wrapped field are not considered.
        /// </summary>
        internal bool HasChanges
        {
            get
            {
                if (m_InitialFlags != Flags)
                {
                    return true;
                }
                if (m_InitialDefaultValue != DefaultValue)
                {
                    return true;
                }

                return false;
            }
        }

        public bool Added { get; private set; }

        public MetadataField MetadataField { get; private set; }

        public bool Optional
        {
            get
            {
                return Flags.HasFlag(FieldFlags.Optional);
            }
            set
            {
                if (value == true)
                {
                    Flags |= FieldFlags.Optional;
                }
                else
                {
                    Flags &= ~FieldFlags.Optional;
                }

                RaisePropertiesChanged(nameof(Optional));
                RaisePropertiesChanged(nameof(OptionalImageName));
            }
        }

        /// <summary>
        /// This is the inverse of the DontContinue bit: when the bit is set, Continue reads false.
        /// </summary>
        public bool Continue
        {
            get
            {
                return !Flags.HasFlag(FieldFlags.DontContinue);
            }
            set
            {
                if (value == true)
                {
                    Flags &= ~FieldFlags.DontContinue;
                }
                else
                {
                    Flags |= FieldFlags.DontContinue;
                }

                RaisePropertiesChanged(nameof(Continue));
                RaisePropertiesChanged(nameof(ContinueImageName));
            }
        }

        /// <summary>
        /// The setter raises Optional and Continue even when the value is unchanged. The image name
        /// properties are raised only by the Optional and Continue setters.
        /// </summary>
        public FieldFlags Flags
        {
            get
            {
                return m_flags;
            }
            set
            {
                m_flags = value;
                RaisePropertiesChanged(nameof(Optional));
                RaisePropertiesChanged(nameof(Continue));
            }
        }

        public string DefaultValue
        {
            get
            {
                return GetValue<string>(nameof(DefaultValue));
            }
            set
            {
                SetValue(value, nameof(DefaultValue));
            }
        }

        public string Name
        {
            get
            {
                return MetadataField.Name;
            }
        }

        public string FieldType
        {
            get
            {
                return MetadataField.FieldType;
            }
        }

        public String OptionalImageName
        {
            get
            {
                return YesNo(Optional);
            }
        }

        public String ContinueImageName
        {
            get
            {
                return YesNo(Continue);
            }
        }

        /// <summary>
        /// Maps a flag to one of two image file names used for display.
        /// </summary>
        private string YesNo(bool bvalue)
        {
            if (!bvalue)
            {
                return "no.png";
            }

            return "yes.png";
        }

    }
}
