/*
 * Exposes one ERP view action as a context-menu entry that runs the table model's scan import for
 * that action; the label prefers the action's context-menu display name over its plain display
 * name.
 */
using MelnoTec.ERP.Connection;
using MelnoTec.ERP.Util;
using DevExpress.Mvvm;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
	internal class ScanContextMenuAction : ContextMenuAction
	{
		TableViewModel Table { get; }
		ERPViewAction Action { get; }
		public ScanContextMenuAction(ERPViewAction action, TableViewModel model)
		{
			Table = model;
			Action = action;
		}

		public override ICommand<object> Command => new DelegateCommand<object>(a => Table.ScanImport(Action));
		public override string IconName => Action.IconName;
		public override string Name => string.IsNullOrWhiteSpace(Action.ContextMenuDisplayName) ? Action.DisplayName : Action.ContextMenuDisplayName;
		public override bool NeedsEntry => false;
	}
}
