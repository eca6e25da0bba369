/*
 * Carries a lookup key, a focus-move flag and extra values to handlers of key-based item
 * selection, in either a synchronous or an async form. The async variant adds a settable Task
 * through which a handler can hand back its result values.
 */
using System;
using System.Threading.Tasks;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
	public delegate void TableItemSelectorEventHandler(object sender, SelectByKeyEventArgs e);
	public delegate void TableItemSelectorAsyncEventHandler(object sender, SelectByKeyAsyncEventArgs e);

	public class SelectByKeyEventArgs : EventArgs
	{
		public SelectByKeyEventArgs(string key, bool moveFocus, object[] values)
		{
			Key = key;
			Values = values;
			MoveFocus = moveFocus;
		}

		public string Key { get; private set; }
		public bool MoveFocus { get; private set; }
		public object[] Values { get; private set; }
	}

	public class SelectByKeyAsyncEventArgs : EventArgs
	{
		/// <summary>
		/// Unlike the synchronous variant, the values are passed as params.
		/// </summary>
		public SelectByKeyAsyncEventArgs(string key, bool moveFocus, params object[] values)
		{
			Key = key;
			Values = values;
			MoveFocus = moveFocus;
		}

		public string Key { get; private set; }
		public bool MoveFocus { get; private set; }
		public object[] Values { get; private set; }

		public Task<object[]> Task { get; set; }
	}
}
