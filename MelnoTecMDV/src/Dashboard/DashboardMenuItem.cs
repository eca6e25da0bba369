using System;
using System.Threading;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;

using DevExpress.Xpf.Core;

using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;


namespace TorroNix.Dashboard
{
	/// <summary>
	/// Stellt einen Menüeintrag für das Dashboard bereit
	/// </summary>
	class DashboardMenuItem : MenuItemBase, IDisposable
	{
		#region === Felder ===

		SystemConnection Connection;
		DateTime lastNotification = DateTime.MinValue;
		Timer todayTimer;

		#endregion


		#region === Funktionen und Eigenschaften ===

		/// <summary>
		/// Konstruktor
		/// </summary>
		/// <param name="pwin"></param>
		public DashboardMenuItem(IParentWindow pwin, SystemConnection connection) : base("dashboard", tr._("Dashboard"))
		{
			this.ParentWindow = pwin;
			this.Connection = connection;
			this.IconName = "ComponentLibrary/3D_16x16.png";

			// The first tick fires ten seconds after the next midnight and then every 24 hours, so
			// the due count follows the date change.
			todayTimer = new Timer(ValueUpdateElapsed, null, (int)(DateTime.Today.AddDays(1).AddSeconds(10) - DateTime.Now).TotalMilliseconds, (int)TimeSpan.FromDays(1).TotalMilliseconds);
			StartValueUpdate();

			// A weak handler lets the connection keep no reference to this menu item; Dispose
			// removes it explicitly.
			WeakEventManager<DMSConnection, EventArgs>.AddHandler(connection.ContentConnection, "ConnectionStatusChanged", ContentConnection_ConnectionStateChanged);
		}

		public void Dispose()
		{
			WeakEventManager<DMSConnection, EventArgs>.RemoveHandler(Connection.ContentConnection, "ConnectionStatusChanged", ContentConnection_ConnectionStateChanged);
		}

		private void ContentConnection_ConnectionStateChanged(object sender, EventArgs e)
		{
			StartValueUpdate();
			Singleton<Notifications.PushNotificationManager>.Instance.WakeUp();
		}

		/// <summary>
		/// Ruft die übergeordnete Dialogbox ab
		/// </summary>
		public IParentWindow ParentWindow
		{
			get;
		}

		/// <summary>
		/// Gibt an, ob zu diesem MenuItem auch eine View-Control existiert.
		/// Wenn <c>false</c>: Die Methode HandleClick trägt die Verantwortung für die Öffnung des Datenfensters
		/// </summary>
		public override bool HasView
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Erstellt das View-Control für dieses Plugin
		/// </summary>
		/// <returns>View-Control für den eingehenden Vorgang</returns>
		public override IViewControlWrapper CreateView()
		{
			DashboardViewModel viewModel = new DashboardViewModel(this.ParentWindow, Connection, System.Windows.Threading.Dispatcher.CurrentDispatcher);
			return new ViewControlWrapper(new DaschboardView() { DataContext = viewModel });
		}

		/// <summary>
		/// Aktualisiert den Anzeigewert
		/// </summary>
		private void StartValueUpdate()
		{
			try
			{
				// Only entries whose notify date and show date both fall on today or earlier are
				// counted, which is every start before tomorrow's midnight.
				var items = Connection.ContentConnection.GetDashboard().Queryable.Where(a => a.NotifyFrom < DateTime.Today.AddDays(1) && a.ShowFrom < DateTime.Today.AddDays(1));
				int count = items.Count();
				if (count > 0)
				{
					ShowIndicator = true;
					IndicatorValue = count;
					IndicatorFlags = IndicatorType.Normal;
				}
				else
				{
					ShowIndicator = false;
					IndicatorValue = 0;
				}
			}
			catch (Exception ex)
			{
				Logging.WriteException(ex);
				// A failed query shows the indicator with -1 instead of a count, so the error
				// stays visible in the menu.
				ShowIndicator = true;
				IndicatorValue = -1;
			}
		}

		/// <summary>
		/// Aktualisiert für die Datumsanzeige
		/// </summary>
		/// <param name="state"></param>
		private void ValueUpdateElapsed(object state)
		{
			StartValueUpdate();
		}

		#endregion
	}
}
