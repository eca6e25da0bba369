/*
 * Groups status bar items into one item that counts as visible when any child is visible.
 */
using System.Linq;
using DevExpress.Mvvm.UI;
using DevExpress.Mvvm;
using System.ComponentModel;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
	public class StatusBarItemCollection : ObservableBindingList<IStatusBarItem>, IStatusBarItem
	{
		public StatusBarItemCollection()
		{
		}

		/// <summary>
		/// After each list change, sets ShowSeparator on every visible item except the last visible
		/// one and clears it on that one, then reports IsVisible as changed; invisible items keep
		/// their flag.
		/// </summary>
		protected override void OnListChanged(ListChangedEventArgs e)
		{
			base.OnListChanged(e);

			IStatusBarItem last = null;

			foreach (var item in this)
			{
				if (item.IsVisible)
				{
					if (last != null)
					{
						last.ShowSeparator = true;
					}

					last = item;
				}
			}

			if (last != null)
			{
				last.ShowSeparator = false;
			}

			RaisePropertyChanged(nameof(IsVisible));
		}

		public bool IsVisible { get { return this.Any(a => a.IsVisible); } }
		private bool m_showSeparator;
		public bool ShowSeparator {
			get
			{
				return m_showSeparator;
			}
			set
			{
				if (m_showSeparator != value)
				{
					m_showSeparator = value;
					RaisePropertyChanged(nameof(ShowSeparator));
				}
			}
		}
	}
}
