/*
 * Builds the General client node of a settings tree. It exposes the shared ConfigManager General
 * values as ModelValue wrappers for the LocalGeneralConfig view and assembles the node's children.
 * The constructor wires a chain of collections: per-plugin config lists go into a composite, which
 * is merged and then projected into ServerPluginConfigItem tree nodes. Update then adds the fixed
 * children and, last, that projection. Plugin lists are appended asynchronously afterwards, so the
 * tree grows as each plugin delivers its items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using static TorroNix.App;
using TorroNix.Collections;
using TorroNix.Config.Views;
using TorroNix.DatevExport.Config;
using TorroNix.Models;
using TorroNix.Properties;
using MelnoTec.Common;
using MelnoTec.Common.WPF.TreeView;
using MelnoTec.DMS.ClientPlugin.API;
using DevExpress.Mvvm;

namespace TorroNix.Config
{
	internal class LocalConfigItem : ModelValuesItem
	{
		/// <summary>
		/// Set by the first UpdateInternal call that fills the child list. Later Update calls
		/// return before they reach this assignment.
		/// </summary>
		public Task PluginLoadingTask { get; private set; }

		/// <summary>
		/// These wrappers are created by field initializers, before the constructor body runs.
		/// InitModelValues is called only at the end of construction.
		/// </summary>
		public ModelValue<bool> SoftwareRendering { get; } = new ModelValue<bool>(Singleton<ConfigManager, ConfigManager>.Instance.General.SoftwareRendering);

		public ModelValue<bool> ExtendedLogging { get; } = new ModelValue<bool>(Singleton<ConfigManager, ConfigManager>.Instance.General.ExtendedLogging);

		public ModelValue<bool> ShowNotifications { get; } = new ModelValue<bool>(Singleton<ConfigManager, ConfigManager>.Instance.General.ShowNotifications);

		public ModelValue<TimeSpan> NotificationInterval { get; } = new ModelValue<TimeSpan>(Singleton<ConfigManager, ConfigManager>.Instance.General.NotificationInterval);

		public ModelValue<string> LocalLanguage { get; } = new ModelValue<string>(Singleton<ConfigManager, ConfigManager>.Instance.General.LocalLanguage);

		public ModelValue<LanguageSettings> Languages { get; } = new ModelValue<LanguageSettings>(Singleton<ConfigManager, ConfigManager>.Instance.General.Languages);

		public ModelValue<bool> EnableResultsHighlighting { get; } = new ModelValue<bool>(Singleton<ConfigManager, ConfigManager>.Instance.General.EnableResultsHighlighting);

		public ModelValue<bool> GotoFirstResult { get; } = new ModelValue<bool>(Singleton<ConfigManager, ConfigManager>.Instance.General.GotoFirstResult);

		public ModelValue<ConfigPreviewType> PreviewType { get; } = new ModelValue<ConfigPreviewType>(Singleton<ConfigManager, ConfigManager>.Instance.General.PreviewType);

		/// <summary>
		/// The collections must exist before Update, because UpdateInternal appends
		/// m_proxyCollection to m_ChildItems.
		/// </summary>
		public LocalConfigItem(ConfigModel model) : base(model, "General", tr._("Client [COMPUDESK]", new object[0]))
		{
			base.IconName = "LocalData";
			this.m_pluginConfigItems = new CompositeCollection<IConfigItem>();
			this.m_mergedConfigItems = new MergedConfigItemCollection(this.m_pluginConfigItems);
			// Each IConfigItem in the merged plugin list becomes a ServerPluginConfigItem that is
			// parented to this node and uses this node's Id as its base id.
			this.m_proxyCollection = new ProxyCollection<IDynTreeItem, IConfigItem>(this.m_mergedConfigItems, delegate(IConfigItem cItem)
			{
				string cItemBaseId = this.Id;
				return new ServerPluginConfigItem(this, cItemBaseId, cItem);
			});
			this.m_ChildItems = new CompositeCollection<IDynTreeItem>();
			this.Update();
			this.InitEditControlModel();
		}

		/// <summary>
		/// With a dispatcher present and the caller on another thread, the work is queued with
		/// BeginInvoke and Update returns before it runs. Without a HelperService or dispatcher, it
		/// runs on the calling thread.
		/// </summary>
		internal void Update()
		{
			if (((base.HelperService != null) ? base.HelperService.ThreadDispatcher : null) != null && !base.HelperService.ThreadDispatcher.CheckAccess())
			{
				base.HelperService.ThreadDispatcher.BeginInvoke(new Action(delegate()
				{
					this.SafeUpdateInternal();
				}), new object[0]);
				return;
			}
			this.SafeUpdateInternal();
		}

		/// <summary>
		/// Exceptions are logged and swallowed. A failure partway through leaves the children added
		/// so far in place.
		/// </summary>
		private void SafeUpdateInternal()
		{
			try
			{
				this.UpdateInternal();
			}
			catch (Exception exception)
			{
				Logging.WriteException(exception);
			}
		}

		private void UpdateInternal()
		{
			// Once any child exists this is a no-op, so children are never duplicated and plugin
			// loading starts at most once. A run that failed partway is therefore not retried.
			if (this.ChildItems.Count != 0)
			{
				return;
			}
			this.m_ChildItems.AddCollection(new ObservableCollection<IDynTreeItem>
			{
				new LocalConfigFiletypesItem(this)
			});
			this.m_ChildItems.AddCollection(new ObservableCollection<IDynTreeItem>
			{
				new LocalConfigPhoneItem(this)
			});
			// The DATEV node depends on an application setting, and the Outlook node depends on
			// the Office plugin being found.
			if (Settings.Default.DatevConnectAvailable)
			{
				this.m_ChildItems.AddCollection(new ObservableCollection<IDynTreeItem>
				{
					new DatevConfigItem(this)
				});
			}
			if (this.DMSOutlookSettingsIsAvailable())
			{
				this.m_ChildItems.AddCollection(new ObservableCollection<IDynTreeItem>
				{
					new LocalDMSOutlookSettings(this)
				});
			}
			// The proxy is added last, so plugin nodes follow the fixed children. It stays live,
			// so lists added later appear without being added again.
			this.m_ChildItems.AddCollection(this.m_proxyCollection);
			// This task is not awaited. An exception inside it is stored in the task and is not
			// caught by SafeUpdateInternal.
			this.PluginLoadingTask = this.UpdatePlugInItems();
		}

		private async Task UpdatePlugInItems()
		{
			// Plugins are handled one after another, and each plugin's ConfigItems is awaited
			// before the next plugin is touched. A null list is skipped.
			foreach (Lazy<IConnectionPlugin, IDMSPluginMetadata> plugin in Singleton<PluginManager, PluginManager>.Instance.ConnectionPlugins)
			{
				ObservableCollection<IConfigItem> configItems = await plugin.Value.ConfigItems;
				if (configItems != null)
				{
					// The continuation after the await may run off the UI thread, so the add is
					// marshalled onto the dispatcher and awaited.
					if (this.HelperService != null && !this.HelperService.ThreadDispatcher.CheckAccess())
					{
						await this.HelperService.ThreadDispatcher.BeginInvoke(new Action(delegate()
						{
							this.AddRootList(configItems);
						}), new object[0]);
					}
					else
					{
						this.AddRootList(configItems);
					}
				}
			}
		}

		private void AddRootList(ObservableCollection<IConfigItem> configItems)
		{
			// A list added here flows through the merged collection and the proxy into the tree.
			this.m_pluginConfigItems.AddCollection(configItems);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The children are copied to an array first, so the live collection is not
				// enumerated while its items are disposed.
				foreach (IDisposable disposable in this.m_ChildItems.OfType<IDisposable>().ToArray())
				{
					disposable.Dispose();
				}
				this.m_ChildItems.Clear();
				this.m_proxyCollection.Dispose();
				this.m_pluginConfigItems.Clear();
			}
			base.Dispose(disposing);
		}

		private bool DMSOutlookSettingsIsAvailable()
		{
			// Both out values are discarded; only whether the plugin was found matters.
			string programPath;
			CKVersion programVersion;
			return OfficePlugin.FindPlugin(out programPath, out programVersion);
		}

		public override ObservableCollection<IDynTreeItem> ChildItems
		{
			get
			{
				return this.m_ChildItems;
			}
		}

		public override int SortIndex
		{
			get
			{
				return 10;
			}
		}

		/// <summary>
		/// LanguageConfigurationIsAvailable is set to true unconditionally.
		/// </summary>
		private void InitEditControlModel()
		{
			this.ResetViewDataCommand = new DelegateCommand(new Action(this.PerformResetViewData));
			this.ResetMessagesCommand = new DelegateCommand(new Action(this.PerformResetMessages));
			this.UpdateSystemLinksCommand = new DelegateCommand(new Action(this.PerformUpdateReg));
			base.InitModelValues();
			this.LanguageConfigurationIsAvailable = true;
		}

		/// <summary>
		/// Each read creates a new view bound to this item; nothing is cached.
		/// </summary>
		public override FrameworkElement EditControl
		{
			get
			{
				return new LocalGeneralConfig
				{
					DataContext = this
				};
			}
		}

		public bool IsPushableConfig
		{
			get
			{
				return false;
			}
		}

		public TimeSpan[] TimeSpans
		{
			get
			{
				return GeneralConfigGroup.NotificatonTimeSpans;
			}
		}

		public IEnumerable<ConfigPreviewType> PreviewTypes
		{
			get
			{
				return EnumLoader.PreviewTypes;
			}
		}

		public IEnumerable<string> ClientLanguages
		{
			get
			{
				return GeneralConfigGroup.AllClientLanguages;
			}
		}

		public IEnumerable<string> ApplicationLanguages
		{
			get
			{
				return GeneralConfigGroup.AllApplicationLanguages;
			}
		}

		public DelegateCommand ResetViewDataCommand { get; private set; }

		public DelegateCommand ResetMessagesCommand { get; private set; }

		public DelegateCommand UpdateSystemLinksCommand { get; private set; }

		public bool LanguageConfigurationIsAvailable { get; private set; }

		/// <summary>
		/// Clears the ignored warnings and the registration-check state, then tells the user the
		/// messages return at the next restart.
		/// </summary>
		private void PerformResetMessages()
		{
			Helper.ResetWarningsToIgnore();
			Helper.ResetRegCheck();
			base.ShowMessage(tr._("The initial configuration messages will be displayed once more at the next restart.", new object[0]));
		}

		/// <summary>
		/// A failure is logged and shown to the user with the exception message.
		/// </summary>
		private void PerformResetViewData()
		{
			try
			{
				FileDialogModel.ResetView();
				Singleton<PluginBridge, PluginBridge>.Instance.InvokeResetConfig();
				base.ShowMessage(tr._("In the next opening of a dialog, the default settings are used.", new object[0]));
			}
			catch (Exception exc)
			{
				Logging.WriteException(exc);
				base.ShowError(tr._("Error during data resetting! ({0})", new object[]
				{
					exc.Message
				}));
			}
		}

		private void PerformUpdateReg()
		{
			// DisableRegCheck is cleared and saved before the registry setup is run again.
			Settings.Default.DisableRegCheck = false;
			Settings.Default.Save();
			Program.SetupRegistryEntries(new ExtParentWindow(base.Model.HelperService), false);
		}

		private CompositeCollection<IDynTreeItem> m_ChildItems;

		private CompositeCollection<IConfigItem> m_pluginConfigItems;

		private MergedConfigItemCollection m_mergedConfigItems;

		private ProxyCollection<IDynTreeItem, IConfigItem> m_proxyCollection;
	}
}
