/*
 * Turns a URI string into a connection: file URIs open the full local path, a cloud scheme
 * connects by host name with the redirector table, and any other scheme goes to a server with the
 * original string.
 */
using MelnoTec.DMS.Connection.Types;
using System;
using System.Collections.Generic;
using System.IO;

namespace MelnoTec.DMS.Connection
{
    public class DMSConnectionFactory
    {
        public static DMSConnection GetConnection(string uriString, string name, string appId, Dictionary<string, string> redirectorDict, string apiKey = null, LanguageSettings languageSettings = null)
        {
            Uri uri = new Uri(uriString);

            if (uri.IsFile)
            {
                return new PACConnection(Path.GetFullPath(uri.LocalPath), name, appId);
            }
            else
            {
                if (String.Compare(uri.Scheme, "cloud", true) == 0)
                    return new CloudConnection(name, uri.Host, appId, redirectorDict, apiKey, languageSettings);
                else
                    return new ServerConnection(name, uriString, appId, apiKey, languageSettings, null);
            }
        }
    }
}
