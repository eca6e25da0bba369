/*
 * Event data for one debug message: its timestamp, level, source, ident and text, which handlers
 * can read but only code in this assembly can set.
 */
namespace MelnoTec.ERP.Connection {
	using System;
	using System.Reflection;

	[Obfuscation(Feature = "renaming", ApplyToMembers = true)]
	public class DebugMessageEventArgs: EventArgs {
		public DateTime Timestamp { get; internal set; }

		public DebugMessageLevel Level { get; internal set; }

		public string Source { get; internal set; }

		public string Ident { get; internal set; }

		public string Message { get; internal set; }
	}
}
