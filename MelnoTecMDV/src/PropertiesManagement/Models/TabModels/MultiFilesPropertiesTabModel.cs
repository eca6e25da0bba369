/*
 * Builds the properties tab shown for one or more selected file system items, turning their file
 * info into display properties and writing the edited name and group links back. The constructor
 * stores the files and calls ReloadData, which runs UpdateData to fill every property and capture
 * the starting name that HasChanges compares against. CheckData validates the name, then
 * CommitData writes it to the single file and copies group data to all files before the base
 * commit. With more than one file, properties show a shared value or a fallback, and the name is a
 * read-only count label.
 */
using TorroNix.PropertiesManagement.Models.ObjectModels;
using System;
using System.Linq;
using MelnoTec.Common;
using DMS_Connection = MelnoTec.DMS.Connection.Types;

namespace TorroNix.PropertiesManagement.Models.TabModels
{
    internal class MultiFilesPropertiesTabModel : MultiPropertiesTabModel, IFileGroupEditParentModel
    {
        /// <summary>
        /// Selected items; never null after construction, and order matters because index 0
        /// supplies the connection, parent folder and group data used as reference.
        /// </summary>
        private IFileSystemPropertyObjectModel[] m_Files;
        /// <summary>
        /// Value of FileName right after UpdateData, so HasChanges can detect a rename made since
        /// the last reload.
        /// </summary>
        private string m_InitialFileName;

        internal MultiFilesPropertiesTabModel(MelnoTec.DMS.ClientPlugin.API.IParentWindow parentWindow, IFileSystemPropertyObjectModel[] fileObjs) :
            base(parentWindow)
        {
            // A null argument becomes an empty array so the LINQ calls in UpdateData and
            // CommitData have a sequence to work on.
            m_Files = fileObjs ?? Array.Empty<IFileSystemPropertyObjectModel>();
            ReloadData();
        }

        override internal bool CheckData()
        {
            // Only a single file has an editable name; with several files FileName holds a
            // generated count label that is never written back, so it is not validated.
            return !HasOneElement || UtilityFunctions.ValidFileSystemName(this.FileName);
        }

        internal override bool CommitData()
        {
            // Renaming applies only to the single-file case, matching the check in CheckData.
            if (HasOneElement)
            {
                m_Files[0].FileName = this.FileName;
            }
            // Group links are written only when link editing was enabled by UpdateData and the
            // edit model is not read-only, which UpdateData sets when any file cannot be saved, is
            // archived or has a checkout.
            if (EditFileLinks && FileGroupEditModel != null && !FileGroupEditModel.ReadOnly)
            {
                // With several files the shared group data is copied only if the edit model
                // reports ChangeEnabled, so mixed groups are left alone unless the user opts in.
                if (m_Files.Length == 1 || FileGroupEditModel.ChangeEnabled)
                {
                    foreach (var fileModel in m_Files)
                    {
                        fileModel.FileInfo.GroupData = this.FileGroupEditModel.Data;
                    }
                }                
            }
            // The base commit runs after the file objects are updated, so it sees the new name and
            // group data.
            return base.CommitData();
        }

        internal override void ReloadData()
        {
            UpdateData();
            // UpdateData assigns Name directly, so listeners are told about it here.
            RaisePropertiesChanged(nameof(Name));
        }

        internal override bool HasChanges
        {
            get
            {
                // A rename or a change inside the group edit model counts; with no group edit
                // model only the name is compared.
                return m_InitialFileName != FileName || (this.FileGroupEditModel?.HasChanges ?? false);
            }
        }

        public string FileName
        {
            get { return GetValue<string>(); }
            // When SetValue returns true the Name notification is raised too, so views bound to
            // Name refresh together with the name.
            set { if (SetValue(value)) { RaisePropertiesChanged(nameof(Name)); } }
        }

        public string State
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string Size
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public bool HasExpirationDate
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public string ExpirationDate
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string ExpirationDuration
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public bool HasArchivationDate
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public string Archived
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string ArchivedBy
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string ArchivedOnBehalfOf
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }
                
