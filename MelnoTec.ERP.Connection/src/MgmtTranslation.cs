/*
 * Carries an application's translation setup as bindable objects. MgmtTranslationConfiguration
 * holds the per-language entries plus a default language, and each MgmtTranslation ties one
 * language to a file, given by id and by name, with a read-only flag. Values live in BindableClass
 * under each property's name.
 */
namespace MelnoTec.ERP.Connection
{
    public class MgmtTranslationConfiguration : BindableClass
    {
        public MgmtTranslation[] Translations { get { return GetProperty<MgmtTranslation[]>("Translations"); } set { SetProperty(value, "Translations"); } }
        /// <summary>
        /// DefaultLanguage is a free string; nothing here requires it to match the Language of any
        /// entry in Translations.
        /// </summary>
        public string DefaultLanguage { get { return GetProperty<string>("DefaultLanguage"); } set { SetProperty(value, "DefaultLanguage"); } }
    }
    public class MgmtTranslation : BindableClass
    {
        public string Language { get { return GetProperty<string>("Language"); } set { SetProperty(value, "Language"); } }
        public string FileId { get { return GetProperty<string>("FileId"); } set { SetProperty(value, "FileId"); } }
        public string FileName { get { return GetProperty<string>("FileName"); } set { SetProperty(value, "FileName"); } }
        public bool IsReadOnly { get { return GetProperty<bool>("IsReadOnly"); } set { SetProperty(value, "IsReadOnly"); } }
    }
}
