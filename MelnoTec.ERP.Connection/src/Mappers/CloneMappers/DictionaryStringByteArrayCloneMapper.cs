/*
 * Copies a string-to-byte-array dictionary into a new dictionary with the same keys. ToArray gives
 * each value its own new byte array, so changing bytes in the copy leaves the source unchanged.
 */
using System.Collections.Generic;

using MelnoTec.Mapping;

using MelnoTec.Mapping.Abstractions;
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers.CloneMappers
{
    internal class DictionaryStringByteArrayCloneMapper : TypeMapperBase<Dictionary<string, byte[]>, Dictionary<string, byte[]>>
    {
        protected override Dictionary<string, byte[]> Map(Dictionary<string, byte[]> source, IMapper mapper)
        {
            return source.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.ToArray());
        }

        #region Statics
        #endregion
    }
}
