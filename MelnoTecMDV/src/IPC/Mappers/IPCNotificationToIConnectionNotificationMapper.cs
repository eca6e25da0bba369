using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.Mapping.Abstractions;

namespace TorroNix.IPC.Mappers
{
    /// <summary>
    /// Map an <see cref="IPCNotification"/> to an <see cref="IConnectionNotification"/>.
    /// </summary>
    internal class IPCNotificationToIConnectionNotificationMapper : TypeMapperBase<IPCNotification, IConnectionNotification>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IPCNotificationToIConnectionNotificationMapper"/> class.
        /// </summary>
        public IPCNotificationToIConnectionNotificationMapper()
        {
        }

        /// <summary>
        /// Method that maps the source type to the target type.
        /// </summary>
        /// <param name="source">TSource instance.</param>
        /// <param name="mapper">Main mapper.</param>
        /// <returns>Returns a TTarget object or throws an exception.</returns>
        protected override IConnectionNotification Map(IPCNotification source, IMapper mapper)
        {
            // This delegates to the main mapper's concrete notification mapping, so both mappings
            // share one field list. Change that mapper, not this one.
            return mapper.Map<IPCNotification, MelnoTec.DMS.ClientPlugin.Base.ConnectionNotification>(source);
        }
    }
}
