namespace MelnoTec.DMS.ClientPlugin.ERP.ExternalActions
{
    using System;
    using System.Threading.Tasks;
    using System.Linq;
    using System.Collections.Generic;
    using MelnoTec.Common;
    using MelnoTec.Common.WPF.Models;
    using MelnoTec.DMS.ClientPlugin.API;
    using MelnoTec.DMS.ClientPlugin.Base;
    using MelnoTec.DMS.ClientPlugin.ERP;
    using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
    using MelnoTec.DMS.ClientPlugin.ERP.Models;
    using MelnoTec.ERP.Connection;
    using MelnoTec.ERP.Util.XmlImporter;
    using DevExpress.Mvvm;
    using Newtonsoft.Json;
    using System.IO;

    /// <summary>
    /// Implements an action to create a new object and attaches files as does
    /// the other action of similar purpose.
    /// </summary>
    internal class CreateEntryWithFileAction : ViewModelBase, IExtAction
    {
        /// <summary>
        /// Id of this action in the link data of an Office/Outlook action (ActionManager).
        /// </summary>
        public const string ACTION_NAME = "CreateEntryWithFile";

        #region Fields
        /// <summary>
        /// Connection AddOn.
        /// </summary>
        private ConnectionAddon connectionAddon;

        /// <summary>
        /// ERP view for this action.
        /// </summary>
        private ERPView erpView;

        /// <summary>
        /// Backing field to configuration options.
        /// </summary>
        private CreateEntryWithFileActionConfig config;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="CreateEntryWithFileAction"/> class.
        /// </summary>
        /// <param name="addon">Connection AddOn.</param>
        /// <param name="data">JSON serialized configuration options.</param>
        public CreateEntryWithFileAction(ConnectionAddon addon, string data)
        {
            this.connectionAddon = addon;
            // Deserializing the literal "null" yields null, which is rejected here.
            this.Config = JsonConvert.DeserializeObject<CreateEntryWithFileActionConfig>(data);
            if (this.Config == null)
            {
                throw new Exception(tr._("Fehlerhafte JSON Daten."));
            }

            this.erpView = null;
            try
            {
                // Failures while looking up the view are logged and turned into the "not found or
                // no permission" error below, so a connection error and a missing view look the
                // same to the caller.
                this.erpView = this.connectionAddon.ERPConnection.GetViews(this.Config.ViewId).FirstOrDefault();
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }

            if (this.erpView == null)
            {
                throw new Exception(tr._("View nicht gefunden oder keine Berechtigung."));
            }
        }
        #endregion

        #region Members

        /// <summary>
        /// Gets or sets the configuration options.
        /// </summary>
        public CreateEntryWithFileActionConfig Config
        {
            get
            {
                return this.config;
            }

            private set
            {
                this.config = value;
            }
        }

        #endregion

        #region Interface IExtAction

        /// <summary>
        /// Performs the action.
        /// </summary>
        /// <param name="pwin">Parent window.</param>
        /// <param name="files">List of files to process.</param>
        /// <returns>List of files with final links for action to execute.</returns>
        public IExtActionMainFileDataReturn[] PerformFileAction(IParentWindow pwin, IExtActionMainFileData[] files)
        {
            Logging.WriteInfo("PerformFileAction start in " + this.connectionAddon.Connection.ConnectionName + " ...");
            return this.PerformFileActionInt(pwin, files);
        }
        #endregion

        #region private methods

