namespace TorroNix.Properties
{
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator"
        , "18.7.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(IniSettingsProviderEx))]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SettingsManageability(global::System.Configuration.SettingsManageability.Roaming)]
        public string MachineId
        {
            get
            {
                return ((string)(this["MachineId"]));
            }
            set
            {
                this["MachineId"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(IniSettingsProviderEx))]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.Configuration.SettingsManageability(global::System.Configuration.SettingsManageability.Roaming)]
        public string CheckoutPath
        {
            get
            {
                return ((string)(this["CheckoutPath"]));
            }
            set
            {
                this["CheckoutPath"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(IniSettingsProviderEx))]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3")]
        [global::System.Configuration.SettingsManageability(global::System.Configuration.SettingsManageability.Roaming)]
        public int MaxDisplayedVersions
        {
            get
            {
                return ((int)(this["MaxDisplayedVersions"]));
            }
            set
            {
                this["MaxDisplayedVersions"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(IniSettingsProviderEx))]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("20")]
        [global::System.Configuration.SettingsManageability(global::System.Configuration.SettingsManageability.Roaming)]
        public int MaxVersionsPerGroup
        {
            get
            {
                return ((int)(this["MaxVersionsPerGroup"]));
            }
            set
            {
                this["MaxVersionsPerGroup"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(IniSettingsProviderEx))]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SettingsManageability(global::System.Configuration.SettingsManageability.Roaming)]
        public ServerList Servers {
            get
            {
                return ((ServerList)(this["Servers"]));
            }
            set
            {
                this["Servers"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(IniSettingsProviderEx))]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SettingsManageability(global::System.Configuration.SettingsManageability.Roaming)]
        public PacFavoriteList PacFavorites
        {
            get
            {
                return ((PacFavoriteList)(this["PacFavorites"]));
            }
            set
            {
                this["PacFavorites"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(IniSettingsProviderEx))]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Configuration.SettingsManageability(global::System.Configuration.SettingsManageability.Roaming)]
        public bool DisableRegCheck
        {
            get
            {
                return ((bool)(this["DisableRegCheck"]));
            }
            set
            {
                this["DisableRegCheck"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(IniSettingsProviderEx))]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        [global::System.Configuration.SettingsManageability(global::System.Configuration.SettingsManageability.Roaming)]
        public int EulaAccepted
        {
            get
            {
                return ((int)(this["EulaAccepted"]));
            }
            set
            {
                this["EulaAccepted"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(IniSettingsProviderEx))]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SettingsManageability(global::System.Configuration.SettingsManageability.Roaming)]
        public UIState UIState
        {
            get
            {
                return ((UIState)(this["UIState"]));
            }
            set
            {
                this["UIState"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(IniSettingsProviderEx))]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Configuration.SettingsManageability(global::System.Configuration.SettingsManageability.Roaming)]
        public bool IgnoreOfficePluginVersion
        {
            get
            {
                return ((bool)(this["IgnoreOfficePluginVersion"]));
            }
            set
            {
                this["IgnoreOfficePluginVersion"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(IniSettingsProviderEx))]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Configuration.SettingsManageability(global::System.Configuration.SettingsManageability.Roaming)]
        public bool ExpertMode
        {
            get
            {
                return ((bool)(this["ExpertMode"]));
            }
            set
            {
                this["ExpertMode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(IniSettingsProviderEx))]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SettingsManageability(global::System.Configuration.SettingsManageability.Roaming)]
        public CloudList Clouds
        {
            get
            {
                return ((CloudList)(this["Clouds"]));
            }
            set
            {
                this["Clouds"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(IniSettingsProviderEx))]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.Configuration.SettingsManageability(global::System.Configuration.SettingsManageability.Roaming)]
        public string DefaultColumns
        {
            get
            {
                return ((string)(this["DefaultColumns"]));
            }
            set
            {
                this["DefaultColumns"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(IniSettingsProviderEx))]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.Configuration.SettingsManageability(global::System.Configuration.SettingsManageability.Roaming)]
        public string IgnoredWarnings
        {
            get
            {
                return ((string)(this["IgnoredWarnings"]));
            }
            set
            {
                this["IgnoredWarnings"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(IniSettingsProviderEx))]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SettingsManageability(global::System.Configuration.SettingsManageability.Roaming)]
        public UIState FileDialogUIState
        {
            get
            {
                return ((UIState)(this["FileDialogUIState"]));
            }
            set
            {
                this["FileDialogUIState"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(IniSettingsProviderEx))]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.Configuration.SettingsManageability(global::System.Configuration.SettingsManageability.Roaming)]
        public string Datev_Path
        {
            get
            {
                return ((string)(this["Datev_Path"]));
            }
            set
            {
                this["Datev_Path"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(IniSettingsProviderEx))]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.Configuration.SettingsManageability(global::System.Configuration.SettingsManageability.Roaming)]
        public string TabWindowState
        {
            get
            {
                return ((string)(this["TabWindowState"]));
            }
            set
            {
                this["TabWindowState"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(IniSettingsProviderEx))]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SettingsManageability(global::System.Configuration.SettingsManageability.Roaming)]
        public WindowFavoriteList FavoriteWindows
        {
            get
            {
                return ((WindowFavoriteList)(this["FavoriteWindows"]));
            }
            set
            {
                this["FavoriteWindows"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(IniSettingsProviderEx))]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.Configuration.SettingsManageability(global::System.Configuration.SettingsManageability.Roaming)]
        public string LastReceivedDefaultSettings
        {
            get
            {
                return ((string)(this["LastReceivedDefaultSettings"]));
            }
            set
            {
                this["LastReceivedDefaultSettings"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(IniSettingsProviderEx))]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SettingsManageability(global::System.Configuration.SettingsManageability.Roaming)]
        public global::TorroNix.HomeView.BackgroundConfigList MenuBackgroundData {
            get
            {
                return ((global::TorroNix.HomeView.BackgroundConfigList)(this["MenuBackgroundData"]));
            }
            set
            {
                this["MenuBackgroundData"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(IniSettingsProviderEx))]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SettingsManageability(global::System.Configuration.SettingsManageability.Roaming)]
        public global::TorroNix.HomeView.HighlightConfigList ConnectionHighlightData {
            get
            {
                return ((global::TorroNix.HomeView.HighlightConfigList)(this["ConnectionHighlightData"]));
            }
            set
            {
                this["ConnectionHighlightData"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(IniSettingsProviderEx))]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.Configuration.SettingsManageability(global::System.Configuration.SettingsManageability.Roaming)]
        public string ExportPath
        {
            get
            {
                return ((string)(this["ExportPath"]));
            }
            set
            {
                this["ExportPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(IniSettingsProviderEx))]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SettingsManageability(global::System.Configuration.SettingsManageability.Roaming)]
        public StringDict ServerConnectionIds
        {
            get
            {
                return ((StringDict)(this["ServerConnectionIds"]));
            }
            set
            {
                this["ServerConnectionIds"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(IniSettingsProviderEx))]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SettingsManageability(global::System.Configuration.SettingsManageability.Roaming)]
        public StringDict CloudConnectionIds
        {
            get
            {
                return ((StringDict)(this["CloudConnectionIds"]));
            }
            set
            {
                this["CloudConnectionIds"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(IniSettingsProviderEx))]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SettingsManageability(global::System.Configuration.SettingsManageability.Roaming)]
        public global::System.Collections.Specialized.StringCollection IgnoredServerIds
        {
            get
            {
                return ((global::System.Collections.Specialized.StringCollection)(this["IgnoredServerIds"]));
            }
            set
            {
                this["IgnoredServerIds"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(IniSettingsProviderEx))]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.Configuration.SettingsManageability(global::System.Configuration.SettingsManageability.Roaming)]
        public string PacUnlock
        {
            get
            {
                return ((string)(this["PacUnlock"]));
            }
            set
            {
                this["PacUnlock"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Office2016WhiteSE")]
        public string ApplicationThemeName
        {
            get
            {
                return ((string)(this["ApplicationThemeName"]));
            }
            set
            {
                this["ApplicationThemeName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(IniSettingsProviderEx))]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.Configuration.SettingsManageability(global::System.Configuration.SettingsManageability.Roaming)]
        public string LicensedMachine
        {
            get
            {
                return ((string)(this["LicensedMachine"]));
            }
            set
            {
                this["LicensedMachine"] = value;
            }
        }

		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Configuration.SettingsProviderAttribute(typeof(IniSettingsProviderEx))]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("")]
		[global::System.Configuration.SettingsManageability(global::System.Configuration.SettingsManageability.Roaming)]
		public string LastFeaturedWebPresence
		{
			get
			{
				return ((string)(this["LastFeaturedWebPresence"]));
			}
			set
			{
				this["LastFeaturedWebPresence"] = value;
			}
		}
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.SettingsProviderAttribute(typeof(IniSettingsProviderEx))]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Configuration.SettingsManageability(global::System.Configuration.SettingsManageability.Roaming)]
        public bool DatevConnectAvailable
        {
            get
            {
                return ((bool)(this["DatevConnectAvailable"]));
            }
            set
            {
                this["DatevConnectAvailable"] = value;
            }
        }
		
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("")]
		public string AllowedUpdate
		{
			get
			{
				return ((string)(this["AllowedUpdate"]));
			}
			set
			{
				this["AllowedUpdate"] = value;
			}
		}

		/// <summary>
		/// The client's API key for the DMS server (DMSConnection.InitializeAPI). The product's key is not part of this
		/// source: empty, so a server that asks for a registered client key refuses it.
		/// </summary>
		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("")]
		public string ManagerApp
		{
			get
			{
				return ((string)(this["ManagerApp"]));
			}
		}

		private void SettingChanging(object sender, global::System.Configuration.SettingChangingEventArgs e)
        {
        }

        private void SettingsSaving(object sender, global::System.ComponentModel.CancelEventArgs e)
        {
        }
    }
}
