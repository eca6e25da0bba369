using System;

namespace MelnoTec.DMS.ClientPlugin.API
{
	/// <summary>
	/// Enum for the call state
	/// </summary>
	public enum CallState
	{
		/// <summary>
		/// Unknown phone state
		/// </summary>
		Unknown,
		/// <summary>
		/// the phone is not in dialing, ringing or in a call
		/// </summary>
		Idle,
		/// <summary>
		/// the call is to outside
		/// </summary>
		Dialing,
		/// <summary>
		/// the call is incoming
		/// </summary>
		Ringing,
		/// <summary>
		/// a conversation is active
		/// </summary>
		Connected,
		/// <summary>
		/// the call is completed
		/// </summary>
		Disconnected,
		/// <summary>
		/// Line is busy
		/// </summary>
		Busy,
	}

	/// <summary>
	/// Specifies allowed call states
	/// </summary>
	[Flags]
	public enum CallOrgins
	{
		/// <summary>
		/// Values are single bits, so a direction (Inbound/Outbound) and a scope
		/// (Internal/External) can be combined, e.g. Inbound|External = 9.
		/// </summary>
		None = 0,
		Inbound = 1,
		Outbound = 2,
		Internal = 4,
		External = 8,
	}

	/// <summary>
	/// Specifies specific attachment type
	/// </summary>
	public enum AttachmentType
	{
		/// <summary>PDF</summary>
		PDF,
		/// <summary>eInvoice preview</summary>
		EInvoicePreview,
		/// <summary>eInvoice validation preview</summary>
		EInvoiceValidation,
		/// <summary>eInvoice validation data</summary>
		EInvoiceValidationData,
		// Names the ERP plug-in (026) uses
		Order = 4, StandardAttachments = 5, PreviewAttachments = 6, ExternalAttachment = 7, InternalAttachment = 8,
		Quotation = 9, Contract = 10, PNG = 11, GIF = 12,
	}
}
