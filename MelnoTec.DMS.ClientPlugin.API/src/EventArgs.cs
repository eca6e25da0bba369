/*
 * Plain property bags for event data: item changes under a parent id, given as string
 * dictionaries, a lost session, a custom notification, and a second-factor prompt. The prompt's
 * Cancel is nullable, so unset differs from false.
 */
using System.Collections.Generic;

namespace MelnoTec.DMS.ClientPlugin.API
{
	public class ItemNotificationEventArgs
	{
		public string ParentId { get; set; }

		public Dictionary<string, string>[] Entries { get; set; }
	}

	public class SerializedSessionLostEventArgs
	{
		public bool ByDisconnect { get; set; }

		public string Message { get; set; }
	}

	public class SerializedCustomNotificationEventArgs
	{
		public string Source { get; set; }

		public string Name { get; set; }

		public Dictionary<string, string> Data { get; set; }
	}

	public class SerializedSecondFactorEventArgs
	{
		public bool IsInitial { get; set; }

		public string Code { get; set; }

		public bool? Cancel { get; set; }
	}
}
