using System;
using System.Diagnostics;
using System.Linq;
using DevExpress.Mvvm;
using MelnoTec.Common;
using TorroNix.IPC;

namespace TorroNix.Notifications
{
    internal enum NotificationState
    {
        Active,
        Postponed,
        Discarded,
    }

    /// <summary>
    /// A notification as the notification center shows it: a plug-in's notification of a connection,
    /// due at its date, which the user may postpone or discard, or follow by one of its actions.
    /// </summary>
    internal class DisplayNotification : BindableBase
    {
        public DisplayNotification(string connectionUri, string pluginName, IPCNotification notification)
        {
            ConnectionUri = connectionUri;
            PluginName = pluginName;
            Update(notification);
            State = NotificationState.Active;
            ActionCommand = new DelegateCommand<IPCNotificationAction>(DoAction, a => a != null);
        }

        public string ConnectionUri { get; }

        public string PluginName { get; }

        public string Id { get; private set; }

        public string Title { get => GetProperty(() => Title); private set => SetProperty(() => Title, value); }

        public string Description { get => GetProperty(() => Description); private set => SetProperty(() => Description, value); }

        public DateTime DueDate { get => GetProperty(() => DueDate); private set => SetProperty(() => DueDate, value); }

        public IPCNotificationAction[] Actions { get => GetProperty(() => Actions); private set => SetProperty(() => Actions, value); }

        public NotificationState State { get => GetProperty(() => State); private set => SetProperty(() => State, value); }

        /// <summary>Postponed until then (the notification is active again afterwards).</summary>
        public DateTime? PostponedUntil { get; private set; }

        /// <summary>When it is due, relative to now ("in 5 minutes", "3 hours ago").</summary>
        public string TimeText { get => GetProperty(() => TimeText); private set => SetProperty(() => TimeText, value); }

        public bool IsDue => State == NotificationState.Active && DueDate <= DateTime.Now;

        public DelegateCommand<IPCNotificationAction> ActionCommand { get; }

        /// <summary>Takes the plug-in's current data (the same notification pushed again).</summary>
        public void Update(IPCNotification notification)
        {
            Id = notification.Id;
            Title = notification.Title;
            Description = notification.Description;
            DueDate = notification.DueDate;
            Actions = notification.Actions ?? new IPCNotificationAction[0];
            UpdateTime();
        }

        public void UpdateTime()
        {
            if (State == NotificationState.Postponed && PostponedUntil <= DateTime.Now)
            {
                PostponedUntil = null;
                State = NotificationState.Active;
            }
            var span = DueDate - DateTime.Now;
            var text = new TimespanDisplayHelper(span.Duration(), false).Text;
            TimeText = span.TotalMinutes >= 1 ? tr._("in {0}", text) : span.TotalMinutes <= -1 ? tr._("{0} ago", text) : tr._("now");
        }

        public bool CanDiscard() => State == NotificationState.Active;

        /// <summary>The user (or, automatic, the center) is done with it; it stays away when pushed again.</summary>
        public void DoDiscard(bool automatic)
        {
            State = NotificationState.Discarded;
        }

        /// <summary>Shown again after the time (five minutes when none is given).</summary>
        public void DoPostpone(bool automatic, TimeSpan? time)
        {
            PostponedUntil = DateTime.Now + (time ?? TimeSpan.FromMinutes(5));
            State = NotificationState.Postponed;
        }

        /// <summary>Follows the action's link in the client (a running client takes it over).</summary>
        private void DoAction(IPCNotificationAction action)
        {
            try
            {
                Process.Start(System.Windows.Forms.Application.ExecutablePath, LaunchOptions.UrlOption + " \"" + action.ActionLink + "\"");
                DoDiscard(false);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
        }
    }
}
