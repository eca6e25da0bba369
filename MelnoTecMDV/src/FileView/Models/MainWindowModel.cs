/*
 * View model for the main file-browsing window. It extends the file-system view with a search
 * model per connection, window and search titles, a status bar, and saving and restoring of UI
 * layout state. Setting SelectedFolder moves the connection event subscriptions to the new
 * folder's connection and runs Connection_ConnectionStatusChanged. That handler fetches or creates
 * the search model for the connection, which stays cached in m_searchModels until the connection
 * reports a removed root item, and it rebuilds both titles. SelectedTab switches the action
 * toolbar between this view and the search model. A state index saved inside each UIState lets a
 * reset to the default layout be detected and passed on to the search models.
 */
namespace TorroNix.FileView.Models
{
	using System.Collections.Generic;
	using System.Dynamic;
	using System;
	using System.Linq;
	using System.Threading.Tasks;
	using System.Windows;

	using MelnoTec.Common;
	using MelnoTec.Common.WPF.Toolbar;
	using MelnoTec.DMS.Connection;
	using MelnoTec.DMS.ClientPlugin.API;
	using MelnoTec.SME.GUI;
	using MelnoTec.SME.GUI.Progress;

	using TorroNix.FileView.Views;
	using TorroNix.SystemItems;
	using TorroNix.Collections;

	using TorroNix.PropertiesManagement.Models;

	using DevExpress.Mvvm.DataAnnotations;
	using TorroNix.Properties;
	using TorroNix.Dashboard;
	using TorroNix.HomeView.Models;

	class MainWindowModel : FileSystemViewModel
	{
		private FSActionToolbarModel m_actionToolbar;
		private IExtProgressStatus m_progress;
		/// <summary>
		/// Snapshot of the layout taken in the constructor before any saved settings are restored.
		/// ResetState restores it, and the index it carries is one above the index in effect at
		/// startup.
		/// </summary>
		private readonly UIState m_defaultUIState;
		private Dictionary<SystemConnection, SearchViewModel> m_searchModels;
		/// <summary>
		/// Index of the UI state currently applied. It is saved with each state and compared with
		/// each search model's CurrentViewStateIndex to decide whether that model needs
		/// RestoreDefaultState.
		/// </summary>
		private int m_currentStateIndex;
		/// <summary>
		/// Set only while Refresh runs, so a nested or repeated call returns at once.
		/// </summary>
		private bool m_InReload;
		private const string StateIndexIdentifier = "ui_state_index";

		/// <summary>
		/// Reused across every status bar update; UpdateStatusbar writes its entries through an
		/// IDictionary view, so the object must support that cast.
		/// </summary>
		private dynamic m_statusBarContainer = StatusbarTemplates.GetStatusbarDataObject();

		internal ITabModel TabModel
		{
			get;
			set;
		}

		public MainWindowModel(
			IAppParentWindow pwin)
			: base(pwin, new SystemRootItem(null), true)
		{
			m_actionToolbar = new FSActionToolbarModel(false, false);
			m_actionToolbar.FileSystemView = this;
			m_searchModels = new Dictionary<SystemConnection, SearchViewModel>();
			Title = ap.atn(56716926);
			SearchTitle = null;
			ShowStatusbar = true;
			m_progress = new MainWindowProgressModel(pwin);

			// Toolbar actions are refreshed on two window events. Weak handlers keep the window
			// from holding this model alive, and Dispose removes them.
			WeakEventManager<IParentWindowEx, EventArgs>.AddHandler(pwin, ap.atn(56715554), UpdateToolbarActions);
			WeakEventManager<IParentWindowEx, EventArgs>.AddHandler(pwin, ap.atn(56717010), UpdateToolbarActions);

			// If getting the preview controller fails, the error is logged and the preview stays
			// off rather than breaking construction.
			try
			{
				this.PreviewController = PluginManager.Instance.GetPreviewController(pwin);
			}
			catch (Exception ex)
			{
				Logging.WriteException(ex);
			}

			if (this.PreviewController != null)
			{
				this.PreviewWindowMode = PreviewMode.Horizontal;
			}

			// Define default proportion between the tree panel and the content panel.
			this.TreeContentFactor = 0.25;
			// Define default proportion between the file list panel and the preview panel.
			this.ContentPreviewFactor = 0.67;

			WeakEventManager<PluginBridge, EventArgs>.AddHandler(Singleton<PluginBridge>.Instance, ap.atn(56716912), ResetState);

			// The default state is captured with index 0 before saved settings are restored, so it
			// holds the constructor's defaults. If no settings exist, this default is stored and
			// saved as the first setting.
			m_defaultUIState = new UIState();
			m_currentStateIndex = 0;
			SaveState(m_defaultUIState);

			// restore ui state
			if (Settings.Default.UIState != null)
			{
				// RestoreState can replace m_currentStateIndex with the saved value. For example,
				// a saved index of 3 makes the default state carry 4 after the constructor's last
				// step, so a later ResetState sets the index to 4. That differs from each search
				// model's 3 and makes RestoreDefaultState run on them.
				RestoreState(Settings.Default.UIState);
			}
			else
			{
				Settings.Default.UIState = m_defaultUIState;
				Settings.Default.Save();
			}

			// increment the state index of the default ui state so a reset can be detected
			m_defaultUIState.IntParameters[StateIndexIdentifier] = m_currentStateIndex + 1;
		}

