using System;

namespace MelnoTec.ERP.Connection
{
    /// <summary>
    /// Sort order for result type sorting
    /// </summary>
    public enum SortOrder
    {
        /// <summary>
        /// Row n+1 is normally placed after row n
        /// </summary>
        None,
        ///<summary>
        ///Row n+1 is not placed before row n
        ///</summary>
        Ascending,
        ///<summary>
        ///Row n+1 is not placed after row n
        ///</summary>
        Descending,
        // Names the ERP plug-in uses (the same as the members above, then new ones)
        NONE = None, Undefined = None, Unspecified = None, ASC = Ascending, Asc = Ascending,
    }

    /// <summary>
    /// List of available summary types
    /// </summary>
    public enum ERPViewSummaryType
    {
        /// <summary>
        /// No summary type specified
        /// </summary>
        None = 0,
        /// <summary>
        /// Summarize all matching entries by counting them
        /// </summary>
        Count,
        /// <summary>
        /// Sum all matching entries for the result
        /// </summary>
        Sum,
        /// <summary>
        /// Use the minimum value of all matching entries for the result
        /// </summary>
        Min,
        /// <summary>
        /// Use the maximum value of all matching entries for the result
        /// </summary>
        Max,
        /// <summary>
        /// Calculate the aritmethic everage of all matching entries for the result
        /// </summary>
        Average
    }

    /// <summary>
    /// Global view configuration flags
    /// </summary>
    [Flags]
    public enum ERPViewFlags
    {
        /// <summary>
        /// Use no additional flags
        /// </summary>
        None = 0,
        /// <summary>
        /// Write view configuration changes to the config table
        /// </summary>
        ConfView = 0x1,
        // Names the ERP plug-in uses
        Hidden = 2, HideInClient = 4,
    }

    /// <summary>
    /// Type of type of a view column (respectively a view prefilter)
    /// </summary>
    public enum MgmtViewColumnType
    {
        /// <summary>
        /// Regular database value
        /// </summary>
        Regular = 0,
        /// <summary>
        /// Evaluated expression
        /// </summary>
        Expression,
        // Names the ERP plug-in uses
        Server = 2,
    };
}
