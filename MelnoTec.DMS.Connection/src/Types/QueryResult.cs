
namespace MelnoTec.DMS.Connection.Types
{
    /// <summary>
    /// The result of the query request
    /// </summary>
    public class QueryResult
    {
        /// <summary>
        /// The field is named for a file, but the comment below calls it the version guid; Versions
        /// holds the matching versions of that entry.
        /// </summary>
        private string m_fileGUID;
        /// <summary>
        /// The guid of the version
        /// </summary>
        public string FileGUID
        {
            get
            {
                return m_fileGUID;
            }
            set
            {
                m_fileGUID = value;
            }
        }

        /// <summary>
        /// Null when the setter has never been called, so callers must check before iterating.
        /// </summary>
        private ResultData[] m_versions;
        /// <summary>
        /// The matches of the found versions
        /// </summary>
        public ResultData[] Versions
        {
            get
            {
                return m_versions;
            }
            set
            {
                m_versions = value;
            }
        }

        /// <summary>
        /// Null when not set; it holds the credentials that came back with this result.
        /// </summary>
        private Credential[] m_credentials;

        /// <summary>
        /// The found credentials for this file
        /// </summary>
        public Credential[] Credentials
        {
            get
            {
                return m_credentials;
            }
            set
            {
                m_credentials = value;
            }
        }
    }
}
