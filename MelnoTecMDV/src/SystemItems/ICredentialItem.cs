using System.Collections.Generic;
using MelnoTec.DMS.Connection.Types;

namespace TorroNix.SystemItems
{
    /// <summary>
    /// An item the server gives rights on (a root or folder, a file): the user's rights on it and
    /// those on its parent.
    /// </summary>
    internal interface ICredentialItem
    {
        HashSet<Credential> Credentials { get; }
        HashSet<Credential> ParentCredentials { get; }
    }
}
