/*
 * Data contract for a saved search with id, name, description, query text and named parameters.
 * Code works with the Parameters dictionary, while serialization goes through the Parameter
 * property, which converts it to and from an array of PacStringKeyValue pairs on every get and
 * set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace MelnoTec.DMS.PAC
{
    [ DataContract ( Namespace = "" ) ]
    [ Serializable ]
    public class PacSavedQuery
        : ICloneable, IExtensibleDataObject
    {
        [ DataMember ( Order = 1 ) ]
        public String QueryID;

        [ DataMember ( Order = 2 ) ]
        public String Name;

        [ DataMember ( Order = 3 ) ]
        public String Description;

        [ DataMember ( Order = 4 ) ]
        public String Query;

        /// <summary>
        /// Not a data member; its content is written and read only through Parameter.
        /// </summary>
        [ NonSerialized ]
        public  Dictionary < String, String > Parameters;

        [ DataMember ( Order = 5 ) ]
        internal PacStringKeyValue[] Parameter
        {
            get
            {
                if ( Parameters != null )
                {
                    // Each KeyValuePair becomes a PacStringKeyValue through that struct's implicit
                    // conversion; the array order follows the dictionary's enumeration order.
                    return Parameters.Select ( p => ( PacStringKeyValue )p ).ToArray ();
                }

                return null;
            }
            set
            {
                if ( value != null )
                {
                    // Builds a new dictionary each time; duplicate keys in the array make
                    // ToDictionary throw ArgumentException, and a null key makes it throw
                    // ArgumentNullException.
                    Parameters = value.ToDictionary ( p => p.Key, p => p.Value );
                }
                else
                    Parameters = null;
            }
        }

        private PACExtensibility m_extensionData;

        public PacSavedQuery ()
            : base ()
        {
        }

        public PacSavedQuery Clone ()
        {
            // Shallow copy: the clone and the original share the same Parameters dictionary, so
            // changes to its entries show in both.
            return ( PacSavedQuery )MemberwiseClone ();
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
