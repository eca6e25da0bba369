  /*
   * Imports messages from an IMAP folder into ERP records. Import first resolves the configured
   * field captions to internal field names through CheckFields and stores them in _cachedConfig,
   * which SetValue, SetFileAttachment and SetMailAttachments read later, so the cache must be
   * filled before any message is handled. It then connects, logs in and opens the source folder,
   * and collects the UIDs not yet stored in the edit view. For each message it creates and saves
   * an entity, locks it to upload the whole mail and its attachments to the DMS, saves again and
   * then moves or deletes the mail. Failures on single messages are collected in the result
   * instead of stopping the run.
   */
  using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Text;
using System.Threading.Tasks;
using MelnoTec.Common;
using MelnoTec.Common.WPF.Models;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.DMS.ClientPlugin.API;
using DevExpress.Xpf.Core;
using MelnoTec.ERP.Connection;
using MailKit;
using MailKit.Net.Imap;
using MimeKit;
using NGettext;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using MelnoTec.Common.Dynamic;
using MimeKit.Tnef;
using Newtonsoft.Json;
using EntryLock = MelnoTec.ERP.Connection.EntryLock;

namespace MelnoTec.DMS.ClientPlugin.ERP.IMAP_Import
{
    class ImapImporter
    {
      private WaitWindowStatus _wndStatus;
      private ERPConnection _erpConnection;
      private MelveVoConnection _connection;
      private ConnectionAddon addon;
      /// <summary>
      /// Maps dialog field captions from the configuration to internal field names; keys are
      /// captions, so later lookups pass the configured caption.
      /// </summary>
      private Dictionary<string, string> _cachedConfig;
      private ImapImportConfiguration _conf;
      private IParentWindow _parentWindow;

      public ImapImporter(IParentWindow parentWindow,
                  ImapImportConfiguration configuration,
                  ConnectionAddon addon,
                  WaitWindowStatus wndStatus )
      {
        _parentWindow   = parentWindow;
        _wndStatus      = wndStatus;
        _erpConnection  = addon.ERPConnection;
        _connection     = addon.Connection;
        this.addon      = addon;
        _cachedConfig   = new Dictionary<string, string>();
        Conf = configuration;
      }

      /// <summary>
      /// The file and attachment captions are resolved in the edit dialog and all others in the
      /// create dialog, matching where Import writes them: the links are set only after the new
      /// record is reopened for editing.
      /// </summary>
      private void CheckFields(ERPDialogConfig dialogFrom, ERPDialogConfig dialogTo)
      {
        CheckRequiredFields();
        CacheConfigFields(Conf.AttatchmentField, dialogTo);
        CacheConfigFields(Conf.DateField, dialogFrom);
        CacheConfigFields(Conf.FileField, dialogTo);
        CacheConfigFields(Conf.FromField, dialogFrom);
        CacheConfigFields(Conf.FromNameField, dialogFrom);
        CacheConfigFields(Conf.IDField, dialogFrom);
        CacheConfigFields(Conf.SubjectField, dialogFrom);
        CacheConfigFields(Conf.ToField, dialogFrom);
      }

      /// <summary>
      /// Without an ID field, Import skips its duplicate check, so some post operation must be set;
      /// Move also needs a destination folder.
      /// </summary>
      private void CheckRequiredFields()
      {
        if (string.IsNullOrEmpty(Conf.IDField) && Conf.PostOperation == PostOperationType.Nothing)
        {
          throw new Exception(tr.@_("ID falt and No Operation"));
        }
        if (string.IsNullOrEmpty(Conf.DestFolder) && Conf.PostOperation == PostOperationType.Move) 
        {
          throw new Exception(tr.@_("No DestFolder"));
        }
      }

      private void CacheConfigFields(string fieldCaption, ERPDialogConfig dialog)
      {
        if (!string.IsNullOrEmpty(fieldCaption))
        {
          // Matches on display name, and the first field with that caption wins. An empty caption
          // adds no cache entry, so SetValue later ignores that option.
          ERPDialogField myField = dialog.Fields.FirstOrDefault(x => x.DisplayName == fieldCaption);
          if (myField == null)
          {
            throw new Exception(tr.@_("Field not Found", fieldCaption));
          } 
          // Overwrites any earlier entry, so two options with the same caption share one mapping.
          _cachedConfig[myField.DisplayName] = myField.FieldName;
        }
      }

