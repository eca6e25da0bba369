/*
 * Shows an entity property's document or attachment link in a single file preview item. Init
 * creates that item once the data type check and BeginInit pass, and Update later fills it.
 * Depending on the optional attachment type, Update links to the quotation PDF, to another
 * attachment or to the property's own file value, and it sets the collection's title and
 * visibility. The header gets a translated suffix per attachment type, and PreviewName gives each
 * type its own internal name.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.ERP.Connection;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
	internal class DocumentPreviewModel : PreviewModelBase
	{
		/// <summary>
		/// The header is the field's display name plus a type suffix, so a field "Doc" with
		/// Contract becomes "Doc (" + translated "Vertrag" + ")".
		/// </summary>
		public DocumentPreviewModel(EntityDialogPropertyModelBase propModel, ObservableCollection<IFolderPreviewAction> folderPreviewActions = null, AttachmentType? attachmentType = null, PreviewConfig previewConfig = null) : this(propModel, propModel.Field.DisplayName + GetHeaderPostfix(attachmentType), folderPreviewActions, attachmentType, previewConfig) { }

		public DocumentPreviewModel(EntityPropertyModelBase propModel, string name, ObservableCollection<IFolderPreviewAction> folderPreviewActions = null, AttachmentType? attachmentType = null, PreviewConfig previewConfig = null) : base(propModel, name, folderPreviewActions)
		{
			PreviewConfig = previewConfig;
			AttachmentType = attachmentType;
		}

		/// <summary>
		/// A null or unlisted type returns an empty suffix, which leaves the display name
		/// unchanged.
		/// </summary>
		private static string GetHeaderPostfix(AttachmentType? type)
		{
			switch (type)
			{
				case API.AttachmentType.Quotation:
					return " (" + tr._("Angebot") + ")";
				case API.AttachmentType.Contract:
					return " (" + tr._("Vertrag") + ")";
				case API.AttachmentType.Order:
					return " (" + tr._("Auftrag") + ")";
			}
			return string.Empty;
		}

		private PreviewConfig PreviewConfig { get; }

		/// <summary>
		/// The attached-document preference applies only to untyped previews, and a missing config
		/// counts as false.
		/// </summary>
		private bool PreferAttachedDocument => AttachmentType == null && (PreviewConfig?.PreferAttachedDocument).GetValueOrDefault();
		private bool ShowIfEmpty => (PreviewConfig?.ShowIfEmpty).GetValueOrDefault();

		private AttachmentType? AttachmentType { get; }

		/// <summary>
		/// Order maps to the ALL_ATTACHMENT_ prefix, and a null type falls back to the base name;
		/// Update passes this internal name to GetSelection.
		/// </summary>
		public override string PreviewName
		{
			get
			{
				switch (AttachmentType)
				{
					case API.AttachmentType.Contract:
						return "CONTRACT_ATTACHMENT_" + PropertyModel.FieldName;
					case API.AttachmentType.Order:
						return "ALL_ATTACHMENT_" + PropertyModel.FieldName;
					case API.AttachmentType.Quotation:
						return "QUOTATION_ATTACHMENT_" + PropertyModel.FieldName;
				}
				return base.PreviewName;
			}
		}

		/// <summary>
		/// Exactly one item is added here, and Update reads it back with FirstOrDefault.
		/// </summary>
		public override void Init(IPreviewController controller)
		{
			if (!CheckDataType() || !BeginInit(controller))
				return;

			IPreviewItem previewItem = Controller.CreateFilePreview(Name);
			previewItem.InternalName = PreviewName;
			PreviewItemCollection.Items.Add(previewItem);

			EndInit();
		}

		public override void Update()
		{
			// Other data types and a preview that has no controller yet leave the item untouched.
			if (!CheckDataType() || Controller == null)
				return;

			IPreviewItem previewItem = PreviewItemCollection.Items.FirstOrDefault();

			EntityDocumentPropertymodel propModel = PropertyModel as EntityDocumentPropertymodel;

			string link = string.Empty;
			string name = Name;
			string docName = null;
			// Untyped previews whose config prefers the attached document also take the quotation
			// PDF path.
			if (AttachmentType == MelnoTec.DMS.ClientPlugin.API.AttachmentType.Quotation || PreferAttachedDocument)
			{
				string attinto = propModel?.PdfAttachmentId;
				if (!string.IsNullOrEmpty(attinto))
				{
					link = Base.DMSLinkHelper.CreateLink((PropertyModel.Parent.Addon.Connection), attinto);
					// Untyped previews get the quotation suffix so the title shows which document
					// is displayed.
					if (AttachmentType == null)
						name = name + " (" + tr._("Angebot") + ")";
					try
					{
						// The extension is swapped for .pdf, so "offer.docx" yields "offer.pdf";
						// on a Path exception it is logged and docName stays null.
						docName = System.IO.Path.GetFileNameWithoutExtension(propModel.FileName) + ".pdf";
					}
					catch (Exception e)
					{
						Common.Logging.WriteException(e);
					}
				}
			}
			else if (AttachmentType != null)
			{
				string attinto = propModel?.GetAdditionalAttachmentId(AttachmentType.Value);
				if (!string.IsNullOrEmpty(attinto))
				{
					link = Base.DMSLinkHelper.CreateLink((PropertyModel.Parent.Addon.Connection), attinto);

					try
					{
						docName = System.IO.Path.GetFileNameWithoutExtension(propModel.FileName) + ".pdf";
					}
					catch (Exception e)
					{
						Common.Logging.WriteException(e);
					}
				}
			}
			// Only untyped previews fall back to the property value, and values that are empty or
			// start with "#" produce no link.
			if (string.IsNullOrEmpty(link) && AttachmentType == null)
			{
				string fileName = propModel?.Value;
				if (!string.IsNullOrEmpty(fileName) && !fileName.StartsWith("#"))
				{
					{
						link = DMSHelper.GetLinkLink(PropertyModel.Parent.Addon.Connection, fileName);
					}
				}
			}
			PreviewItemCollection.DisplayName = name;
			if (!string.IsNullOrEmpty(link))
			{
				if (AttachmentType == null)
				{
					// An untyped preview is visible if ShowIfEmpty is set or the file type is
					// previewable; otherwise it is visible only when ShowAttachedDocument is not
					// true and no Order attachment exists.
					PreviewItemCollection.Visible = (ShowIfEmpty || Controller.IsPreviewSupported(propModel.FileName) || (this.PreviewConfig?.ShowAttachedDocument != true && !HasAttachment(API.AttachmentType.Order)));
				}
				else
				{
					PreviewItemCollection.Visible = true;
				}
				// ShowPreview runs on a thread-pool thread with the captured link and docName, so
				// Update returns without waiting for it.
				System.Threading.ThreadPool.QueueUserWorkItem((o) =>
				{
				previewItem.ShowPreview(new PreviewInformation(link, PreviewActions, GetSelection(previewItem.InternalName), docName));
				});
			}
			else
			{
				// Without a link, visibility follows ShowIfEmpty and the item is cleared and shows
				// an info text.
				PreviewItemCollection.Visible = ShowIfEmpty;
				previewItem.ShowPreview(null);
				previewItem.ItemInfoText = tr._(("Kein Hyperlink vorhanden."));
			}
		}

		private bool HasAttachment(AttachmentType type)
		{
			EntityDocumentPropertymodel propModel = PropertyModel as EntityDocumentPropertymodel;
			return !String.IsNullOrEmpty(propModel?.GetAdditionalAttachmentId(type));
		}

		private bool CheckDataType()
		{
			// Only DocumentLink and CloudStorageLink properties are handled; for any other type,
			// Init and Update return without doing anything.
			return (PropertyModel.DataType == ERPDataType.DocumentLink || PropertyModel.DataType == ERPDataType.CloudStorageLink);
		}
	}
}
