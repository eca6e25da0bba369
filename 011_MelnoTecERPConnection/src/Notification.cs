using MelnoTec.Common.Dynamic;
using System;
using System.Collections.Generic;

namespace MelnoTec.ERP.Connection
{
    /// <summary>
    /// Message pushed from the server; Values holds its key/value content and may be null when
    /// nothing was set.
    /// </summary>
    public class Notification : BindableClass
    {
        public NotificationType Type { get {return GetProperty<NotificationType>();} set {SetProperty(value);}}
        public Dictionary<string, string> Values { get {return GetProperty<Dictionary<string, string>>();} set {SetProperty(value);}}
        public DateTime? Timestamp { get {return GetProperty<DateTime?>();} set {SetProperty(value);}}
    }

	/// <summary>
	/// Carries a batch of notifications to event handlers; only this assembly can create it.
	/// </summary>
	public class NotificationEventArgs : EventArgs
	{
		internal NotificationEventArgs(Notification[] notifications)
		{
			Notifications = notifications;
		}

		/// <summary>
		/// Private setter: handlers read the batch but cannot replace it.
		/// </summary>
		public Notification[] Notifications { get; private set; }
	}
}