		public override IExtProgressStatus Progress
		{
			get
			{
				return m_progress;
			}
		}

		public override void MainWindowActivate()
		{
			Window.Activate();
		}

		public IEnumerable<IToolbarItem> MainToolbarItems
		{
			get
			{
				return m_actionToolbar.MainActions;
			}
		}

		public SearchViewModel SearchModel
		{
			get
			{
				return GetValue<SearchViewModel>(ap.atn(56716809));
			}
			set
			{
				SetValue(value, ap.atn(56716809));
			}
		}

		public int SelectedTab
		{
			get
			{
				return GetValue<int>(ap.atn(56716859));
			}
			set
			{
				// The follow-up only runs when SetValue reports a change. Tab 1 is the search tab,
				// where toolbar actions target the search model; any other value returns them to
				// this view.
				if (SetValue(value, ap.atn(56716859)))
				{
					if (value == 1)
						m_actionToolbar.FileSystemView = SearchModel;
					else
						m_actionToolbar.FileSystemView = this;
					UpdateStatusbar();
				}
			}
		}

		public string Title
		{
			get
			{
				return GetValue<string>(ap.atn(56716837));
			}
			set
			{
				SetValue(value, ap.atn(56716837));
			}
		}

		public string SearchTitle
		{
			get
			{
				return GetValue<string>(ap.atn(56717273));
			}
			set
			{
				SetValue(value, ap.atn(56717273));
			}
		}

