/*
 * Describes the requests and results for host dialogs a plugin can ask for: scan import, picking
 * files or folders to open, choosing a save target, and selecting fields. Every request carries a
 * ParentWindow header, and every result here carries a Cancelled flag. Scan import has no result
 * contract in this file. No field has an initializer, so unset booleans are false and everything
 * else is null. Unlike the connection contracts, none of these carries a ConnectionAPI version
 * header.
 */
using System.Runtime.Serialization;
using System.ServiceModel;

namespace MelnoTec.DMS.ClientPlugin.API
{
	#region Scan Import

	[MessageContract()]
	[System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public class ScanImportRequest
	{
		[MessageHeader]
		public string ActionDisplayName;

		[MessageHeader]
		public string RootConnection;

		[MessageHeader]
		public string FileName;

		[MessageHeader]
		public string ScanRefName;

		[MessageHeader]
		public IParentWindow ParentWindow;
	}

	#endregion

	#region Open file

	[MessageContract()]
	[System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public class OpenFileRequest
	{
		[MessageHeader]
		public string[] AllowedExtensions;

		[MessageHeader]
		public string InitialDirectory;

		[MessageHeader]
		public bool MultiSelection;

		[MessageHeader]
		public string RootConnection;

		[MessageHeader]
		public bool SelectFolder;

		[MessageHeader]
		public bool HideFileVersions;

		[MessageHeader]
		public IParentWindow ParentWindow;
	}

	#endregion

	#region Save file

	[MessageContract()]
	[System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public class SaveFileRequest
	{
		[MessageHeader]
		public string[] AllowedExtensions;

		[MessageHeader]
		public string InitialDirectory;

		[MessageHeader]
		public string InitialFilename;

		[MessageHeader]
		public string RootConnection;

		[MessageHeader]
		public IParentWindow ParentWindow;
	}

	#endregion

	#region Select fields

	[MessageContract()]
	[System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public class SelectFieldsRequest
	{
		/// <summary>
		/// The request's SelectedFields has the same string[] type as
		/// SelectFieldsResult.SelectedFields, so a result's array can be passed as the next
		/// request's preselection.
		/// </summary>
		[MessageHeader]
		public string[] SelectedFields;

		[MessageHeader]
		public string Connection;

		[MessageHeader]
		public bool MultiSelection;

		[MessageHeader]
		public IParentWindow ParentWindow;
	}

	/// <summary>
	/// SelectedFile is a data contract, not a message contract, because it travels as an element of
	/// the SelectedFiles header array in OpenFileResult.
	/// </summary>
	[DataContract()]
	[System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public class SelectedFile
	{
		[DataMember()]
		public string FileName;

		[DataMember()]
		public string FileId;

		[DataMember()]
		public string FileLink;

		[DataMember()]
		public long FileSize;
	}

	[MessageContract()]
	[System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public class OpenFileResult
	{
		[MessageHeader]
		public bool Cancelled;

		[MessageHeader]
		public string ServerURI;

		[MessageHeader]
		public string ParentDirectoryId;

		[MessageHeader]
		public string ParentDirectoryLink;

		[MessageHeader]
		public SelectedFile[] SelectedFiles;
	}

	[MessageContract()]
	[System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public class SaveFileResult
	{
		[MessageHeader]
		public bool Cancelled;

		[MessageHeader]
		public string ServerURI;

		[MessageHeader]
		public string ExistingFileId;

		[MessageHeader]
		public string ExistingFileLink;

		[MessageHeader]
		public string ParentDirectoryId;

		[MessageHeader]
		public string ParentDirectoryLink;

		[MessageHeader]
		public string Filename;
	}

	[MessageContract()]
	[System.Reflection.Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
	public class SelectFieldsResult
	{
		[MessageHeader]
		public string[] SelectedFields;

		[MessageHeader]
		public bool Cancelled;
	}

	#endregion
}
