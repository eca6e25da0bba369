/*
 * Wraps an ERP view action and a supplied command as a context-menu entry; the label prefers the
 * context-menu display name, and the caller decides whether an entry is needed.
 */
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
	internal class SimpleContextMenuAction : ContextMenuAction
	{
		ICommand<object> m_command;
		bool m_needsEntry;
		ERPViewAction action;
		public SimpleContextMenuAction(ERPViewAction action, bool needsEntry, ICommand<object> command)
		{
			this.action = action;
			m_command = command;
			m_needsEntry = needsEntry;
		}

		public override string Name => string.IsNullOrWhiteSpace(action.ContextMenuDisplayName) ? action.DisplayName : action.ContextMenuDisplayName;
		public override bool NeedsEntry => m_needsEntry;
		public override ICommand<object> Command => m_command;
		public override string IconName => action.IconName;
	}
}
