/*
 * Data contract for one journal record: a numeric id, timestamp, the affected item, user display
 * name, action, session, path and key/value parameters. Clone copies the parameter array so the
 * copy can be edited on its own.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace MelnoTec.DMS.PAC
{
    [ DataContract ( Namespace="" ) ]
    [ Serializable ]
    public class PacJournalEntry
        : ICloneable, IExtensibleDataObject
    {
        [ DataMember ( Order = 1 ) ]
        public UInt32				Id;

        [ DataMember ( Order = 2 ) ]
        public DateTime				Timestamp;

        [ DataMember ( Order = 3 ) ]
        public String				ItemId;

        [ DataMember ( Order = 4 ) ]
        public String				ItemType;

        [ DataMember ( Order = 5 ) ]
        public String				Name;

        [ DataMember ( Order = 7 ) ]
        public String				UserDisplayName;

        [ DataMember ( Order = 8 ) ]
        public String				Action;

        [ DataMember ( Order = 9 ) ]
        public String				SessionID;

        [ DataMember ( Order = 10 ) ]
        public String				Path;

        [ DataMember ( Order = 11 ) ]
        public PacStringKeyValue[]	Parameter;

        private PACExtensibility m_extensionData;

        public PacJournalEntry ()
            : base ()
        {
        }

        public PacJournalEntry Clone ()
        {
            PacJournalEntry o = ( PacJournalEntry )MemberwiseClone ();
            // PacStringKeyValue is a struct, so ToArray copies every pair and the clone's
            // parameters are independent of the original; a null array stays null.
            o.Parameter = ( Parameter != null ) ? Parameter.ToArray () : null;
            return o;
        }

        Object ICloneable.Clone ()
        {
            return Clone ();
        }

        #region IExtensibleDataObject implementation

        /// <summary>
        /// Keeps members unknown to this contract through a round trip, stored via a cast to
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
