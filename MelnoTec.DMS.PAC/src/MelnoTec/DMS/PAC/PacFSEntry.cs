/*
 * Data contract for one entry in the PAC file tree, holding its id, parent id, name, type flags,
 * timestamp, an optional lock and an optional link target. Clone gives a copy whose lock can be
 * changed without touching the original.
 */
using System;
using System.Runtime.Serialization;

namespace MelnoTec.DMS.PAC
{
    [ DataContract ( Namespace="" ) ]
    [ Serializable ]
    public class PacFSEntry
        : ICloneable, IExtensibleDataObject
    {
        [ DataMember ( Order = 1 ) ]
        public String				Id;

        [ DataMember ( Order = 2 ) ]
        public String				Parent;

        [ DataMember ( Order = 3 ) ]
        public String				Name;

        [ DataMember ( Order = 4 ) ]
        public PacFlags < PacFSEntryType >	Type;

        [ DataMember ( Order = 5 ) ]
        public DateTime				Timestamp;

        [ DataMember ( Order = 6, IsRequired = false, EmitDefaultValue = false ) ]
        public PacLockInfo			Lock;

        [ DataMember ( Order = 7, IsRequired = false, EmitDefaultValue = false ) ]
        public String				LinkTo;

        private PACExtensibility m_extensionData;

        public PacFSEntry ()
            : base ()
        {
        }

        public PacFSEntry Clone ()
        {
            // MemberwiseClone copies the strings, timestamp and the Type struct by value and
            // reference; only Lock is a mutable object that needs its own copy.
            PacFSEntry o = ( PacFSEntry )MemberwiseClone ();

            if ( Lock != null )
                o.Lock = Lock.Clone ();

            return o;
        }

        Object ICloneable.Clone ()
        {
            return Clone ();
        }

        #region IExtensibleDataObject implementation

        /// <summary>
        /// Keeps members unknown to this contract through a read and write, stored via a cast to
        /// PACExtensibility.
        /// </summary>
        public ExtensionDataObject ExtensionData
        {
            get
            {
                return m_extensionData;
            }
            set
            {
                m_extensionData = ( PACExtensibility )value;
            }
        }

        #endregion
    }
}
