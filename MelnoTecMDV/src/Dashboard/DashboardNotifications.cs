using System;
using System.Collections.Generic;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.DMS.Connection.Types;

namespace TorroNix.Dashboard
{
    /// <summary>
    /// The dashboard's entries that ask to be notified, as notifications (pushed to the notification
    /// center like a plug-in's, under DASHBOARD_PLUGIN_NAME).
    /// </summary>
    internal static class DashboardNotifications
    {
        public const string DASHBOARD_PLUGIN_NAME = "Dashboard";

        /// <summary>What was read last: the dashboard's change time and the notifications then.</summary>
        private sealed class State
        {
            public DateTime LastChanged;
            public IConnectionNotification[] Notifications;
        }

        /// <summary>
        /// The entries with a notify date; state keeps the dashboard's last change so an unchanged
        /// dashboard is not read again (hasChanges false).
        /// </summary>
        public static IEnumerable<IConnectionNotification> GetNotifications(SystemConnection connection, ref object state, out bool hasChanges)
        {
            var last = state as State;
            DateTime changed = connection.ContentConnection.GetDashboardLastChanged();
            if (last != null && last.LastChanged == changed)
            {
                hasChanges = false;
                return last.Notifications;
            }
            var notifications = connection.ContentConnection.GetDashboard().Queryable
                .Where(a => a.NotifyFrom != null)
                .ToArray()
                .Select(ToNotification)
                .ToArray();
            state = new State { LastChanged = changed, Notifications = notifications };
            hasChanges = true;
            return notifications;
        }

        private static IConnectionNotification ToNotification(IDashboardEntry entry) => new ConnectionNotification
        {
            Id = entry.NotificationId ?? entry.Id.ToString(),
            Title = entry.Title,
            Description = entry.Description,
            DueDate = entry.NotifyFrom ?? entry.ShowFrom,
            DisplayDate = entry.DisplayDate,
            Actions = Actions(entry).ToArray(),
        };

        private static IEnumerable<IConnectionNotificationAction> Actions(IDashboardEntry entry)
        {
            if (entry.Data?.MainAction != null)
                yield return new ConnectionNotificationAction { DisplayName = entry.Data.MainAction.Name, ActionLink = entry.Data.MainAction.Link, IsDefault = true };
            foreach (var action in entry.Data?.AdditionalActions ?? Enumerable.Empty<IDashboardEntryAction>())
                yield return new ConnectionNotificationAction { DisplayName = action.Name, ActionLink = action.Link };
        }
    }
}
