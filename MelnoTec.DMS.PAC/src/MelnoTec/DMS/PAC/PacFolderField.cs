/*
 * Data contract binding a field id to a folder, with field flags and a default value. Clone is a
 * memberwise copy; the flags are a struct and are copied by value.
 */
using System;
using System.Runtime.Serialization;

namespace MelnoTec.DMS.PAC
{
    [ DataContract ( Namespace = "" ) ]
    [ Serializable ]
    public class PacFolderField
        : IExtensibleDataObject
    {
        [ DataMember ( Order = 1 ) ]
        public String FieldId;

        [ DataMember ( Order = 2 ) ]
        public PacFlags < PacFieldFlags > Flags;

        [ DataMember ( Order = 3 ) ]
        public String DefaultValue;

        /// <summary>
        /// Holds members unknown to this contract so they survive a round trip; set via a cast to
        /// PACExtensibility.
        /// </summary>
        private PACExtensibility m_extensionData;

        public PacFolderField ()
            : base ()
        {
        }

        public PacFolderField Clone ()
        {
            return ( PacFolderField )MemberwiseClone ();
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
