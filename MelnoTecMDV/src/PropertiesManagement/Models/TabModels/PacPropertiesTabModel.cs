/*
 * Backs the general tab of the PAC properties dialog. For a new pac, ReloadData proposes a free
 * file and project name in the personal folder and asks for the password twice. For an existing
 * pac, it shows project name, file, id, entry counts and creation and modification data from
 * m_pac. The ProjectName, FileName and password setters call CheckData, so ErrorText follows the
 * input. CommitData copies password, project name and file name into m_pac and, for a new pac,
 * asks before overwriting an existing file; SelectRepository picks the file in a save dialog.
 */
using TorroNix.PropertiesManagement.Models.ObjectModels;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.PAC;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace TorroNix.PropertiesManagement.Models.TabModels
{
    internal class PacPropertiesTabModel : PropertiesTabModelBase
    {
        private IParentWindow m_ParentWindow;
        private PacPropertiesObjectModel m_pac;
        private string m_InitialProjectName;
        private string m_InitialFileName;
        /// <summary>
        /// Holds the project name before the latest change. The ProjectName setter uses it to see
        /// whether the file name still follows the project name.
        /// </summary>
        private string m_oldProjectName;
        /// <summary>
        /// Built on the first saveFileName call and, being static, shared by all instances.
        /// </summary>
        private static char[] m_invalidFileSystemChars = null;

        public PacPropertiesTabModel(IParentWindow parentWindow, PacPropertiesObjectModel pacPOM)
        {
            m_ParentWindow = parentWindow;
            m_pac = pacPOM;

            Name = tr._("Allgemein");
            ImageName = "YmX.ico";
            // Both passwords start empty, so they match and PasswordsDiffer is false before the
            // user types.
            Password1 = string.Empty;
            Password2 = string.Empty;
            ReloadData();
        }

        #region public properties

        internal override bool HasChanges
        {
            get
            {
                // A new pac always counts as changed, even when the proposed name and file are
                // kept.
                return m_InitialFileName != FileName || m_InitialProjectName != ProjectName || m_pac.IsNew;
            }
        }

        /// <summary>
        /// Checks in order and stops at the first failure: a non-empty project name, equal
        /// passwords for a new pac, then a usable file path. ErrorText receives the message, or is
        /// emptied when all checks pass.
        /// </summary>
        internal override bool CheckData()
        {
            // 1. Projektname darf nicht leer sein
            if (string.IsNullOrEmpty(ProjectName))
            {
                ErrorText = tr._("Der Name des Repository darf nicht leer sein.");
                return false;
            }

            // Wenn neu, dann müssen die Passwörter identisch sein
            if (m_pac.IsNew && PasswordsDiffer)
            {
                ErrorText = tr._("Die Passwörter sind nicht identisch.");
                return false;
            }

            // 3. Eine Datei muss angegeben sein, und existieren
            try
            {
                // The path passes only if its directory exists, the path is not itself a
                // directory, and UtilityFunctions.ValidFileSystemName accepts its file name. For
                // example, a FileName naming an existing folder fails.
                if (string.IsNullOrEmpty(FileName) ||
                    !System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(FileName)) ||
                    System.IO.Directory.Exists(FileName) ||
                    !UtilityFunctions.ValidFileSystemName(System.IO.Path.GetFileName(FileName)))
                {
                    ErrorText = tr._("Bitte wählen Sie auf dem ersten Reiter die Datei des Repository aus.");
                    return false;
                }
            }
            catch
            {
                // Any exception from the path checks leads to the same message as a failed check.
                ErrorText = tr._("Bitte wählen Sie auf dem ersten Reiter die Datei des Repository aus.");
                return false;
            }

            // Alles OK?
            ErrorText = string.Empty;
            return true;
        }

        internal override bool CommitData()
        {
            // A read-only file writes nothing and counts as a successful commit.
            if (IsReadOnly)
                return true;

            if (m_pac.CanSave)
            {
                m_pac.Password = Password1; // Beim neuen Repository muss das erste Feld aktiv sein.
                m_pac.Configuration.Project = ProjectName;
                m_pac.FileName = FileName;
                // Save-Felder nur bei einer neuen Datei prüfen
                if (File.Exists(FileName) && m_pac.IsNew)
                {
                    // Datei bereits existent...Rückfrage, ob überschrieben werden soll
                    if (m_ParentWindow.ShowMessage(tr._("Die Datei \"{0}\" existiert bereits.\nSie vorhandenen Daten darin werden beim Sichern ersetzt!\nWollen Sie diese Datei trotzdem schreiben?", FileName), String.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.None) != MessageBoxResult.Yes)
                    {
                        // Declining skips base.CommitData, although password, project name and
                        // file name were already assigned to m_pac above.
                        return false;
                    }
                }
            }
            return base.CommitData();
        }

        internal override void ReloadData()
        {
            // Reset first, so that after a reload a file without a modification date does not keep
            // showing the old one.
            HasModificationDate = false;

            if (m_pac.IsNew)
            {
                // neue Datei: Ist noch nicht gespeichert worden, kann also noch keinen Datei-Pfad haben! 
                // Vorbelegen vom persönlichen Ordner.
                var basePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                // Falls back to the temp folder when no personal folder is known.
                if (string.IsNullOrEmpty(basePath))
                    basePath = System.IO.Path.GetTempPath();
                // Picks the lowest number without an existing file. If Projekt_1.pac exists and
                // Projekt_2.pac does not, FileName becomes Projekt_2.pac in that folder and
                // ProjectName becomes "Projekt 2".
                var projectNumber = 1;
                while (File.Exists(Helper.PathFileCombine(basePath, tr._("Projekt_{0}.pac", projectNumber))))
                    projectNumber++;
                FileName = Helper.PathFileCombine(basePath, tr._("Projekt_{0}.pac", projectNumber));
                ProjectName = tr._("Projekt {0}", projectNumber);

                // The snapshots stay null for a new pac, since HasChanges is true for it anyway.
                m_InitialFileName = null;
                m_InitialProjectName = null;
            }
            else
            {
                // IsReadOnly is only assigned for existing files and is left as it was for a new
                // pac.
                IsReadOnly = m_pac.PACFile.ReadOnly;

                ProjectName = m_pac.PACFile.Project;
                m_InitialProjectName = ProjectName;
                FileName = m_pac.PACFile.Filename;
                m_InitialFileName = FileName;
                Path = string.IsNullOrEmpty(m_pac.PACFile.Filename) ? tr._("<kein Repository>") : m_pac.PACFile.Filename;
                GUID = m_pac.PACFile.Id;

                uint dirs = m_pac.PACFile.NumEntries(null, PacFSEntryType.Space);
                uint files = m_pac.PACFile.NumEntries(null, PacFSEntryType.File);
                // A repository with neither Space entries nor File entries is reported as empty;
                // otherwise Space entries are shown as folders.
                if (files == 0 && dirs == 0)
                    Content = tr._("Das Repository ist leer");
                else
                    Content = tr._("Repository enthält {0} Ordner und {1} Dateien", dirs, files);

                // Dates are shown as long date plus long time in the current culture.
                Created = m_pac.FolderInfo.Created.ToLongDateString() + " " + m_pac.FolderInfo.Created.ToLongTimeString();
                CreatedBy = m_pac.FolderInfo.CreatedBy;
                // The modification fields are filled and shown only when FolderInfo has a Modified
                // value.
                if (m_pac.FolderInfo.Modified != null)
                {
                    HasModificationDate = true;
                    Modified = m_pac.FolderInfo.Modified.Value.ToLongDateString() + " " + m_pac.FolderInfo.Modified.Value.ToLongTimeString();
                    ModifiedBy = m_pac.FolderInfo.ModifiedBy;
                }
            }

            // Validating at once sets ErrorText for the loaded values.
            CheckData();
        }
        #endregion

        #region public properties

        public string ErrorText { get => GetValue<string>(); set => SetValue(value); }

        /// <summary>
        /// When the file name still matches the old project name, renaming the project renames the
        /// file too. The ".PAC" test compares against ".PAC" with the dot, as GetExtension
        /// returns it. Errors here are ignored.
        /// </summary>
        public string ProjectName
        {
            get => GetValue<string>();
            set
            {
                // The value is stored first so that the rename and CheckData see it. With old name
                // "Alpha" and file C:\p\Alpha.pac, setting "Beta" makes the file C:\p\Beta.pac,
                // while a file named otherwise is left alone.
                SetValue(value);
                try
                {
                    if (saveFileName(m_oldProjectName) == System.IO.Path.GetFileNameWithoutExtension(FileName) &&
                        System.IO.Path.GetExtension(FileName).Equals(".PAC", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // The new name goes through saveFileName, so invalid characters become
                        // underscores in the file name. Assigning FileName here runs CheckData as
                        // well.
                        var newFileName = Helper.PathFileCombine(System.IO.Path.GetDirectoryName(FileName), saveFileName(value) + System.IO.Path.GetExtension(FileName));
                        FileName = newFileName;
                    }
                }
                catch { }

                // Remembering the new name lets the next change compare the file name against it.
                m_oldProjectName = value;

                CheckData();
            }
        }

        public string FileName { get => GetValue<string>(); set { SetValue(value); CheckData(); } }

        public string Password1
        {
            get => GetValue<string>();
            set
            {
                // Validation and notification run only when the value actually changed.
                if (SetValue(value))
                {
                    CheckData();
                    RaisePropertiesChanged(nameof(PasswordsDiffer));
                }
            }
        }

        public string Password2
        {
            get => GetValue<string>();
            set
            {
                if (SetValue(value))
                {
                    CheckData();
                    RaisePropertiesChanged(nameof(PasswordsDiffer));
                }
            }
        }

        public bool ShowPassword1 => IsNew && !PasswordShowPlain;

        /// <summary>
        /// In plain display the fields never count as different, so CheckData passes with Password2
        /// left empty.
        /// </summary>
        public bool PasswordsDiffer => !PasswordShowPlain && Password1 != Password2;

        public bool PasswordShowPlain
        {
            get => GetValue<bool>();
            set
            {
                if (SetValue(value))
                {
                    // Plain display changes masking and the mismatch rule together, so all
                    // dependent properties are raised.
                    RaisePropertiesChanged(nameof(HidePassword), nameof(PasswordsDiffer), nameof(PasswordChar));
                }
            }
        }

        /// <summary>The password is masked (and asked twice) unless plain display is on.</summary>
        public bool HidePassword => !PasswordShowPlain;

        public char PasswordChar => (PasswordShowPlain ? '\0' : '*');

        public string GUID { get => GetValue<string>(); set => SetValue(value); }

        public string Content { get => GetValue<string>(); set => SetValue(value); }

        public string Created { get => GetValue<string>(); set => SetValue(value); }

        public string CreatedBy { get => GetValue<string>(); set => SetValue(value); }

        public bool HasModificationDate { get => GetValue<bool>(); set => SetValue(value); }

        public string Modified { get => GetValue<string>(); set => SetValue(value); }

        public string ModifiedBy { get => GetValue<string>(); set => SetValue(value); }

        public bool IsNew => m_pac.IsNew;
        #endregion

        [Command()]
        public void SelectRepository()
        {
            var saveDialog = new Microsoft.Win32.SaveFileDialog();
            saveDialog.Filter = tr._("PAC-Dateien|*.pac");
            // CheckFileExists is off so that a new file can be named, and OverwritePrompt is off
            // because CommitData asks for new pacs itself.
            saveDialog.ValidateNames = true;
            saveDialog.CheckFileExists = false;
            saveDialog.CheckPathExists = true;
            saveDialog.AddExtension = true;
            saveDialog.DefaultExt = tr._("PAC");
            saveDialog.OverwritePrompt = false;
            try
            {
                // Uses the same path tests as CheckData to decide the prefill. A valid path is
                // proposed in full; otherwise a valid file name alone is proposed. Failing that, a
                // folder given as FileName becomes the start folder, with a proposed name built
                // from ProjectName.
                if (string.IsNullOrEmpty(FileName) ||
                    !System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(FileName))
                    || System.IO.Directory.Exists(FileName)
                    || !UtilityFunctions.ValidFileSystemName(System.IO.Path.GetFileName(FileName)))
                {
                    if (UtilityFunctions.ValidFileSystemName(System.IO.Path.GetFileName(FileName)))
                        saveDialog.FileName = System.IO.Path.GetFileName(FileName);
                    else
                    {
                        if (System.IO.Directory.Exists(FileName))
                            saveDialog.InitialDirectory = FileName;
                        if (!string.IsNullOrEmpty(ProjectName))
                            saveDialog.FileName = saveFileName(ProjectName) + tr._("PAC");
                    }
                }
                else
                    saveDialog.FileName = FileName;
            }
            catch (Exception e)
            {
                // Prefill errors are only logged, and the dialog opens anyway.
                Logging.WriteException(e);
            }
            var dialogResult = saveDialog.ShowDialog();
            // Cancelling or closing the dialog keeps the current FileName.
            if (!dialogResult.GetValueOrDefault())
                return;

            // The FileName setter runs CheckData on the chosen path.
            FileName = saveDialog.FileName;
        }

        public bool CanSelectRepository()
        {
            return !IsReadOnly;
        }

        private string saveFileName(string text)
        {
            // Null, empty or whitespace-only text gives an empty string. Otherwise every character
            // invalid in file names or paths becomes an underscore, so "a<b" gives "a_b".
            if (string.IsNullOrEmpty(text) || text.Trim().Length == 0)
                return string.Empty;

            // prepare coverage check for whole "system invalid" chars
            if (m_invalidFileSystemChars == null)
            {
                // The dictionary merges both character sets without duplicates before its keys are
                // copied into the cached array.
                var invalidChars = new Dictionary<char, object>();
                foreach (var c in System.IO.Path.GetInvalidFileNameChars())
                    invalidChars[c] = null;
                foreach (var c in System.IO.Path.GetInvalidPathChars())
                    invalidChars[c] = null;
                m_invalidFileSystemChars = new char[invalidChars.Keys.Count];
                invalidChars.Keys.CopyTo(m_invalidFileSystemChars, 0);
            }

            var sRet = string.Empty;
            for (int i = 0; i < text.Length; i++)
            {
                // Each character is tested against the cached array, and the result is built one
                // character at a time.
                if (m_invalidFileSystemChars.Contains(text[i]))
                {
                    sRet += "_";
                    continue;
                }
                sRet += (text[i]).ToString();
            }
            return sRet;
        }
    }
}
