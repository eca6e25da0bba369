using MelnoTec.Mapping.Abstractions;
using System.Collections.Generic;
using System.Linq;

namespace TorroNix.IPC.Mappers
{
    /// <summary>
    /// Map an array of <see cref="KeyValueStrStr"/> to a <see cref="Dictionary{TKey,TValue}"/> of     <see cref="string"/> / <see cref="string"/>.
    /// </summary>
    /// <seealso cref="TypeMapperBase{TSource,TTarget}" />
    internal class KeyValueStrStrArrayToDictionaryTypeMapper : TypeMapperBase<KeyValueStrStr[], Dictionary<string, string>>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="KeyValueStrStrArrayToDictionaryTypeMapper"/> class.
        /// </summary>
        public KeyValueStrStrArrayToDictionaryTypeMapper()
        {
        }

        /// <summary>
        /// Method that maps the source type to the target type.
        /// </summary>
        /// <param name="source">TSource instance.</param>
        /// <param name="mapper">Main mapper.</param>
        /// <returns>Returns a TTarget object or throws an exception.</returns>
        protected override Dictionary<string, string> Map(KeyValueStrStr[] source, IMapper mapper)
        {
            // ToDictionary throws on a duplicate key or a null key. A null source array throws as
            // well. A repeated key in the message fails the whole mapping rather than keeping the
            // last value.
            return source.ToDictionary(a => a.Key, a => a.Value);
        }
    }
}
