/*
 * Pairs a field name with a folder link as the selection data for that field, with no checks.
 */
using MelnoTec.DMS.ClientPlugin.API;

namespace MelnoTec.DMS.ClientPlugin.Base
{
    public class FolderSelectionInfo : IFolderSelectionInfo
    {
        public string FieldName
        {
            get;
            set;
        }

        public string Link
        {
            get;
            set;
        }
    }
}
