/*
 * Maps a folder id to a dictionary of string metadata.
 */
using System.Collections.Generic;

namespace MelnoTec.DMS.ClientPlugin.API
{
    public interface IFSExtension
    {
        Dictionary<string, string> GetMetadata(string folderId);
    }

}
