namespace MelnoTec.DMS.ClientPlugin.API
{
	/// <summary>
	/// Sort indices for menu entries
	/// </summary>
	[System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public class MenuConstants
	{
		/// <summary>
		/// Lower indices sort first, so default entries come before the DMS entries, which come
		/// before the documentation entries.
		/// </summary>
		public const int SortIndexDefault = 100;
		public const int SortIndexDMS = 1000;
		public const int SortIndexDocumentation = 2000;
	}
}
