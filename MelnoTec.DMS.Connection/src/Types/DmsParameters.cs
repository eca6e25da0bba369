using MelnoTec.Common;

namespace MelnoTec.DMS.Connection.Types
{
    /// <summary>
    /// Defines the archive parameters
    /// </summary>
    public class DmsParameters
    {
        /// <summary>
        /// Defines the times, wheres an archived file will be keeped
        /// </summary>
        public ArchiveTimespan[] Timespans { get; set; }

        /// <summary>
        /// Defines the default version increment, which shows, how the version will increment, if the entered version less or equal the current version
        /// </summary>
        public CKVersion DefaultVersionIncrement { get; set; }

        /// <summary>
        /// Defines the parameters from last edit time to show
        /// </summary>
        public int DisplayedVersionFields { get; set; }
    }
}
