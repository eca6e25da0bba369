/*
 * Lets an entity-edit form compose and send an email for a document field, then stores the sent
 * message back in the DMS. The constructor loads the SMTP host, port, SSL flag, sender and
 * password from the shared client configuration. SendMail runs on the UI thread and checks that a
 * host is configured. It then calls Mail, first asking the user to save when the field's extended
 * configuration lists imports. Mail downloads imported documents to temp files, fills the address
 * fields and opens the compose window, which calls DoSend back through SendModel. DoSend sends
 * over SMTP, and SaveMail then uploads the message and links it to the field's value.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Concurrent;
using DevExpress.Mvvm;
using MelnoTec.ERP.Connection;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs.Mail;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using MelnoTec.DMS.ClientPlugin.ERP.Mail;
using MelnoTec.DMS.ClientPlugin.ERP.Models.Mail;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models
{
    internal class EntityMailDocumentPropertyModel : EntityDocumentPropertymodel
    {
        public EntityMailDocumentPropertyModel(EntityPropertyList parent, ERPDialogField field) : base(parent, field)
        {
            // Helper.ConfigLockObj is also taken by EncryptPasword, called below. The nested lock
            // on the same thread succeeds because C# locks are reentrant.
            lock (Helper.ConfigLockObj)
            {
                var config = Helper.Config.GetSection("Dms.ERP.Client");
                // Runs after the password is read, so Password keeps any stored MailPassword
                // before the setting is cleared.
                Password = config.GetStringSetting("MailPassword");
                EncryptPasword();

                SMTPHost = config.GetStringSetting("MailSMTPHost");
                UseSSL = config.GetBoolSetting("MailUSeSSL", false);
                // The default port follows the SSL flag. With MailUSeSSL true and no MailSMTPPort
                // set, the port is 465; with SSL off it is 25.
                SMTPPort = config.GetIntSetting("MailSMTPPort", UseSSL ? 465 : 25);
                SenderAdress = config.GetStringSetting("MailSender");
            }
        }

        /// <summary>
        /// Per-entity value models of this field, filled by Reload. Mail reads the first one's
        /// RefPath, and SaveMail needs exactly one.
        /// </summary>
        private EntityMailDocumentValueModel[] m_mailValues;

        #region data

        private String SMTPHost;
        private Int32 SMTPPort;
        private Boolean UseSSL;
        private String SenderAdress;
        private String Password;
        /// <summary>
        /// Outcome of the last send. SendMail resets it, and DoSend sets it only after the SMTP
        /// send returns.
        /// </summary>
        private Boolean m_result;

        #endregion data

        public override void Reload()
        {
            base.Reload();

            // Each parent value is looked up by this field's name, and only entries that are mail
            // value models are kept.
            m_mailValues = Parent.Values.Select((x) => x.Values[Field.FieldName]).OfType<EntityMailDocumentValueModel>().ToArray();
        }

        /// <summary>
        /// Downloads documents from other Document fields named in the extended configuration into
        /// temp files, adding one entry per file to attachments. The configuration holds an Imports
        /// array whose entries carry a fieldName, e.g. one entry naming an Invoice field.
        /// </summary>
        private void CheckExtendedInfo(List<ExtAttachmentInfo> attachments)
        {
            HashSet<string> unique = new HashSet<string>();
            var cfg = Helper.ToJObject(Field.ExtendedConfiguration);
            var imports = cfg?.SelectToken("Imports");
            if (imports != null)
            {
                foreach (var import in imports)
                {
                    var fieldName = import.SelectToken("fieldName")?.ToString();
                    // Blank names and names already imported are skipped, so listing one field
                    // twice attaches it once.
                    if (string.IsNullOrEmpty(fieldName) || unique.Contains(fieldName))
                        continue;
                    var field = Parent.FirstOrDefault((x) => x.FieldName == fieldName && x.DataType == ERPDataType.Document);
                    // A missing or non-document field is logged and skipped without being recorded
                    // in unique.
                    if (field == null || !(field is EntityDocumentPropertymodel))
                    {
                        Logging.WriteError("Property import error: Field '{0}' not found or wrong type", fieldName);
                        continue;
                    }
                    unique.Add(fieldName);

                    var docField = (field as EntityDocumentPropertymodel);
                    // An empty field value means there is no document to attach for that import.
                    if (!string.IsNullOrEmpty(docField.Value))
                    {
                        try
                        {
                            string server, serverPath;
                            // Only the server-side path part of the DMS link is used to locate the
                            // file.
                            DMSHelper.GetLinkParts(Parent.Addon.Connection, docField.Value, out server, out serverPath);

                            FileDataInfo fileInfo = Parent.GetFileFromDMSLink(serverPath);
                            if (fileInfo != null)
                            {
                                var tmpFile = Path.GetTempFileName();
                                var extension = Path.GetExtension(fileInfo.Name);
                                // The original extension is appended to the temp name so the
                                // attachment keeps its type, e.g. a source file x.pdf gives a temp
                                // path ending in .tmp.pdf.
                                if (!string.IsNullOrEmpty(extension))
                                {
                                    tmpFile += extension;
                                }
                                using (var fs = File.OpenWrite(tmpFile))
                                {
                                    Parent.Addon.Connection.DownloadToStream(fileInfo, fs);
                                }

                                // FileName is the name shown in the mail. TmpFileName is the local
                                // copy that DoSend attaches and that Mail deletes afterwards.
                                attachments.Add(new ExtAttachmentInfo { FileName = fileInfo.Name, TmpFileName = tmpFile });
                            }
                            else
                            {
                                Logging.WriteError("Property import error: File not found '{0}'", docField.Value);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failing import is logged and the loop continues, so the mail can
                            // still be composed with the remaining attachments.
                            Logging.WriteException(ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes any stored MailPassword value by registering a default that clears the existing
        /// setting. It does nothing when the setting is already empty.
        /// </summary>
        public static void EncryptPasword()
        {
            lock (Helper.ConfigLockObj)
            {
                var config = Helper.Config.GetSection("Dms.ERP.Client");

                if (!string.IsNullOrEmpty(config.GetStringSetting("MailPassword")))
                {
                    //clean old setting
                    config.SetDefaultSettings(new List<ConfigDefaultSetting>
                    {
                        new ConfigDefaultSetting
                        {
                            Name = "MailPassword", Value = string.Empty,
                            Flags = ConfigValueFlag.RemoveExisting
                        }
                    });
                }
            }
        }

        private bool HasEmailConfigurationSet()
        {
            // Only the host is checked; port, sender and password may still be empty.
            return !string.IsNullOrEmpty(SMTPHost);
        }

        /// <summary>
        /// Creating, updating, uploading and selecting files are all switched off for this field
        /// type, as are barcode printing and OCR below.
        /// </summary>
        public override bool CanCreateFile
        {
            get
            {
                return false;
            }
        }

        public override bool CanUpdateFile
        {
            get
            {
                return false;
            }
        }

        public override bool CanUploadFile()
        {
            return false;
        }

        public override bool CanSelectFile()
        {
            return false;
        }

        public override bool CanSendMail()
        {
            // Sending needs an editable field, a single value and a live connection, since Mail
            // and SaveMail work on one entity.
            return !IsReadOnly && !HasMultipleValues && IsConnected();
        }

        public override bool CanSendMailScript
        {
            get
            {
                // Same rule for script calls, using the script read-only flag instead.
                return !IsReadOnlyScript && !HasMultipleValues && IsConnected();
            }
        }

        public override bool CanPrintBarcode()
        {
            return false;
        }

        public override bool CanPerformOCR()
        {
            return false;
        }

        public override bool SendMail()
        {
            // When called off the UI thread, the method re-enters itself on the dispatcher and
            // returns that call's result, because it shows message boxes and a dialog.
            if (!HelperService.ThreadDispatcher.CheckAccess())
            {
                return HelperService.ThreadDispatcher.Invoke(new Func<bool>(SendMail));
            }

            // m_result is reset before each attempt so that an earlier success is not reported
            // again.
            ClosePopup();
            m_result = false;

            if (!HasEmailConfigurationSet())
            {
                HelperService.ShowMessage(
                    tr._("Mail configuration incomplete"),
                    tr._("Configuration error"),
                    MessageButton.OK,
                    MessageIcon.Error);

                return false;
            }

            // True when the extended configuration has a non-empty Imports token. A missing
            // configuration counts as no imports.
            var any = Helper.ToJObject(Field.ExtendedConfiguration)?.SelectToken("Imports")?.Any() ?? false;

            try
            {
                if (!any)
                {
                    Mail();
                }
                else
                {
                    // Imports read stored document values, so the user is asked to save pending
                    // changes before Mail runs.
                    Parent.Model.AskForSaveAndExecute(Mail, null, true);
                }
            }
            catch (Exception ex)
            {
                // Any failure from composing, sending or saving is logged, shown to the user and
                // reported as false.
                Logging.WriteException(ex);
                HelperService.ShowMessage(ex.Unwrap().Message, tr._("Error"), MessageButton.OK, MessageIcon.Error);
                return false;
            }

            // m_result is set only by DoSend when the SMTP send succeeds, so closing the window
            // without sending keeps it false.
            return m_result;
        }

        private void Mail()
        {
            // Mail works on exactly one entity. With zero or several values it returns without
            // showing anything.
            if (Parent.Values.Length != 1)
            {
                return;
            }

            List<ExtAttachmentInfo> extAttachments = new List<ExtAttachmentInfo>();

            try
            {
                CheckExtendedInfo(extAttachments);

                // Pending edits are applied first, and the resulting entity is passed to the ERP
                // connection to compute the mail field configuration and the template.
                var mailEntity = Parent.ApplyChanges(true).FirstOrDefault();
                var dict = Field.Config;
                var refPath = m_mailValues.FirstOrDefault().RefPath;
                dict = Parent.Addon.ERPConnection.UpdateDialogFieldConfig(refPath, Field.FieldName, mailEntity);

                // Each address field takes a primary key and falls back to a second one:
                // initialSubject before mailSubject, from before initialFrom, initialRecipients
                // before mailRecipients, cc before initialCarbonCopies, and bcc before
                // initialBlindCarbonCopies.
                string subject = dict.GetStringValue("initialSubject");
                if (string.IsNullOrEmpty(subject))
                {
                    subject = dict.GetStringValue("mailSubject");
                }

                string from = dict.GetStringValue("from");
                if (string.IsNullOrEmpty(from))
                {
                    from = dict.GetStringValue("initialFrom");
                }

                string to = dict.GetStringValue("initialRecipients");
                if (string.IsNullOrEmpty(to))
                {
                    to = dict.GetStringValue("mailRecipients");
                }

                string cc = dict.GetStringValue("cc");
                if (string.IsNullOrEmpty(cc))
                {
                    cc = dict.GetStringValue("initialCarbonCopies");
                }

                string bcc = dict.GetStringValue("bcc");
                if (string.IsNullOrEmpty(bcc))
                {
                    bcc = dict.GetStringValue("initialBlindCarbonCopies");
                }

                Stream templateStream = Stream.Null;
                try
                {
                    // The template is fetched off the UI thread while the wait window blocks;
                    // templateStream stays Stream.Null if the fetch yields nothing.
                    var fetchTask = Task.Run(() => { templateStream = Parent.Addon.ERPConnection.GetMailTemplate(refPath, Field.FieldName, mailEntity); });
                    WaitWindow.Show(tr._("Please wait"), fetchTask, HelperService);

                    var mv = new MailMessageViewModel();
                    mv.ExtAttachments = extAttachments;

                    var win = new NewMailMessageWindow();


                    // SendModel lets the compose window call DoSend on this model.
                    mv.SendModel = this;
                    mv.From = from;
                    mv.Subject = subject;
                    mv.To = to;
                    mv.Cc = cc;
                    mv.Bcc = bcc;

                    win.DataContext = mv;

                    win.LoadDocument(templateStream);
                    // ShowDialog blocks until the window closes. Any DoSend call has therefore
                    // finished before the template stream is disposed and the temp attachments are
                    // deleted.
                    WPFExtensions.ShowDialog(win, HelperService.CurrentWindow);
                }
                finally
                {
                    templateStream.Dispose();
                }
            }
            finally
            {
                // Temp copies of imported documents are deleted whether or not the mail was sent.
                // Delete errors are ignored so that one locked file does not stop the rest.
                foreach (var attachment in extAttachments)
                {
                    try
                    {
                        if (File.Exists(attachment.TmpFileName))
                        {
                            File.Delete(attachment.TmpFileName);
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Builds a MailMessage from the compose model, sends it with the configured SMTP settings
        /// and then stores it through SaveMail. Returns true once the send has succeeded.
        /// </summary>
        public bool DoSend(MailMessageViewModel mail)
        {
            // The MailMessage constructor throws on an empty or malformed From or To address. That
            // exception is not caught here and reaches SendMail's handler.
            using (var message = new MailMessage(mail.From, mail.To))
            {
                if (!string.IsNullOrWhiteSpace(mail.Cc))
                {
                    // MailAddressCollection.Add accepts a comma-separated list, so Cc and Bcc may
                    // each hold several addresses.
                    message.CC.Add(mail.Cc);
                }

                if (!string.IsNullOrWhiteSpace(mail.Bcc))
                {
                    message.Bcc.Add(mail.Bcc);
                }

                message.Subject = mail.Subject;
                
                mail.Export(message);

                if (mail.ExtAttachments?.Any() == true)
                {
                    foreach (var writer in mail.ExtAttachments)
                    {
                        // Each attachment reads the temp file but is shown under the original
                        // document name.
                        var attachment = new Attachment(writer.TmpFileName);
                        attachment.Name = writer.FileName;
                        message.Attachments.Add(attachment);
                    }
                }

                try
                {
                    using (var client = new SmtpClient(SMTPHost, SMTPPort))
                    {
                        client.EnableSsl = UseSSL;
                        // Authentication uses the sender address as the user name, together with
                        // the password read in the constructor.
                        client.Credentials = new NetworkCredential(SenderAdress, Password);
                        client.Send(message);
                        m_result = true;
                    }
                }
                catch (SmtpException ex)
                {
                    Logging.WriteException(ex);
                    // SMTP failures are logged in full and rethrown carrying only the status code
                    // in the message, e.g. MailboxUnavailable.
                    throw new Exception("Error sending mail: " + ex.StatusCode.ToString());
                }

                // SaveMail is reached only after a successful send, because a failed send throws
                // first. It runs inside the using block, so the message is not yet disposed.
                SaveMail(message);
            }

            return m_result;
        }

        /// <summary>
        /// Uploads the sent message as an .mht file and links it to the field. When the value
        /// already has a file, that file is overwritten instead.
        /// </summary>
        private void SaveMail(MailMessage message)
        {
            if (m_mailValues.Length != 1)
                return;

            var mailDocument = m_mailValues.FirstOrDefault();
            string dmsPath = GetRootDir();
            // Name fallback: an empty initial name becomes the display name plus .mht. A name
            // ending in .exe or .js gets that default name appended, e.g. run.exe becomes run.exe
            // followed by the default name.
            string initFilename = GetInitFilename(Field.DisplayName, ".mht");
            string defaultFilename = UtilityFunctions.CreateValidFileSystemName(Field.DisplayName + ".mht");
            if (string.IsNullOrEmpty(initFilename))
            {
                initFilename = defaultFilename;
            }
            else if (initFilename.EndsWith(".exe") || initFilename.EndsWith(".js"))
            {
                initFilename += defaultFilename;
            }
            // The current link is kept so the lock can be moved from it to the new link after the
            // upload.
            string oldPath = Value;

            using (var pipe = new PipeStream(512 * 1024))
            {
                // A pool thread writes the message into the pipe while the upload below reads from
                // it on this thread. Write errors there are only logged.
                ThreadPool.QueueUserWorkItem(delegate
                {
                    try
                    {
                        message.Save(pipe);
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                    }
                });
                // No FileId means the value has no stored file yet, so a new file is uploaded;
                // otherwise the existing file's content is replaced.
                if (mailDocument.FileId == null)
                {
                    bool tempUploadSupported = DMSUploadHelper.IsTempUploadSupported(Parent.Addon.Connection);
                    string fileId;
                    bool result = false;
                    // Without temporary upload, the file goes straight into dmsPath and the upload
                    // may adjust initFilename. With temporary upload, only the bare file name is
                    // sent.
                    if (!tempUploadSupported)
                    {
                        result = DMSUploadHelper.UploadFromStreamDirect(Parent.Model.HelperService, pipe, dmsPath, ref initFilename, null, Parent.Addon.Connection, false, true, out fileId);
                    }
                    else
                    {
                        initFilename = Path.GetFileName(initFilename);
                        result = DMSUploadHelper.UploadFromStream(pipe, initFilename, Parent.Addon.Connection, out fileId);
                    }

                    if (result)
                    {
                        var serverPath = DMSHelper.CreateDMSLink(Parent.Addon.Connection, fileId, initFilename, false);
                        Task task = null;
                        // SetValueAsync runs on the UI thread. The returned task is waited on so
                        // the value is set before the lock is switched.
                        if (HelperService.ThreadDispatcher?.CheckAccess() == false)
                        {
                            task = HelperService.ThreadDispatcher.Invoke(
                                () => task = mailDocument.SetValueAsync(serverPath));
                        }
                        else
                        {
                            task = mailDocument.SetValueAsync(serverPath);
                        }
                        task?.Wait();
                        Parent.LockDict.SwitchLock(oldPath, serverPath);
                    }
                }
                else
                {
                    DMSUploadHelper.UpdateFile(pipe, mailDocument.FileId, Parent.Addon.Connection);
                }
            }
        }
    }
}
