/*
 * Keeps an editable list of mail server profiles for a parent settings item, filled from a
 * MailConnectionConfiguration by UpdateData and turned back into one by ToConnData. UpdateData
 * rebuilds the list, finds the favorite update notification server by name in AdditionalData and
 * selects the first server that shows details. It then records the loaded state through
 * SaveCurrentSettings, and HasChanges compares the current state against that record. The add and
 * remove commands depend on the parent's lock. Certificate, PEM and test mail requests are passed
 * to the parent only when their arguments are non-empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.Common;
using DevExpress.Mvvm;
using DevExpress.Xpf.Grid;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Bars;

namespace TorroNix.Config
{
	internal class MailSettingsModel : ViewModelBase, IDisposable
    {
		/// <summary>
		/// AdditionalData key under which the favorite server's name is both read by UpdateData and
		/// written by ToConnData.
		/// </summary>
		private readonly string FavoriteUpdateServerKey = "0000#TorroNix#FavoriteServerForUpdateNotification";
        public MailSettingsModel(ServerMailSettingsItem parent)
        {
            m_parent = parent;
            MailServers = new ObservableCollection<MailServerSettings>();
        }

        public MailSettingsModel(ServerMailSettingsItem parent, MailConnectionConfiguration mcc, bool hasOAuthPermission, bool hasSMimePermission) : this(parent)
        {
            UpdateData(mcc, hasOAuthPermission, hasSMimePermission);
        }

        public bool HasOAuthPermission
        {
            get
            {
                return GetValue<bool>();
            }
            set
            {
                SetValue(value);
            }
        }

        public bool HasSMime
        {
            get
            {
                return GetValue<bool>();
            }
            set
            {
                SetValue(value);
            }
        }

		public ObservableCollection<MailServerSettings> MailServers
        {
            get
            {
				return GetValue<ObservableCollection<MailServerSettings>>();
            }
            set
            {
                SetValue(value);
            }
        }

		public MailServerSettings SelectedServer
		{
			get
			{
				return GetValue<MailServerSettings>();
			}
			set
			{
				// The callback runs after the value changes, so each newly selected server
				// refreshes its GUI properties.
				SetValue(value, RefreshSelectedServer);
			}
		}

		private void RefreshSelectedServer()
		{
			if(SelectedServer!=null)
			{
				SelectedServer.UpdateGuiProperties();
			}
		}

		/// <summary>
		/// Favorite name recorded by SaveCurrentSettings and compared in HasChanges.
		/// </summary>
		private string m_lastFavoriteUpdateNotificationServer = null;
		public MailServerSettings FavoriteUpdateNotificationServer
		{
			get
			{
				return GetValue<MailServerSettings>();
			}
			set
			{
				SetValue(value);
			}
		}

        [Command]
		public void AddSmtpServer()
		{
			// Copies both permission flags so a new server matches the servers loaded in
			// UpdateData.
			var sb = new SmtpServerSettings(this, String.Empty, false);
			sb.HasOAuthPermission = this.HasOAuthPermission;
			sb.HasSMime = this.HasSMime;
			MailServers.Add(sb);
			SelectedServer = sb;
			RaisePropertyChanged("ButtonBarReadOnly");
		}
		public bool CanAddSmtpServer()
        {
			return Parent.HasLock;
        }

		[Command]
		public void RemoveMailServer()
		{
			// Clears the favorite when the removed server has its name, so ToConnData does not
			// store a name that is no longer in the list; CanRemoveMailServer returns false when
			// nothing is selected.
			if(FavoriteUpdateNotificationServer != null && string.Equals(FavoriteUpdateNotificationServer.Name, SelectedServer.Name))
			{
				FavoriteUpdateNotificationServer = null;
			}
			MailServers.Remove(SelectedServer);
			// Selection moves to the first server that shows details, or to null if there is none.
			UpdateSelectedServer();
			RaisePropertyChanged("ButtonBarReadOnly");
		}
		
		public bool CanRemoveMailServer()
		{
			if(Parent.HasLock)
            {
				return SelectedServer?.AllowRemove ?? false;
            }
			return false;
		}

		[Command]
		public void GetContextMenu(GridMenuEventArgs e)
		{
			if (SelectedServer != null)
			{
				var i = 0;
				foreach(var menuItem in SelectedServer.ContextMenuItems)
				{
					// Inserts the selected server's items at the top of the grid menu in their own
					// order, at indexes 0, 1, 2 and so on.
					e.Customizations.Add(new InsertBarItemAction() { Item = menuItem, ItemIndex = i++ });
				}
			}
		}

		[Command]
		public void FilterServerDisplay(RowFilterEventArgs e)
        {
			// An out-of-range index gives null and hides the row; rows that are shown are left to
			// the grid's normal filtering because Handled stays false.
			var server = MailServers.ElementAtOrDefault(e.ListSourceRowIndex);
			if (server?.ShowServerDetails != true)
			{
				e.Visible = false;
				e.Handled = true;
			}
        }

		public void CreatePemFile(string path, string pem)
        {
			if (!String.IsNullOrEmpty(path) && !String.IsNullOrEmpty(pem))
			{
				m_parent.CreatePemFile(path, pem);
			}
		}

		public void GenerateCertificate(MailServerSettings ms)
        {
			if (!String.IsNullOrEmpty(ms?.Name))
			{
				m_parent.GenerateCertificate(ms?.Name);
			}
		}

		public void SendTestMail(MailServerSettings ms)
        {
			if (!String.IsNullOrEmpty(ms?.Name))
			{
				m_parent.SendTestMail(ms.Name);
			}
		}

		#region Business Logic
		public ConfigTreeItemBase Parent => m_parent;

		public bool HasChanges
        {
            get
            {
				// Reports a change unless the count, the favorite name, every server's own state
				// and the order of names all match the record; for example, reordering [A, B] to
				// [B, A] fails SequenceEqual and gives true.
				if(MailServers.Count() == m_lastMailServers.Length)
				{
					if(m_lastFavoriteUpdateNotificationServer.NullEmptyEquals(FavoriteUpdateNotificationServer?.Name))
                    {
						if(!MailServers.Any(a => a.HasChanges))
                        {
							return !m_lastMailServers.SequenceEqual(MailServers.Select(a => a.Name));
						}
                    }
                }

				return true;
            }
        }

		/// <summary>
		/// A null or empty list counts as valid.
		/// </summary>
		public bool IsValid => MailServers?.Any() != true || MailServers.All(a => a.IsValid);

		public bool HasNewProfiles => MailServers.Any(a => !a.FromServer);

		public void UpdateData(MailConnectionConfiguration mcc, bool hasOAuthPermission, bool hasSMimePermission)
        {
			HasOAuthPermission = hasOAuthPermission;
			HasSMime = hasSMimePermission;
			// Reset before rebuilding, so a configuration without the favorite key leaves no
			// favorite.
			FavoriteUpdateNotificationServer = null;
			MailServers.Clear();
			if(mcc?.SmtpConnectionConfigurations?.Any() == true)
            {
				foreach(var smtpServer in mcc.SmtpConnectionConfigurations)
                {
					// Presets keep only their display name and name, while other servers also get
					// the permission flags.
					if (smtpServer.IsPreset)
					{
						MailServers.Add(new SmtpPreset(this, smtpServer.DisplayName, smtpServer.Name));
					}
					else
                    {
						MailServers.Add(new SmtpServerSettings(this, smtpServer) { HasOAuthPermission = hasOAuthPermission, HasSMime = hasSMimePermission });
					}
				}
            }

			if(mcc?.AdditionalData?.Any() == true && mcc.AdditionalData.TryGetValue(FavoriteUpdateServerKey, out var favoriteServerName))
            {
				if(!String.IsNullOrWhiteSpace(favoriteServerName))
                {
					// Match is by exact name; if nothing matches, the favorite stays null and a
					// warning is logged.
					FavoriteUpdateNotificationServer = MailServers.FirstOrDefault(a => String.Equals(a?.Name, favoriteServerName));
					if (FavoriteUpdateNotificationServer == null)
                    {
						Logging.WriteWarn("Notification for Favorite Servername '{0}' was not found on mail server list", favoriteServerName);
                    }
                }
                else
                {
					FavoriteUpdateNotificationServer = null;
					Logging.WriteDebug("No favorite set, will use first server");
				}
            }

			UpdateSelectedServer();

			RaisePropertyChanged("ButtonBarReadOnly");

			// Recording last makes HasChanges false right after a load.
			SaveCurrentSettings();
		}

		private void SaveCurrentSettings()
		{
			// Names are kept in list order because HasChanges compares them as a sequence.
			m_lastMailServers = MailServers.Select(a => a.Name).ToArray();
			m_lastFavoriteUpdateNotificationServer = FavoriteUpdateNotificationServer?.Name;
			foreach(var srv in MailServers)
            {
				srv.SaveCurrentSettings();
            }
		}

		/// <summary>
		/// With a name, picks the first matching server that shows details; otherwise picks the
		/// first server that shows details; gives null if none qualifies.
		/// </summary>
		private void UpdateSelectedServer(string name = null)
		{
			if (!String.IsNullOrEmpty(name))
			{
				SelectedServer = MailServers?.FirstOrDefault(a => string.Equals(name, a.Name) && a.ShowServerDetails);
			}
			else
			{
				SelectedServer = MailServers?.FirstOrDefault(a => a.ShowServerDetails);
			}
		}

		public MailConnectionConfiguration ToConnData()
		{
			// Only SmtpServerSettings items are written. The favorite key is always included, with
			// an empty string when no favorite is set, which UpdateData reads back as no favorite.
			return new MailConnectionConfiguration()
			{
				SmtpConnectionConfigurations = MailServers.OfType<SmtpServerSettings>().Select(a => a.ToConnData()).ToArray(),
				AdditionalData = new Dictionary<string, string>()
				{
					{ FavoriteUpdateServerKey, this.FavoriteUpdateNotificationServer?.Name ?? String.Empty }
				}
			};
		}

		#endregion
		#region IDisposable
		string[] m_lastMailServers = Array.Empty<string>();
		private ServerMailSettingsItem m_parent;
		private bool disposedValue;

		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					// Goes through the property so bound views are notified; disposedValue makes
					// this run only once.
					MailServers = null;
				}

				disposedValue = true;
			}
		}

		/// <summary>
		/// This code added to correctly implement the disposable pattern.
		/// </summary>
		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
