using System;

namespace MelnoTec.ERP.Connection
{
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
