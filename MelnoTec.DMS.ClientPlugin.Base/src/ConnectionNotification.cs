/*
 * Carries one notification as plain settable data: its identity, title and description, dates, an
 * optional sort value and the actions offered with it.
 */
using System;
using System.Collections.Generic;
using MelnoTec.DMS.ClientPlugin.API;

namespace MelnoTec.DMS.ClientPlugin.Base
{
    public class ConnectionNotification : IConnectionNotification
    {
        public IEnumerable<IConnectionNotificationAction> Actions { get; set; }
        public String Description { get; set; }
        /// <summary>
        /// Nullable, so a notification can leave its sort position unset, while DueDate always
        /// holds a value.
        /// </summary>
        public int? SortValue { get; set; }
        public DateTime? DisplayDate { get; set; }
        public DateTime DueDate { get; set; }
        public string Id { get; set; }
        public string Title { get; set; }
    }
}
