using System.Collections.Generic;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    /// <summary>
    ///  Model for a translatable separate message in a PO file
    /// </summary>
    internal class PoEntry
    {
        #region Fields

        private string m_msgid;
        private readonly List<string> m_comments = new List<string>();

        #endregion

        public PoEntry()
        {
        }

        public string MsgId { get { return m_msgid; } set { m_msgid = value; } }
        /// <summary>
        /// The list instance is fixed; callers add comments to it instead of replacing it.
        /// </summary>
        public List<string> Comments { get { return m_comments; } }
    }

    /// <summary>
    ///  Model for a group of translatable messages belonging together in a PO file
    /// </summary>
    internal class PoGroup
    {
        #region Fields

        private string m_id, m_comment;
        /// <summary>
        /// Entries keyed by message id; a duplicate key throws on Add and replaces the entry
        /// through the indexer.
        /// </summary>
        private readonly Dictionary<string, PoEntry> m_lookup = new Dictionary<string, PoEntry>();

        #endregion

        public PoGroup()
        {
        }

        public string Id { get { return m_id; } set { m_id = value; } }
        public string Comment { get { return m_comment; } set { m_comment = value; } }
        public Dictionary<string, PoEntry> Entries { get { return m_lookup; } }
    }
}
