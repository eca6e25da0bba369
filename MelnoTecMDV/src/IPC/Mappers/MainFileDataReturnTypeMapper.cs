using MelnoTec.Mapping.Abstractions;
using System.Linq;

namespace TorroNix.IPC.Mappers
{
    /// <summary>
    /// Map an <see cref="MelnoTec.DMS.ClientPlugin.API.IExtActionMainFileDataReturn"/> to an <see cref="MainFileDataReturn"/>.
    /// </summary>
    internal class MainFileDataReturnTypeMapper : TypeMapperBase<MelnoTec.DMS.ClientPlugin.API.IExtActionMainFileDataReturn, MainFileDataReturn>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MainFileDataReturnTypeMapper"/> class.
        /// </summary>
        public MainFileDataReturnTypeMapper()
        {
        }

        /// <summary>
        /// Method that maps the source type to the target type.
        /// </summary>
        /// <param name="source">TSource instance.</param>
        /// <param name="mapper">Main mapper.</param>
        /// <returns>Returns a TTarget object or throws an exception.</returns>
        protected override MainFileDataReturn Map(MelnoTec.DMS.ClientPlugin.API.IExtActionMainFileDataReturn source, IMapper mapper)
        {
            // SubFiles keeps null as null instead of becoming an empty array. Each sub file goes
            // through the main mapper, so its mapping for the file data return type must be
            // registered.
            return new MainFileDataReturn()
            {
                SourceId = source.SourceId,
                FileLink = source.FileLink,
                SubFiles = source.SubFiles?.Select(a => mapper.Map<MelnoTec.DMS.ClientPlugin.API.IExtActionFileDataReturn, FileDataReturn>(a)).ToArray(),
            };
        }
    }
}
