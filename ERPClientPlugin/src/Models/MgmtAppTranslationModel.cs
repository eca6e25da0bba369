/*
 * Wraps one translation entry for editing: the constructor copies the original's FileId, FileName,
 * Language and IsReadOnly into bindable properties. HasChanges compares these against the kept
 * original, and an entry with no original always counts as changed. Setting LanguageCode
 * recomputes LanguageDisplayName.
 */
using MelnoTec.Common;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using System;
using System.Globalization;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    class MgmtAppTranslationModel : ViewModelBase
    {
        /// <summary>
        /// Untouched baseline for HasChanges; null marks an entry created in this session.
        /// </summary>
        private MgmtTranslation m_OriginalValue;

        /// <summary>
        /// Only one times since no update possible
        /// </summary>
        /// <param name="translation">original translation, null for a new one</param>
        internal MgmtAppTranslationModel(MgmtTranslation translation = null)
        {
            m_OriginalValue = translation;
            if (translation != null)
            {
                FileId = translation.FileId;
                FileName = translation.FileName;
                LanguageCode = translation.Language;
                IsReadOnly = translation.IsReadOnly;
            }
        }

        internal bool HasChanges
        {
            get
            {
                // is new
                if (m_OriginalValue == null)
                    return true;
                // check for changes
                if (m_OriginalValue.Language != LanguageCode)
                    return true;
                if (m_OriginalValue.FileId != FileId)
                    return true;
                if (m_OriginalValue.FileName != FileName)
                    return true;
                if (m_OriginalValue.IsReadOnly != IsReadOnly)
                    return true;

                return false;
            }
        }

        public string LanguageCode
        {
            get { return GetValue<string>(); }
            set 
            { 
                // SetValue reports whether the value actually changed, so the display name is
                // recomputed only on a real change.
                if (SetValue(value))
                    LanguageDisplayName = GetLangeDisplayName();
            }
        }

        /// <summary>
        /// Returns the culture's display name; if the code is empty, or CultureInfo throws for it
        /// (the exception is logged), the raw code is returned instead.
        /// </summary>
        private string GetLangeDisplayName()
        {
            if (!string.IsNullOrEmpty(LanguageCode))
            {
                try
                {
                    return new CultureInfo(LanguageCode).DisplayName;
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
            }
            return LanguageCode;
        }

        public string LanguageDisplayName
        {
            get { return GetValue<string>(); }
            private set { SetValue(value); }
        }

        public string FileId
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public string FileName
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        public bool IsReadOnly
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }
    }
}
