/*
 * Finds a registered type mapper for the requested source and destination types and runs it,
 * passing itself along so mappers can map nested values. When no mapper fits and the source is
 * enumerable, it maps each element with an element mapper instead, and returns a list or an array.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MelnoTec.Mapping.Abstractions;

namespace MelnoTec.Mapping.Concrete
{
    public class Mapper : IMapper
    {
        /// <summary>
        /// Searched on every call in sequence order, so the first matching entry wins when several
        /// fit.
        /// </summary>
        private readonly IEnumerable<ITypeMapper> _mappers;

        public Mapper(IEnumerable<ITypeMapper> mappers)
        {
            _mappers = mappers;
        }

        public T Map<TSource, T>(TSource source)
        {
            if (source == null)
            {
                return default(T);
            }

            // An exact type pair matches. So does a mapper whose source type accepts `TSource` and
            // whose destination is assignable to `T`: an `Animal`→`Dog` mapper would serve
            // `Map<Cat, Animal>` when `Cat` and `Dog` derive from `Animal`.
            var typeMapper = _mappers.FirstOrDefault(m =>
                (m.SourceType == typeof(TSource) && m.DestinationType == typeof(T)) ||
                (m.SourceType.IsAssignableFrom(typeof(TSource)) && typeof(T).IsAssignableFrom(m.DestinationType)));

            if (typeMapper == null && typeof(IEnumerable).IsAssignableFrom(typeof(TSource)))
            {
                // Handle specific types for IEnumerable and arrays. An array's own element type is
                // used: on Mono an enum array also lists IEnumerable<> of the enum's underlying type.
                Type sourceEnumerableType = typeof(TSource).IsArray
                    ? typeof(IEnumerable<>).MakeGenericType(typeof(TSource).GetElementType())
                    : typeof(TSource).IsGenericType && typeof(TSource).GetGenericTypeDefinition() == typeof(IEnumerable<>)
                    ? typeof(TSource)
                    : typeof(TSource).GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));

                Type destinationEnumerableType = typeof(T).IsArray
                    ? typeof(IEnumerable<>).MakeGenericType(typeof(T).GetElementType())
                    : typeof(T).IsGenericType && typeof(T).GetGenericTypeDefinition() == typeof(IEnumerable<>)
                    ? typeof(T)
                    : typeof(T).GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));

                // If either side exposes no `IEnumerable<>` type, the call returns `default(T)`
                // rather than throwing.
                if (sourceEnumerableType != null && destinationEnumerableType != null)
                {
                    Type elementSourceType = sourceEnumerableType.GetGenericArguments()[0];
                    Type elementDestinationType = destinationEnumerableType.GetGenericArguments()[0];

                    // Element mappers need an exact type match, unlike the assignability rule used
                    // for whole values.
                    typeMapper = _mappers.FirstOrDefault(m =>
                        m.SourceType == elementSourceType && m.DestinationType == elementDestinationType);

                    if (typeMapper == null)
                    {
                        throw new NullReferenceException($"No mapper found for source type {elementSourceType.FullName} and destination type {elementDestinationType.FullName}");
                    }

                    IList result = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementDestinationType));

                    foreach (var item in (IEnumerable)source)
                    {
                        // Each item goes through the untyped `Map`, so null items become null
                        // entries.
                        result.Add(typeMapper.Map(item, this));
                    }

                    if (typeof(T).IsArray)
                    {
                        Array resultArray = Array.CreateInstance(elementDestinationType, result.Count);
                        result.CopyTo(resultArray, 0);
                        return (T)(object)resultArray;
                    }
                    
                    // Non-array destinations receive the `List<>` itself, so `T` must be a type
                    // that a list of the element type can be cast to.
                    return (T)(object)result;
                }

                return default(T);
            }

            if (typeMapper == null)
            {
                throw new NullReferenceException($"No mapper found for source type {typeof(TSource).FullName} and destination type {typeof(T).FullName}");
            }

            return (T)typeMapper.Map(source, this);
        }
    }
}