      private ImapImportConfiguration Conf
      {
        get
        {
          return _conf;
        }

        set
        {
          _conf = value;
        }
      }

      /// <summary>
      /// Accepts the server certificate only when the TLS handshake reported no policy errors.
      /// </summary>
      private bool ServerValidationCallback(object sender,
                                          System.Security.Cryptography.X509Certificates.X509Certificate certificate,
                                          System.Security.Cryptography.X509Certificates.X509Chain chain,
                                          System.Net.Security.SslPolicyErrors sslPolicyErrors)
      {
        return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
      }

      /// <summary>
      /// Takes the first plain mailbox and skips group addresses; returns null for a null or empty
      /// list. GetOneAddresseName does the same for the display name.
      /// </summary>
      private string GetOneAddresse(InternetAddressList list)
      {
        return list?.OfType<MailboxAddress>()?.FirstOrDefault()?.Address;
      }

      private string GetOneAddresseName(InternetAddressList list)
      {
        return list?.OfType<MailboxAddress>()?.FirstOrDefault()?.Name;
      }

      /// <summary>
      /// Configuration errors come back as an ERROR result. Failures while connecting, logging in,
      /// opening folders or checking existing IDs are thrown to the caller after the client is
      /// disposed. NO_DATA means nothing new was found; otherwise ResultType is changed only when a
      /// message fails.
      /// </summary>
      public async Task<ImapResult> Import(ERPViewInfo vInfo, int viewRefPath,  int refPathCreate, int refPathEdit)
      { 
        ImapResult imapRes = new ImapResult();
        Logging.WriteInfo("IMAP Import started");
        // Cleared on each run so that captions from a previous configuration do not linger.
        _cachedConfig.Clear();
        ERPDialogConfig createDialog = _erpConnection.GetDialog(refPathCreate);
        ERPDialogConfig editDialog = _erpConnection.GetDialog(refPathEdit);
        try
        {
          // Called inside the same try as the checks, so its exceptions also become an ERROR
          // result.
          Conf.Update();
          CheckFields(createDialog, editDialog);
        } catch (Exception ex)
        {
          imapRes.Error = ex.Message;
          imapRes.ResultType = ImapImportResult.ERROR;
          return imapRes;
        }

        StringBuilder responseErr = new StringBuilder();
       
        _wndStatus.WaitMessage = tr.@_("Import running");
        
        ImapClient imapClient = new ImapClient();
        try
        {
          // Set before Connect so that it applies to the TLS handshake.
          imapClient.ServerCertificateValidationCallback = ServerValidationCallback;
          _wndStatus.WaitSubMessage = tr._("Verify IMAP Server");

          try 
          {
            //Verbinden
            Logging.WriteInfo("Connect to {0} : {1}, ssl: {2}", 
                               Conf.Server, 
                               Conf.Port, 
                               Conf.UseSSL);
            imapClient.Connect(Conf.Server, Conf.Port, Conf.UseSSL);
            Logging.WriteInfo(" connected" );
          } catch (Exception ex)
          {
            Logging.WriteException(ex);
            throw new Exception(tr.@_("Unable to Connect"));
          }

          // XOAUTH2 is dropped so the server never gets offered token login; Authenticate then
          // uses one of the remaining mechanisms with the configured username and password.
          // Connect fills the list from the server's capabilities, so this runs after it.
          imapClient.AuthenticationMechanisms.Remove("XOAUTH2");

          try
          {
            //Anmelden
            imapClient.Authenticate(Conf.Username, Conf.Password);          
            Logging.WriteInfo("Login OK");
          } catch (Exception ex)
          {
            Logging.WriteException(ex);
            throw new Exception(tr.@_("Unable to Login"));
          }

          //Folder holen
          MailKit.IMailFolder folder = null;        
          try
          {
            Logging.WriteInfo("Get Inbox Folder Named {0}", Conf.Folder);
            folder = imapClient.GetFolder(Conf.Folder);
          }
          catch (MailKit.FolderNotFoundException)
          {
            throw new Exception(tr.@_("Folder not Found", Conf.Folder));
          }

          if (folder == null)
          {
            throw new Exception(tr.@_("Folder not Found", Conf.Folder));
          }
          // ReadWrite access is needed for the later MoveTo, AddFlags and Expunge calls.
          folder.Open(MailKit.FolderAccess.ReadWrite);
          MailKit.IMailFolder destFolder = null;
          // The destination is looked up only for Move; for other operations destFolder stays null
          // and is never used.
          if (!string.IsNullOrEmpty(Conf.DestFolder) && Conf.PostOperation == PostOperationType.Move)
          {
            try
            {
              Logging.WriteInfo("Get DestFolder Folder Named {0}", Conf.DestFolder);
              destFolder = imapClient.GetFolder(Conf.DestFolder);
            }
            catch (MailKit.FolderNotFoundException)
            {
              throw new Exception(tr.@_("Folder not Found", Conf.DestFolder));
            }
            if (destFolder == null)
            {
              throw new Exception(tr.@_("Folder not Found", Conf.DestFolder));
            }
          }

          IQueryable existingQable = null;
          if (!string.IsNullOrEmpty(Conf.IDField))
          {   
            // Query over existing records of the edit view, used to skip messages whose UID is
            // already stored.
            existingQable = _erpConnection.GetViewQuerable(vInfo, refPathEdit).Queryable;
          }

          _wndStatus.WaitSubMessage = tr._("Checking for new Messages...");

          _wndStatus.WaitSubMessage = tr._("Importing new Messages...");
         
          //alle Mails im Folder holen
          List<UniqueId> uids = new List<UniqueId>();
          // Internal field name for the ID caption; empty when no ID field is configured.
          string idField = _cachedConfig.GetStringValue(Conf.IDField);
          // Fetch(0, -1, ...) requests a summary of every message in the folder, with only its
          // UID.
          foreach (IMessageSummary message in folder.Fetch(0, -1, MailKit.MessageSummaryItems.UniqueId))
          {
            if (!string.IsNullOrEmpty(Conf.IDField) && existingQable != null) 
              {
                  //Nur noch nicht existierende Nachrichten holen
                  try
                  {
                  // Filters for records whose ID field equals the UID as text, so UID 4711 matches
                  // a stored "4711". Any row means the mail was imported before.
                  var dr = existingQable.Where(idField, message.UniqueId.Id.ToString());
                  IEnumerator enumerator = dr.GetEnumerator();
                  
                   if (enumerator?.MoveNext() == true)
                      {
                        continue;
                      }
                   }
                   catch (Exception ex)
                   {
                     Logging.WriteException(ex);
                     // A query failure is reported as a missing ID field and aborts the whole
                     // import.
                     throw new Exception(tr.@_("Field not Found", Conf.IDField));
                   }
               }
            uids.Add(message.UniqueId); 
          }

          Logging.WriteInfo("Found {0} new Messages", uids.Count);
          
          int count = 0;
          // Returns before any record is touched; the finally still disposes the client.
          if (uids.Count == 0)
          {
            imapRes.ResultType = ImapImportResult.NO_DATA;
            return imapRes;
          }

          // Each message runs in its own try, so a failure marks the result as ERROR and adds its
          // text while the remaining messages continue.
          foreach (UniqueId uid in uids)
          {
            try
            {
              // The pre-increment gives 1-based progress, e.g. "1 of 3" for the first of three.
              _wndStatus.WaitSubMessage = tr._("Importing Message {0} of {1}", ++count, uids.Count());

              // The UID number is the stored ID that the duplicate check compares against.
              string idVal = uid.Id.ToString();
              Logging.WriteInfo("Fetching Message {0}", idVal);
              MimeMessage message = folder.GetMessage(uid);

              ERPEntity mailContext = null;

              mailContext = _erpConnection.GetNewEntity(refPathCreate);
              SetValue(mailContext, Conf.IDField, idVal);
              SetValue(mailContext, Conf.SubjectField, message.Subject);
              SetValue(mailContext, Conf.FromField, GetOneAddresse(message.From));
              SetValue(mailContext, Conf.FromNameField, GetOneAddresseName(message.From));
              SetValue(mailContext, Conf.ToField, GetOneAddresse(message.To));
              // DateTime drops the offset of the message date and keeps its clock time. The
              // explicit nullable type matters: SetValue skips any property whose type is not
              // exactly DateTime?.
              SetValue<DateTime?>(mailContext, Conf.DateField, message.Date.DateTime);

              // The first save creates the record and returns it with the Id that the lock and the
              // second save need.
              ERPEntity[] save = await _erpConnection.SaveEntities(refPathCreate, mailContext);
              mailContext = save.FirstOrDefault();

              Logging.WriteInfo("Context created");
              // Counted as soon as the record exists, even if the upload or post-operation steps
              // fail later.
              imapRes.Count++;

              // Locks the new record while the file links are added; the finally releases it even
              // when an upload or save throws.
              EntryLock myLock = _erpConnection.AcquireEntityLock(refPathEdit, false, mailContext.Id);
              try
              {

                if (!string.IsNullOrEmpty(Conf.FileField))
                {

                  Logging.WriteInfo("Add eMail attachment");

                  SetFileAttachment(refPathEdit, 
                                    editDialog, 
                                    message, 
                                    mailContext, 
                                    Conf.FileField, 
                                    idVal);
                  Logging.WriteInfo("Add eMail attachment done");
                }

                if (!string.IsNullOrEmpty(Conf.AttatchmentField))
                {
                  Logging.WriteInfo("Add Attatchments");

                  SetMailAttachments(refPathEdit, 
                                     editDialog, 
                                     message, 
                                     mailContext, 
                                     Conf.AttatchmentField);
                  Logging.WriteInfo("Add Attatchments done");
                }

                mailContext.State = MelnoTec.ERP.Connection.EntityState.Changed;
                ERPEntity[] savedEntities = await _erpConnection.SaveEntities(refPathEdit,  mailContext);
                mailContext = savedEntities.FirstOrDefault();
              }
              finally
              {
                myLock?.Dispose();
              }

              //Lock freigeben
              myLock = null;

              // MoveToFolder
              if (Conf.PostOperation == PostOperationType.Move)
              {
                // Runs only after both saves succeeded, so an earlier failure leaves the mail in
                // the folder. If the record was already saved with its ID, the next run skips that
                // mail.
                Logging.WriteInfo("Move OriginalMessage to Folder");
                folder.MoveTo(uid, destFolder);
              }
              else if (Conf.PostOperation == PostOperationType.Delete)
              {
                Logging.WriteInfo("Delete OriginalMessage from Folder");
                // Setting the Deleted flag and then expunging only this UID removes this message
                // and no other flagged ones.
                folder.AddFlags(uid, MessageFlags.Deleted, true);
                folder.Expunge(new List<UniqueId>{uid});
              }

              idVal = null;
              message = null;              
            } catch (Exception ex)
            {
              imapRes.ResultType = ImapImportResult.ERROR;
              Logging.WriteException(ex);
              responseErr.AppendLine(ex.Message);
            }

          }

          folder = null;
          destFolder = null;
          uids = null;
        }
        finally
        {
          imapClient?.Dispose();
        }

        imapClient = null;
        Logging.WriteInfo("IMAP Import Done");
        imapRes.Error = responseErr.ToString();
        return imapRes;
      }

