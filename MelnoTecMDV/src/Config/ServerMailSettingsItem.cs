/*
 * A config tree page for one connection's mail settings, built around a MailSettingsModel bound to
 * a ServerMailSettings view. Init builds the model from the connection's cached mail
 * configuration, disabling OAuth or S/MIME when the permissions contain the matching NO_ flag.
 * Editing is guarded by a named server lock. PerformAquireLock either acquires it, or asks about
 * unsaved changes, rolls back and releases it. A save pushes model data to the server and reloads
 * from the server. MailConfigurationChanged events refresh the model only while this item holds no
 * lock, so an ongoing edit is not overwritten. The page also sends test mails, writes PEM files
 * and generates certificates.
 */
using TorroNix.Config.Views;
using TorroNix.Models;
using TorroNix.Views;
using MelnoTec.Common;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace TorroNix.Config
{
    internal class ServerMailSettingsItem : ConfigTreeItemBase
    {
        private SystemConnection m_connection;

        private ServerMailSettings m_editControl;

        private MailSettingsModel m_model;

        /// <summary>
        /// Non-null while this item holds the named server lock; cleared by PerformReleaseLock.
        /// </summary>
        private EntryLock m_Lock;

        public ServerMailSettingsItem(ServerConfigItem parent) : base(parent, parent.Id + TreeIdSeperator + "MailSettings", tr._("E-Mail-Einstellungen"))
        {
            m_connection = parent.Connection;
            IconName = "Content/media/mail_32.ico";
            LockId = "Config.MailSettings";
            Init();
            // Weak subscription to the content connection's event; Dispose removes it with the
            // same arguments.
            WeakEventManager<DMSConnection, EventArgs>.AddHandler(m_connection.ContentConnection, nameof(DMSConnection.MailConfigurationChanged), UpdateData);
        }

        private void Init()
        {
            // The previous model is disposed before replacement, while the existing view is reused
            // and only rebound.
            if (m_model != null)
            {
                m_model.Dispose();
            }
            m_model = new MailSettingsModel(this, m_connection?.MailConfiguration, !NoOAuth, !NoSMIME);
            if (m_editControl == null)
            {
                m_editControl = new ServerMailSettings();
            }
            m_editControl.DataContext = m_model;
        }

        /// <summary>
        /// The "== true" comparison turns a null anywhere in the chain into false, so a missing
        /// configuration leaves OAuth enabled.
        /// </summary>
        private bool NoOAuth => m_connection?.Configuration?.Permissions?.Contains(DMSConnection.NO_OAUTH_EMAIL) == true;
        private bool NoSMIME => m_connection?.Configuration?.Permissions?.Contains(DMSConnection.NO_SMIME) == true;

        public override FrameworkElement EditControl => m_editControl;

        public override bool HasChanged => m_model.HasChanges;

        public override void PerformSave(bool allowException)
        {
            try
            {
                m_connection.SetMailConfiguration(m_model.ToConnData());
            }
            catch (Exception ex)
            {
                if (allowException)
                {
                    throw;
                }
                ShowSaveError(ex.Message);
                return;
            }
            // Reached only after a successful save; reloads with GetMailConfiguration so the model
            // matches what the server stored.
            UpdateData(true);
        }

        public override void PerformRollback()
        {
            // Rollback restores from the cached MailConfiguration rather than fetching from the
            // server.
            UpdateData(fromServer: false);
        }

        public override bool CanSave
        {
            get
            {
                // A null or invalid model blocks saving before the base checks are consulted.
                if (m_model?.IsValid != true)
                {
                    return false;
                }
                return base.CanSave;
            }
        }

        private void UpdateData(object sender, EventArgs args)
        {
            // Marshals the refresh onto the view's dispatcher and uses the cached configuration.
            // Nothing happens while the lock is held or when no view exists.
            if (!HasLock)
            {
                m_editControl?.Dispatcher.InvokeAsync(() => { UpdateData(false); });
            }
        }

        private void UpdateData(bool fromServer)
        {
            // fromServer selects between fetching with GetMailConfiguration and using the cached
            // MailConfiguration property.
            m_model.UpdateData(fromServer ? m_connection?.GetMailConfiguration() : m_connection?.MailConfiguration, !NoOAuth, !NoSMIME);
        }

        public override void PerformAquireLock()
        {
            if (!HasLock)
            {
                try
                {
                    // Releases a leftover lock object before requesting a new one.
                    if (m_Lock != null)
                    {
                        PerformReleaseLock();
                    }
                    m_Lock = m_connection.AcquireNamedLock(LockId);
                    base.PerformAquireLock();
                }
                catch (Exception ex)
                {
                    // Any failure releases whatever was set. An EntryAlreadyExists result gets its
                    // own message including the server's SubMessage.
                    PerformReleaseLock();
                    if (ex is DMSException { Type: RequestResultType.EntryAlreadyExists } dmsException)
                    {
                        ShowError(tr._("Sperre existiert bereits. {0}", dmsException.SubMessage));
                    }
                    else
                    {
                        ShowError(tr._("Sperre konnte nicht erzeugt werden. {0}", ex.Message));
                    }
                }
            }
            else
            {
                // Returns early, keeping the lock and skipping RaisePropertiesChanged, when
                // disconnected or when AskForSave returns false.
                if (!m_connection.Connected || !Model.AskForSave(this))
                {
                    return;
                }
                if (HasChanged)
                {
                    // Unsaved edits are discarded before the lock is given up.
                    PerformRollback();
                }
                PerformReleaseLock();
            }
            RaisePropertiesChanged();
        }

        public override bool PerformReleaseLock()
        {
            try
            {
                if (m_Lock != null)
                {
                    m_Lock.Release();
                    m_Lock = null;
                }
                // The base release runs only if Release did not throw, and the finally block
                // raises property changes in every case.
                return base.PerformReleaseLock();
            }
            catch (Exception ex)
            {
                ShowError(tr._("Sperre konnte nicht entfernt werden. {0}", ex.Message));
                return false;
            }
            finally
            {
                RaisePropertiesChanged(new string[0]);
            }
        }

        public void SendTestMail(string profile)
        {
            // A blank profile name does nothing and shows no dialog.
            if (string.IsNullOrWhiteSpace(profile))
            {
                return;
            }
            QueryStringDialog queryStringDialog = new QueryStringDialog();
            queryStringDialog.DialogTitle = tr._("Test-E-Mail versenden");
            // The two inputs are recipient and subject. Each must be non-blank and contain no
            // whitespace other than a plain space, so "a b" passes but text with a tab or line
            // break fails.
            queryStringDialog.Values = new QueryStringValuesProperties[2]
            {
                new QueryStringValuesProperties()
                {
                    ValueName = tr._("An :"),
                    Criteria = (string s, System.Collections.Generic.IEnumerable<string> o) => !string.IsNullOrWhiteSpace(s) && !s.Any((char c) => char.IsWhiteSpace(c) && c != ' ')
                },
                new QueryStringValuesProperties()
                {
                    ValueName = tr._("Betreff :"),
                    Criteria = (string s, System.Collections.Generic.IEnumerable<string> o) => !string.IsNullOrWhiteSpace(s) && !s.Any((char c) => char.IsWhiteSpace(c) && c != ' ')
                }
            };
            // Only an explicit true continues; false or null cancels.
            if (HelperService.HostDialog(queryStringDialog) != true)
            {
                return;
            }
            try
            {
                m_connection.SendSystemMail(queryStringDialog.Values[0].NewValue, queryStringDialog.Values[1].NewValue, profile, null, null, TranslationManager.CurrentLanguage);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                if (ex is DMSException dmsException)
                {
                    ShowError(tr._("Verbindungsfehler beim Versand.\n{0} {1}", dmsException.Message, dmsException.SubMessage));
                }
                else
                {
                    ShowError(tr._("Versand-Fehler. {0}", ex.Message));
                }
            }
        }

        public void CreatePemFile(string path, string pem)
        {
            try
            {
                // File.Create overwrites an existing file. The success message appears only after
                // the stream is closed without error.
                using (System.IO.FileStream stream = System.IO.File.Create(path))
                {
                    using System.IO.StreamWriter streamWriter = new System.IO.StreamWriter(stream)
                    {
                        AutoFlush = true
                    };
                    streamWriter.Write(pem);
                }
                ShowMessage(tr._("Die Datei wurde erfolgreich angelegt."));
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                ShowError(tr._("Die Datei konnte nicht angelegt werden.\n{0}", ex.Message));
            }
        }

        public void GenerateCertificate(string profileName)
        {
            // Unlike SendTestMail, this checks only for null or empty, so a whitespace-only name
            // reaches the server.
            if (string.IsNullOrEmpty(profileName))
            {
                return;
            }
            try
            {
                m_connection.GenerateNewMailCertificate(profileName);
                // Reloads from the server so the model reflects the configuration after
                // generation.
                UpdateData(fromServer: true);
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                ShowError(tr._("Es wurde ein Fehler beim Erstellen des Zertifikates gemeldet:\n{0}", ex.Message));
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detaches the same event, source and handler used in the constructor, then
                // disposes the model and unbinds the view.
                WeakEventManager<DMSConnection, EventArgs>.RemoveHandler(m_connection.ContentConnection, nameof(DMSConnection.MailConfigurationChanged), UpdateData);
                m_model?.Dispose();
                if (m_editControl != null)
                {
                    m_editControl.DataContext = null;
                    m_editControl = null;
                }
            }
            base.Dispose(disposing);
        }
    }
}
