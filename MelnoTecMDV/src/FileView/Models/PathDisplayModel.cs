/*
 * Toolbar item that shows a path for an item and offers a context menu to copy the item's link,
 * copy the shown text, or follow a link from the clipboard. CheckPopupCanOpen and
 * NotifyPopupClosed track whether the menu is open, and each Can method returns false while it is
 * closed. The menu is allowed only when a parent view is given, which following a pasted link also
 * needs for its window and link resolution.
 */
namespace TorroNix.FileView.Models
{
	using DevExpress.Mvvm.DataAnnotations;
	using System.Linq;
	using System.ComponentModel;

	using MelnoTec.Common;
	using MelnoTec.Common.WPF.Toolbar;
	using MelnoTec.DMS.Connection.Types;

	using TorroNix.SystemItems;
	using System;
	using System.Windows;

	class PathDisplayModel : BaseContentToolbarItem
	{
		private bool m_popupOpen;

		/// <summary>
		/// Without a parent view, the context menu is disabled.
		/// </summary>
		internal PathDisplayModel(FileSystemViewModel parent = null)
		{
			this.FileSystemView = parent;
			this.AllowContextMenu = this.FileSystemView != null;
			m_popupOpen = false;
		}

		internal FileSystemViewModel FileSystemView
		{
			get;
			set;
		}

		public string DisplayPath
		{
			get
			{
				return GetValue<string>(ap.atn(56716456));
			}
			set
			{
				SetValue(value, ap.atn(56716456));
			}
		}

		public BaseItem Item
		{
			get
			{
				return GetValue<BaseItem>(ap.atn(56716378));
			}
			set
			{
				SetValue(value, ap.atn(56716378));
			}
		}

		/// <summary>Between the names of the path shown (and before the first).</summary>
		public string Pathseparator => "\\";

		public bool AllowContextMenu
		{
			get
			{
				return GetValue<bool>(ap.atn(56716367));
			}
			set
			{
				SetValue(value, ap.atn(56716367));
			}
		}


		[Command]
		public void CheckPopupCanOpen(CancelEventArgs e)
		{
			if (this.AllowContextMenu)
				m_popupOpen = true;
			else
				e.Cancel = true;
		}

		[Command]
		public void NotifyPopupClosed()
		{
			m_popupOpen = false;
		}

		[Command]
		public void CopyPath()
		{
			TorroNix.MainActions.CopyLinks(new BaseItem[] { this.Item }.ToList());
		}

		/// <summary>
		/// Copying a link needs an open menu and an item implementing IActionItem.
		/// </summary>
		public bool CanCopyPath()
		{
			return m_popupOpen && (this.Item is IActionItem);
		}


		[Command]
		public void PasteAndFollowPath()
		{
			// Errors while resolving or following the link are logged rather than shown.
			try
			{
				var resolved = Singleton<LinkHelper>.Instance.ResolveLink(this.FileSystemView.Window, SafeClipboard.GetText(), this.FileSystemView);
				resolved?.Process(this.FileSystemView.Window, MelnoTec.DMS.ClientPlugin.API.LinkOpenType.Open);
			}
			catch (Exception ex)
			{
				Logging.WriteException(ex);
			}
		}

		public bool CanPasteAndFollowPath()
		{
			if (!m_popupOpen)
				return false;

			// The clipboard must hold non-blank text that LinkHelper accepts as a valid link.
			string clipboardText = SafeClipboard.GetText();
			return this.FileSystemView != null && !string.IsNullOrWhiteSpace(clipboardText) && Singleton<LinkHelper>.Instance.IsValidLink(clipboardText);
		}


		[Command]
		public void CopyText()
		{
			// Copies the displayed text itself rather than a link to the item.
			Clipboard.SetText(this.DisplayPath);
		}

		public bool CanCopyText()
		{
			return m_popupOpen && !string.IsNullOrEmpty(this.DisplayPath);
		}
	}
}
