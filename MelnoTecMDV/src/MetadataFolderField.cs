/*
 * Pairs a metadata field with its per-folder flags and default text. Optional and Continue are
 * boolean views over single bits of Flags, so writing either one changes Flags, and writing Flags
 * changes what both report. Continue is inverted: it is true while the NoContinue bit is clear.
 */
namespace TorroNix
{
    using System;
    using System.Linq.Expressions;
    using System.Runtime.InteropServices;
    using System.Xml.Serialization;
    using MelnoTec.Common;
    using MelnoTec.DMS.Connection;
    using MelnoTec.DMS.Connection.Types;

    internal class MetadataFolderField
    {
        public MetadataFolderField(MetadataField field, FieldFlags flags, string defaultValue)
        {
            this.MetadataField = field;
            this.Flags = flags;
            this.DefaultValue = defaultValue;
        }

        public MetadataField MetadataField { get; private set; }

        public bool Optional
        {
            get
            {
                return this.Flags.HasFlag(FieldFlags.Optional);
            }
            set
            {
                // Sets or clears only the Optional bit and leaves every other flag as it was.
                if (value)
                    this.Flags |= FieldFlags.Optional;
                else
                    this.Flags &= ~FieldFlags.Optional;
            }
        }

        public bool Continue
        {
            get
            {
                return !this.Flags.HasFlag(FieldFlags.NoContinue);
            }
            set
            {
                // Inverted mapping: Continue = true clears NoContinue, Continue = false sets it.
                if (value)
                    this.Flags &= ~FieldFlags.NoContinue;
                else
                    this.Flags |= FieldFlags.NoContinue;
            }
        }

        public FieldFlags Flags
        {
            get
            {
                return flags;
            }
            set
            {
                this.flags = value;
            }
        }

        /// <summary>
        /// Backing field for Flags; its first value comes from the constructor.
        /// </summary>
        private FieldFlags flags;

        public string DefaultValue { get; set; }
    }
}
