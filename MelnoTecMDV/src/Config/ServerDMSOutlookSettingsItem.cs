/*
 * Edits the Office add-in configuration, which the server keeps in two forms: action XML under two
 * configuration-string keys and a JSON settings part under one configuration-part group id.
 * LoadData reads both into ServerActionsOutlookAddinSettingsModel, and PerformSave writes both
 * back before recording the saved state. Editing requires a server-side named lock held in m_Lock.
 * PerformAquireLock toggles that lock, and the model's editability mirrors HasLock through the
 * Model property-change handler. Rollback reloads everything from the server.
 */
using static MelnoTec.Common.tr;
using TorroNix.Config.Views;
using MelnoTec.Common;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace TorroNix.Config
{
    /// <summary>
    /// Settings for the Outlook (and handover to Word, PowerPoint and Excel) add-in.
    /// </summary>
    internal class ServerDMSOutlookSettingsItem : ConfigTreeItemBase
    {
        /// <summary>
        /// Named lock taken on the server while this item is edited; it is separate from the
        /// user-management lock used by the credential item.
        /// </summary>
        private const string c_LockId = "{0EA1DBF3-55BC-4E51-BE7D-1AA3494F1E5F}";
        /// <summary>Group id of the server's configuration part that holds the pushed add-in settings and actions.</summary>
        private const string c_ConfigurationPartOutlookAddInHeader = PushedGlobalSettingsParentItem.OfficeAddinSettings_GUID;

        private SystemConnection m_Connection;
        private ServerActionsOutlookAddinSettingsModel m_Model;
        private Control m_EditControl;
        /// <summary>
        /// Non-null only while a server lock is held, or when releasing it threw.
        /// </summary>
        private EntryLock m_Lock;

        public ServerDMSOutlookSettingsItem(ServerConfigItem parent) :
            base(parent, parent.Id + TreeIdSeperator + "DMSOutlookSettings", _("Outlook (Word, PowerPoint, Excel) Add-in"))
        {
            m_Connection = parent.Connection;

            // The lambda is passed instead of the service itself, so HelperService is looked up
            // whenever the model asks for it.
            m_Model = new ServerActionsOutlookAddinSettingsModel(m_Connection, () => HelperService);
            m_Model.IsEditable = false;

            IconName = "M8APP_Symbol_IMC_DMS_InventoryControl_24x24";
            LockId = c_LockId;

            PropertyChangedEventManager.AddHandler(Model, Model_PropertyChanged, string.Empty);

            LoadData();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detaching the DataContext drops the view's reference to the model before the
                // control reference is cleared.
                if (m_EditControl != null)
                {
                    m_EditControl.DataContext = null;
                    m_EditControl = null;
                }
                PropertyChangedEventManager.RemoveHandler(Model, Model_PropertyChanged, string.Empty);
            }
            base.Dispose(disposing);
        }

        private void LoadData()
        {
            var configValues = m_Connection.GetConfigurationStrings();

            // XML configuration
            if (!configValues.TryGetValue(UsrSettingsKeys.c_Setting_OutlookActions, out string outlookConfigXml) && (!configValues.TryGetValue(UsrSettingsKeys.c_Setting_OfficeActions, out outlookConfigXml)))
            {
                // Reached only when both keys are missing; if just the Office key exists, its XML
                // also serves as the Outlook XML.
                outlookConfigXml = string.Empty;
            }

            if (!configValues.TryGetValue(UsrSettingsKeys.c_Setting_OfficeActions, out string officeConfigXml))
            {
                officeConfigXml = string.Empty;
            }

            // Both XML strings go to the model together; each is empty when its key is absent.
            m_Model.UpdateActions(outlookConfigXml, officeConfigXml);

            // JSON configuration
            string jsonPart = PushedGlobalSettingsParentItem.QueryAllConfigurationParts(m_Connection) ? null : c_ConfigurationPartOutlookAddInHeader;

            // A null jsonPart requests every configuration part; the result is filtered to this
            // group either way. Only the first config of that group is used.
            var config = m_Connection.GetConfigurationParts(jsonPart)?
                .FirstOrDefault(a => a.GroupId == c_ConfigurationPartOutlookAddInHeader)
                ?.Configs?.FirstOrDefault();

            // A missing part, group or config leaves the value null here.
            m_Model.UpdateSettings(config?.JsonString);
            // Resets the model's editable values to the data just loaded.
            m_Model.RollBackModelValues();
        }

        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(nameof(Model.IsEditable)))
            {
                // Editability follows this item's lock, not the value that raised the event.
                m_Model.IsEditable = this.HasLock;
            }
        }

        public override int SortIndex => 180;

        public override FrameworkElement EditControl
        {
            get
            {
                // Created once and reused; disposal clears it again.
                if (m_EditControl == null)
                {
                    m_EditControl = new OutlookAddinSettings()
                    {
                        DataContext = m_Model
                    };
                }
                return m_EditControl;
            }
        }

        public override bool HasChanged => m_Model.HasChanges;

        /// <summary>
        /// Saves the settings for the Outlook add-in to the server.
        /// </summary>
        public override void PerformSave(bool allowException)
        {
            // ApplyModelValues must run first so the XML and JSON strings built below include the
            // user's edits.
            try
            {
                // write configs to model
                m_Model.ApplyModelValues();

                // save xml config
                var keyValues = new System.Collections.Generic.Dictionary<string, string>();
                var config = m_Model.GetActionsConfigString(true);

                keyValues.Add(UsrSettingsKeys.c_Setting_OutlookActions, config.Outlook);
                keyValues.Add(UsrSettingsKeys.c_Setting_OfficeActions, config.Office);

                // Both action keys are written in one call.
                m_Connection.SetConfigurationStrings(keyValues);

                // save json config part
                m_Connection.SetConfigurationParts(new ConfigurationPart[]
                {
                    new ConfigurationPart()
                    {
                        // Same group id that LoadData filters on, so the saved part is found again
                        // on the next load.
                        GroupId = c_ConfigurationPartOutlookAddInHeader,
                        Configs = new ConfigurationPartConfig[]
                        {
                            new ConfigurationPartConfig()
                            {
                                // A single config at position 0, matching the FirstOrDefault read
                                // in LoadData.
                                Position = 0,
                                DisplayName = _("Outlook (Word, PowerPoint, Excel) Add-in"),
                                CredentialIds = new string[] { "Users" },
                                JsonString = m_Model.GetSettingsString(),
                            },
                        },
                    }
                });

                // forward all changes to the model
                m_Model.SaveState();
            }
            catch (Exception e)
            {
                // With allowException the caller handles the failure; otherwise it is shown, and
                // SaveState is skipped either way.
                if (allowException)
                {
                    throw;
                }
                ShowSaveError(e.Message);
            }
        }

        /// <summary>
        /// Discards the changes made to the model, reloading settings from the server.
        /// </summary>
        public override void PerformRollback()
        {
            // Server data replaces all unsaved edits.
            LoadData();
        }

        public override void PerformAquireLock()
        {
            if (!HasLock)
            {
                try
                {
                    //do we need to release/discard any other locks and changes?
                    if (m_Lock != null)
                    {
                        // Clears a lock left over from a release that threw.
                        this.PerformReleaseLock();
                    }

                    //try to gain new lock for the property provider
                    m_Lock = m_Connection.AcquireNamedLock(LockId);
                    // Base lock state is set only after the server granted the named lock.
                    base.PerformAquireLock();
                    // Reloads under the lock so editing starts from the server's current values.
                    LoadData();
                }
                catch (Exception e)
                {
                    // Undoes any partial lock state after the failure.
                    this.PerformReleaseLock();
                    var dmsEx = e as DMSException;
                    // SubMessage names the current holder of the lock.
                    if (dmsEx != null && dmsEx.Type == RequestResultType.NamedLockExists)
                    {
                        this.ShowError(_("Usage parameters access is currently locked by '{0}'", dmsEx.SubMessage));
                    }
                    else
                    {
                        this.ShowError(_("Usage parameters could not be locked: {0}", e.Message));
                    }
                }
            }
            else
            {
                // The prompt is shown even without changes; a false answer keeps the lock.
                if (!Model.AskForSave(this))
                {
                    return;
                }

                // Discards changes left after the prompt (saving was declined) before unlocking.
                if (this.HasChanged)
                {
                    this.PerformRollback();
                }
                this.PerformReleaseLock();
            }
        }

        /// <summary>
        /// Releases the lock and removes it from the lock queue.
        /// </summary>
        /// <returns>true - if the lock has been or is currently released, otherwise false.</returns>
        public override bool PerformReleaseLock()
        {
            try
            {
                if (m_Lock != null)
                {
                    // If Release throws, m_Lock stays set, the error is shown and false is
                    // returned.
                    m_Lock.Release(false);
                    m_Lock = null;
                }
                return base.PerformReleaseLock();
            }
            catch (Exception e)
            {
                this.ShowError(_("Usage parameters could not be unlocked: {0}", e.Message));
                return false;
            }
        }
    }
}
