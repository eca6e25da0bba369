using System.Linq;
using MelnoTec.DMS.Connection;

namespace TorroNix.QueryItems
{
    /// <summary>What the server's search expressions understand; each version adds to the one before.</summary>
    public enum SearchExpressionVersion
    {
        Basic,
        DateTimeComparison,
        InfixSearch
    }

    internal static class Extenstions
    {
        public static bool SupportsDateTimeComparison(this SearchExpressionVersion version) => version >= SearchExpressionVersion.DateTimeComparison;

        public static bool SupportsInfixSearch(this SearchExpressionVersion version) => version >= SearchExpressionVersion.InfixSearch;

        /// <summary>The server names infix search among its permissions ("infix_search").</summary>
        public static bool SupportsInfixSearch(SystemConnection connection) => connection?.Configuration?.Permissions?.Contains(DMSConnection.INFIX_SEARCH) == true;
    }
}