		public override BaseItem SelectedFolder
		{
			get
			{
				return base.SelectedFolder;
			}
			set
			{
				// The old folder is read before assignment so its connection can be unsubscribed
				// below.
				var oldSelFolder = base.SelectedFolder;
				base.SelectedFolder = value;

				if (this.SearchModel != null)
				{
					// The search model follows the folder only when it shares the folder's
					// connection and that connection is connected; otherwise its folder is
					// cleared.
					SearchModel.SelectedFolder = SearchModel.Connection == value?.Connection && value?.Connection.Connected == true ? value : null;
				}

				// Subscriptions move only when the connection changes. Moving within one
				// connection keeps the handlers and skips the status refresh.
				if (oldSelFolder?.Connection != value?.Connection)
				{
					if (oldSelFolder != null)
					{
						oldSelFolder.Connection.ConnectionStatusChanged -= Connection_ConnectionStatusChanged;
						oldSelFolder.Connection.NewSession -= Connection_ConnectionStatusChanged;
						oldSelFolder.Connection.SessionLost -= Connection_ConnectionStatusChanged;
					}

					if (value != null)
					{
						value.Connection.ConnectionStatusChanged += Connection_ConnectionStatusChanged;
						value.Connection.NewSession += Connection_ConnectionStatusChanged;
						value.Connection.SessionLost += Connection_ConnectionStatusChanged;
					}

					// Runs the handler once directly so the titles and search model match the new
					// connection without waiting for an event.
					Connection_ConnectionStatusChanged(this, EventArgs.Empty);
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			// Detaches from the current folder's connection, the only one subscribed through
			// SelectedFolder, before removing the weak window and plugin handlers.
			BaseItem currentItem = SelectedFolder;
			if (currentItem != null)
			{
				// don't forget to unsubscribe to unregister the vm as listener
				currentItem.Connection.ConnectionStatusChanged -= Connection_ConnectionStatusChanged;
				currentItem.Connection.NewSession -= Connection_ConnectionStatusChanged;
				currentItem.Connection.SessionLost -= Connection_ConnectionStatusChanged;
			}

			WeakEventManager<PluginBridge, EventArgs>.RemoveHandler(Singleton<PluginBridge>.Instance, ap.atn(56716912), ResetState);

			WeakEventManager<IParentWindowEx, EventArgs>.RemoveHandler(Window, ap.atn(56715554), UpdateToolbarActions);
			WeakEventManager<IParentWindowEx, EventArgs>.RemoveHandler(Window, ap.atn(56717010), UpdateToolbarActions);

			base.Dispose(disposing);
		}

		private void UpdateToolbarActions(object sender, EventArgs e)
		{
			// Only a visible window triggers a toolbar update.
			IParentWindowEx win = sender as IParentWindowEx;
			if (win?.Visible == true)
			{
				m_actionToolbar?.UpdateActions();
			}
		}

		private SearchViewModel AddOrLoadSearchModel(SystemConnection conn)
		{
			if (conn == null)
				return null;

			lock (m_searchModels)
			{
				SearchViewModel searchModel = null;
				// An existing key with a null value gets a new model in place. The
				// root-item-removed handler is added only when a key is new, so each connection is
				// registered once.
				if (m_searchModels.ContainsKey(conn))
				{
					searchModel = m_searchModels[conn];
					if (searchModel == null)
					{
						searchModel = new SearchViewModel(this, conn);
						m_searchModels[conn] = searchModel;
					}
				}
				else
				{
					WeakEventManager<SystemConnection, DataEventArgs<BaseItem>>.AddHandler(conn, ap.atn(56719008), Connection_RootItemRemoved);
					searchModel = new SearchViewModel(this, conn);
					m_searchModels.Add(conn, searchModel);
				}

				// A cached or new model whose view state belongs to another index is reset to the
				// defaults for the current index.
				if (searchModel.CurrentViewStateIndex != m_currentStateIndex)
					searchModel.RestoreDefaultState(m_currentStateIndex);

				return searchModel;
			}
		}

		/// <summary>
		/// Connections with no entry are ignored. A failure while disposing the model is logged,
		/// and the entry is still removed.
		/// </summary>
		private void RemoveSearchModel(SystemConnection conn)
		{
			if (conn == null)
				return;

			lock (m_searchModels)
			{
				// unregister connection from event manager
				if (!m_searchModels.ContainsKey(conn)) return;

				WeakEventManager<SystemConnection, DataEventArgs<BaseItem>>.RemoveHandler(conn, ap.atn(56719008), Connection_RootItemRemoved);

				SearchViewModel searchModel = m_searchModels[conn];
				try
				{
					searchModel?.Dispose();
				}
				catch (Exception ex)
				{
					Logging.WriteException(ex);
				}
				m_searchModels.Remove(conn);
			}
		}

		private void Connection_ConnectionStatusChanged(object sender, EventArgs e)
		{
			// Connection events can arrive off the window thread. The call is re-posted to the
			// window thread with this as sender, and the current call ends.
			if (Window.InvokeRequired)
			{
				Window.InvokeAsync(() => { Connection_ConnectionStatusChanged(this, EventArgs.Empty); });
				return;
			}

			BaseItem currentItem = SelectedFolder;
			// With no folder, search is cleared, the default title is shown and the file tab is
			// selected.
			if (currentItem == null)
			{
				if (this.SearchModel != null)
				{
					this.SearchModel.SelectedFolder = null;
				}
				SearchModel = null;
				Title = ap.atn(56716926);
				SearchTitle = null;
				SelectedTab = 0;
				return;
			}

			// A connected folder gets its connection's search model, and the title includes the
			// user name only for server connections.
			if (currentItem.Connection.Connected)
			{
				SearchModel = AddOrLoadSearchModel(currentItem.Connection);
				SearchModel.SelectedFolder = currentItem;

				if (currentItem.Connection.IsServerConnection)
				{
					Title = ap.atn(56717259) + currentItem.Connection.Name + ap.atn(56717310) + currentItem.Connection.UserName + ap.atn(56717297);
				}
				else
				{
					Title = ap.atn(56717259) + currentItem.Connection.Name;
				}

				SearchTitle = tr._(ap.atn(56717289)) + ap.atn(56652784) + currentItem.Connection.Name;

				// show warning, if language changed by server
				if (ConnectionManager.IsGlobalSettingsConnection(currentItem.Connection) &&
					TranslationManager.LanguageChangedByServer &&
					Singleton<TranslationManager>.Instance.LanguageChangedWarningActive)
				{
					// disable warning flag
					Singleton<TranslationManager>.Instance.DisableLanguageChangedWarning();
					Message.Warning(Window, tr._(ap.atn(56717214)));
				}
			}
			else
			{
				// When disconnected, search is dropped and the tab reset, but the title still
				// names the connection.
				if (this.SearchModel != null)
				{
					this.SearchModel.SelectedFolder = null;
				}
				SearchModel = null;
				Title = ap.atn(56717259) + currentItem.Connection.Name;
				SearchTitle = null;
				SelectedTab = 0;
			}
		}

		private void Connection_RootItemRemoved(object sender, DataEventArgs<BaseItem> e)
		{
			// Only a SystemConnection sender is handled; its cached search model is disposed and
			// dropped.
			SystemConnection conn = sender as SystemConnection;
			if (conn != null)
			{
				RemoveSearchModel(conn);
			}
		}

		[Command]
		public void OpenSearch()
		{
			// SearchTitle is set only while the selected folder's connection is connected, so the
			// search tab cannot open otherwise.
			if (!string.IsNullOrEmpty(this.SearchTitle))
			{
				this.SelectedTab = 1;
			}
		}

		[Command]
		public void Refresh()
		{
			if (m_InReload)
			{
				return;
			}

			// The finally block clears the guard even if a reload throws, so later refreshes still
			// run.
			try
			{
				m_InReload = true;
				foreach (var conn in SystemConnection.Connections)
				{
					if (conn.Connected)
					{
						conn.ClearCaches();

						conn.Favorites.Reload();
						// Recent edits reload only with that permission; a null Configuration
						// skips them.
						if (conn.Configuration?.HasPermission(DMSConnection.RECENT_EDITS) == true)
						{
							conn.RecentEdits.Reload();
						}
						CheckoutManager.Reload(conn);
					}
				}
			}
			finally
			{
				m_InReload = false;
			}
		}

		public override Task<BaseItem> GotoPath(GotoPath p)
		{
			// Navigating always brings the file tab to the front before the base navigation runs.
			this.SelectedTab = 0;
			return base.GotoPath(p);
		}

		public void GotoLink(string link, LinkOpenType executeAction = LinkOpenType.OpenAndSelect, bool ignoreError = false)
		{
			LinkOpenType openAct = executeAction;
			try
			{
				ResolveLinkResult resolved = Singleton<LinkHelper>.Instance.ResolveLink(this.Window, link, this);
				// An unresolvable link does nothing and shows no error.
				if (resolved == null)
					return;

				Action<IProgressParentWindow> task = (progressWin) =>
				{
					resolved.Process(progressWin, openAct);
				};

				// Processing runs as a job in a progress window that is shown immediately.
				ProgressWrapper.RunJob(Window, tr._(ap.atn(56717158)), task, ProgressWindow.Options.ShowImmediately);
			}
			catch (Exception ex)
			{
				// Errors from resolving or from starting the job are shown unless ignoreError is
				// set; the message text comes from ex.Unwrap().
				if (!ignoreError)
				{
					Message.Error(this.Window, Message.ErrorType.Internal, ex, null, tr._(ap.atn(56717065), ex.Unwrap().Message));
				}
			}
		}

		public override void RestoreState(UIState state)
		{
			// The base state is applied first. The index changes only if the state carries one, so
			// a state without it keeps the current index.
			base.RestoreState(state);

			// restore state index
			if (state.IntParameters.ContainsKey(StateIndexIdentifier))
			{
				m_currentStateIndex = state.IntParameters[StateIndexIdentifier];
			}

			EditPropertiesModel.RestoreState(state);
			DashboardLayout.RestoreState(state);
			// Each cached search model restores its own state and is then reset if it was built
			// under another index.
			if (m_searchModels?.Values?.Any() == true)
			{
				foreach (var model in m_searchModels.Values)
				{
					model.RestoreState();

					// If the model's state index differs from the current one, a reset applied to the model is necessary to reflect changes (e.g. grid results).
					if (model.CurrentViewStateIndex != m_currentStateIndex)
						model.RestoreDefaultState(m_currentStateIndex);
				}
			}
		}

		public override void SaveState(UIState state)
		{
			// The index is written before anything else so the stored state always carries it,
			// whether the key already existed or not.
			if (state.IntParameters.ContainsKey(StateIndexIdentifier))
			{
				state.IntParameters[StateIndexIdentifier] = m_currentStateIndex;
			}
			else
			{
				state.IntParameters.Add(StateIndexIdentifier, m_currentStateIndex);
			}

			base.SaveState(state);
			EditPropertiesModel.SaveState(state);
			DashboardLayout.SaveState(state);
			if (m_searchModels?.Values?.Any() == true)
			{
				foreach (var model in m_searchModels.Values)
				{
					model.SaveState();
				}
			}
		}

		private void ResetState(object sender, EventArgs e)
		{
			// The plugin event can fire off the window thread, so the restore is posted to the
			// window thread instead.
			if (this.Window?.InvokeRequired == true)
			{
				this.Window?.InvokeAsync(() => RestoreState(m_defaultUIState));
				return;
			}

			RestoreState(m_defaultUIState);
		}

		[Command]
		public void ClosePasswordInfo()
		{
			// Only applies when the current connection's root item is a ServerItem.
			var item = SelectedFolder?.Connection.RootItem as ServerItem;
			if (item != null)
				item.ShowPasswordInfo = false;
		}

		[Command]
		public void SetPassword()
		{
			SelectedFolder?.Connection.ChangePassword(this.Window);
		}

		/// <summary>
		/// A negative count gives empty text, zero gives its own text, and any positive count picks
		/// a singular or plural form with the number.
		/// </summary>
		private static string GetTotalElementsDisplay(int cnt)
		{
			if (cnt < 0)
			{
				return string.Empty;
			}
			if (cnt == 0)
			{
				return tr._(ap.atn(56716501));
			}
			return tr.P_(ap.atn(56716484), ap.atn(56716532), cnt, cnt);
		}


		private static string GetSelectedElementsDisplay(int cnt)
		{
			// Zero or negative selections give empty text, so nothing is shown.
			if (cnt <= 0)
			{
				return string.Empty;
			}
			return tr.P_(ap.atn(56716513), ap.atn(56716426), cnt, cnt);
		}

		protected override void UpdateStatusbar()
		{
			if (this.SelectedTab == 1)
			{
				// The search tab shows no status bar content.
				this.StatusbarContent = null;
				return;
			}

			IDictionary<string, object> statusBarContainer = m_statusBarContainer;

			// With no file list or no focused element, the flag is false and both counts show as
			// zero.
			if (this.FileViewModel == null || this.FocussedElement == ItemVisibility.None)
			{
				statusBarContainer[ap.atn(56716942)] = false;
				statusBarContainer[ap.atn(56716983)] = GetTotalElementsDisplay(0);
				statusBarContainer[ap.atn(56716888)] = GetSelectedElementsDisplay(0);
			}
			else
			{
				// The counts are filled in asynchronously. The container is assigned below before
				// this continuation finishes, so its entries change after assignment.
				this.FileViewModel.GetChildren(this.SelectedFolder).ContinueWith((task) =>
				{
					statusBarContainer[ap.atn(56716942)] = true;
					statusBarContainer[ap.atn(56716983)] = GetTotalElementsDisplay(task.Result?.Count() ?? 0);
					// The open folder itself is left out of the selection count; for example,
					// selecting the folder and two files counts 2.
					var selChildren = this.SelectedFiles?.Where(x => x != this.SelectedFolder);
					int selChildrenCount = selChildren?.Count() ?? 0;
					string selChildrenCount_s = GetSelectedElementsDisplay(selChildrenCount);
					if (selChildrenCount > 0)
					{
						// The size is added only when every selected item is a file or version
						// with a known size. Negative sizes count as 0, so files of 100 and -1 sum
						// to 100, while an extra selected folder makes 2 differ from 3 and omits
						// the size.
						var files = selChildren.OfType<FileItem>().Where(x => x.SizeValue.HasValue);
						var versions = selChildren.OfType<VersionItem>().Where(x => x.SizeValue.HasValue);
						int lvfiles = files.Count() + versions.Count();
						if (lvfiles > 0 && lvfiles == selChildrenCount)
						{
							var sum = files.Sum(x => x.SizeValue.Value < 0 ? 0 : x.SizeValue.Value);
							sum += versions.Sum(x => x.SizeValue.Value < 0 ? 0 : x.SizeValue.Value);
							// add the size information only if there are files or versions and no other types
							selChildrenCount_s += ap.atn(56648003) + UtilityFunctions.FormatSize((ulong)sum) + ap.atn(56648058);
						}
					}
					statusBarContainer[ap.atn(56716888)] = selChildrenCount_s;
				});
			}

			this.StatusbarContent = m_statusBarContainer;
		}
	}
}
