using System;

namespace MelnoTec.DMS.Connection.Types
{
    /// <summary>
    /// Represent the metatdata field in the file system
    /// </summary>
    public class MetaField
    {
        /// <summary>
        /// The type given to a field whose type is not known: a single line of text
        /// </summary>
        public const string Lookup = "line";

        /// <summary>
        /// Names 017 and 026 use for the types (yes/no, selection, date, date and time) and the stored yes/no values
        /// </summary>
        public const string TYPE_BOOLEAN = "decision", TYPE_ENUM = "select", TYPE_DATE_DMY = "date", TYPE_DATE_MDY = "datetime", VALUE_BOOLEAN_TRUE = "1", VALUE_BOOLEAN_FALSE = "0";

        /// <summary>
        /// The guid of the metadata field
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The name of the metadata field
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Serverside ordering number. Not allowed for saving
        /// </summary>
        public int Num { get; set; }

        /// <summary>
        /// The type of the metadata field
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Additional Configuration of the metadata field
        /// </summary>
        public string Config { get; set; }

        /// <summary>
        /// Determines the accessibility of the value
        /// </summary>
        public bool ReadOnly { get; set; }

        /// <summary>
        /// Determines the accessibility of the config
        /// </summary>
        public bool ConfigReadOnly { get; set; }
    }
}
