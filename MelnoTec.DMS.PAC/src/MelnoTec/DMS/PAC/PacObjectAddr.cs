/*
 * Addresses a file by its GUID string and an optional version and orders such addresses, first by
 * GUID and then by version.
 */
using System;

namespace MelnoTec.DMS.PAC
{
    public class PacObjectAddr
        : IComparable, IComparable<PacObjectAddr>
    {
        public String FileGUID;
        public String Version;

        public PacObjectAddr ()
            : base ()
        {
        }

        public int CompareTo ( PacObjectAddr other )
        {
            // Uses culture-sensitive String.CompareTo; other and this FileGUID must not be null
            // when the GUIDs differ.
            if ( FileGUID != other.FileGUID )
                return FileGUID.CompareTo ( other.FileGUID );

            // A null version sorts before any set version: (A, null) < (A, "1") < (A, "2").
            if ( Version == null && other.Version == null )
                return 0;

            if ( Version == null )
                return -1;

            if ( other.Version == null )
                return 1;

            return Version.CompareTo ( other.Version );
        }

        public int CompareTo ( object obj )
        {
            if ( obj is PacObjectAddr )
            {
                PacObjectAddr other = ( PacObjectAddr )obj;
                return CompareTo ( other );
            }

            // Also thrown for a null argument, since null is not a PacObjectAddr.
            throw new ArgumentException ( "Object is not a PacObjectAddr" );
        }
    }
}
