/*
 * View model for editing one application's configuration. Update loads the configuration's
 * template and values into an ApplicationParameterContainer, which holds the editable item tree,
 * the change state and the editable flag. The application record from the cache decides whether
 * protected values may be edited. Save writes the container's config string back into the same
 * configuration object. Each Update raises ExpandAll so the bound tree opens fully.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.ERP.Configuration;
using MelnoTec.ERP.Connection;
using MelnoTec.SME.GUI;
using DevExpress.Mvvm;
using ApplicationParameterContainer = MelnoTec.DMS.ClientPlugin.ERP.Configuration.ApplicationParameterContainer;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    public class EditApplicationConfigModel : ViewModelBase
    {
        private ConfCache m_cache;
        private ConfApplication m_app;
        private ConfApplicationConfiguration m_ApplicationConfiguration;
        private bool m_IsEditable;
        /// <summary>
        /// Created once and re-initialised by every Update, so the bound collections always read
        /// from the same container.
        /// </summary>
        private ApplicationParameterContainer m_Container = new ApplicationParameterContainer();
        
        internal EditApplicationConfigModel(ConfCache cCache, ConfApplicationConfiguration applicationConfiguration)
        {
            // Editing starts off; the wrapper sets IsEditable after construction.
            m_IsEditable =false;
            m_cache = cCache;
            Update(applicationConfiguration);
        }

        /// <summary>
        /// Ereignis zum Aufklappen aller Knoten
        /// </summary>
        public event EventHandler ExpandAll;

        /// <summary>
        /// HelperService
        /// </summary>
        internal ISMEHelperService HelperService => GetService<ISMEHelperService>();

        /// <summary>
        /// Löst alle Abhängigkeiten auf
        /// </summary>
        public void Detach()
        {
            ServiceContainer?.Clear();
        }

        public void UpdateApp(ConfApplication app)
        {
            m_app = app;
            CanEditProtectedValuesChanged();
        }

        public void Update(ConfApplicationConfiguration conf)
        {
            // If the cache holds no matching application, m_app becomes null and
            // CanEditProtectedValues is false.
            var app = m_cache.Applications.FirstOrDefault(a => a.Id == conf.ApplicationId);
            UpdateApp(app);
            m_ApplicationConfiguration = conf;
            // Uses the part of AddonId before the first '/', e.g. "12/x" gives "12"; an id without
            // '/' is used whole.
            var appId = m_cache.Addon.AddonId.Split('/')?.FirstOrDefault();
            var mailInfoList = Helper.MelveVo.GetMailConfigurations(appId);

            // Passes the current editable flag so reloaded items keep the present edit mode.
            m_Container.Init(m_IsEditable, m_ApplicationConfiguration.Template, m_ApplicationConfiguration.Configuration, true, mailInfoList);
            HasProtectedValues = ProtectedSelfOrChildren(m_Container.RootGroup);
            ExpandAll?.Invoke(this, null);
        }

        public bool HasProtectedValues { get; private set; }

        public bool CanEditProtectedValues => m_app?.ExtendedServiceUnlocked == true;

        public void CanEditProtectedValuesChanged()
        {
            // Raises change notifications for both names together; the tooltip text itself is
            // constant.
            RaisePropertiesChanged("CanEditProtectedValues", "ProtectedConfigToolTip");
        }

        public string ProtectedConfigToolTip => tr._("Diese Einstellung ist geschützt!");

        public string ApplicationName => m_app.DisplayName;
        public bool IsEditable
        {
            get => m_IsEditable;
            set
            {
                m_IsEditable = value;
                // Pushes the flag into the container's items; no property change is raised here.
                m_Container.SetEditable(value);
            }
        }

        public bool HasChanges => m_Container.ValueChanged;

        /// <summary>
        /// Wraps the root group in a one-element array so the tree shows it as its single top node.
        /// </summary>
        public IEnumerable<ApplicationConfigItem> SubItems => new[]{m_Container.RootGroup};

        /// <summary>
        /// Gives an empty array when no root group is loaded.
        /// </summary>
        public IEnumerable<ApplicationConfigItem> ConfigItems => m_Container != null && m_Container.RootGroup != null ? m_Container.RootGroup.SubItems : new ApplicationConfigItem[0];

        internal void RevertToDefault()
        {
            m_Container.RevertToDefault();
        }

        internal void Revert()
        {
            m_Container.Revert();
        }

        internal ConfApplicationConfiguration Save()
        {
            // Changes the held configuration object in place and returns that same object for the
            // wrapper to save.
            m_ApplicationConfiguration.Configuration = m_Container.GetConfigString();
            m_Container.SaveCurrentState();
            return m_ApplicationConfiguration;
        }

        /// <summary>
        /// Depth-first search that stops at the first protected item; e.g. an unprotected root with
        /// one protected grandchild returns true, and a null item counts as unprotected.
        /// </summary>
        private bool ProtectedSelfOrChildren(ApplicationConfigItem aci)
        {
            if (aci == null)
            {
                return false;
            }
            if (aci.ProtectionEnabled)
            {
                return true;
            }

            if (aci.SubItems?.Any() == true)
            {
                foreach (var item in aci.SubItems)
                {
                    if (ProtectedSelfOrChildren(item))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
