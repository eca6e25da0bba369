/*
 * Event data carrying one raw byte buffer, settable only inside this assembly.
 */
namespace MelnoTec.ERP.Connection {
	using System;
	using System.Reflection;

	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	public class SocketDataEventArgs: EventArgs {
		public byte[] Data {
			get; internal set;
		}
	}
}