      /// <summary>
      /// Resolves the caption through the cache, so an unconfigured option does nothing. Throws
      /// when the entity lacks the field, but silently skips a property whose type differs from T,
      /// e.g. a string for a numeric field.
      /// </summary>
      private void SetValue<T>(ERPEntity entity, string refNo, T value)
      {
        string id = _cachedConfig.GetStringValue(refNo);
        if (!string.IsNullOrEmpty(id))
        {
          ERPEntityPropertyBase prop = entity.GetProperties(id).FirstOrDefault();
          if (prop != null && prop is ERPEntityProperty<T>)
          {
            (prop as ERPEntityProperty<T>).Value = value;
          }
          else if (prop == null)
          {
            throw new Exception(tr.@_("Field not Found in Dialog", refNo));
          }
        }
      }

      /// <summary>
      /// Uploads the whole message as one file named after the sanitized subject, Constants.MG_DOT
      /// and the UID, then stores a DMS link to that file in the file field.
      /// </summary>
      private void SetFileAttachment(int refPath,
                                     ERPDialogConfig dialog,
                                     MimeMessage word, 
                                     ERPEntity entity, 
                                     string fileFieldRef, 
                                     string fileBaseName)
      {

        MimeMessage message = word;
        string propName = _cachedConfig.GetStringValue(fileFieldRef);
        string getOrCreate = null;
        ERPEntityPropertyBase property = entity.GetProperties(propName).FirstOrDefault();

        //Ziel nach Regel suchen bzw anlegen
        string fileName = message.Subject.CreateValidFileSystemName() + Constants.MG_DOT + fileBaseName;
        Dictionary<string, string> fieldConfig = _erpConnection.UpdateDialogFieldConfig(refPath, propName, entity);

        // The message is written into the pipe on a pool thread while the upload reads from it on
        // this thread. Closing the pipe ends the reader's input; a write failure is only logged.
        using (PipeStream myStream = new PipeStream())
        {
          ThreadPool.QueueUserWorkItem(delegate (object state)
          {
            try
            {
              message.WriteTo(myStream);
              //signal that no more data is written to the stream.
              myStream.Close();
            }
            catch (Exception ex)
            {
              Logging.WriteException(ex);
            }
          });
          bool created = false;
          // With temporary upload support the file goes through that path. Otherwise the name is
          // run through the field's filename template and the file is uploaded directly below the
          // root directory taken from the field configuration.
          if (DMSUploadHelper.IsTempUploadSupported(_connection))
          {
            created = DMSUploadHelper.UploadFromStream(myStream,
                                                     fileName,
                                                     _connection,
                                                     out getOrCreate);
          } else
            {
              fileName = fieldConfig.GetStringValue(Constants.MD_PROP_TEMPLATE).PostprocessFilenameTemplate(fileName, Constants.MG_DEFAULT_TEMPLATE) ?? fileName + Constants.MG_DEFAULT_TEMPLATE;
            created = DMSUploadHelper.UploadFromStreamDirect(
                                       _parentWindow,
                                       myStream,
                                       parentId: ERPItemHelper.GetRootDirId(addon, dialog, fieldConfig),
                                       ref fileName,
                                       initialLink: null, 
                                       this._connection, 
                                       alwaysAsk: false, 
                                       alwaysOverride: false, 
                                       out getOrCreate);
          }


          // The link is written only when the upload reports creation; otherwise the field stays
          // empty.
          if (created)
          {
            string val = DMSHelper.CreateDMSLink(_connection,
                                                getOrCreate,
                                                fileName,
                                                false);
            SetValue(entity, 
                     fileFieldRef, 
                     val);
          }
        }
        // Runs after the pipe is disposed, on the property that was looked up before the upload.
        DMSUploadHelper.SetCreateVersion(fieldConfig, property);
      }

