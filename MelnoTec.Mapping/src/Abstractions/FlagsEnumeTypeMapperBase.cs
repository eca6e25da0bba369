/*
 * Maps flags enums one member at a time. Each source flag set on the input is looked up by name in
 * the destination enum, and the matching destination values are OR-ed together into one result.
 */
using System;
using System.Linq;

namespace MelnoTec.Mapping.Abstractions
{
    public abstract class FlagsEnumeTypeMapperBase<TSource, TDestination> : EnumTypeMapperBase<TSource, TDestination>
    {
        protected FlagsEnumeTypeMapperBase(bool checkValues) : base(checkValues)
        { 
        }

        protected override TDestination Map(TSource source, IMapper mapper)
        {
            int destinationValue = 0;
            if (source is Enum enumValue)
            {
                // Source flags `FlagA`=1 and `FlagC`=4, set in value 5, yield destination
                // `FlagA|FlagC` using the destination's own numbers. A zero-valued member always
                // counts as set, because `HasFlag` of zero is always true.
                foreach (var flag in Enum.GetValues(typeof(TSource)).OfType<Enum>())
                {
                    if (enumValue.HasFlag(flag))
                    {
                        var name = Enum.GetName(typeof(TSource), flag);
                        var destinationFlag = (TDestination)Enum.Parse(typeof(TDestination), name);
                        destinationValue |= Convert.ToInt32(destinationFlag);
                    }
                }
            }

            object result = Enum.ToObject(typeof(TDestination), destinationValue);

            if (result is TDestination destinationResult)
            {
                return destinationResult;
            }

            var sourceName = Enum.GetName(typeof(TSource), source);
            throw new Exception(string.Format("Value '{0}' of '{1}' not found in '{2}'.", sourceName, typeof(TSource).FullName, typeof(TDestination).FullName));
        }
    }
}
