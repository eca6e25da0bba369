/*
 * Holds one V1 journal record and converts it into the current PacJournalEntry. Identity, user and
 * name are copied directly. The V1 operation enum becomes an action name string, and the V1 date
 * and version fields become key/value parameters. Clone makes a field-by-field copy, offered both
 * as a typed method and through ICloneable.
 */
using System;
using System.Security;
using System.Runtime.Serialization;

namespace MelnoTec.DMS.PAC.LegacyVer1
{
    [Serializable]
    [DataContract(Namespace = "", Name = "PacJournalEntry")]
    class PacJournalEntryV1 : ICloneable
    {
        [DataMember(Order = 1)]
        public uint Id;
        [DataMember(Order = 2)]
        public DateTime Timestamp;
        [DataMember(Order = 3)]
        public string ItemId;
        [DataMember(Order = 4)]
        public string Name;
        [DataMember(Order = 5)]
        public string User;
        [DataMember(Order = 6)]
        public PacJournalOpV1 Action;

        [DataMember(Order = 7)]
        public DateTime Created;

        [DataMember(Order = 8)]
        public DateTime? Archived;

        [DataMember(Order = 9)]
        public DateTime? ExpirationDate;

        [DataMember(Order = 10)]
        public string MaxVersion;

        public PacJournalEntryV1() { }

        #region ICloneable Members

        /// <summary>
        /// MemberwiseClone copies every field. All fields are value types or strings, so the copy
        /// shares nothing that can change.
        /// </summary>
        public PacJournalEntryV1 Clone()
        {
            return (PacJournalEntryV1)MemberwiseClone();
        }

        #endregion

        #region ICloneable Members

        object ICloneable.Clone()
        {
            return Clone();
        }

        #endregion

        public PacJournalEntry ToCurrentVersion()
        {
            PacJournalEntry xResult = new PacJournalEntry();
            xResult.Id = this.Id;
            xResult.Timestamp = this.Timestamp;
            // The V1 User value goes into UserDisplayName.
            xResult.UserDisplayName = this.User;
            xResult.ItemId = this.ItemId;
            // Every converted entry gets the FSEntry item type, whatever its Action.
            xResult.ItemType = PacJournalItemType.FSEntry.ToString();
            xResult.Name = this.Name;

            // Only the five listed operations are mapped, and CreateVersion becomes the Version
            // action name. Any other value leaves Action unassigned.
            switch (this.Action)
            {
                case (PacJournalOpV1.Archive):
                    xResult.Action = PacJournalAction.Archive.ToString();
                    break;
                case (PacJournalOpV1.Create):
                    xResult.Action = PacJournalAction.Create.ToString();
                    break;
                case (PacJournalOpV1.CreateVersion):
                    xResult.Action = PacJournalAction.Version.ToString();
                    break;
                case (PacJournalOpV1.Delete):
                    xResult.Action = PacJournalAction.Delete.ToString();
                    break;
                case (PacJournalOpV1.Import):
                    xResult.Action = PacJournalAction.Import.ToString();
                    break;
            }

            var xParameter = new System.Collections.Generic.List<PacStringKeyValue>();
            // Created is always added. DateTime.ToString uses the current culture, so the stored
            // text depends on the thread's culture at conversion time.
            xParameter.Add( new PacStringKeyValue{ Key = PacJournalParameterName.Created.ToString(), Value = Created.ToString() } );
            // Archived and ExpirationDate are added only when set. An entry with Archived set and
            // no expiration date gets three parameters: Created, Archived and Version.
            if(Archived.HasValue)
                xParameter.Add(new PacStringKeyValue { Key = PacJournalParameterName.Archived.ToString(), Value = Archived.ToString() });
            if (ExpirationDate.HasValue)
                xParameter.Add(new PacStringKeyValue { Key = PacJournalParameterName.ExpirationDate.ToString(), Value = ExpirationDate.ToString() });
            // Version is always added, even when MaxVersion is null.
            xParameter.Add(new PacStringKeyValue { Key = PacJournalParameterName.Version.ToString(), Value = MaxVersion} );
            xResult.Parameter = xParameter.ToArray();
            return xResult;
        }
    }
}
