/*
 * Extension methods give display text for credential objects, with the Admin role shown as
 * covering all roles.
 */
using MelnoTec.Common;
using MelnoTec.DMS.Connection.Types;
using System;

namespace TorroNix
{
    public static class CredExt
    {
        public static string GetName(this CredObject o)
        {
            // Matched case-insensitively, so "admin" or "ADMIN" also shows as the translated "All
            // Roles".
            if (o.Type == CredObjectType.Role && string.Equals(o.Name, "Admin", StringComparison.OrdinalIgnoreCase))
            {
                return tr._("All Roles");
            }
            return o.Name;
        }

        public static string GetInfoName(this CredObject o)
        {
            // Users get their source appended: name "x" with source "Local" gives "x (Local)".
            if (o.Type == CredObjectType.User)
            {
                return o.GetName() + " (" + o.SourceDisplayName + ")";
            }
            return o.GetName();
        }

        public static string GetDescription(this CredObject o)
        {
            // Same Admin test as GetName, returning a fixed translated description.
            if (o.Type == CredObjectType.Role && string.Equals(o.Name, "Admin", StringComparison.OrdinalIgnoreCase))
            {
                return tr._("All Roles with all permissions in all media");
            }
            return o.Description;
        }
    }
}
