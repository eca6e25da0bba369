/*
 * Serializable key/value pair of strings. The implicit conversion from KeyValuePair lets a string
 * dictionary be turned into an array of these pairs.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MelnoTec.DMS.PAC
{
    [ DataContract ( Namespace="" ) ]
    [ Serializable ]
    public struct PacStringKeyValue
    {
        [ DataMember ( Order = 1 ) ]
        public String Key;

        [ DataMember ( Order = 2 ) ]
        public String Value;


        /// <summary>
        /// Copies both strings as they are; null keys or values pass through unchanged.
        /// </summary>
        public static implicit operator PacStringKeyValue ( KeyValuePair < String, String > data )
        {
            return new PacStringKeyValue { Key = data.Key, Value = data.Value };
        }
    }
}
