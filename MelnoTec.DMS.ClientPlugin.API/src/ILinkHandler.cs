namespace MelnoTec.DMS.ClientPlugin.API
{
	/// <summary>
	/// The host can call CanProcessLink to pick a handler before it calls ProcessLink.
	/// </summary>
	public interface ILinkHandler
	{
		/// <summary>
		/// Process request by link handler
		/// </summary>
		/// <param name="type">Target window type</param>
		/// <param name="query">Command &amp; query</param>
		/// <param name="pwin">Used parent or null if no window is specified</param>
		/// <param name="flags">Flags for link handlers</param>
		void ProcessLink(string query, LinkOpenType type, IParentWindow pwin, LinkFlags flags);

		/// <summary>
		/// Check if the link handler can handle the called link command
		/// </summary>
		/// <param name="handleName">Name of the link command</param>
		bool CanProcessLink(string handleName);
	}
}
