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
