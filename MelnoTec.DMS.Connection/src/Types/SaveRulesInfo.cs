using System;

namespace MelnoTec.DMS.Connection.Types
{
    /// <summary>
    /// Represents the ruleset for savingpaths
    /// </summary>
    public class SaveRulesInfo
    {
        /// <summary>
        /// Must be LanguageSettings
        /// </summary>
        public string Object;
        /// <summary>
        /// The saved permissions
        /// </summary>
        public CredRule[] Rules;
        /// <summary>
        /// Indicates if inheritance should be stopped
        /// </summary>
        public bool StopInheritance;
        /// <summary>
        /// Indicates if inaccessible files should be hidden
        /// </summary>
        public bool? HideInaccessible;
        /// <summary>
        /// Indicates the rulename
        /// </summary>
        public string SourceName;
        /// <summary>
        /// Indicates the rulename display name
        /// </summary>
        public string SourceDisplayName;
    }
}
