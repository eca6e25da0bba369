using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using MelnoTec.Common.WPF.Toolbar;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;

namespace TorroNix.FileView.Models
{
	/// <summary>
	/// A plug-in's or the client's action (IAction) shown as an entry of a toolbar button's menu;
	/// FSActionToolbarModel finds it again by its SourceAction.
	/// </summary>
	internal class APIActionWrapper : IToolbarItem
	{
		public APIActionWrapper(IAction action)
		{
			SourceAction = action;
			// An action without its own action gets no Command. CanExecute reads IsEnabled on each
			// query.
			if (action.HasAction)
				Command = new DevExpress.Mvvm.DelegateCommand(() => action.PerformAction(), () => action.IsEnabled);
			// Children are wrapped recursively. SubItems is null, not empty, when there are none.
			if (action.ChildActions != null && action.ChildActions.Any())
				SubItems = action.ChildActions.Select(a => (IToolbarItem)new APIActionWrapper(a)).ToList();
		}

		public IAction SourceAction { get; }

		public DisplayMode Mode => DisplayMode.Auto;

		public int OrderIndex => 0;

		public string Name => SourceAction.Name;

		public string IconName => (SourceAction as IMenuAction)?.IconName;

		/// <summary>
		/// A toolbar icon wins over a menu icon.
		/// </summary>
		public ImageSource Image => (SourceAction as DelegateToolbarAction)?.ToolbarIcon ?? (SourceAction as IMenuAction)?.Icon;

		public ICommand Command { get; }

		public bool IsSeparator => SourceAction.IsSeparator;

		public bool IsVisible => true;

		public bool IsEnabled => SourceAction.IsEnabled;

		public bool AlignRight => false;

		/// <summary>
		/// Fixed values: always visible, permanent, auto display, order 0.
		/// </summary>
		public bool IsPermanent => true;

		public bool IsChecked => (SourceAction as IMenuAction)?.IsChecked ?? false;

		/// <summary>
		/// Falls back to the action's Name.
		/// </summary>
		public string ToolTip => (SourceAction as IToolbarAction)?.ToolTip ?? Name;

		public IEnumerable<IToolbarItem> SubItems { get; }

		public IEnumerable<string> AlternativeNames => null;
	}
}
