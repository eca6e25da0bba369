/*
 * View model for a dialog that edits a scan profile and its configurations. Save and Cancel record
 * the outcome in Result and close the window. Saving needs a display name, unsaved changes, and
 * either adding to an existing entry or exactly one active configuration that creates an entry.
 * The template commands act on the selected configuration's template file, whose display name is
 * looked up through the DMS connection and cached by link.
 */
using MelnoTec.Common.WPF;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using System.Collections.Generic;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    class EditScanProfileModel : ViewModelBase
    {
        /// <summary>
        /// Maps a template link to its display path, so that switching configurations does not
        /// query the DMS again for a known link; entries are never removed.
        /// </summary>
        private Dictionary<string, string> filenameCache = new Dictionary<string, string>();

        public EditScanProfileModel(ConnectionAddon addon, MgmtTable table, MgmtEditScanProfileModel profile, bool isCreate)
        {
            this.Addon = addon;
            this.IsCreate = isCreate;
            this.Profile = profile;
            // Starts on the first configuration, or on null when there are none.
            this.SelectedConfig = Profile.Configs.FirstOrDefault();
            this.SaveCommand = new DelegateCommand(DoSave, CanSave);
            this.CancelCommand = new DelegateCommand(DoCancel);
            this.CreateTemplateFile = new DelegateCommand(CreateTemplate, CanCreateTemplate);
            this.SelectTemplateFile = new DelegateCommand(SelectFile, CanSelectTemplate);
            this.EditTemplateFile = new DelegateCommand(EditTemplate, CanEditTemplate);
            this.ClearTemplateEdit = new DelegateCommand(ClearTemplate, CanClearTemplate);
        }

        public bool IsCreate { get; private set; }

        public MgmtEditScanConfigModel SelectedConfig
        {
            get { return GetValue<MgmtEditScanConfigModel>(); }
            set
            {
                // The template name is refreshed only when the selection actually changes.
                if (SetValue(value))
                {
                    UpdateFile();
                }
            }
        }

        private IEnumerable<MgmtTableColumn> Columns { get; set; }

        private ConnectionAddon Addon { get; set; }        

        private ICurrentWindowService CurrentWindowService
        {
            get { return this.GetService<ICurrentWindowService>(); }
        }

        public DelegateCommand SaveCommand { get; private set; }

        public DelegateCommand CancelCommand { get; private set; }

        public DelegateCommand CreateTemplateFile { get; private set; }

        public DelegateCommand SelectTemplateFile { get; private set; }

        public DelegateCommand EditTemplateFile { get; private set; }

        public DelegateCommand ClearTemplateEdit { get; private set; }

        public MgmtEditScanProfileModel Profile { get; private set; }

        public string TemplateName
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public bool? Result { get; private set; }

        public bool CanSave()
        {
            // E.g. with AddToExistingEntry false, saving is blocked both when two active configs
            // create entries and when none does.
            return !string.IsNullOrEmpty(Profile.DisplayName) && Profile.HasChanged && (Profile.AddToExistingEntry || Profile.Configs.Where(a => a.IsActive && a.CreateEntry).Count() == 1);
        }

        public void DoSave()
        {
            Result = true;
            CurrentWindowService.Close();
        }

        public void DoCancel()
        {
            Result = false;
            CurrentWindowService.Close();
        }

        private bool CanCreateTemplate()
        {
            return SelectedConfig != null;
        }

        private bool CanSelectTemplate()
        {
            return SelectedConfig != null;
        }

        private bool CanEditTemplate()
        {
            // Editing also requires the stored link to be a valid DMS link for this connection.
            return !string.IsNullOrEmpty(SelectedConfig?.TemplateFile) && DMSHelper.IsValidDMSLink(Addon.Connection, SelectedConfig.TemplateFile);
        }

        private void CreateTemplate()
        {
        }

        private void EditTemplate()
        {
        }

        protected void SelectFile()
        {
            // The file browser opens at the current template's location, converted to a link for
            // this connection.
            var initalPath = DMSHelper.ToValidLink(Addon.Connection, SelectedConfig.TemplateFile);
            var xfer = Helper.MelveVo.OpenFile(new OpenFileRequest()
            {
                MultiSelection = false,
                RootConnection = Addon.Connection.URI.ToString(),
                InitialDirectory = initalPath,
                AllowedExtensions = new[] { "TEMPLATE_EXTENSION" },
                SelectFolder = false,
                ParentWindow = Profile.Parent.Parent.Parent.HelperService
            });

            // When a selection list comes back, the first file's link is stored as an id and the
            // name is refreshed; otherwise the config is left unchanged.
            if (xfer.SelectedFiles != null)
            {
                var file = xfer.SelectedFiles.FirstOrDefault();
                SelectedConfig.TemplateFile = DMSHelper.LinkToId(Addon.Connection, file.FileLink, Addon.ERPConnection);
                UpdateFile();
            }
        }

        private void ClearTemplate()
        {
            SelectedConfig.TemplateFile = null;
            // The cache entry stays, so selecting the same file again reuses its name.
            TemplateName = null;
        }

        private bool CanClearTemplate()
        {
            // Like the other checks this tolerates a null SelectedConfig.
            return !string.IsNullOrEmpty(SelectedConfig?.TemplateFile);
        }

        private void UpdateFile()
        {
            // With no selected config or no template file, the name is cleared.
            if (string.IsNullOrEmpty(SelectedConfig?.TemplateFile))
            {
                TemplateName = null;
            }
            else
            {
                if (filenameCache.ContainsKey(SelectedConfig.TemplateFile))
                {
                    TemplateName = filenameCache[SelectedConfig.TemplateFile];
                }
                else
                {
                    var info = DMSHelper.GetFileFromDMSLink(Addon.Connection, SelectedConfig.TemplateFile);

                    // A found file becomes path + "/" + name, e.g. path Templates and name Scan
                    // give Templates/Scan. An unresolved link shows "-", which is cached as well,
                    // so it is not looked up again.
                    var filename = info != null ? info.Path + "/" + info.Name : "-";
                    
                    TemplateName = filename;
                    filenameCache[SelectedConfig.TemplateFile] = filename;
                }
            }
        }
    }
}
