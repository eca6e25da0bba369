/*
 * Hosts the application-configuration editor: it builds the model and control on demand, forwards
 * editability, and exposes save, revert and revert-to-default commands. Each command checks
 * m_Model, so none of them does anything until CreateControl has run. Update reloads the
 * configuration from the cache and replaces the held one only when CheckTimeStamps accepts the old
 * and new timestamps. Otherwise it can only refresh whether protected values are unlocked.
 */
using System;
using System.Linq;
using System.Windows;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.Configuration;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class EditApplicationConfigControlWrapper : BaseControlWrapper
    {
        private ConfApplicationConfiguration m_appConfig;
        private ConfCache m_Cache;
        private EditApplicationConfigModel m_Model;

        public EditApplicationConfigControlWrapper(ConfCache cCache, ConfApplicationConfiguration appConfig) : base(cCache.Addon.ERPConnection)
        {
            m_Cache = cCache;
            m_appConfig = appConfig;
            SaveCommand = new DelegateCommand(OnSave);
            RevertCommand = new DelegateCommand(OnRevert);
            // Revert-to-default can execute only once a model exists.
            RevertToDefaultCommand = new DelegateCommand(OnRevertToDefault, CanExecuteRevertToDefault);
        }

        public override bool IsEditable
        {
            set
            {
                base.IsEditable = value;
                // Before CreateControl there is no model, so the value is only stored;
                // CreateControl copies it to the model later.
                if (m_Model != null)
                {
                    // Passes the getter's value, so the model receives whatever the base stored.
                    m_Model.IsEditable = IsEditable;
                }
            }
        }


        public override FrameworkElement CreateControl()
        {
            m_Model = new EditApplicationConfigModel(m_Cache, m_appConfig);
            m_Model.IsEditable = IsEditable;
            return new EditApplicationConfig() { DataContext = m_Model };
        }

        public override void DisposeControl()
        {
            m_Model?.Detach();
            base.DisposeControl();
        }

        public override void Update()
        {
            bool timeStampOK = true;

            if(m_appConfig != null)
            {
                var m_newAppConfig = m_Cache.GetConfiguration(m_appConfig.ApplicationId);
                // If the check fails, the held configuration and the model's loaded values are
                // kept unchanged.
                timeStampOK = CheckTimeStamps(m_appConfig?.Timestamp, m_newAppConfig?.Timestamp);
                if (timeStampOK)
                {
                    m_appConfig = m_newAppConfig;
                }
            }

            if (m_Model != null && m_appConfig != null)
            {
                if (timeStampOK)
                {
                    m_Model.Update(m_appConfig);
                }
                else
                {
                    // After a timestamp mismatch, only the unlock state may change: if protected
                    // values are not yet editable and the cached application is now unlocked, the
                    // model takes the new application record.
                    if (!m_Model.CanEditProtectedValues)
                    {
                        var app = m_Cache.Applications.FirstOrDefault(a => a.Id == m_appConfig.ApplicationId);
                        if (app?.ExtendedServiceUnlocked == true)
                        {
                            m_Model.UpdateApp(app);
                        }
                    }
                }
            }
        }

        public override bool HasChanges
        {
            get
            {
                if(m_Model != null)
                {
                    return m_Model.HasChanges;
                }
                // Without a model, the base's answer is used.
                return base.HasChanges;
            }
        }

        public bool CanRevertToDefault => m_Model != null;

        private void OnSave()
        {
            if (m_Model != null && m_Connection != null)
            {
                var appConf = m_Model.Save();
                // The configuration returned by the cache replaces the held one and is loaded back
                // into the model, so the next Update compares against the saved timestamp.
                m_appConfig = m_Cache.SaveConfiguration(appConf);
                m_Model.Update(m_appConfig);
            }
        }

        private void OnRevert()
        {
            if (m_Model != null)
            {
                m_Model.Revert();
            }
        }

        private void OnRevertToDefault()
        {
            if (m_Model != null)
            {
                m_Model.RevertToDefault();
            }
        }

        private bool CanExecuteRevertToDefault()
        {
            return CanRevertToDefault;
        }
    }
}