        /// <summary>
        /// Executes the selected action for a single action file.
        /// </summary>
        /// <param name="pwin">Parent window.</param>
        /// <param name="status">Wait window status.</param>
        /// <param name="editModel">ERP edit model.</param>
        /// <param name="currentFile">Action file.</param>
        /// <param name="isPrefilter">Whether the create action works by container.</param>
        /// <returns>Whether the edit dialog is to be shown.</returns>
        private bool PerformEditAction(
            IParentWindow pwin,
            WaitWindowStatus status,
            EntityEditModel editModel,
            IExtActionMainFileData currentFile,
            bool isPrefilter)
        {
            try
            {
                XmlImport import = new XmlImport(this.connectionAddon, null, this.erpView, new WaitWindowProgressModel(status, pwin));
                
                XmlImportRoot importRoot = new XmlImportRoot();
                // A fixed culture, so values are parsed the same way whatever the user's locale.
                importRoot.Culture = "en-US";
                // Relative paths in the import are resolved against the folder of the incoming
                // file.
                string sourcePath = Path.GetDirectoryName(currentFile.FileName);
                Dictionary<string, string> valueDict = new Dictionary<string, string>();
                Dictionary<string, string> keyDict = new Dictionary<string, string>();
                foreach (KeyValuePair<string, string> pair in currentFile.FieldData)
                {
                    try
                    {
                        // A field key may take the form "field:keyField". The part before the
                        // colon is the target field, and the optional part after it names the key
                        // field used to resolve a reference value. Duplicate target names throw
                        // inside Add; the exception is logged and the later pair is dropped.
                        string[] splits = pair.Key.Split(':');
                        valueDict.Add(splits[0], pair.Value);
                        if (splits.Length > 1)
                        {
                            keyDict.Add(splits[0], splits[1]);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                    }
                }

                XmlImportEntity importEntity = new XmlImportEntity();

                var actions = this.GetFieldActions(editModel.FieldList, valueDict, keyDict);

                // Without temporary upload, the entity has to exist before files can be bound to
                // it. The field values are therefore saved first as a separate step, and the
                // action list is cleared so that they are not applied a second time.
                if (!DMSUploadHelper.IsTempUploadSupported(this.connectionAddon.Connection))
                {
                    importEntity.Actions = actions.ToArray();
                    import.ImportEntity(editModel, importEntity, sourcePath);

                    // The validation message depends on whether the action works by container, so
                    // the user sees either "incomplete input" or "could not be assigned".
                    if (!editModel.EntityContainer.HasValidValues(editModel.FieldList))
                    {
                        if (!isPrefilter)
                        {
                            throw new Exception(tr._("Eingabedaten sind nicht vollständig oder fehlerhaft."));
                        }
                        else
                        {
                            throw new Exception(tr._("Eingabedaten konnten nicht zugewiesen werden."));
                        }
                    }

                    // The first save passes true and the later save passes false. The same steps
                    // run again after the attachments have been added.
                    editModel.PerformSave(true);
                    editModel.UpdateFields(true, false);

                    if (editModel.Entities == null || editModel.Entities.Length == 0)
                    {
                        throw new Exception(tr._("Objekt konnte nicht erstellt werden."));
                    }

                    // Once cleared, the second ImportEntity only applies the attachment actions
                    // that AttachFiles adds.
                    actions.Clear();
                }

                // attach files to object
                this.AttachFiles(pwin, actions, editModel, currentFile);

                importEntity.Actions = actions.ToArray();
                import.ImportEntity(editModel, importEntity, sourcePath);

                // With temporary upload and the dialog shown, no save happens here, and saving is
                // left to the user in the dialog.
                if (!DMSUploadHelper.IsTempUploadSupported(this.connectionAddon.Connection) || !this.Config.ShowEditDialog)
                {
                    if (!editModel.EntityContainer.HasValidValues(editModel.FieldList))
                    {
                        if (!isPrefilter)
                        {
                            throw new Exception(tr._("Eingabedaten sind nicht vollständig oder fehlerhaft."));
                        }
                        else
                        {
                            throw new Exception(tr._("Eingabedaten konnten nicht zugewiesen werden."));
                        }
                    }

                    editModel.PerformSave(false);
                    editModel.UpdateFields(true, false);
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                throw;
            }

            // The caller decides whether to open the dialog from this value, which is always the
            // configured flag when no exception was thrown.
            return this.Config.ShowEditDialog;
        }

        /// <summary>
        /// Internal implementation.
        /// </summary>
        /// <param name="pwin">Window to bind with.</param>
        /// <param name="files">List of files to process.</param>
        /// <returns>The list of files with final links for action to execute.</returns>
        public IExtActionMainFileDataReturn[] PerformFileActionInt(IParentWindow pwin, IExtActionMainFileData[] files)
        {
            // With the dialog shown, each file needs its own user interaction, so more than one
            // file is rejected before anything is created.
            if (this.Config.ShowEditDialog && files.Length > 1)
            {
                throw new Exception(tr._("Mehrfachdateien werden nicht unterstützt."));
            }

            string actionName = this.Config.ActionName;
            if (string.IsNullOrEmpty(actionName))
            {
                var defaultAction = ViewActionHelper.GetDefaultCreateAction(this.erpView.Actions, this.connectionAddon);
                actionName = defaultAction.ActionName;
            }

            var createAction = this.erpView.Actions.ViewActions.FirstOrDefault(a => a.ActionName == actionName);
            if (createAction == null)
            {
                throw new Exception(tr._("Die Ansicht unterstützt keine Ausführung von Standardaktion {0}.", actionName));
            }

            // Checks the view's actions for a plain Create type even when the chosen action is a
            // different create variant.
            if (!this.erpView.Actions.ViewActions.Any(a => a.ActionType == ERPActionType.Create))
            {
                throw new Exception(tr._("Die Ansicht unterstützt keine Ausführung von Standardaktionen."));
            }

            List<IExtActionMainFileDataReturn> returnList = new List<IExtActionMainFileDataReturn>();

            int pos = 0;
            foreach (IExtActionMainFileData action in files)
            {
                // Completes with the new id and preview, or with null when no single entity came
                // out. The continuation below waits on it, so the loop handles files one at a
                // time.
                TaskCompletionSource<Tuple<int?, string>> entryCreated = new TaskCompletionSource<Tuple<int?, string>>();
                IEntityContainer container = null;

                // Called back with the edit model, a task and the wait status. When the dialog is
                // shown, the result comes from the save event; otherwise it comes from the
                // continuation of the passed task. Both paths run the same extraction, so a change
                // to one must be made in the other as well.
                Func<EntityEditModel, Task, WaitWindowStatus, bool> editAction = (a, b, status) =>
                {
                    if (this.Config.ShowEditDialog)
                    {
                        EventHandler handler = null;
                        handler = (object s, EventArgs arg) =>
                        {
                            // Detaches itself at once so that a later save in the same dialog
                            // cannot set the result again or keep the model alive through the
                            // handler.
                            a.OnSave -= handler;

                            if (a.Entities?.Length == 1)
                            {
                                int? id = a.Entities.FirstOrDefault()?.Id;
                                // A negative id is treated as "not created", and the lifted
                                // comparison is false for null, so null stays null.
                                if (id < 0)
                                {
                                    id = null;
                                }

                                string preview = null;
                                if (id != null)
                                {
                                    // The preview is only taken from the configured file field. If
                                    // that field is not set or empty, FileId in the result stays
                                    // null.
                                    string value = a.Entities[0].Properties.FirstOrDefault(p => p.FieldName == this.Config.FileFieldName)?.GetValueAsObject()?.ToString();
                                    if (!string.IsNullOrEmpty(value))
                                    {
                                        value = DMSHelper.GetLinkLink(this.connectionAddon.Connection, value);
                                    }

                                    if (!string.IsNullOrEmpty(value))
                                    {
                                        string link;
                                        DMSHelper.SplitDMSLink(this.connectionAddon.Connection, value, out link, out preview);
                                    }
                                }

                                entryCreated.TrySetResult(new Tuple<int?, string>(id, preview));
                            }
                            else
                            {
                                entryCreated.TrySetResult(null);
                            }
                        };

                        a.OnSave += handler;
                    }

                    b.ContinueWith((tsk) =>
                    {
                        if (a.Entities?.Length == 1)
                        {
                            int? id = a.Entities.FirstOrDefault()?.Id;
                            if (id < 0)
                            {
                                id = null;
                            }

                            string preview = null;
                            if (id != null)
                            {
                                string value = a.Entities[0].Properties.FirstOrDefault(p => p.FieldName == this.Config.FileFieldName)?.GetValueAsObject()?.ToString();
                                if (!string.IsNullOrEmpty(value))
                                {
                                    value = DMSHelper.GetLinkLink(this.connectionAddon.Connection, value);
                                }

                                if (!string.IsNullOrEmpty(value))
                                {
                                    string link;
                                    DMSHelper.SplitDMSLink(this.connectionAddon.Connection, value, out link, out preview);
                                }
                            }

                            entryCreated.TrySetResult(new Tuple<int?, string>(id, preview));
                        }
                        else
                        {
                            entryCreated.TrySetResult(null);
                        }
                    });

                    // The container is captured for the continuation below, which needs it in the
                    // create-by-container case to read the referenced entity id.
                    container = a.EntityContainer;

                    // The counter is shared by all files and increases once per edit action, so
                    // with three files the sub-message reads "Schritt 1 von 3", then "Schritt 2
                    // von 3", then "Schritt 3 von 3".
                    status.WaitSubMessage = tr._("Schritt {0} von {1}", ++pos, files.Count());

                    return this.PerformEditAction(pwin, status, a, action, createAction.ActionType == ERPActionType.CreateByContainer);
                };

                Task uiTask = pwin.InvokeAsync(() =>
                {
                    LinkHelper.ExecuteLinkData(this.connectionAddon, this.erpView.Id, null, actionName, false, null, pwin, LinkFlags.None, editAction);
                });

                bool abort = false;
                uiTask.ContinueWith((tsk) =>
                {
                    // Blocks until either the OnSave handler or the continuation of the edit task
                    // sets a result, since both use TrySetResult and whichever runs first wins. A
                    // null result means the entity count was not exactly one, and the remaining
                    // files are then skipped.
                    entryCreated.Task.Wait();
                    if (entryCreated.Task?.Result == null)
                    {
                        abort = true;
                        return;
                    }

                    int? id = null;
                    // When the action creates by container, the id to link comes from the
                    // referenced entity, not from the entity that was just edited.
                    if (createAction.ActionType == ERPActionType.CreateByContainer && container is CreateForeignEntityContainer foreignContainer)
                    {
                        id = foreignContainer.GetRefEntityId();
                    }
                    else
                    {
                        id = entryCreated.Task.Result?.Item1;
                    }

                    // A file whose id could not be determined adds no entry, so the result can
                    // hold fewer items than there were input files. Later files are still
                    // processed.
                    if (id != null)
                    {
                        var actionResult = new ExtActionMainFileDataReturn();
                        actionResult.SourceId = action.SourceId;
                        actionResult.FileLink = LinkHelper.CreateItemLink(this.connectionAddon, this.erpView.Id, id, null, null);
                        actionResult.FileId = entryCreated.Task.Result?.Item2;
                        returnList.Add(actionResult);
                    }
                }).Wait();

                // Stops the whole batch on the first file for which no entity result was produced,
                // and returns only the links gathered so far.
                if (abort)
                {
                    break;
                }
            }

            return returnList.ToArray();
        }

        /// <summary>
        /// Attach the main file to a file field and sub files to a dir field.
        /// </summary>
        /// <param name="pwin">Window to bind with.</param>
        /// <param name="actions">Result action list to extend.</param>
        /// <param name="editModel">Entity edit model with reference to the entity to fill.</param>
        /// <param name="currentFile">The action file with a list of files for attachments.</param>
        private void AttachFiles(IParentWindow pwin, IList<XmlImportAction> actions, EntityEditModel editModel, IExtActionMainFileData currentFile)
        {
            // Expects at least one entity; First throws if the list is empty.
            ERPEntity entity = editModel.Entities.First();

            if (!string.IsNullOrEmpty(this.Config.FileFieldName))
            {
                var fileProperty = editModel.FieldList.FirstOrDefault(i => i.FieldName == this.Config.FileFieldName) as EntityDocumentPropertymodel;
                if (fileProperty != null)
                {
                    this.AttachFileToField(pwin, actions, editModel, entity, fileProperty, currentFile);
                }
            }

            if (!string.IsNullOrEmpty(this.Config.AttachmentDirFieldName))
            {
                var fileProperty = editModel.FieldList.FirstOrDefault(m => m.FieldName == this.Config.AttachmentDirFieldName) as EntityDirectoryPropertyModel;
                if (fileProperty != null)
                {
                    this.AttachFilesToDirField(pwin, actions, editModel, entity, fileProperty, currentFile);
                }
            }
        }

        /// <summary>
        /// Get ERP field actions.
        /// </summary>
        /// <param name="fieldList">ERP edit field list.</param>
        /// <param name="fieldDict">Dictionary field mapping from documents field to values.</param>
        /// <param name="keyFieldDict">Dictionary for target field of the value in key of first dictionary.</param>
        /// <returns>List of field actions.</returns>
        private IList<XmlImportAction> GetFieldActions(EntityPropertyList fieldList, IDictionary<string, string> fieldDict, IDictionary<string, string> keyFieldDict)
        {
            List<XmlImportAction> actions = new List<XmlImportAction>();

            foreach (var field in fieldList)
            {
                // Only fields present in the edit model are mapped. A key-field entry turns the
                // value into a reference lookup that allows null; otherwise it becomes a plain
                // value. Matched names are removed from both dictionaries, which are changed in
                // place, so unmatched names stay behind and are ignored.
                if (keyFieldDict.ContainsKey(field.FieldName) && fieldDict.ContainsKey(field.FieldName))
                {
                    actions.Add(new XmlImportReference()
                    {
                        FieldName = field.FieldName,
                        KeyField = keyFieldDict[field.FieldName],
                        Value = fieldDict[field.FieldName],
                        AllowNullValue = true
                    });

                    fieldDict.Remove(field.FieldName);
                    keyFieldDict.Remove(field.FieldName);
                }
                else if (fieldDict.ContainsKey(field.FieldName))
                {
                    actions.Add(new XmlImportValue()
                    {
                        FieldName = field.FieldName,
                        Value = fieldDict[field.FieldName],
                    });

                    fieldDict.Remove(field.FieldName);
                }
            }

            return actions;
        }

        /// <summary>
        /// Attach the main file to a file field.
        /// </summary>
        /// <param name="pwin">Window to bind with.</param>
        /// <param name="actions">Result action list to extend.</param>
        /// <param name="editModel">Entity edit model with reference to the entity to fill.</param>
        /// <param name="entity">Entity to bind.</param>
        /// <param name="fileProperty">File field to bind attachment.</param>
        /// <param name="currentFile">The action file with a list of files for attachments.</param>
        private void AttachFileToField(
            IParentWindow pwin,
            IList<XmlImportAction> actions,
            EntityEditModel editModel,
            ERPEntity entity,
            EntityDocumentPropertymodel fileProperty,
            IExtActionMainFileData currentFile)
        {
            // The entity must already carry the file field; otherwise the upload has nothing to
            // bind to.
            if (!entity.Properties.Any(p => p.FieldName == fileProperty.FieldName))
            {
                throw new Exception(tr._("Entität besitzt keine Identifikation für Dateifeld \"{0}\"", fileProperty.DisplayName));
            }

            string fileName = currentFile.FileName;
            // The stream is read from SourceFile but uploaded under FileName, so the stored name
            // can differ from the name on disk.
            using (var stream = System.IO.File.OpenRead(currentFile.SourceFile))
            {
                fileProperty.UploadFileInternal(fileName, stream, true);
            }
        }

        /// <summary>
        /// Attach the sub files to a multi file field.
        /// </summary>
        /// <param name="pwin">Window to bind with.</param>
        /// <param name="actions">Result action list to extend.</param>
        /// <param name="editModel">Entity edit model with reference to the entity to fill.</param>
        /// <param name="entity">Entity to bind.</param>
        /// <param name="fileProperty">File field to bind attachment.</param>
        /// <param name="currentFile">The action file with a list of files for attachments.</param>
        private void AttachFilesToDirField(
            IParentWindow pwin,
            IList<XmlImportAction> actions,
            EntityEditModel editModel,
            ERPEntity entity,
            EntityDirectoryPropertyModel fileProperty,
            IExtActionMainFileData currentFile)
        {
            if (!entity.Properties.Any(p => p.FieldName == fileProperty.FieldName))
            {
                throw new Exception(tr._("Entität besitzt keine Identifikation für Dateifeld \"{0}\"", fileProperty.DisplayName));
            }

            // A null or empty sub-file list skips the upload and also adds no field action.
            if (currentFile.SubFiles == null || !currentFile.SubFiles.Any())
            {
                return;
            }

            // Applying the pending changes gives the current state of the entity for the
            // field-config request, and the passed entity is used when nothing is returned.
            ERPEntity entityForBind = editModel.FieldList.ApplyChanges(true).FirstOrDefault() ?? entity;

            string linkValue;
            string targetDirContainerId;

            bool useTempUpload = DMSUploadHelper.IsTempUploadSupported(this.connectionAddon.Connection);
            if (!useTempUpload)
            {
                // warning: this values sets new options for the field, no matter what
                Dictionary<string, string> options = this.connectionAddon.ERPConnection.UpdateDialogFieldConfig(editModel.RefPath, fileProperty.FieldName, entityForBind);
                string containerDir = options.GetStringValue("targetUploadDir", null);

                targetDirContainerId = ERPItemHelper.GetRootDirId(this.connectionAddon, editModel.DialogConfig, options);

                // Falls back to a fixed container id when no root directory is configured.
                if (string.IsNullOrEmpty(targetDirContainerId))
                {
                    targetDirContainerId = "RECYBINICSDMS";
                }

                if (!string.IsNullOrEmpty(containerDir))
                {
                    targetDirContainerId = DMSUploadHelper.GetOrCreateDirectory(this.connectionAddon.Connection, targetDirContainerId, containerDir, true);
                }

                var entries = this.connectionAddon.Connection.GetEntries(new string[] { targetDirContainerId });
                string dirName = entries?.FirstOrDefault()?.Name;

                // Without temporary upload, the field receives a link to the directory that holds
                // the uploaded sub-files.
                linkValue = DMSHelper.CreateDMSLink(this.connectionAddon.Connection, targetDirContainerId, dirName, false);
            }
            else
            {
                linkValue = null;
                targetDirContainerId = string.Empty;
            }

            var newFileIds = new List<string>();
            foreach (IExtActionFileData file in currentFile.SubFiles)
            {
                using (var stream = System.IO.File.OpenRead(file.SourceFile))
                {
                    string fileName = file.FileName;

                    // Direct uploads go straight into the target directory, so their ids are not
                    // collected. Only temporary uploads are gathered for the entity.
                    if (!useTempUpload)
                    {
                        string uploadedId;
                        DMSUploadHelper.UploadFromStreamDirect(pwin, stream, targetDirContainerId, ref fileName, null, this.connectionAddon.Connection, false, true, out uploadedId);
                    }
                    else
                    {
                        string dmsId;
                        DMSUploadHelper.UploadFromStream(stream, fileName, this.connectionAddon.Connection, out dmsId);
                        newFileIds.Add(dmsId);
                    }
                }
            }

            if (useTempUpload)
            {
                var targetFile = entity.Properties.FirstOrDefault(m => m.FieldName == fileProperty.FieldName);
                // Temporary uploads are passed to the field as one semicolon-separated list, for
                // example "a;b" for two files, and only when at least one was uploaded.
                if (targetFile != null && newFileIds.Count > 0)
                {
                    targetFile.Options.Add("NEW_COMPLETE_LINKS", string.Join(";", newFileIds));
                }
            }

            // Added even in the temporary-upload case, where the value is null.
            actions.Add(new XmlImportValue() { FieldName = fileProperty.FieldName, Value = linkValue });
        }
        #endregion

        #region JSON configuration class
        /// <summary>
        /// Configuration options.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class CreateEntryWithFileActionConfig : ViewModelBase
        {
            /// <summary>
            /// Gets or sets the view id to create an entry for.
            /// </summary>
            [JsonProperty]
            public int ViewId
            {
                get
                {
                    return this.GetValue<int>("ViewId");
                }

                set
                {
                    this.SetValue(value, "ViewId");
                }
            }

            /// <summary>
            /// Gets or sets the field name of the attachment field or null to not use attachments.
            /// </summary>
            [JsonProperty]
            public string FileFieldName
            {
                get
                {
                    return this.GetValue<string>("FileFieldName");
                }

                set
                {
                    this.SetValue(value, "FileFieldName");
                }
            }

            /// <summary>
            /// Gets or sets the field name of the multi file attachment (folder) field or null to not use subfile attachment.
            /// </summary>
            [JsonProperty]
            public string AttachmentDirFieldName
            {
                get
                {
                    return this.GetValue<string>("AttachmentDirFieldName");
                }

                set
                {
                    this.SetValue(value, "AttachmentDirFieldName");
                }
            }

            /// <summary>
            /// Gets or sets a value indicating whether the edit dialog is shown after creating the entry.
            /// </summary>
            [JsonProperty]
            public bool ShowEditDialog
            {
                get
                {
                    return this.GetValue<bool>("ShowEditDialog");
                }

                set
                {
                    this.SetValue(value, "ShowEditDialog");
                }
            }

            /// <summary>
            /// Gets or sets a preferred view create action name to use in creating a new entry.
            /// </summary>
            /// <remarks>The view must support a create action. The view ActionType remains Create no matter what. If the view support standard create action, one can be named here too.</remarks>
            [JsonProperty]
            public string ActionName
            {
                get
                {
                    return this.GetValue<string>("ActionName");
                }

                set
                {
                    this.SetValue(value, "ActionName");
                }
            }
        }
        #endregion
    }
}
