using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.Mapping.Abstractions;

namespace TorroNix.IPC.Mappers
{
    /// <summary>
    /// Map an <see cref="IPCNotificationAction"/> to an <see cref="MelnoTec.DMS.ClientPlugin.Base.ConnectionNotificationAction"/>.
    /// </summary>
    internal class IPCNotificationActionToConnectionNotificationActionMapper : TypeMapperBase<IPCNotificationAction, MelnoTec.DMS.ClientPlugin.Base.ConnectionNotificationAction>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IPCNotificationActionToConnectionNotificationActionMapper"/> class.
        /// </summary>
        public IPCNotificationActionToConnectionNotificationActionMapper()
        {
        }

        /// <summary>
        /// Method that maps the source type to the target type.
        /// </summary>
        /// <param name="source">TSource instance.</param>
        /// <param name="mapper">Main mapper.</param>
        /// <returns>Returns a TTarget object or throws an exception.</returns>
        protected override MelnoTec.DMS.ClientPlugin.Base.ConnectionNotificationAction Map(IPCNotificationAction source, IMapper mapper)
        {
            // Only the action link, display name and default flag are copied. The fields are
            // assigned one by one, so a new field on either side is not carried over until it is
            // added here.
            return new MelnoTec.DMS.ClientPlugin.Base.ConnectionNotificationAction
            {
                ActionLink = source.ActionLink,
                DisplayName = source.DisplayName,
                IsDefault = source.IsDefault,
            };
        }
    }
}
