/*
 * Wraps a tab control for scripts, building one tab wrapper per layout tab keyed by its layout
 * element name, and tracks the selected tab by name.
 */
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.SME.SharedTypes.Layout;
using Microsoft.ClearScript;

namespace MelnoTec.DMS.ClientPlugin.ERP.Scripting
{
	[NoDefaultScriptAccess]
	public class JSTabControlWrapper : JSSimpleControlWrapper
	{
		internal JSTabControlWrapper(IDialogModel model, LayoutTabControl tabControl)
			: base(model, "tabcontrol")
		{
			Tabs = new PropertyBag();
			foreach (var tab in tabControl.Tabs)
				AddTab(model, tab);
		}

		[ScriptMember("tabs")]
		public PropertyBag Tabs { get; }

		/// <summary>
		/// Returns false and leaves the selection unchanged for an unknown name or a hidden tab. On
		/// success it stores the name and raises the SelectedTab change on the calling thread.
		/// </summary>
		[ScriptMember("select")]
		public bool SelectTab(string name)
		{
			var tab = GetTab(name);
			if (tab == null || !tab.IsVisible)
				return false;

			m_selected = name;
			RaisePropertyChanged("SelectedTab");
			return true;
		}

		public string SelectedTab
		{
			get => m_selected;
			set
			{
				var newValue = value;
				// Only this setter marshals to the dispatcher, and the queued SelectTab's result
				// is discarded.
				if (Dispatcher?.CheckAccess() == false)
					Dispatcher.BeginInvoke(new System.Action(() => SelectTab(newValue)));
				else
					SelectTab(newValue);
			}
		}

		void AddTab(IDialogModel model, LayoutTab tab)
		{
			var tabWrapper = new JSTabWrapper(this, model, tab.LayoutElementName, tab.Header);
			Tabs.SetPropertyNoCheck(tab.LayoutElementName, tabWrapper);
		}

		public JSTabWrapper GetTab(string name)
		{
			if (Tabs.ContainsKey(name))
				return Tabs[name] as JSTabWrapper;

			return null;
		}

		string m_selected;
	}
}
