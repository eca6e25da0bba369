using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.Mapping.Abstractions;

namespace TorroNix.IPC.Mappers
{
    /// <summary>
    /// Map an <see cref="IPCNotificationAction"/> to an <see cref="IConnectionNotificationAction"/>.
    /// </summary>
    internal class IPCNotificationActionToIConnectionNotificationActionMapper : TypeMapperBase<IPCNotificationAction, IConnectionNotificationAction>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IPCNotificationActionToIConnectionNotificationActionMapper"/> class.
        /// </summary>
        public IPCNotificationActionToIConnectionNotificationActionMapper()
        {
        }

        /// <summary>
        /// Method that maps the source type to the target type.
        /// </summary>
        /// <param name="source">TSource instance.</param>
        /// <param name="mapper">Main mapper.</param>
        /// <returns>Returns a TTarget object or throws an exception.</returns>
        protected override IConnectionNotificationAction Map(IPCNotificationAction source, IMapper mapper)
        {
            // This delegates to the main mapper's concrete mapping. The interface result is
            // therefore always the concrete action type, and a change to the concrete mapper
            // changes both paths.
            return mapper.Map<IPCNotificationAction, MelnoTec.DMS.ClientPlugin.Base.ConnectionNotificationAction>(source);
        }
    }
}
