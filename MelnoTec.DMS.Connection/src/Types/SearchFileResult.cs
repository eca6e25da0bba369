using System;
using System.Collections.Generic;

namespace MelnoTec.DMS.Connection.Types
{
    /// <summary>
    /// Represents a search result for file
    /// </summary>
    public class SearchFileVersionResult
    {
        /// <summary>
        /// The found version
        /// </summary>
        public VersionInfo Version { get; set; }
        /// <summary>
        /// Highlights for version
        /// </summary>
        public Dictionary<string, string> Highlights { get; set; } = new Dictionary<string, string>();
    }
    /// <summary>
    /// Versions is filled only for a version-match search, so it can be null even when File is set.
    /// </summary>
    public class SearchFileResult
    {
        /// <summary>
        /// The found file
        /// </summary>
        public FileDataInfo File { get; set; }
        /// <summary>
        /// Found versions, only if the search executed with <see cref="SearchVersionMode.ResultMatch"/>
        /// </summary>
        public SearchFileVersionResult[] Versions { get; set; }
    }
}
