/*
 * View model behind the application control: it exposes the current application, an editable flag
 * and whether deletion is allowed, and runs the delete command. Deleting asks for confirmation
 * through the host dialog. A background task then reloads the application by Id from the ERP
 * connection, marks it deleted, saves it and fetches the new view structure. After the wait window
 * returns, the configuration manager reloads with that structure. Update swaps in a new
 * application instance, and Detach clears the service container.
 */
using MelnoTec.Common;
using MelnoTec.Common.WPF.Models;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using System;
using System.Linq;
using System.Threading.Tasks;
using MelnoTec.Common.WPF;

namespace MelnoTec.DMS.ClientPlugin.ERP.Configuration
{
	internal class ApplicationControlModel : ViewModelBase
	{
		private ConfApplication m_app;
		private ConfCache m_cache;
		private ConfigurationManager m_mgr;

		public ApplicationControlModel(ConfigurationManager mgr, ConfCache cache, ConfApplication app)
		{
			m_mgr = mgr;
			m_cache = cache;
			m_app = app;
		}

		/// <summary>
		/// Resolved through GetService on every access rather than cached.
		/// </summary>
		internal ISMEHelperService HelperService => GetService<ISMEHelperService>();

		public void Detach()
		{
			ServiceContainer?.Clear();
		}


		public bool IsEditable
		{
			get => GetValue<bool>();
			set => SetValue<bool>(value);
		}


		public ConfApplication Application { get => m_app; }

		/// <summary>
		/// All three conditions must hold. ContainsKey guards the indexer, so a server
		/// configuration without a "BusinessAutomation" entry yields false instead of throwing.
		/// </summary>
		public bool CanDeleteApplication => !m_app.DeleteDenied && m_cache.Addon.ERPConnection.ServerConfiguration.ContainsKey("BusinessAutomation") && UtilityFunctions.ToBool(m_cache.Addon.ERPConnection.ServerConfiguration["BusinessAutomation"]);

		public void Update(ConfApplication app)
		{
			m_app = app;
			// Application and CanDeleteApplication both read m_app, so change notification follows
			// the swap.
			RaisePropertiesChanged();
		}

		[Command]
		public void DeleteApplication()
		{
            var msg = tr._("Die Anwendung {0} wird gelöscht und alle Verbindungen zur Solution entfernt.", m_app.DisplayName);
            var messageBox = new MessageBoxExt
            {
                Message = msg,
                Title = tr._("Anwendung löschen"),
                ConfirmText = tr._("Anwendung löschen und alle Verbindungen entfernen"),
                CancelText = tr._("Abbrechen"),
                CheckBoxMessage = tr._("Ich möchte die Anwendung inkl. aller Verbindungen unwiderruflich löschen.")
            };
			// HostDialog returns a nullable bool; false or null cancels, and only an explicit true
			// proceeds.
			if (HelperService.HostDialog(messageBox) == true)
			{
				try
				{
					WaitWindowStatus status = new WaitWindowStatus();
					status.WaitMessage = tr._("Anwendung und Verbindungen werden gelöscht.");
					ERPViewStructure structure = null;
					var task = Task.Run(async () =>
						{
							// The application is re-read from the server by Id instead of reusing
							// m_app, and its State is set to Deleted before SaveApplication.
							var application = m_cache.Addon.ERPConnection.GetMgmtApplications(m_app.Id).FirstOrDefault();
							if (application == null)
								throw new Exception(tr._("Die Anwendung konnte nicht geladen werden."));

							application.State = MgmtChangeState.Deleted;
							await m_cache.Addon.ERPConnection.SaveApplication(application, new WaitWindowProgressModel(status, HelperService));
							structure = m_cache.Addon.ERPConnection.GetViewStructure();
						});
					WaitWindow.Show(status, task, HelperService);
					// structure is assigned only after the save completes inside the task; while
					// it is null, no reload happens.
					if(structure != null)
						m_mgr.Reload(structure, false);
				}
				catch (Exception ex)
				{
					HelperService.ShowMessage(tr._("Beim Löschen ist ein Fehler aufgetreten:\r\n{0}", ex.Message), tr._("Fehler"), MessageButton.OK, MessageIcon.Error);
					Logging.WriteException(ex);
				}
			}
		}
	}
}
