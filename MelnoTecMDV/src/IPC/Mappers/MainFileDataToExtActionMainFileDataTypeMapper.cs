using MelnoTec.Mapping.Abstractions;
using System.Linq;

namespace TorroNix.IPC.Mappers
{
    /// <summary>
    /// Map an <see cref="MainFileData"/> to an <see cref="ExtActionMainFileData"/>.
    /// </summary>
    internal class MainFileDataToExtActionMainFileDataTypeMapper : TypeMapperBase<MainFileData, ExtActionMainFileData>
    {
        public MainFileDataToExtActionMainFileDataTypeMapper()
        {
        }

        /// <summary>
        /// Method that maps the source type to the target type.
        /// </summary>
        /// <param name="source">TSource instance.</param>
        /// <param name="mapper">Main mapper.</param>
        /// <returns>Returns a TTarget object or throws an exception.</returns>
        protected override ExtActionMainFileData Map(MainFileData source, IMapper mapper)
        {
            // FieldData and SubFiles stay null when missing. ToDictionary throws if FieldData
            // repeats a key. Each sub file needs a registered mapping to the file data type.
            return new ExtActionMainFileData
            {
                SourceId = source.SourceId,
                FileName = source.FileName,
                FieldData = source.FieldData?.ToDictionary(a => a.Key, a => a.Value),
                SourceFile = source.SourceFile,
                SubFiles = source.SubFiles?.Select(a => mapper.Map<FileData, ExtActionFileData>(a)).ToArray(),
            };
        }
    }
}
