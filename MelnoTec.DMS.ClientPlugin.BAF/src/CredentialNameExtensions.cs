/*
 * Returns the localized server administrators label for a group named "Administrators" in any
 * letter case, and the raw name for every other group or credential object.
 */
using System;
using MelnoTec.BAF.Connection;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.BAF;

internal static class CredentialNameExtensions
{
    public static string GetDisplayName(this BAFCredObject credObject)
    {
        if (credObject.Type == CredObjectType.Group)
        {
            if (string.Equals(credObject.Name, "Administrators", StringComparison.OrdinalIgnoreCase))
            {
                return Strings.ServerAdministrators;
            }
        }

        return credObject.Name;
    }
}
