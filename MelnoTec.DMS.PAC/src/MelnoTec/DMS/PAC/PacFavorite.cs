/*
 * Data contract pairing an item id with an owner for a favorite. Clone is a plain memberwise copy,
 * which is enough because both fields are immutable strings; only the extension data reference is
 * shared.
 */
using System;
using System.Runtime.Serialization;

namespace MelnoTec.DMS.PAC
{
    [ DataContract ( Namespace = "" ) ]
    [ Serializable ]
    public class PacFavorite
        : IExtensibleDataObject
    {
        [ DataMember ( Order = 1 ) ]
        public String			Id;

        [ DataMember ( Order = 2 ) ]
        public String			Owner;

        private PACExtensibility m_extensionData;

        public PacFavorite ()
            : base ()
        {
        }

        public PacFavorite Clone ()
        {
            return ( PacFavorite )MemberwiseClone ();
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
