/*
 * Gives scripts a view of one tab inside a tab control. It holds the tab's layout name and a
 * header that scripts can change using the same dispatcher and change-notification pattern as the
 * base class.
 */
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using Microsoft.ClearScript;
using System;
using System.Windows.Threading;

namespace MelnoTec.DMS.ClientPlugin.ERP.Scripting
{
	[NoDefaultScriptAccess]
	public class JSTabWrapper : JSSimpleControlWrapper
	{
		internal JSTabWrapper(JSTabControlWrapper parent, IDialogModel model, string name, string header)
			: base(model, "Tab")
		{
			m_parent = parent;
			m_Name = name;
			m_header = header;
		}

		/// <summary>
		/// Falls back to the parent tab control's dispatcher source when none was set on the tab,
		/// so header and visibility writes marshal the same way as the parent's.
		/// </summary>
		public override Func<Dispatcher> GetDispatcher
		{
			get { return base.GetDispatcher ?? m_parent.GetDispatcher; }

			set { base.GetDispatcher = value; }
		}

		[ScriptMember("header")]
		public string Header
		{
			get { return m_header; }
			set
			{
				var newValue = value;
				if (Dispatcher?.CheckAccess() == false)
					Dispatcher.BeginInvoke(new Action(() => SetHeader(newValue)));
				else
					SetHeader(newValue);
			}
		}
		private void SetHeader(string value)
		{
			if (m_header != value)
			{
				m_header = value;
				RaisePropertyChanged("Header");
			}
		}

		internal string Name
		{
			get { return m_Name; }
		}

		JSTabControlWrapper m_parent;
		string m_Name;
		string m_header;
	}
}
