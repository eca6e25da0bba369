/*
 * Holds the V1 per-version data of a document and converts it into the current PacVersionInfo.
 * Scalar fields are copied, and each V1 field data entry is converted through its own
 * ToCurrentType.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace MelnoTec.DMS.PAC.LegacyVer1
{
    /// <summary>
    /// Enthält versionsspezifische Informationen zu einem Dokument.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "", Name = "PacVersionInfo")]
    public class PacVersionInfoV1
    {
        [DataMember(Order = 1)]
        public string Version;
        [DataMember(Order = 2)]
        public DateTime Created;
        [DataMember(Order = 3)]
        public string CreatedBy;
        [DataMember(Order = 4)]
        public long Size;
        [DataMember(Order = 5)]
        public string Hash;
        [DataMember(Order = 6)]
        public PacFieldDataV1[] FieldData;

        public PacVersionInfoV1()
        {
        }

        public PacVersionInfo ToCurrentVersion()
        {
            PacVersionInfo xResult = new PacVersionInfo();
            xResult.Version = this.Version;
            // V1 has a single version string, so it fills both Version and BinaryVersion.
            xResult.BinaryVersion = this.Version;
            xResult.Created = this.Created;
            xResult.CreatedBy = this.CreatedBy;
            xResult.Size = this.Size;
            xResult.Hash = this.Hash;
            // A null V1 FieldData array leaves FieldData unassigned instead of producing an empty
            // array.
            if (this.FieldData != null)
            {
                xResult.FieldData = (from xEntry in this.FieldData 
                                     select xEntry.ToCurrentType()).ToArray();
            }
            return xResult;
        }
    }
}
