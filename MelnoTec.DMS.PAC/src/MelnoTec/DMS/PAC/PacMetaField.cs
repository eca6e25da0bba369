/*
 * Data contract defining a metadata field by id, a type name and a configuration string. Clone is
 * a memberwise copy; all three members are immutable strings, so only the extension data reference
 * is shared.
 */
using System;
using System.Runtime.Serialization;

namespace MelnoTec.DMS.PAC
{
    [ DataContract ( Namespace = "" ) ]
    [ Serializable ]
    public class PacMetaField
        : ICloneable, IExtensibleDataObject
    {
        [ DataMember ( Order = 1 ) ]
        public String Id;

        [ DataMember ( Order = 2 ) ]
        public String Type;

        [ DataMember ( Order = 3 ) ]
        public String Config;

        /// <summary>
        /// Holds members unknown to this contract so they survive a round trip; set via a cast to
        /// PACExtensibility.
        /// </summary>
        private PACExtensibility m_extensionData;

        public PacMetaField ()
            : base ()
        {
        }

        public PacMetaField Clone ()
        {
            return ( PacMetaField )MemberwiseClone ();
        }

        Object ICloneable.Clone ()
        {
            return Clone ();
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
