/*
 * Backs the scan-profile tab of a table editor, keeping an editable list of a table's scan
 * profiles plus the removed ones that must be deleted on save. UpdateData loads the list from the
 * parent's table and resets the change flag, and the add, edit and remove commands then change
 * that list and set HasChanges. Adding and editing first call CheckForNewDocFields, which may save
 * the parent so that newly created picture or document columns exist before a profile is opened.
 * Edits are written back into the selected instance through Copy, so the object stays in Profiles
 * and stays selected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.DMS.ClientPlugin.ERP.Dialogs.Mgmt;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    internal class MgmtEditTableScanProfilesModel : ViewModelBase
    {
        /// <summary>
        /// Holds profiles that already existed before this session and were removed; profiles that
        /// were added and then removed never land here.
        /// </summary>
        public List<MgmtScanProfile> ScanProfilesToDelete { get; } = new List<MgmtScanProfile>();

        public MgmtEditTableScanProfilesModel(MgmtEditTableModel parent)
        {
            Parent = parent;
            EditScanProfileCommand = new DelegateCommand(DoEditScanProfile, CanEditScanProfile);
            AddScanProfileCommand = new DelegateCommand(DoAddScanProfile);
            RemoveScanProfileCommand = new DelegateCommand(DoRemoveScanProfile, CanRemoveScanProfile);

            BarcodeTemplates = new ObservableCollection<Tuple<string, string>>();

            var templates = parent.ElementCache.GetMgmtRootProperties()?.ScanTemplates;
            if (templates != null)
            {
                foreach (var template in templates)
                {
                    BarcodeTemplates.Add(new Tuple<string, string>(template, template));
                }
                BarcodeTemplates.Add(new Tuple<string, string>("<none>".L(), null));
            }
            HasBarcodeTemplates = BarcodeTemplates.Any();
        }

        public ObservableCollection<Tuple<string, string>> BarcodeTemplates { get; }

        public bool HasBarcodeTemplates { get; }

        public void UpdateData()
        {
            // Pending deletions belong to the previous load, so they are dropped before the list
            // is rebuilt.
            ScanProfilesToDelete.Clear();
            // Profiles is built from the Clone results of the table's profiles, so the editing
            // commands work on those objects and not on the entries in Table.ScanProfiles.
            Profiles = new ObservableCollection<MgmtScanProfile>(Table.ScanProfiles.Select(p => p.Clone(Parent.ElementCache.Addon.ERPConnection)).ToArray());

            // Null when the table has no profiles, which also disables edit and remove.
            SelectedProfile = Profiles.FirstOrDefault();

            HasChanges = false;
        }

        public MgmtEditTableModel Parent { get; private set; }

        public MgmtTable Table => Parent.Table;

        public ObservableCollection<MgmtScanProfile> Profiles
        {
            get { return GetValue<ObservableCollection<MgmtScanProfile>>(); }
            private set { SetValue(value); }
        }

        public MgmtScanProfile SelectedProfile
        {
            get { return GetValue<MgmtScanProfile>(); }
            set { SetValue(value); }
        }

        private void DoEditScanProfile()
        {
            if (CheckForNewDocFields())
            {
                var dlg = new MgmtEditScanProfileDlg();
                var dc = new MgmtEditScanProfileModel(SelectedProfile, this);
                dlg.DataContext = dc;

                if (Parent.Parent.HelperService.HostDialog(dlg) == true)
                {
                    HasChanges = true;
                    // Copying field by field keeps the same instance in Profiles, so the list and
                    // the selection need no update after the dialog.
                    Copy(dc.GetProfile(), SelectedProfile);
                }
            }
        }

        private bool CheckForNewDocFields()
        {
            // Matches by column name: a Picture or Document column in the parent that has no
            // namesake in Table.TableColumns counts as unsaved. When the parent cannot save, this
            // check is skipped and the method returns true.
            if (Parent.CanPerformSave() && Parent.Columns.Any(c => { var col = c; return ((col.Type == ERPDataType.Picture || col.Type == ERPDataType.Document) && Table.TableColumns.Any(a => a.ColumnName == col.ColumnName) == false); }))
            {
                var result = Parent.HelperService.ShowMessage("Bevor Scanprofile bearbeitet werden können, müssen die erstellten Dokumentfelder gespeichert werden.\r\n\r\nErstellte Dokumentfelder jetzt speichern?".L(), "Speichern erforderlich".L(), MessageButton.YesNo, MessageIcon.Warning);
                if(result==MessageResult.Yes)
                {
                    // Only answering Yes lets the caller go on; No cancels the edit or add.
                    Parent.PerformSave();
                    return true;
                }

                return false;
            }

            return true;
        }

        private void Copy(MgmtScanProfile src, MgmtScanProfile dst)
        {
            dst.AddToExistingEntry = src.AddToExistingEntry;
            // Configs and FieldAssignment go through MapTo instead of plain assignment, so dst
            // does not take over src's arrays.
            dst.Configs = src.Configs.Select(a => a.MapTo<MgmtScanConfig, MgmtScanConfig>()).ToArray();
            dst.Description = src.Description;
            dst.DisplayName = src.DisplayName;
            dst.DoOCR = src.DoOCR;
            dst.IsBarcodeProfile = src.IsBarcodeProfile;
            dst.IsDirectProfile = src.IsDirectProfile;
            dst.IsReadOnly = src.IsReadOnly;
            dst.Name = src.Name;
            dst.State = src.State;
            dst.TableId = src.TableId;
            dst.ExtendedConfiguration = src.ExtendedConfiguration;
            dst.FieldAssignment = src.FieldAssignment.MapTo<MgmtScanProfileFieldAssignment[], MgmtScanProfileFieldAssignment[]>();
        }

        public bool HasChanges { get; private set; }
        
        private bool CanEditScanProfile()
        {
            return SelectedProfile != null;
        }

        private void DoAddScanProfile()
        {
            if (CheckForNewDocFields())
            {
                // The Added state marks a profile that has never been stored, which lets
                // DoRemoveScanProfile drop it without queuing a delete.
                var profile = new MgmtScanProfile() { TableId = Table.Id, AddToExistingEntry = false, DoOCR = true, State = MgmtChangeState.Added };

                var dlg = new MgmtEditScanProfileDlg();
                var dc = new MgmtEditScanProfileModel(profile, this);
                dlg.DataContext = dc;

                if (Parent.Parent.HelperService.HostDialog(dlg) == true)
                {
                    // The dialog's result replaces the draft object, so the profile that is shown
                    // and selected is the one the dialog returns.
                    profile = dc.GetProfile();

                    Profiles.Add(profile);
                    SelectedProfile = profile;
                    HasChanges = true;
                }
            }
        }

        public DelegateCommand AddScanProfileCommand
        {
            get { return GetValue<DelegateCommand>(); }
            private set { SetValue(value); }
        }

        public DelegateCommand EditScanProfileCommand
        {
            get { return GetValue<DelegateCommand>(); }
            private set { SetValue(value); }
        }

        private bool CanRemoveScanProfile()
        {
            var profile = SelectedProfile;
            // Read-only profiles can be edited through the dialog but not removed.
            return profile != null && profile.IsReadOnly == false;
        }

        private void DoRemoveScanProfile()
        {
            var profile = SelectedProfile;
            if (profile != null)
            {
                // The default result is No, so dismissing the prompt keeps the profile.
                if (Parent.HelperService.ShowMessage("Wollen Sie das Scanprofil '{0}' wirklich löschen?".LFormat(profile.DisplayName), "Scanprofil löschen".L(), MessageButton.YesNo, MessageIcon.Question, MessageResult.No) == MessageResult.Yes)
                {
                    try
                    {
                        Profiles.Remove(profile);
                        // Example: a profile loaded by UpdateData is set to Deleted and queued in
                        // ScanProfilesToDelete, while one created through DoAddScanProfile in this
                        // session is just dropped.
                        if (profile.State != MgmtChangeState.Added)
                        {
                            profile.State = MgmtChangeState.Deleted;
                            ScanProfilesToDelete.Add(profile);
                        }
                        HasChanges = true;
                    }
                    catch (Exception exc)
                    {
                        Logging.WriteException(exc);
                        Parent.HelperService.ShowMessage("Der Datensatz konnte nicht gelöscht werden.\r\nPrüfen Sie, ob hiervon noch Gesprächsinhalte abhängig sind.\r\n\r\n{0}".LFormat(exc.Message), Messages.Error.L(), MessageButton.OK, MessageIcon.Error);
                    }

                }
            }
        }

        public DelegateCommand RemoveScanProfileCommand
        {
            get { return GetValue<DelegateCommand>(); }
            private set { SetValue(value); }
        }
    }
}
