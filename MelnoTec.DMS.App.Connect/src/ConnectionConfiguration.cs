/*
 * Holds client-side settings for a connection, marked for data-contract serialization under the
 * Connect namespace; it is a plain holder with no validation, so either array may be null.
 */
using System.Runtime.Serialization;

namespace MelnoTec.DMS.App.Connect
{
    [DataContract(Namespace = "http://schemas.melnotec.com/MelveVo/Connect")]
    public class ConnectionConfiguration
    {
        /// <summary>
        /// Backing field names differ from the property names; because DataMember sits on the
        /// properties, the serialized member names follow the properties, for example
        /// DisplayedVersionFields.
        /// </summary>
        private int search_VersionFields;
        [DataMember]
        public int DisplayedVersionFields
        {
            get { return this.search_VersionFields; }
            set { this.search_VersionFields = value; }
        }

        private string mgmt_DefaultVersionIncrement;
        [DataMember]
        public string DefaultVersionIncrement
        {
            get { return this.mgmt_DefaultVersionIncrement; }
            set { this.mgmt_DefaultVersionIncrement = value; }
        }

        private ArchiveTimespan[] mgmt_ArchiveTimespans;
        [DataMember]
        public ArchiveTimespan[] ArchiveTimespans
        {
            get { return this.mgmt_ArchiveTimespans; }
            set { this.mgmt_ArchiveTimespans = value; }
        }

        private string[] infos;
        [DataMember]
        public string[] Infos
        {
            get { return this.infos; }
            set { this.infos = value; }
        }
    }
}
