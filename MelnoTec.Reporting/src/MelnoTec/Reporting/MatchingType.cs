using System;

namespace MelnoTec.Reporting
{
    /// <summary>
    /// Kriterium zur Auswertung
    /// </summary>
    [Flags]
    public enum MatchingType
    {
        /// <summary>
        /// Regex is the zero value, and the other members are single bits that can be combined.
        /// </summary>
        Regex = 0,
        Complete = 2,
        Beginn = 4,
        End = 8
    }
}
