/*
 * Adapts a typed mapping to the untyped `ITypeMapper` contract. The object overload returns null
 * for null input and rejects inputs whose runtime type is neither `TSource` nor derived from it.
 * It then casts the input and calls the subclass's typed `Map`.
 */
using System;

namespace MelnoTec.Mapping.Abstractions
{
    public abstract class TypeMapperBase<TSource, TDestination> : ITypeMapper
    {
        public Type DestinationType => typeof(TDestination);

        public Type SourceType => typeof(TSource);

        public object Map(object source, IMapper mapper)
        {
            if (source == null)
            {
                return null;
            }

            var sourceType = source.GetType();
            if (!typeof(TSource).IsAssignableFrom(sourceType))
            {
                throw new ArgumentException(string.Format("Invalid source type. Expected {0}, got {1}", typeof(TSource), sourceType));
            }

            return Map((TSource)source, mapper);
        }

        protected abstract TDestination Map(TSource source, IMapper mapper);
    }
}
