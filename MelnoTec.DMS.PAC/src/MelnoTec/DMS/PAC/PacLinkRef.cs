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

		/// <summary>
		/// A copy with its own link, so changing the copy does not touch the stored link.
		/// </summary>
		public PacLinkRef Clone()
		{
			return new PacLinkRef { FileId = FileId, Version = Version, Link = Link.Clone() };
		}
	}
}
