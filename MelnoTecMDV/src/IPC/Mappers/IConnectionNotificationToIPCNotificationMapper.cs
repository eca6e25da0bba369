using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.Mapping.Abstractions;
using System;
using System.Linq;

namespace TorroNix.IPC.Mappers
{
    /// <summary>
    /// Map an <see cref="IConnectionNotification"/> to an <see cref="IPCNotification"/>.
    /// </summary>
    internal class IConnectionNotificationToIPCNotificationMapper : TypeMapperBase<IConnectionNotification, IPCNotification>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IConnectionNotificationToIPCNotificationMapper"/> class.
        /// </summary>
        public IConnectionNotificationToIPCNotificationMapper()
        {
        }

        /// <summary>
        /// Method that maps the source type to the target type.
        /// </summary>
        /// <param name="source">TSource instance.</param>
        /// <param name="mapper">Main mapper.</param>
        /// <returns>Returns a TTarget object or throws an exception.</returns>
        protected override IPCNotification Map(IConnectionNotification source, IMapper mapper)
        {
            // A null Actions list becomes an empty array, so the message always carries an array.
            // Description is reduced to its string form because the message field holds plain
            // text.
            return new IPCNotification()
            {
                Actions = source.Actions?.Select(a => mapper.Map<IConnectionNotificationAction, IPCNotificationAction>(a)).ToArray() ?? Array.Empty<IPCNotificationAction>(),
                Description = source.Description?.ToString(),
                DueDate = source.DueDate,
                Id = source.Id,
                Title = source.Title,
            };
        }
    }
}
