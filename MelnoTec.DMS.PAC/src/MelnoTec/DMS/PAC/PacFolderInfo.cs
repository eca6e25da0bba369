/*
 * Data contract describing one folder: creation and modification data, the fields assigned to it
 * and key/value configuration. Clone gives a copy whose field list holds clones of each field and
 * whose configuration is a new array.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace MelnoTec.DMS.PAC
{
    [ DataContract ( Namespace="" ) ]
    [ Serializable ]
    public class PacFolderInfo
        : ICloneable, IExtensibleDataObject
    {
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

        [ DataMember ( Order = 6 ) ]
        public PacFolderField[]		Fields;

        [ DataMember ( Order = 7 ) ]
        public PacStringKeyValue[]	Configuration;

        private PACExtensibility m_extensionData;

        public PacFolderInfo ()
            : base ()
        {
        }

        public PacFolderInfo Clone ()
        {
            PacFolderInfo o = ( PacFolderInfo )MemberwiseClone ();

            if ( Fields != null )
                o.Fields = Fields.Select ( p => p.Clone () ).ToArray ();

            if ( Configuration != null )
                o.Configuration = Configuration.ToArray ();

            return o;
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
