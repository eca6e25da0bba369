/*
 * Internal data contract recording one file operation with destination, source and temporary names
 * and a numeric timestamp. It does not implement IExtensibleDataObject, so members unknown to this
 * contract are dropped when read.
 */
using System;
using System.Runtime.Serialization;

namespace MelnoTec.DMS.PAC
{
    [ DataContract ( Namespace="" ) ]
    [ Serializable ]
    internal class PacFileAction
        : ICloneable
    {
        [ DataMember ( Order = 1 ) ]
        public String DstName;

        [ DataMember ( Order = 2 ) ]
        public PacFileOp Operation;

        [ DataMember ( Order = 3 ) ]
        public String SrcName;

        [ DataMember ( Order = 4 ) ]
        public String TempName;

        /// <summary>
        /// Stored as an unsigned number, not a DateTime.
        /// </summary>
        [ DataMember ( Order = 5 ) ]
        public UInt64 Timestamp;

        public PacFileAction ()
            : base ()
        {
        }

        public PacFileAction Clone ()
        {
            // All members are strings, an enum value and a number, so the memberwise copy is fully
            // independent.
            return ( PacFileAction )MemberwiseClone ();
        }

        Object ICloneable.Clone ()
        {
            return Clone ();
        }

        /// <summary>
        /// True for the name of the zip entry this action reads from.
        /// </summary>
        public Boolean SrcNameComparer ( String fileName )
        {
            // String == is ordinal and case-sensitive; a null SrcName matches only a null
            // argument.
            return fileName == SrcName;
        }
    }
}
