/*
 * Edits one application's translation configuration: its default language and its list of
 * translation files. The constructor fills AllCultures for selection and loads the stored
 * configuration through Update. The add, edit and remove commands work through dialogs hosted by
 * the parent's HelperService and change only the local collection. GetConfiguration later builds a
 * fresh configuration from the current state for saving. HasChanges compares the current state
 * against the stored configuration, and every command is disabled while the application is
 * read-only.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.ERP.Models.Mgmt;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    class MgmtAppTranslationsModel : ViewModelBase
    {
        private MgmtApplication m_app;

        /// <summary>
        /// Fallback default language used when no default is stored; Update and HasChanges both
        /// rely on it.
        /// </summary>
        private string c_DefaultLanguage = "de";

        public MgmtAppTranslationsModel(EditMgmtAppModel parent, MgmtApplication app)
        {
            Parent = parent;
            m_app = app;
            // Neutral and specific cultures sorted by DisplayName. OrderBy yields a sorted
            // sequence, so the property holds that sequence rather than the collection.
            AllCultures = new ObservableCollection<CultureInfo>(CultureInfo.GetCultures(CultureTypes.NeutralCultures | CultureTypes.SpecificCultures)).OrderBy(a => a.DisplayName);

            // Runs before the commands are created; it fills Collection and DefaultLanguage from
            // the stored data, so HasChanges starts out false.
            Update();

            AddTranslationCommand = new DelegateCommand(AddTranslation, CanAddTranslation);
            EditTranslationCommand = new DelegateCommand(EditTranslation, CanEditTranslation);
            RemoveTranslationCommand = new DelegateCommand(RemoveTranslation, CanRemoveTranslation);
        }

        /// <summary>
        /// The application's read-only flag disables all three commands.
        /// </summary>
        public bool IsReadOnly
        {
            get { return m_app.IsReadOnly; }
        }

        private EditMgmtAppModel Parent { get; set; }

        /// <summary>
        /// With no stored configuration, any entry, or a default other than the fallback, counts as
        /// a change. Otherwise the stored default, the entry count and each entry are checked. For
        /// example, 2 stored translations against 1 remaining in the list gives true.
        /// </summary>
        public bool HasChanges
        {
            get
            {
                if (m_app.TranslationConfiguration == null)
                    return Collection.Any() || this.DefaultLanguage != c_DefaultLanguage;

                // An empty stored default language is compared as the fallback, because Update then
                // shows the fallback.
                if (StoredDefaultLanguage != this.DefaultLanguage)
                    return true;

                if (m_app.TranslationConfiguration.Translations?.Count() > this.Collection.Count())
                    return true;


                return Collection.Any(a => a.HasChanges);
            }            
        }

        public MgmtAppTranslationModel SelectedTranslation
        {
            get { return GetValue<MgmtAppTranslationModel>(); }
            set { SetValue(value); }
        }

        public ObservableCollection<MgmtAppTranslationModel> Collection
        {
            get { return GetValue<ObservableCollection<MgmtAppTranslationModel>>(); }
            private set { SetValue<ObservableCollection<MgmtAppTranslationModel>>(value); }
        }

        public string DefaultLanguage
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public IEnumerable<CultureInfo> AllCultures { get; private set; }

        public DelegateCommand AddTranslationCommand { get; }
        public DelegateCommand EditTranslationCommand { get; }
        public DelegateCommand RemoveTranslationCommand { get; }

        #region Commands        
        /// <summary>
        /// A null selection yields false, because null == false is false; the application must also
        /// be writable.
        /// </summary>
        private bool CanEditTranslation()
        {
            return (SelectedTranslation?.IsReadOnly == false && this.IsReadOnly == false);
        }

        private bool CanRemoveTranslation()
        {
            return (SelectedTranslation?.IsReadOnly == false && this.IsReadOnly == false);
        }

        private bool CanAddTranslation()
        {
            return (this.IsReadOnly == false);
        }
        #endregion

        #region Methods
        /// <summary>
        /// The stored default language, or the fallback when none is stored.
        /// </summary>
        private string StoredDefaultLanguage => string.IsNullOrEmpty(m_app.TranslationConfiguration?.DefaultLanguage) ? c_DefaultLanguage : m_app.TranslationConfiguration.DefaultLanguage;

        /// <summary>
        /// Replaces Collection with a new one and builds one model per stored translation, so every
        /// loaded entry starts with an original.
        /// </summary>
        private void Update()
        {
            Collection = new ObservableCollection<MgmtAppTranslationModel>();

            DefaultLanguage = StoredDefaultLanguage;

            if (m_app.TranslationConfiguration?.Translations != null)
            {
                foreach (var translation in m_app.TranslationConfiguration.Translations)
                {
                    Collection.Add(new MgmtAppTranslationModel(translation));
                }
            }
        }

        /// <summary>
        /// Builds new objects from the current list; if the list is empty, the array is empty.
        /// </summary>
        internal MgmtTranslationConfiguration GetConfiguration()
        {
            var config = new MgmtTranslationConfiguration()
            {
                DefaultLanguage = this.DefaultLanguage,
                Translations = Collection.Select(a => new MgmtTranslation() 
                    {
                        FileId = a.FileId,
                        FileName = a.FileName,
                        Language = a.LanguageCode,
                        IsReadOnly = a.IsReadOnly
                    }
                ).ToArray()
            };

            return config;
        }

        private void AddTranslation()
        {
            // Passes the element cache, the set of language codes already listed, and the current
            // default language to the dialog.
            var model = new MgmtEditTranslationModel(Parent.ElementCache, Collection.Select(a => a.LanguageCode).ToHashSet(), this.DefaultLanguage);

            EditTranslation window = new EditTranslation();
            window.DataContext = model;

            if (Parent.HelperService.HostDialog(window) == true)
            {
                // Built without an original, so its HasChanges is true.
                MgmtAppTranslationModel translationModel = new MgmtAppTranslationModel()
                {
                    FileId = model.FileId,
                    FileName = model.FileName,
                    LanguageCode = model.LanguageCode
                };

                if (translationModel != null)
                {
                    Collection.Add(translationModel);
                    this.SelectedTranslation = translationModel;                    
                }
            }
        }

        private void EditTranslation()
        {
            if (SelectedTranslation != null)
            {
                // The language set leaves out the selected entry itself, so its own code is not
                // among those passed.
                var model = new MgmtEditTranslationModel(Parent.ElementCache, SelectedTranslation, Collection.Where(c => c != SelectedTranslation).Select(a => a.LanguageCode).ToHashSet(), this.DefaultLanguage);

                EditTranslation window = new EditTranslation();
                window.DataContext = model;

                if (Parent.HelperService.HostDialog(window) == true)
                {
                    // Only FileId, FileName and LanguageCode are copied back; IsReadOnly stays as
                    // it was.
                    SelectedTranslation.FileId = model.FileId;
                    SelectedTranslation.FileName = model.FileName;
                    SelectedTranslation.LanguageCode = model.LanguageCode;
                }
            }
        }

        /// <summary>
        /// Removes the entry only from the list; GetConfiguration then no longer includes it, and
        /// HasChanges sees the lower count.
        /// </summary>
        private void RemoveTranslation()
        {
            if (SelectedTranslation != null &&
                Parent.HelperService.ShowMessage(
                tr._("Übersetzungsdatei wirkich entfernen? Die Änderung wird erst beim Speichern übernommen."),
                tr._("Sicher?"), MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.None) == MessageBoxResult.Yes)
            {
                Collection.Remove(SelectedTranslation);
            }
        }
        #endregion
    }
}
