namespace MelnoTec.DMS.ClientPlugin.API
{
	/// <summary>
	/// Interface to an ActionLink
	/// </summary>
	public interface IActionLink
	{
		/// <summary>
		/// DisplayName of the ActionLink
		/// </summary>
		string DisplayName { get; }

		/// <summary>
		/// Link to the action
		/// </summary>
		string Link { get; }

		/// <summary>
		/// IsDefault
		/// </summary>
		bool IsDefault { get; }
	}
}