      /// <summary>
      /// Uploads each attachment into one DMS folder and stores in the attachment field a link to
      /// that folder, not to the single files.
      /// </summary>
      private void SetMailAttachments(int refPath, 
                                      ERPDialogConfig dialog,
                                      MimeMessage message, 
                                      ERPEntity entity, 
                                      string fileFieldRef)
      {
        string propName = _cachedConfig.GetStringValue(fileFieldRef);
        // A part counts as an attachment when it is marked as one or when its disposition carries
        // a file name, which also includes named inline parts.
        List<MimeEntity> attachments = message.BodyParts.Where(
            a => a.IsAttachment   || !string.IsNullOrEmpty(
                                                        a.ContentDisposition?.FileName)
        ).ToList();
        Logging.WriteInfo("Attachments Found: {0}", attachments.Count);
        if (attachments.Any())
        {
          //Ziel nach Regel suchen bzw anlegen
          Dictionary<string, string> fieldConfig = _erpConnection.UpdateDialogFieldConfig(refPath, propName, entity);

          // Falls back to the default root when the dialog gives no directory; an optional
          // subdirectory format then finds or creates a folder below it.
          string rootFolder = ERPItemHelper.GetRootDirId(addon, dialog, fieldConfig);
          if (string.IsNullOrEmpty(rootFolder))
          {
            rootFolder = Constants.MR_DEFAULT_ROOT;
          }
          string subFolder = fieldConfig.GetStringValue(Constants.MD_PROP_SUBDIRFOMAT);
          if (!string.IsNullOrEmpty(subFolder))
          {
            rootFolder = DMSUploadHelper.GetOrCreateDirectory(_connection, rootFolder, subFolder);
          }

          // The folder's own name is read from the DMS and used as the link text.
          string name = _connection.GetEntries(new[] { rootFolder })?.FirstOrDefault()?.Name;
          string val = DMSHelper.CreateDMSLink(_connection, rootFolder, name, false);
          SetValue(entity, 
                   fileFieldRef,  
                   val);

          // TNEF containers are unpacked and their contents appended to the list; the loop below
          // skips the containers themselves.
          List<MimeEntity> innerAttachments = attachments
                                             .OfType<TnefPart>()
                                             .SelectMany(a => a.ExtractAttachments())
                                             .ToList();
          Logging.WriteInfo("Inner Attachments Found: {0}", innerAttachments.Count);
          attachments.AddRange(innerAttachments);
          foreach (MimeEntity attachment in attachments.Where(a => !(a is TnefPart)))
          {
            string fileName = String.Empty;
            if (attachment is MimePart)
            {
              fileName = (attachment as MimePart)?.FileName;
            }
            else if (attachment is MessagePart)
            {
              // Embedded messages are named after their subject plus the default template, made
              // safe for the file system.
              fileName = ((attachment as MessagePart)?.Message.Subject + Constants.MG_DEFAULT_TEMPLATE).CreateValidFileSystemName(); 
            } else
            {
              // Other entity types, such as multiparts, are not uploaded.
              continue;
            }

            using (PipeStream myStream = new PipeStream())
            {

              // Uses the same pipe pattern as SetFileAttachment: a MimePart's content is decoded
              // from its transfer encoding, and an embedded message is written in full.
              ThreadPool.QueueUserWorkItem(delegate (object state)
              {
                try
                {
                  if (attachment is MessagePart)
                  {
                    ((MessagePart)attachment).Message.WriteTo(myStream);
                  }
                  else
                  {
                    ((MimePart)attachment).Content.DecodeTo(myStream);
                  }
                  //signal that no more data is written to the stream.
                  myStream.Close();
                }
                catch (Exception ex)
                {
                  Logging.WriteException(ex);
                }
              });
              string tempFile;
              // The result and the returned id are ignored, so a failed upload does not stop the
              // remaining attachments.
              DMSUploadHelper.UploadFromStreamDirect(
                                      _parentWindow,
                                      myStream,
                                      rootFolder,
                                      ref fileName,
                                      initialLink: null,
                                      this._connection,
                                      alwaysAsk: false,
                                      alwaysOverride: false,
                                      out tempFile);
            }
          } 
        }
      }

      /// <summary>
      /// Returns the subdirectory format from the field configuration, or null after logging any
      /// error.
      /// </summary>
      private string GetRootDirectory(ERPEntity entity, int refPath, string fileFieldRef)
      {
        try
        {
          Dictionary<string, string> fieldConfig = _erpConnection.UpdateDialogFieldConfig(refPath, fileFieldRef, entity);
          return fieldConfig.GetStringValue(Constants.MD_PROP_SUBDIRFOMAT);
        }
        catch (Exception ex)
        {
          Logging.WriteException(ex);
          return null;
        }        
      }

      /// <summary>
      /// Returns a stream positioned at its start that holds the string in the writer's default
      /// UTF-8 encoding.
      /// </summary>
      private Stream CreateStreamFromString(string s)
      {
        MemoryStream stream = new MemoryStream();
        StreamWriter writer = new StreamWriter(stream);
        writer.Write(s);
        writer.Flush();
        stream.Position = 0;
        return stream;
      }
    }
}
