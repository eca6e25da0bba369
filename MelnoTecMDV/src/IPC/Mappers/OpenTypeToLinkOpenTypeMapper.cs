using TorroNix.IPC;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.Mapping.Abstractions;

namespace TorroNix.IPC.Mappers
{
    /// <summary>
    /// Map an <see cref="OpenType"/> to an <see cref="LinkOpenType"/>.
    /// </summary>
    internal class OpenTypeToLinkOpenTypeMapper : EnumTypeMapperBase<OpenType, LinkOpenType>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OpenTypeToLinkOpenTypeMapper"/> class.
        /// </summary>
        public OpenTypeToLinkOpenTypeMapper() : base(true)
        {
        }
    }
}
