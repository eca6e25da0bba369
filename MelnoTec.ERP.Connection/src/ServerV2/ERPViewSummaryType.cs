namespace MelnoTec.ERP.Connection.ServerV2
{
    using System.Reflection;

    /// <summary>
    /// Filenames must still be public
    /// </summary>
    [Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal enum ERPViewSummaryType
    {
        /// <summary>
        /// The members after None are implicit, 1 to 5, in the same order as the public enum.
        /// </summary>
        None = 0,

        Count,
        Sum,
        Min,
        Max,
        Average
    }
}
