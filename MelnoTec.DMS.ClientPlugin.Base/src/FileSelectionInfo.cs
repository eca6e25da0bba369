/*
 * Pairs a field name with a file link as the selection data for that field.
 */
using MelnoTec.DMS.ClientPlugin.API;

namespace MelnoTec.DMS.ClientPlugin.Base
{
    public class FileSelectionInfo : IFileSelectionInfo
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
