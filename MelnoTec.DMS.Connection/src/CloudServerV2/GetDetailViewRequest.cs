/*
 * Defines the result codes of the REST cloud API. The options in CloudConnectionHelper register no
 * enum converter, so these travel as numbers and each value must match the server's.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.OData.Client;

namespace MelnoTec.DMS.Connection.CloudServerV2
{
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers=true)]
    internal enum GetDetailViewResultType
    {
        Ok = 0,
        Error = 1,
        InvalidClientVersion = 2,
    }
    
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers=true)]
    internal enum GetUriResultType
    {
        Ok = 0,
        /// <summary>
        /// OK shares 0 with Ok, so in this enum Error is 2. In the other two enums Error is 1.
        /// </summary>
        OK = Ok,
        InvalidID = 1,
        Error = 2,
    }

    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers=true)]
    internal enum SendRequestResultType
    {
        Ok = 0,
        Error = 1,
    }
}
