using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.Mapping.Abstractions;
using System.Linq;

namespace TorroNix.IPC.Mappers
{
    /// <summary>
    /// Map an <see cref="IPCNotification"/> to an <see cref="MelnoTec.DMS.ClientPlugin.Base.ConnectionNotification"/>.
    /// </summary>
    internal class IPCNotificationToConnectionNotificationMapper : TypeMapperBase<IPCNotification, MelnoTec.DMS.ClientPlugin.Base.ConnectionNotification>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IPCNotificationToConnectionNotificationMapper"/> class.
        /// </summary>
        public IPCNotificationToConnectionNotificationMapper()
        {
        }

        /// <summary>
        /// Method that maps the source type to the target type.
        /// </summary>
        /// <param name="source">TSource instance.</param>
        /// <param name="mapper">Main mapper.</param>
        /// <returns>Returns a TTarget object or throws an exception.</returns>
        protected override MelnoTec.DMS.ClientPlugin.Base.ConnectionNotification Map(IPCNotification source, IMapper mapper)
        {
            // Unlike the reverse direction, a null Actions list stays null here and is not
            // replaced by an empty array. Consumers of the mapped notification must therefore
            // handle missing actions.
            return new MelnoTec.DMS.ClientPlugin.Base.ConnectionNotification()
            {
                Id = source.Id,
                DueDate = source.DueDate,
                Title = source.Title,
                Description = source.Description,
                Actions = source.Actions?.Select(a => mapper.Map<IPCNotificationAction, MelnoTec.DMS.ClientPlugin.Base.ConnectionNotificationAction>(a)).ToArray(),
            };
        }
    }
}
