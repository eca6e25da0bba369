/*
 * Drives the dialog that adds an app translation or changes an existing one. The user picks a
 * culture, other than the default language and the cultures passed as used, and a compiled .mo
 * file. The file is checked by parsing it with NGettext and then uploaded through the connection,
 * which yields FileId. The create command is enabled once a culture and a FileId are both set.
 * Confirming warns when an existing translation's language is changed, then closes the dialog with
 * a positive result so the caller can read LanguageCode and FileId.
 */
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using MelnoTec.DMS.ClientPlugin.API;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models.Mgmt
{
    internal class MgmtEditTranslationModel : ViewModelBase
    {
        private bool m_isCreate;
        private string m_initCultureCode;

        public MgmtEditTranslationModel(MgmtCache cache, IEnumerable<string> usedCultures, string defaultLanguage)
        {
            m_isCreate = true;
            Title = tr._("Create new translation");
            Init(cache, usedCultures, defaultLanguage);
        }

        /// <summary>
        /// Modify mode starts with the existing FileId, so the command can be used without a new
        /// upload; FileName stays empty, and the field then shows NullText.
        /// </summary>
        public MgmtEditTranslationModel(MgmtCache cache, MgmtAppTranslationModel translation, IEnumerable<string> usedCultures, string defaultLanguage)
        {
            m_isCreate = false;
            Title = tr._("Modify translation");
            FileId = translation.FileId;
            FileName = string.Empty;
            // The starting culture is kept so DoCreate can tell whether the language was changed.
            LanguageCode = m_initCultureCode = translation.LanguageCode;

            Init(cache, usedCultures, defaultLanguage);
        }

        private void Init(MgmtCache cache, IEnumerable<string> usedCultures, string defaultLanguage)
        {
            // Neutral and specific cultures are both offered, sorted by display name, minus the
            // default language and every culture already used.
            AllCultures = new ObservableCollection<CultureInfo>(CultureInfo.GetCultures(CultureTypes.NeutralCultures | CultureTypes.SpecificCultures)
                    .Where(a => a.Name != defaultLanguage && !usedCultures.Contains(a.Name))
                    .OrderBy(c => c.DisplayName));

            // CanCreate serves as the command's can-execute check.
            this.CreateCommand = new DelegateCommand(this.DoCreate, this.CanCreate);
            this.SelectFileCommand = new DelegateCommand(this.SelectFile);

            ElementCache = cache;
        }

        #region Properties

        /// <summary>
        /// Shown while FileName is empty: in create mode it asks for a file, in modify mode it
        /// means the current file is kept.
        /// </summary>
        public string NullText { get { return m_isCreate ? tr._("Select a File...") : tr._("No modification"); } }

        private MgmtCache ElementCache { get; set; }

        #endregion

        #region Bindings

        public DelegateCommand CreateCommand { get; private set; }

        public DelegateCommand SelectFileCommand { get; private set; }

        public string Title { get => GetValue<string>(); set => SetValue(value); }

        public string FileId { get => GetValue<string>(); set => SetValue(value); }

        public string FileName { get => GetValue<string>(); set => SetValue(value); }

        public string LanguageCode { get => GetValue<string>(); set => SetValue(value); }

        public IEnumerable<CultureInfo> AllCultures { get; private set; }

        #endregion

        #region Implementation

        private bool CanCreate()
        {
            // Both values must be non-empty; in create mode FileId is set only by a successful
            // upload in SelectFile.
            return !string.IsNullOrEmpty(LanguageCode) && !string.IsNullOrEmpty(FileId);
        }

        public SME.GUI.ISMEHelperService HelperService
        {
            get { return this.GetService<SME.GUI.ISMEHelperService>(); }
        }

        private void DoCreate()
        {
            // Ask user if he really wants to modify the language!
            if(LanguageCode != m_initCultureCode && !m_isCreate)
            {
                var result = HelperService.ShowMessage(tr._("Do you really want to modify the language.\nThis may break references from other languages to this translation! The missing translations will remain untranslated!"),
                    tr._("Modify selected language"), MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if(result == MessageBoxResult.No)
                    return;
            }
            HelperService.CurrentWindow.DialogResult = true;
        }

        private void SelectFile()
        {
            try
            {
                var ofd = new Microsoft.Win32.OpenFileDialog();
                // Opens in the last folder used, but only if that folder still exists.
                var loadFromFolder = ConfigHelper.GetConfiguration("LastTranslationFolder");
                if (!string.IsNullOrEmpty(loadFromFolder) && Directory.Exists(loadFromFolder))
                    ofd.InitialDirectory = loadFromFolder;

                ofd.Filter = tr._("Compiled Translation File") + " (*.mo)|*.mo|" + tr._("All Files") + " (*.*)|*.*";
                ofd.Multiselect = false;
                ofd.CheckFileExists = true;

                if (ofd.ShowDialog() == true)
                {
                    var path = ofd.FileName;
                    var dir = System.IO.Path.GetDirectoryName(path);
                    // The folder is remembered before validation, so it is kept even when the
                    // chosen file turns out not to be valid.
                    ConfigHelper.SetConfiguration("LastTranslationFolder", dir);

                    using (var fin = File.OpenRead(path))
                    {
                        try
                        {
                            // The catalog is built only to check that the file parses; on failure
                            // an error is shown and FileId and FileName keep their earlier values.
                            new NGettext.Catalog(fin);
                        }
                        catch (Exception x)
                        {
                            Logging.WriteException(x);
                            HelperService.ShowMessage(tr._("An error occured during validating of the translation file."),
                                tr._("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }
                        // Parsing has moved the stream forward, so it is rewound to let the upload
                        // read the whole file.
                        fin.Seek(0, SeekOrigin.Begin);

                        string fileId = string.Empty;
                        string fileName = Path.GetFileName(path);
                        // The upload runs on a worker task while the wait window is shown; the new
                        // file id comes back through the captured local variable.
                        var task = Task.Run(() => fileId = ElementCache.Addon.Connection.CreateFile("@Translation", fileName, fin));
                        WaitWindow.Show(tr._("Uploading translation, please wait..."), task, HelperService);
                        
                        // The stream stays open until the using block ends, after the wait window
                        // has returned.
                        FileId = fileId;
                        FileName = fileName;
                    }
                }
            }
            catch (Exception x)
            {
                // Any exception reaching this point is logged and shown with its message; FileId
                // and FileName stay as they were.
                Logging.WriteException(x);
                HelperService.ShowMessage(tr._("Selecting of file failed!\n{0}", x.Message),
                    tr._("Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
        }

        #endregion
    }
}
