/*
 * Shared layout values for editor grids: an auto-sized name column, a fixed 5-pixel spacer and a
 * star-sized editor column, plus fixed row indices for the header and each editor field. Row 1 is
 * not assigned here.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP.Configuration
{
    public static class ApplicationTemplateConstants
    {
        /// <summary>
        /// A default-constructed GridLength has the Auto unit type, so the name column sizes to its
        /// content.
        /// </summary>
        static System.Windows.GridLength s_EditorNameColumnWidth = new System.Windows.GridLength();
        static System.Windows.GridLength s_EditorSpaceColumnWidth = new System.Windows.GridLength(5, System.Windows.GridUnitType.Pixel);
        /// <summary>
        /// One star share, so the editor column takes the remaining width.
        /// </summary>
        static System.Windows.GridLength s_EditorColumnWidth = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star);

        public static System.Windows.GridLength NameColumnWidth { get { return s_EditorNameColumnWidth; } }
        public static System.Windows.GridLength EditorSpaceColumnWidth { get { return s_EditorSpaceColumnWidth; } }
        public static System.Windows.GridLength EditorColumnWidth { get { return s_EditorColumnWidth; } }
        public static int EditorHeaderRowIndex { get { return 0; } }
        public static int EditorNameRowIndex { get { return 2; } }
        public static int EditorDisplayNameRowIndex { get { return 3; } }
        public static int EditorDescriptionRowIndex { get { return 4; } }
        public static int EditorValueRowIndex { get { return 5; } }
        public static int EditorMinValueRowIndex { get { return 6; } }
        public static int EditorMaxValueRowIndex { get { return 7; } }
        public static int EditorMaskRowIndex { get { return 8; } }
        public static int EditorProtectedEditRowIndex { get { return 9; } }
    }
}
