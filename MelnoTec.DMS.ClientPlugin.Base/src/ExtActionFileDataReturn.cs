/*
 * Holds the file reference an external action returns: source id, file link and file id.
 */
using MelnoTec.DMS.ClientPlugin.API;

namespace MelnoTec.DMS.ClientPlugin.Base
{
    public class ExtActionFileDataReturn : IExtActionFileDataReturn
    {
        public string SourceId { get; set; }
        public string FileLink { get; set; }
        public string FileId { get; set; }

    }
}
