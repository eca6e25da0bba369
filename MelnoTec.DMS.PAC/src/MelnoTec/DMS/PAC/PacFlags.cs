/*
 * Wraps an enum whose underlying type is UInt64 as a raw 64-bit value with bit tests, custom
 * serialization under the key "flags" and implicit conversions to and from the enum. The checks on
 * T run only in the T constructor and in the implicit conversion from T that calls it, so
 * default(PacFlags<T>) and the deserialization constructor skip them and hold the value stored.
 */
using System;
using System.Runtime.Serialization;

namespace MelnoTec.DMS.PAC
{
    [ Serializable ]
    public struct PacFlags < T >
        : ISerializable
        where T : struct, IConvertible, IComparable, IFormattable
    {
        private UInt64 m_value;

        public PacFlags ( T value )
            : this ()
        {
            Type t = typeof ( T );

            // The generic constraints also accept non-enum structs such as Int32, so the enum
            // check is done at run time.
            if ( !t.IsEnum )
                throw new InvalidOperationException ( t.Name + " is not enum!" );

            if ( System.Enum.GetUnderlyingType ( t ) != typeof ( UInt64 ) )
                throw new InvalidOperationException ( System.Enum.GetUnderlyingType ( t ).Name + " is not UInt64!" );

            m_value = Convert.ToUInt64 ( value );
        }

        public PacFlags ( SerializationInfo info, StreamingContext context )
        {
            // Reads the key written by GetObjectData; both must use the same name.
            m_value = info.GetUInt64 ( "flags" );
        }

        public Boolean HasAnyFlag ( T flag )
        {
            UInt64 f = Convert.ToUInt64 ( flag );
            // True if at least one bit is shared: value 6 (binary 110) and flag 4 (100) give true;
            // a flag of 0 always gives false.
            return ( ( m_value & f ) != 0 );
        }

        public Boolean HasAllFlag ( T flag )
        {
            UInt64 f = Convert.ToUInt64 ( flag );

            // True only if every bit of flag is set: value 6 (110) and flag 5 (101) give 4 != 5,
            // so false; a flag of 0 always gives true.
            return ( ( m_value & f ) == f );
        }

        void ISerializable.GetObjectData ( SerializationInfo info, StreamingContext context )
        {
            info.AddValue ( "flags", m_value );
        }

        public T Enum
        {
            get
            {
                return ( T )System.Enum.ToObject ( typeof ( T ), m_value );
            }
        }

        public override String ToString()
        {
            // Returns the raw number, such as 6, not the enum member names.
            return m_value.ToString();
        }

        public override Boolean Equals ( Object obj )
        {
            if ( obj is PacFlags < T > )
                return ( this.m_value == ( ( PacFlags < T > )obj ).m_value );

            // Allows comparing directly with a boxed enum value as well as with another holder.
            if ( obj is T )
                return ( this.m_value == Convert.ToUInt64 ( obj ) );

            return false;
        }

        public override Int32 GetHashCode ()
        {
            return m_value.GetHashCode ();
        }

        public static implicit operator PacFlags < T > ( T value )
        {
            return new PacFlags < T > ( value );
        }

        public static implicit operator T ( PacFlags < T > holder )
        {
            return ( T )System.Enum.ToObject ( typeof ( T ), holder.m_value );
        }
    }
}