        public bool HasAdditionalInformations
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public string AdditionalInformations
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public bool EditFileLinks
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        public FileGroupEditModel FileGroupEditModel
        {
            get { return GetValue<FileGroupEditModel>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Navigation target taken from the first file's parent folder; it is only looked up while
        /// null, so it survives later reloads.
        /// </summary>
        public GotoPath LastRootPath { get; set; }

        /// <summary>
        /// Fills every display property from m_Files; each section shows a common value when the
        /// files agree and a fallback or a hidden field otherwise, and ends by setting up link
        /// editing.
        /// </summary>
        private void UpdateData()
        {
            this.Name = CreateTabName();
            // Drives the single-file paths here, in CheckData and in CommitData.
            this.HasOneElement = m_Files.Count() == 1;
            if (this.HasOneElement)
            {
                var file = m_Files.First();
                this.ItemImage = file.FileIcon;
                this.FileName = file.FileName;
                this.GUID = file.Id;
                this.IsReadOnly = !file.CanSaveChanges;
            }
            else
            {
                // For three files this gives "3 " followed by the tab name; IsReadOnly is forced
                // because no single name can be saved.
                this.FileName = string.Format("{0} {1}", this.m_Files.Length, this.CreateTabName());
                this.IsReadOnly = true;
            }
            m_InitialFileName = this.FileName;
            // The per-file value is a checked-out message when a lock exists without the
            // LCK_CheckedOutFile flag, otherwise the file state followed by its version string;
            // the first argument is the fallback.
            this.State = m_Files.AllOrDefault(tr._("Verfügbar"), a =>
            {
                if (a.FileInfo.Lock != null && !a.FileInfo.Lock.Flags.HasFlag(DMS_Connection.LockFlags.LCK_CheckedOutFile))
                {
                    return tr._("Ausgecheckt von {0}", a.FileInfo.Lock.LockedBy);
                }
                return string.Format("{0} {1}", Helper.GetFileStateString(a.FileInfo), Helper.GetVersionString(a.FileInfo, a.Connection));
            });
            this.ItemType = m_Files.AllOrDefault(tr._("Alle"), a => a.FileType);
            this.Path = m_Files.AllOrDefault(tr._("Alle"), a => a.FileInfo.Path);
            // An empty or null path is shown as the root "/".
            if (String.IsNullOrEmpty(Path))
                Path = "/";
            // Sizes are summed in bytes; the text holds the formatted size with the exact byte
            // count in brackets, such as "(Bytes: 2048)" for a 2048-byte total.
            long size = m_Files.Sum(a => a.FileInfo.Size);
            this.Size = string.Format("{0} (Bytes: {1})", UtilityFunctions.FormatSize((UInt64)size), size);
            this.ImportedOnBehalfOf = string.Empty;
            // The import section is shown only if every file has an import date.
            if (m_Files.All(a => a.FileInfo.Imported != null))
            {
                this.HasImportDate = true;
                this.Imported = CommonDate(m_Files, a => a.FileInfo.Imported.Value);
                if (m_Files.AllEqual(a => a.FileInfo.ImportedBy))
                {
                    this.ImportedBy = m_Files.First().FileInfo.ImportedBy;
                    // The on-behalf-of line is added only if at least one file has a non-blank
                    // value; otherwise it stays the empty string set above.
                    if (m_Files.Any(a => !string.IsNullOrWhiteSpace(a.FileInfo.ImportedOnBehalfOf)))
                    {
                        this.ImportedOnBehalfOf = tr._("Im Namen von: {0}", m_Files.AllOrDefault(tr._("Alle"), a => a.FileInfo.ImportedOnBehalfOf) ?? string.Empty);
                    }
                }
                else
                {
                    this.ImportedBy = tr._("Alle");
                }
            }
            else
            {
                this.HasImportDate = false;
            }
            this.Created = CommonDate(m_Files, a => a.FileInfo.Created);
            this.CreatedOnBehalfOf = string.Empty;
            // Any file without a creator makes the creator show the same fallback as a mixed set.
            if (m_Files.All(a => a.FileInfo != null && a.FileInfo.CreatedBy != null))
            {
                if (m_Files.AllEqual(a => a.FileInfo.CreatedBy))
                {
                    this.CreatedBy = m_Files.First().FileInfo.CreatedBy;
                    // An empty creator name is displayed as SYSTEM.
                    if (String.IsNullOrEmpty(this.CreatedBy))
                    {
                        this.CreatedBy = tr._("SYSTEM");
                    }
                    if (m_Files.Any(a => !string.IsNullOrWhiteSpace(a.FileInfo.CreatedOnBehalfOf)))
                    {
                        this.CreatedOnBehalfOf = tr._("Im Namen von: {0}", m_Files.AllOrDefault(tr._("Alle"), a => a.FileInfo.CreatedOnBehalfOf ?? string.Empty));
                    }
                }
                else
                {
                    this.CreatedBy = tr._("Alle");
                }
            }
            else
            {
                this.CreatedBy = tr._("Alle");
            }
            this.ModifiedOnBehalfOf = string.Empty;
            // Unlike import and archive, one modified file is enough; files never modified use
            // their creation date and creator in the comparisons below.
            if (m_Files.Any(a => a.FileInfo.Modified != null))
            {
                this.HasModificationDate = true;
                this.Modified = CommonDate(m_Files, a => a.FileInfo.Modified ?? a.FileInfo.Created);
                if (m_Files.AllEqual(a => a.FileInfo.Modified != null ? a.FileInfo.ModifiedBy : a.FileInfo.CreatedBy))
                {
                    // Any at the start of this block guarantees a file with a modification date
                    // exists, so First with this predicate finds one.
                    this.ModifiedBy = m_Files.First(a => a.FileInfo.Modified != null).FileInfo.ModifiedBy;
                    if (String.IsNullOrEmpty(this.ModifiedBy))
                    {
                        this.ModifiedBy = tr._("SYSTEM");
                    }
                    if (m_Files.Any(a => !string.IsNullOrWhiteSpace(a.FileInfo.Modified != null ? a.FileInfo.ModifiedOnBehalfOf : a.FileInfo.CreatedOnBehalfOf)))
                    {
                        this.ModifiedOnBehalfOf = tr._("Im Namen von: {0}", m_Files.AllOrDefault(tr._("Alle"), a => (a.FileInfo.Modified != null ? a.FileInfo.ModifiedOnBehalfOf : a.FileInfo.CreatedOnBehalfOf) ?? string.Empty));
                    }
                }
                else
                {
                    this.ModifiedBy = tr._("Alle");
                }
            }
            else
            {
                this.HasModificationDate = false;
            }
            // Expiry text needs a date on every file.
            if (m_Files.All(a => a.FileInfo.ExpirationDate != null))
            {
                this.HasExpirationDate = true;
                this.ExpirationDate = m_Files.AllOrDefault(tr._("Alle"), a => a.FileInfo.ExpirationDate.Value.ToLongDateString());
                double time1 = m_Files.Min(a => (a.FileInfo.ExpirationDate.Value - a.FileInfo.Archived.Value).TotalDays);
                double time2 = m_Files.Min(a => (a.FileInfo.ExpirationDate.Value - a.FileInfo.Archived.Value).TotalDays);
                // Days from archiving to expiry, formatted by the two-value calcTime.
                string timeAfter = calcTime(time1, time2);
                time1 = m_Files.Min(a => (a.FileInfo.ExpirationDate.Value - DateTime.Now).TotalDays);
                time2 = m_Files.Min(a => (a.FileInfo.ExpirationDate.Value - DateTime.Now).TotalDays);
                string timeUntil;
                // A non-positive remaining time means the expiry date is already past.
                if (time1 <= 0)
                {
                    if (time2 > 0)
                    {
                        timeUntil = tr._("Abgelaufen vor: {0}", calcTime(time2));
                    }
                    else
                    {
                        timeUntil = tr._("Abgelaufen");
                    }
                }
                else
                {
                    // Remaining time is positive, so the text says when the files expire.
                    timeUntil = tr._("Läuft aus in: {0}", calcTime(time1, time2));
                }
                this.ExpirationDuration = tr._("Tage ab Archivierung: {0}. Tage bis Ablauf: {1}", timeAfter, timeUntil);
            }
            else
            {
                this.HasExpirationDate = false;
            }
            this.ArchivedOnBehalfOf = string.Empty;
            // Archive details appear only if every file is archived; ArchivedBy gets the
            // AllOrDefault value first and is then overwritten by whichever branch below applies.
            if (m_Files.All(a => a.FileInfo.Archived != null))
            {
                this.HasArchivationDate = true;
                this.Archived = CommonDate(m_Files, a => a.FileInfo.Archived.Value);
                this.ArchivedBy = m_Files.AllOrDefault(tr._("Alle"), a => a.FileInfo.ArchivedBy);
                if (m_Files.AllEqual(a => a.FileInfo.ArchivedBy))
                {
                    this.ArchivedBy = m_Files.First().FileInfo.ArchivedBy;
                    if (m_Files.Any(a => !string.IsNullOrWhiteSpace(a.FileInfo.ArchivedOnBehalfOf)))
                    {
                        this.ArchivedOnBehalfOf = tr._("Im Namen von: {0}", m_Files.AllOrDefault(tr._("Alle"), a => a.FileInfo.ArchivedOnBehalfOf ?? string.Empty));
                    }
                }
                else
                {
                    this.ArchivedBy = tr._("Alle");
                }
            }
            else
            {
                this.HasArchivationDate = false;
            }
            // Additional information is shown only for a single file with a non-empty value.
            if (this.HasOneElement && !string.IsNullOrEmpty(m_Files.First().FileInfo.AdditionalInformation))
            {
                this.HasAdditionalInformations = true;
                this.AdditionalInformations = m_Files.First().FileInfo.AdditionalInformation;
            }
            else
            {
                this.HasAdditionalInformations = false;
            }

            // Link editing needs at least one file and the FILE_EditLinks permission on the first
            // file's connection configuration.
            if (m_Files.Length > 0 && Helper.HasPermission(m_Files[0].Connection.Configuration, "FILE_EditLinks"))
            {
                // When every file is archived, link editing is switched off and the method
                // returns, skipping the root path and group data setup below.
                if (m_Files.All(a => a.FileInfo.Archived != null))
                {
                    this.EditFileLinks = false;
                    this.FileGroupEditModel = null;
                    return;
                }

                this.EditFileLinks = true;
                // HasMultiValues tells the edit model that several files share it; ReadOnly is set
                // if any file cannot save info, is archived or has a checkout found by
                // CheckoutManager.
                this.FileGroupEditModel = new FileGroupEditModel(this) 
                { 
                    ConfigMode = true, 
                    HasMultiValues = m_Files.Length > 1, 
                    ReadOnly = !m_Files.All(a => a.CanSaveInfo && a.FileInfo.Archived == null && CheckoutManager.FindCheckout(a.Connection, a.Id) == null),
                    RootItemIds = m_Files.Select(a => a.FileInfo.Id).ToArray(),
                    Connection = m_Files[0].Connection
                };

                if (LastRootPath == null)
                {
                    // The as cast yields null when the parent folder item is not an IActionItem,
                    // leaving LastRootPath unset.
                    var item = m_Files[0].Connection.GetItem(m_Files[0].ParentFolder.Id) as SystemItems.IActionItem;
                    if (item != null)
                    {
                        LastRootPath = item.GotoPath;
                    }
                }

                if (m_Files.Length > 1)
                {
                    // Group data is compared by GetKey; if all keys match the first file, the edit
                    // model starts from that file's data, otherwise it is flagged as mixed and
                    // starts empty.
                    string firstGroupDataKey = m_Files[0].FileInfo.GroupData.GetKey();
                    this.FileGroupEditModel.EqualMultiValues = m_Files.Skip(1).All(a => firstGroupDataKey == a.FileInfo.GroupData.GetKey());
                    if (this.FileGroupEditModel.EqualMultiValues)
                    {
                        this.FileGroupEditModel.InitGroupData(m_Files[0], false);
                    }
                    else
                    {
                        this.FileGroupEditModel.MultiValues = true;
                        this.FileGroupEditModel.InitGroupData(null, false);
                    }
                }
                else
                {
                    // A single file always counts as having equal values.
                    this.FileGroupEditModel.InitGroupData(m_Files[0], false);
                    this.FileGroupEditModel.EqualMultiValues = true;
                }
            }
            else
            {
                this.EditFileLinks = false;
                this.FileGroupEditModel = null;
            }
        }

        /// <summary>
        /// Chooses the label wording from the item types: all files, all links, or a mix; an empty
        /// set satisfies All and takes the first branch.
        /// </summary>
        private string CreateTabName()
        {
            if (m_Files.All(a => a is FilePropertiesObjectModel))
            {
                return tr.P_("{0} Dokumente", "Eine Datei", m_Files.Length);
            }
            else if (m_Files.All(a => a is FileLinkPropertiesObjectModel))
            {
                return tr.P_("{0} Verknüpfungen", "Eine Verknüpfung", m_Files.Length);
            }
            else
            {
                return tr.P_("{0} Dokumente", "Ein Dokument", m_Files.Length);
            }
        }

        /// <summary>
        /// Formats a day count in the largest unit whose value, rounded to one decimal, exceeds
        /// one, using average Gregorian year and month lengths. For 400 days years is
        /// Math.Round(1.0952, 1) = 1.1, giving the years text with 1.1; for 0.5 days years and
        /// months round to 0.0 and hours is 12, giving the hours text; for 0.01 days hours rounds
        /// to 0.2 and the minutes text gets 14.4.
        /// </summary>
        private string calcTime(double numDays)
        {
            double years = Math.Round(numDays / 365.2425, 1);
            double months = Math.Round(numDays / 30.436875, 1);
            double days = Math.Round(numDays, 1);
            double hours = Math.Round(numDays * 24, 1);
            double minutes = Math.Round(numDays * 1440, 1);

            if (years > 1)
            {
                return tr._("{0} Jahre", years);
            }
            else if (years == 1)
            {
                return tr._("Ein Jahr");
            }
            else if (months > 1)
            {
                return tr._("{0} Monate", months);
            }
            else if (months == 1)
            {
                return tr._("Ein Monat");
            }
            else if (days >= 1)
            {
                return tr._("{0} Tage", days);
            }
            else if (days == 1)
            {
                return tr._("Ein Tag");
            }
            else if (hours >= 1)
            {
                return tr._("{0} Stunden", hours);
            }
            else if (hours == 1)
            {
                return tr._("Eine Stunde");
            }
            else if (minutes == 1)
            {
                return tr._("Eine Minute");
            }
            else
            {
                return tr._("{0} Minuten", minutes);
            }
        }

        /// <summary>
        /// Uses the same unit ladder as the single-value overload, choosing the unit from the
        /// years2 to minutes2 values; a single phrase is returned only when the value from the
        /// first set equals it in that unit.
        /// </summary>
        private string calcTime(double numDays1, double numDays2)
        {
            double years1 = Math.Round(numDays1 / 365.2425, 1);
            double months1 = Math.Round(numDays1 / 30.436875, 1);
            double days1 = Math.Round(numDays1, 1);
            double hours1 = Math.Round(numDays1 * 24, 1);
            double minutes1 = Math.Round(numDays1 * 1440, 1);

            double years2 = Math.Round(numDays1 / 365.2425, 1);
            double months2 = Math.Round(numDays1 / 30.436875, 1);
            double days2 = Math.Round(numDays1, 1);
            double hours2 = Math.Round(numDays1 * 24, 1);
            double minutes2 = Math.Round(numDays1 * 1440, 1);


            if (years2 > 1)
            {
                if (years1 == years2)
                    return tr._("{0} Jahre", years2);
            }
            else if (years2 == 1)
            {
                if (years1 == years2)
                    return tr._("Ein Jahr");
            }
            else if (months2 > 1)
            {
                if (months1 == months2)
                    return tr._("{0} Monate", months2);
            }
            else if (months2 == 1)
            {
                if (months1 == months2)
                    return tr._("Ein Monat");
            }
            else if (days2 >= 1)
            {
                if (days1 == days2)
                    return tr._("{0} Tage", days2);
            }
            else if (days2 == 1)
            {
                if (days1 == days2)
                    return tr._("Ein Tag");
            }
            else if (hours2 >= 1)
            {
                if (hours1 == hours2)
                    return tr._("{0} Stunden", hours2);
            }
            else if (hours2 == 1)
            {
                if (hours1 == hours2)
                    return tr._("Eine Stunde");
            }
            else if (minutes2 == 1)
            {
                if (minutes1 == minutes2)
                    return tr._("Eine Minute");
            }
            else
            {
                if (minutes1 == minutes2)
                    return tr._("{0} Minuten", minutes2);
            }

            // Reached when the compared unit values differ; both minute values are formatted by
            // the single-value calcTime and combined into one text.
            return tr._("Vor {0}, nach {1}", calcTime(minutes1), calcTime(minutes2));
        }
    }
}
