/*
 * Maps one enum type to another by member name rather than numeric value. When `checkValues` is
 * set, the constructor checks that every source name exists in the destination enum, so a mismatch
 * fails when the mapper is built instead of on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelnoTec.Mapping.Abstractions
{
    public abstract class EnumTypeMapperBase<TSource, TDestination> : TypeMapperBase<TSource, TDestination>
    {
        protected EnumTypeMapperBase(bool checkValues = false)
        {
            if (checkValues)
            {
                HashSet<string> destinationValues = new HashSet<string>(Enum.GetNames(typeof(TDestination)));
                foreach (string name in Enum.GetNames(typeof(TSource)))
                {
                    if (!destinationValues.Contains(name))
                    {
                        throw new Exception(string.Format("Value '{0}' of '{1}' not found in '{2}'.", name, typeof(TSource).FullName, typeof(TDestination).FullName));
                    }
                }
            }
        }

        protected override TDestination Map(TSource source, IMapper mapper)
        {
            // A source `Red` with value 1 becomes the destination member named `Red`, whatever
            // number it has there. A value with no defined name fails below.
            string name = Enum.GetName(typeof(TSource), source);
            if (Enum.GetNames(typeof(TDestination)).Any(n => n == name)) return (TDestination)Enum.Parse(typeof(TDestination), name);

            throw new Exception(string.Format("Value '{0}' of '{1}' not found in '{2}'.", name, typeof(TSource).FullName, typeof(TDestination).FullName));
        }
    }
}
