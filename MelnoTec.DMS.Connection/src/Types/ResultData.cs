using System;
using System.Collections.Generic;

namespace MelnoTec.DMS.Connection.Types
{
    /// <summary>
    /// Represents a information for a version
    /// </summary>
    public class ResultData
    {
        /// <summary>
        /// The number of the version
        /// </summary>
        private string m_version;

        /// <summary>
        /// The number of the version
        /// </summary>
        public string Version
        {
            // Version is kept as a string, not a number, so it keeps the server's own format, such
            // as a dotted multi-part version.
            get
            {
                return m_version;
            }
            set
            {
                m_version = value;
            }
        }

        /// <summary>
        /// The matches within the version
        /// </summary>
        private Dictionary<string, string> m_highlights = new Dictionary<string, string>();

        /// <summary>
        /// The matches within the version
        /// </summary>
        public Dictionary<string, string> Highlights
        {
            // Starts empty, but the setter can replace it with null.
            get
            {
                return m_highlights;
            }
            set
            {
                m_highlights = value;
            }
        }
    }
}
