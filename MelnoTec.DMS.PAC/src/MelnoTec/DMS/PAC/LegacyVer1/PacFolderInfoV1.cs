/*
 * Converts a V1 folder description into the current PacFolderInfo. It copies the audit fields
 * unchanged and merges the two separate V1 field lists into one Fields array, marking per-version
 * fields through PacFolderFieldV1.ToCurrentVersion(true). V1 stores no configuration, so an empty
 * one is filled in.
 */
using MelnoTec.DMS.PAC;
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace MelnoTec.DMS.PAC.LegacyVer1
{
    [Serializable]
    [DataContract(Namespace="", Name="PacFolderInfo")]
    public class PacFolderInfoV1
    {
        [DataMember(Order=1)]
        public string Id;
        [DataMember(Order=2)]
        public DateTime Created;
        [DataMember(Order=3)]
        public string CreatedBy;

        [DataMember(Order=4, EmitDefaultValue=false, IsRequired=false)]
        public DateTime? Modified;

        [DataMember(Order=5, EmitDefaultValue=false, IsRequired=false)]
        public string ModifiedBy;

        [DataMember(Order=6)]
        public PacFolderFieldV1[] PerFileFields;
        [DataMember(Order=7)]
        public PacFolderFieldV1[] PerVersionFields;

        public PacFolderInfoV1()
        {
        }

        public PacFolderInfo ToCurrentVersion()
        {
            PacFolderInfo xResult = new PacFolderInfo
            {
                Id = this.Id,
                Created = this.Created,
                CreatedBy = this.CreatedBy,
                Modified = this.Modified,
                ModifiedBy = this.ModifiedBy
            };

            List<PacFolderField> xFields = new List<PacFolderField>();

            // Either V1 list may be null after deserialization; a null list simply contributes no
            // fields.
            if (this.PerFileFields != null)
            {
                xFields.AddRange(from xEntry in this.PerFileFields select xEntry.ToCurrentVersion(false));
            }

            if (this.PerVersionFields != null)
            {
                // Per-file fields are added first, so a FieldId present in both lists is kept
                // once, without the PerVersion flag. ToArray runs the whole query before AddRange
                // adds anything, so the check sees only per-file fields. For example, per-file {A}
                // and per-version {A, B, B} give A, B, B.
                xFields.AddRange((from xEntry in this.PerVersionFields
                                  where !(from xAddedField in xFields
                                          where xAddedField.FieldId == xEntry.FieldId
                                          select xAddedField).Any()
                                  select xEntry.ToCurrentVersion(true)).ToArray());
            }

            xResult.Fields = xFields.ToArray();
            // An empty array rather than null, since V1 has no configuration to carry over.
            xResult.Configuration = new PacStringKeyValue[0];
            return xResult;
        }
    }
}
