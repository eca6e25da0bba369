namespace MelnoTec.DMS.PAC
{
	/// <summary>
	/// Identifies one subfile link by the file id and version it belongs to.
	/// </summary>
	public struct PacLinkRef
	{
		public string FileId;
		public string Version;
		public PacSubfileLink Link;
	}
}
