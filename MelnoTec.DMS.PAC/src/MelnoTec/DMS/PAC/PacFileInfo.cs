/*
 * Data contract describing one file: creation, modification, archive and expiry data, size, hash,
 * field values, versions and subfile links. Clone gives a copy whose three arrays are new arrays
 * filled with clones of each element, so editing the copy's field data, versions or links leaves
 * the original alone.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace MelnoTec.DMS.PAC
{
    [ DataContract ( Namespace="" ) ]
    [ Serializable ]
    public class PacFileInfo
        : ICloneable, IExtensibleDataObject
    {
        [ DataMember ( Order = 0 ) ]
        public PacSubfileLink[]		SubfileLinks;

        [ DataMember ( Order = 1 ) ]
        public String				Id;

        [ DataMember ( Order = 2 ) ]
        public DateTime				Created;

        [ DataMember ( Order = 3 ) ]
        public String				CreatedBy;

        [ DataMember ( Order = 4, IsRequired = false, EmitDefaultValue = false ) ]
        public DateTime? 			Modified;

        [ DataMember ( Order = 5, IsRequired = false, EmitDefaultValue = false ) ]
        public String				ModifiedBy;

        [ DataMember ( Order = 6, IsRequired = false, EmitDefaultValue = false ) ]
        public DateTime? 			Archived;

        [ DataMember ( Order = 7, IsRequired = false, EmitDefaultValue = false ) ]
        public String				ArchivedBy;

        [ DataMember ( Order = 8, IsRequired = false, EmitDefaultValue = false ) ]
        public DateTime?            ExpirationDate;

        [ DataMember ( Order = 9 ) ]
        public Int64				Size;

        [ DataMember ( Order = 11 ) ]
        public String				MaxVersion;

        [ DataMember ( Order = 12 ) ]
        public String				Hash;

        [ DataMember ( Order = 13 ) ]
        public PacFieldData[]		FieldData;

        [ DataMember ( Order = 14 ) ]
        public PacVersionInfo[]		Versions;

        [ DataMember ( Order = 16 ) ]
        public Boolean				OnLastVersion;

        [ DataMember ( Order = 17 ) ]
        public string BinaryVersion;

        private PACExtensibility m_extensionData;

        public PacFileInfo ()
            : base ()
        {
        }

        public PacFileInfo Clone ()
        {
            // MemberwiseClone alone would leave the clone sharing the three arrays with the
            // original; they are replaced below.
            PacFileInfo o = ( PacFileInfo )MemberwiseClone ();

            // Null arrays stay null in the clone; a non-null array must not contain null elements,
            // since Clone is called on each one.
            if ( FieldData != null )
                o.FieldData = FieldData.Select ( p => p.Clone () ).ToArray ();

            if ( Versions != null )
                o.Versions = Versions.Select ( p => p.Clone () ).ToArray ();

            if ( SubfileLinks != null )
                o.SubfileLinks = SubfileLinks.Select ( p => p.Clone () ).ToArray ();

            return o;
        }

        Object ICloneable.Clone ()
        {
            return Clone ();
        }

        #region IExtensibleDataObject implementation

        /// <summary>
        /// Preserves members unknown to this contract on a round trip, stored via a cast to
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
