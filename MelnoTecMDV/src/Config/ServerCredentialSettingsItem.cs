/*
 * Builds a credential editor over a set of credential providers: the system connection's own
 * provider plus every loaded plugin add-on that implements ICredentialProvider, all shown through
 * one CredEditModel. Before locking, the edit model lists every known provider read-only.
 * Acquiring the lock tries each provider's own lock, and only the providers that grant it go into
 * m_ActiveCredentailProviders. The edit model is then reloaded with just those, so saving writes
 * rules only to them. Releasing frees each active provider and empties that list. Providers from
 * plugins that finish loading after construction are merged in once the connection's plugin task
 * completes.
 */
using static MelnoTec.Common.tr;
using TorroNix.Config.Views;
using MelnoTec.Common;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace TorroNix.Config
{
    internal class ServerCredentialSettingsItem : ModelValuesItem
    {
        private SystemConnection m_Connection;
        private CredEditModel m_CredEditModel;
        /// <summary>
        /// Every known provider, in discovery order, with the system connection provider first;
        /// entries are only ever added.
        /// </summary>
        private List<MelnoTec.DMS.ClientPlugin.API.Credentials.ICredentialProvider> m_CredentailProviders = new List<MelnoTec.DMS.ClientPlugin.API.Credentials.ICredentialProvider>();
        /// <summary>
        /// Providers whose AcquireLock returned true; LoadProviders, SaveProviders and
        /// PerformReleaseLock act on this subset.
        /// </summary>
        private List<MelnoTec.DMS.ClientPlugin.API.Credentials.ICredentialProvider> m_ActiveCredentailProviders = new List<MelnoTec.DMS.ClientPlugin.API.Credentials.ICredentialProvider>();
        private Control m_EditControl;

        public ServerCredentialSettingsItem(ServerConfigItem parent)
            : base(parent, parent.Id + TreeIdSeperator + "CredentialConfig",
                _("Credentials"))
        {
            m_Connection = parent.Connection;
            m_CredEditModel = new CredEditModel(false);
            m_CredEditModel.IsEditable = false;
            m_CredEditModel.Title = this.Name;
            m_CredEditModel.WithInheritance = false;
            IconName = "Key";
            LockId = UserManagementItem.LockName;

            // Lets editability follow the lock: see Model_PropertyChanged.
            PropertyChangedEventManager.AddHandler(Model, Model_PropertyChanged, string.Empty);
            InitModelValues();
            InitProviders();
            // Initial read-only view of all providers found so far.
            LoadProviders(m_CredentailProviders);

            // load liste after plugin loading is done
            m_Connection.PluginLoadingTask.ContinueWith(t =>
            {
                // The continuation runs on the synchronization context captured here in the
                // constructor. Only a plugin load that reports true triggers the merge of
                // providers that appeared after InitProviders ran.
                if (t.Result == true)
                {
                    UpdateProviders();
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                PropertyChangedEventManager.RemoveHandler(Model, Model_PropertyChanged, string.Empty);
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Fills the provider list once from the plugins already present at construction time.
        /// </summary>
        private void InitProviders()
        {
            m_CredentailProviders.Add(new SystemConnectionCredentialProvider(m_Connection));
            foreach (var addonInfo in m_Connection.Plugins)
            {
                var provider = addonInfo.Addon as MelnoTec.DMS.ClientPlugin.API.Credentials.ICredentialProvider;
                if (provider != null)
                {
                    m_CredentailProviders.Add(provider);
                }
            }
        }
        /// <summary>
        /// Adds only providers not already in the list (checked with Contains), and reloads the
        /// edit model only if at least one was new, since LoadProviders clears it first.
        /// </summary>
        private void UpdateProviders()
        {
            bool changed = false;
            foreach (var addonInfo in m_Connection.Plugins)
            {
                var provider = addonInfo.Addon as MelnoTec.DMS.ClientPlugin.API.Credentials.ICredentialProvider;
                if (provider != null && m_CredentailProviders.Contains(provider) == false)
                {
                    m_CredentailProviders.Add(provider);
                    changed = true;
                }
            }
            if (changed)
            {
                LoadProviders(m_CredentailProviders);
            }
        }

        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (m_CredEditModel != null && e.PropertyName.Equals(nameof(Model.IsEditable)))
            {
                // Uses HasLock rather than the model's value, so the credential grid is editable
                // exactly while this item holds its lock.
                m_CredEditModel.IsEditable = HasLock;
            }
        }

        public override int SortIndex
        {
            get
            {
                return 20;
            }
        }
        public override FrameworkElement EditControl
        {
            get
            {
                if (m_EditControl == null)
                {
                    // Created once, on first access, and bound to the shared edit model.
                    m_EditControl = new ServerCredentialSettings()
                    {
                        DataContext = m_CredEditModel
                    };
                }
                return m_EditControl;
            }
        }

        public override bool CanRevertToDefault => false;
        public override bool HasChanged
        {
            get
            {
                return m_CredEditModel != null && m_CredEditModel.HasChanges;
            }
        }
        public override void PerformSave(bool allowException)
        {
            try
            {
                // A false result stops the save silently: nothing is written to any provider and
                // no error is shown.
                if (!m_CredEditModel.RemoveUnknownUsers())
                {
                    return;
                }
                m_CredEditModel.WarnIfUnusedCredObject();

                SaveProviders();

            }
            catch (Exception e)
            {
                // Callers that pass allowException handle the failure themselves; otherwise it is
                // only reported to the user.
                if (allowException)
                {
                    throw;
                }
                ShowSaveError(e.Message);
            }
        }

        public override void PerformRollback()
        {
            LoadProviders(m_ActiveCredentailProviders);
        }


        public override void PerformAquireLock()
        {
            if (!HasLock)
            {
                try
                {
                    // A provider that refuses its lock is simply left out of the active set, not
                    // treated as an error.
                    foreach (var provider in m_CredentailProviders)
                    {
                        LockProvider(provider);
                    }
                    base.PerformAquireLock();
                    // Reload so the editor holds only the providers this item actually locked.
                    LoadProviders(m_ActiveCredentailProviders);
                }
                catch (Exception e)
                {
                    // Frees the provider locks already taken before the failure.
                    PerformReleaseLock();
                    var dmsEx = e as DMSException;
                    if (dmsEx != null && dmsEx.Type == RequestResultType.NamedLockExists)
                    {
                        // SubMessage carries the name shown as the current lock holder.
                        ShowError(_("Credentials access is currently locked by '{0}'", dmsEx.SubMessage));
                    }
                    else
                    {
                        ShowError(_("Credentails could not be locked: {0}", e.Message));
                    }
                }
            }
            else
            {
                if (HasChanged)
                {
                    // A false answer keeps the lock and the edits.
                    if (!Model.AskForSave(this))
                    {
                        return;
                    }
                    // Changes that remain after the prompt (saving was declined) are discarded
                    // before the lock is dropped.
                    if (HasChanged)
                    {
                        PerformRollback();
                    }
                }
                PerformReleaseLock();
            }
        }
        public override bool PerformReleaseLock()
        {
            // Each provider is released independently; a failing release is logged and does not
            // stop the rest.
            foreach (var provider in m_ActiveCredentailProviders)
            {
                try
                {
                    provider.ReleaseLock();
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
            }
            m_ActiveCredentailProviders.Clear();
            return base.PerformReleaseLock();
        }

        private void LockProvider(MelnoTec.DMS.ClientPlugin.API.Credentials.ICredentialProvider credentialProvider)
        {
            if (credentialProvider != null)
            {
                if (credentialProvider.AcquireLock())
                {
                    m_ActiveCredentailProviders.Add(credentialProvider);
                }
            }
        }

        private void LoadProviders(IEnumerable<MelnoTec.DMS.ClientPlugin.API.Credentials.ICredentialProvider> providers)
        {
            // Clearing first keeps repeated loads from duplicating entries; LoadEntities runs once
            // after all providers are added.
            m_CredEditModel.Clear();
            foreach (var provider in providers)
            {
                m_CredEditModel.Add(provider);
            }
            m_CredEditModel.LoadEntities();
        }

        private void SaveProviders()
        {
            // Only locked providers receive rules. An exception from any provider skips SaveState
            // and lands in PerformSave's handler.
            foreach (var provider in m_ActiveCredentailProviders)
            {
                provider.SetCredentialRules(m_CredEditModel.GetCredentials(provider));
            }
            m_CredEditModel.SaveState();
        }
    }
}
