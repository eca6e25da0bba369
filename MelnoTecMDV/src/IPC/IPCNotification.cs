/*
 * Serializable notification with an id, a due date, a title, a description and its list of
 * actions, under the shared IPC contract namespace.
 */
using System;
using System.Runtime.Serialization;

namespace TorroNix.IPC
{
	[DataContract(Namespace = "http://schemas.melnotec.example/RenlarelSME/")]
	public class IPCNotification
	{
		[DataMember]
		public string Id;

		[DataMember]
		public DateTime DueDate;

		[DataMember]
		public string Title;

		[DataMember]
		public string Description;

		[DataMember]
		public IPCNotificationAction[] Actions;
	}
}
