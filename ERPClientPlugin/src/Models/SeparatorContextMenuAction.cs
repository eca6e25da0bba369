/*
 * Marks a menu separator: it has no command, needs no entry, and uses "separator" as both name and
 * icon.
 */
using DevExpress.Mvvm;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
	internal class SeparatorContextMenuAction : ContextMenuAction
	{
		public SeparatorContextMenuAction()
		{
		}

		public override ICommand<object> Command => null;
		public override string IconName => "separator";
		public override string Name => "separator";
		public override bool NeedsEntry => false;
	}
}
