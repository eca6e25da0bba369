using MelnoTec.DMS.ClientPlugin.API.Credentials;

namespace MelnoTec.DMS.ClientPlugin.API
{
    public enum LinkOpenType
    {
        /// <summary>
        /// Goto target file with context
        /// </summary>
        Goto = 0,

        /// <summary>
        /// Open target file in default application
        /// </summary>
        Open,

        /// <summary>
        /// Edit target file in default application
        /// </summary>
        Edit,

        /// <summary>
        /// defer evaluation to UIManager implementation
        /// </summary>
        Default,

        /// <summary>Names the desktop client uses: show only, open to read, and the deferred choice.</summary>
        Normal = Goto, Read = Open, OpenAndSelect = Default, LinkOpenInNew = Default,
        /// <summary>Names the ERP plug-in uses: open a file, show an entry or a directory in the tree.</summary>
        OpenFile = Open, OpenTree = Goto, DMSLinkDirectory = Goto
    }
}
