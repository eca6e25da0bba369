/*
 * Extension methods that check and normalise a DMS link for a MelveVoConnection. IsValidDMSLink
 * accepts a non-empty string that parses as a GUID or that DMSLinkHelper accepts. ToValidLink
 * rejects anything else with null. It passes through accepted links and turns a GUID-only link
 * into a full link via CreateLink.
 */
using System;
using MelnoTec.DMS.ClientPlugin.Base;

namespace MelnoTec.DMS.ClientPlugin.BAF
{
    public static class DMSHelper
    {
        public static string ToValidLink(this MelveVoConnection conn, string link)
        {
            if (!conn.IsValidDMSLink(link))
                return null;
            // This branch is reached only by a bare GUID that DMSLinkHelper does not yet accept,
            // so it gets wrapped into a proper link.
            if (!DMSLinkHelper.IsValidLink(conn, link))
                return DMSLinkHelper.CreateLink(conn, link);
            return link;
        }

        public static bool IsValidDMSLink(this MelveVoConnection connection, string link)
        {
            // Null and "" are rejected before any parsing.
            if (string.IsNullOrEmpty(link))
                return false;
            if (Guid.TryParse(link, out var _))
                return true;
            return DMSLinkHelper.IsValidLink(connection, link);
        }
    }
}
