namespace MelnoTec.Mapping.Abstractions
{
    /// <summary>
    /// Defines a mapper that is responsible for converting objects in a thread-safe manner.
    /// </summary>
    /// <seealso href="https://www.infoworld.com/article/3400310/what-s-the-best-way-to-map-one-object-type-to-another-in-c.html"/>
    public interface IMapper
    {
        /// <summary>
        /// Returns default(T) for a null source.
        /// </summary>
        T Map<TSource, T>(TSource source);
    }
}
