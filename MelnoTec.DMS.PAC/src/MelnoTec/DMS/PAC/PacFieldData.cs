/*
 * Data contract holding one field value of a file: the field id, its text data and flags. Export
 * marks the one entry whose id equals Constants.ExportDocumentFieldId.
 */
using System;
using System.Runtime.Serialization;

namespace MelnoTec.DMS.PAC
{
    [ DataContract ( Namespace = "" ) ]
    [ Serializable ]
    public class PacFieldData
        : IExtensibleDataObject
    {
        [ DataMember ( Order = 1 ) ]
        public String FieldId;

        [ DataMember ( Order = 2 ) ]
        public String Data;

        [ DataMember ( Order = 3 ) ]
        public PacFlags < PacFieldDataFlags > Flags;

        private PACExtensibility m_extensionData;

        public PacFieldData ()
            : base ()
        {
        }

        public PacFieldData Clone ()
        {
            // Shallow copy; the clone shares only the extension data reference with the original.
            return ( PacFieldData )MemberwiseClone ();
        }

        /// <summary>
        /// True for the export information of a file, which GetFile hands out only on request.
        /// </summary>
        internal Boolean Export
        {
            get
            {
                // Uses string ==, an ordinal and case-sensitive comparison.
                return FieldId == Constants.ExportDocumentFieldId;
            }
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
