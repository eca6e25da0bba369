namespace MelnoTec.DMS.ClientPlugin.ERP.Templates
{
    /// <summary>
    /// Keys of a field editor's Tag (the field's FieldConfig, see EntityDialogPropertyModelBase)
    /// and the reference editor's items source.
    /// </summary>
    internal static class RMDATypedDescs
    {
        public const string DATE_MIN = PropertyConstants.cMin;
        public const string DATE_MAX = PropertyConstants.cMax;
        /// <summary>
        /// A true value marks a text editor as multi-line (spell checking on).
        /// </summary>
        public const string MULTILINE = "Multiline";
        /// <summary>
        /// The reference field model's rows (EntityReferencePropertyModelBase.DataSource).
        /// </summary>
        public const string LOOKUP_SELECTMANYSOURCE = "DataSource";
    }

    /// <summary>
    /// Keys of a view column's configuration the editors read.
    /// </summary>
    internal static class TemplateDictionary
    {
        public const string MASK = "Mask";
    }

    /// <summary>
    /// Columns every row of a reference look-up carries.
    /// </summary>
    internal static class DBQueryGenerator
    {
        internal static class Columns
        {
            /// <summary>
            /// True on a row whose record was deleted (shown as deleted, not as its values).
            /// </summary>
            public const string SOFTDELETED = ERPField.Name_IsDeleted;
        }
    }

    internal static class TemplateExtensions
    {
        /// <summary>
        /// The editor's data context as the model it is (null when it is another object).
        /// </summary>
        public static T GetObject<T>(this object dataContext) where T : class
        {
            return dataContext as T;
        }
    }
}
