namespace MelnoTec.DMS.ClientPlugin.API
{
    /// <summary>
    /// One group of lookup hits, with the actions offered for it.
    /// </summary>
    public interface IPhoneLookupResult
    {
        /// <summary>
        /// Name for grouping the result
        /// </summary>
        string ResultGroup { get; }

        /// <summary>
        /// Text to display for the result group
        /// </summary>
        string DisplayText { get; }

        /// <summary>
        /// Associated actions
        /// </summary>
        IActionLink[] Actions { get; }
    }
}
