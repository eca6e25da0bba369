/*
 * Holds an archive's serialized settings and its selectable retention periods, both written as
 * data contracts with a fixed member order. PacConfiguration.Clone returns a copy whose key bytes
 * and timespan array can be changed without touching the original, while Flags and the extension
 * data stay shared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace MelnoTec.DMS.PAC
{
    [DataContract(Namespace = "")]
    [Serializable]
    public class PacArchiveTimespan
    {
        public PacArchiveTimespan() { }

        /// <summary>
        /// Every field is a string or an int, so the member-wise copy is fully independent of the
        /// original.
        /// </summary>
        public PacArchiveTimespan Clone() => (PacArchiveTimespan)MemberwiseClone();

        [DataMember(Order = 1)]
        public string Name = string.Empty;

        [DataMember(Order = 2)]
        public int Days;

        [DataMember(Order = 3)]
        public int Months;

        [DataMember(Order = 4)]
        public int Years = 1;
    }

    [DataContract(Namespace = "")]
    [Serializable]
    public class PacConfiguration : IExtensibleDataObject
    {
        public PacConfiguration()
        {
            m_extensionData = null;
        }

        /// <summary>
        /// Starts from a shallow copy, then replaces DataKey with a new array holding the same
        /// bytes and ArchiveTimespans with an array of cloned elements; a null in either stays
        /// null.
        /// </summary>
        public PacConfiguration Clone()
        {
            var res = (PacConfiguration)MemberwiseClone();
            if (DataKey != null)
            {
                res.DataKey = new byte[DataKey.Length];
                DataKey.CopyTo(res.DataKey, 0);
            }
            if (ArchiveTimespans != null)
                res.ArchiveTimespans = ArchiveTimespans.Select(p => p.Clone()).ToArray();
            return res;
        }

        [DataMember(Order = 1)]
        public string Id;

        [DataMember(Order = 2)]
        public string Project = string.Empty;

        [DataMember(Order = 3)]
        public string Description = string.Empty;

        [DataMember(Order = 4)]
        public int DisplayedVersionFields = 2;

        [DataMember(Order = 5)]
        public string DefaultVersionIncrement = @"1.1.1";

        [DataMember(Order = 6)]
        public PacArchiveTimespan[] ArchiveTimespans =
            {
            new PacArchiveTimespan () {  Name = @"1 year", Years = 1 }, 
            new PacArchiveTimespan () {  Name = @"6 years", Years = 6 },
            new PacArchiveTimespan () {  Name = @"10 years", Years = 10 }
        };

        [DataMember(Order = 7)]
        public byte[] DataKey;

        [DataMember(Order = 8)]
        public PacFlags<PacFieldDataFlags> Flags;

        public ExtensionDataObject ExtensionData
        {
            get { return (ExtensionDataObject)m_extensionData; }
            set { m_extensionData = (PACExtensibility)value; }
        }

        private PACExtensibility m_extensionData;

    }
}
