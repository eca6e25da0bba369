using System.Dynamic;

namespace TorroNix.FileView
{
    /// <summary>
    /// The status bar's content: one object whose values (keys below) the file view updates in place
    /// and the status bar shows.
    /// </summary>
    internal static class StatusbarTemplates
    {
        /// <summary>The counts are shown (bool).</summary>
        public const string ShowCounts = "ShowCounts";

        /// <summary>"n elements" of the folder shown.</summary>
        public const string TotalElements = "TotalElements";

        /// <summary>"n selected" (with their size).</summary>
        public const string SelectedElements = "SelectedElements";

        public static ExpandoObject GetStatusbarDataObject() => new ExpandoObject();
    }
}
