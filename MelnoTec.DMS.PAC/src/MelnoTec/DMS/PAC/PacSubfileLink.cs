/*
 * Data contract linking a file to a subfile id and version, with deletion date and user, the last
 * name used and subfile flags. Clone is a memberwise copy; all members are strings, a nullable
 * date or a flags struct, so only the extension data reference is shared.
 */
using System;
using System.Runtime.Serialization;

namespace MelnoTec.DMS.PAC
{
    [ DataContract ( Namespace="" ) ]
    [ Serializable ]
    public class PacSubfileLink
        : ICloneable, IExtensibleDataObject
    {
        /// <summary>
        /// Orders start at 3; only their relative order fixes the element order in the serialized
        /// data.
        /// </summary>
        [ DataMember ( Order = 3 ) ]
        public String					SubfileId;

        [ DataMember ( Order = 4 ) ]
        public String					SubfileVersion;

        /// <summary>
        /// Unlike the optional dates in PacFileInfo, this has no EmitDefaultValue false, so a null
        /// deletion date is still written.
        /// </summary>
        [ DataMember ( Order = 5 ) ]
        public DateTime?				Deleted;

        [ DataMember ( Order = 6 ) ]
        public String					DeletedBy;

        [ DataMember ( Order = 7 ) ]
        public String					LastName;

        [ DataMember ( Order = 8 ) ]
        public PacFlags < PacSubfileFlags >	Flags;

        /// <summary>
        /// Holds members unknown to this contract so they survive a round trip; set via a cast to
        /// PACExtensibility.
        /// </summary>
        private PACExtensibility m_extensionData;

        public PacSubfileLink ()
            : base ()
        {
        }

        public PacSubfileLink Clone ()
        {
            return ( PacSubfileLink )MemberwiseClone ();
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
