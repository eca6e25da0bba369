/*
 * Property-only carriers implementing the plugin API's file data interfaces. The plain types
 * describe one file going in (source id, file, name) or coming back (source id, link, file id).
 * The Main variants add field values and an array of sub-file entries.
 */
using System.Collections.Generic;

using MelnoTec.DMS.ClientPlugin.API;

namespace TorroNix
{
    class ExtActionFileData : IExtActionFileData
    {
        #region IExtActionFileData Members

        public string SourceId { get; set; }

        public string SourceFile { get; set; }

        public string FileName { get; set; }

        #endregion
    }

    class ExtActionFileDataReturn : IExtActionFileDataReturn
    {
        #region IExtActionFileDataReturn Members

        public string SourceId { get; set; }

        public string FileLink { get; set; }

        public string FileId { get; set; }

        #endregion
    }

    class ExtActionMainFileData : ExtActionFileData, IExtActionMainFileData
    {
        #region IExtActionMainFileData Members

        /// <summary>
        /// FieldData and SubFiles stay null until a caller assigns them.
        /// </summary>
        public Dictionary<string, string> FieldData { get; set; }

        public IExtActionFileData[] SubFiles { get; set; }

        #endregion
    }
    class ExtActionMainFileDataReturn : ExtActionFileDataReturn, IExtActionMainFileDataReturn
    {
        #region IExtActionMainFileDataReturn Members

        public IExtActionFileDataReturn[] SubFiles { get; set; }

        #endregion
    }
}
