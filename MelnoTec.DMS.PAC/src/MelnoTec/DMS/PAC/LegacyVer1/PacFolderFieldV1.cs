/*
 * Converts a V1 folder field, which is a field id plus an optional flag, into the current
 * PacFolderField, folding that flag and the caller's per-file or per-version choice into
 * PacFieldFlags.
 */
using System;
using System.Runtime.Serialization;

namespace MelnoTec.DMS.PAC.LegacyVer1
{
    [Serializable]
    [DataContract(Namespace="", Name="PacFolderField")]
    public class PacFolderFieldV1
    {
        [DataMember(Order=1)]
        public string FieldId;
        [DataMember(Order=2)]
        public bool Optional;

        public PacFolderFieldV1()
        {
        }

        /// <summary>
        /// isVersion says which V1 list the field came from. For example, an optional field from
        /// the per-version list gets Optional | PerVersion, and a required per-file field keeps
        /// None.
        /// </summary>
        public PacFolderField ToCurrentVersion(bool isVersion)
        {
            PacFolderField xResult = new PacFolderField();
            xResult.FieldId = this.FieldId;
            xResult.Flags = PacFieldFlags.None;
            if (this.Optional)
            {
                xResult.Flags |= PacFieldFlags.Optional;
            }
            if (isVersion)
            {
                xResult.Flags |= PacFieldFlags.PerVersion;
            }
            return xResult;
        }
    }
}
