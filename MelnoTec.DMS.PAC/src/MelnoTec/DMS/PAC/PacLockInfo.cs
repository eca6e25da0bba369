/*
 * Data contract recording a lock: the user name, user id, lock id and time. Clone is a memberwise
 * copy, and because all four members are strings or a DateTime, the copy shares only the extension
 * data reference.
 */
using System;
using System.Runtime.Serialization;

namespace MelnoTec.DMS.PAC
{
    [ DataContract ( Namespace="" ) ]
    [ Serializable ]
    public class PacLockInfo
        :IExtensibleDataObject
    {
        [ DataMember ( Order = 1 ) ]
        public String			User;

        [ DataMember ( Order = 2 ) ]
        public String			UserId;

        [ DataMember ( Order = 3 ) ]
        public String			Id;

        [ DataMember ( Order = 4 ) ]
        public DateTime			Timestamp;

        /// <summary>
        /// Holds members unknown to this contract so they survive a round trip.
        /// </summary>
        private PACExtensibility m_extensionData;

        public PacLockInfo ()
            : base ()
        {
        }

        public PacLockInfo Clone ()
        {
            return ( PacLockInfo )MemberwiseClone ();
        }

        #region IExtensibleDataObject implementation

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
