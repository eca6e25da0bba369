using System.ComponentModel;

namespace MelnoTec.DMS.ClientPlugin.API
{
	public enum SystemItemType
	{
		Connection,
		Group,
		Folder,
		File,
		SubFile,
		SearchList,
		SearchGroup,
		SearchEntry,
		SearchType,
		SearchEntryType,
		Field,
		FieldGroup,
		IndexDocument,
		Version,
		Incomplete,
		User,
		CustomType,

		// Names the ERP plug-in (026) uses: a DMS file is a document.
		Document = File,
		DocumentReference,
		ExternalDocument
	}

	/// <summary>
	/// Besides ISystemItem, it exposes change notification and the DMS-specific rights and links.
	/// </summary>
	public interface IDMSSystemItem : ISystemItem, INotifyPropertyChanged
	{
		string DisplayPath { get; }
		SystemItemType ItemType { get; }
		string CustomItemTypeName { get; }

		// additional information for files folders and version
		bool CanOpen { get; }
		bool CanEdit { get; }
		bool CanRead { get; }
		bool PreferOpen { get; }
		/// <summary>
		/// The hash is raw bytes and has no specified algorithm in this contract.
		/// </summary>
		byte[] Hash { get; }
		string ItemLink { get; }
		string PdfAttachmentLink { get; }

		/// <summary>
		/// Returns the link for the given attachment type; PdfAttachmentLink covers the PDF case
		/// directly.
		/// </summary>
		string GetAttachmentLink(AttachmentType type);

		/// <summary>
		/// Makes the item load its full data.
		/// </summary>
		void EnforceFullLoad();
	}
}
