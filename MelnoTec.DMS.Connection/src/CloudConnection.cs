/*
 * Connects to a cloud-hosted DMS repository by first resolving which server hosts the client's
 * repository and then handing over to the regular ServerConnection login. The client id length
 * selects a start URI: either the fixed default, or one looked up by a two-character region prefix
 * in the redirector dictionary. The resolve request goes to the REST endpoint first and falls back
 * to the WCF service when REST is not offered. A successful resolve rewrites ConnectionUri and
 * ClientName, resets the connection and marks the instance as routed, which ChangePasswordInternal
 * checks before routing again.
 */
using MelnoTec.Common;
using MelnoTec.DMS.Connection.Cloud;
using MelnoTec.DMS.Connection.CloudServiceV1;
using MelnoTec.DMS.Connection.CloudServerV2;
using MelnoTec.DMS.Connection.REST;
using MelnoTec.DMS.Connection.Types;
using Microsoft.OData.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace MelnoTec.DMS.Connection
{
    public class CloudConnection : ServerConnection
    {
        // Schlüssel in m_redirectorDict: Formatierter Wert von CloudRegion auf
        // Uri des entsprechenden Cloud-Service.
        private Dictionary<string, string> m_redirectorDict;

        /// <summary>
        /// Re-entry guard: a login started while routing is in progress returns immediately instead
        /// of routing recursively.
        /// </summary>
        private bool m_inDoLogin;
        /// <summary>
        /// Set once either resolve path succeeds; only ChangePasswordInternal consults it, while
        /// LoginInternal routes on every call.
        /// </summary>
        private bool m_routed;

        private string m_clientId = "";

        public CloudConnection(string name, string clientId, string appId, Dictionary<string, string> redirectorDict, 
            string apiKey = null, LanguageSettings languageSettings = null)
            : base(name, "https://cloud.example/Cloud", appId, apiKey, languageSettings, null)
        {
            // Copied into a case-insensitive dictionary so region prefixes match regardless of
            // case; a null argument leaves an empty map, so every ten-character id then fails with
            // UnknownClientIdPrefix.
            m_redirectorDict = redirectorDict?.ToDictionary(kvp => kvp.Key, kvp => kvp.Value, StringComparer.OrdinalIgnoreCase)
                ?? new Dictionary<string, string>();            
            // Lower-cased once, so clientId must not be null; routing and both resolve requests
            // use this normalised value.
            m_clientId = clientId.ToLower();
        }

        public string ClientId => m_clientId;

        public void DoNewSession()
        {
            DoNewSession(this);
        }

        internal override void LoginInternal(IProgressStatus progress, string username, string password, string secondFactor, params LoginParameter[] param)
        {
            // A nested call arriving during CheckRouting skips the login entirely; the outer call
            // continues with base.LoginInternal after routing.
            if (m_inDoLogin)
                return;

            m_inDoLogin = true;
            try
            {
                CheckRouting();                
            }
            finally
            {
                m_inDoLogin = false;
            }

            // Runs only after routing, so the base login uses whatever ConnectionUri the resolve
            // step set.
            base.LoginInternal(progress, username, password, secondFactor, param);
        }

        internal override void ChangePasswordInternal(string username, string oldPassword, string newPassword, string secondFactor, params LoginParameter[] param)
        {
            if (!m_routed)
            {
                CheckRouting();
            }

            base.ChangePasswordInternal(username, oldPassword, newPassword, secondFactor, param);
        }

        public override string WarnTextDiskQuota
        {
            get
            {
                return tr._("Um weiterhin Dokumente bearbeiten und ablegen zu können, erhöhen Sie den in MelveVo Cloud gebuchten Speicherplatz.");
            }
        }

        private void CheckRouting()
        {
            string cloudUri = null;
            // Example: a seven- or eight-character id such as "abc12345" uses the default URI, a
            // ten-character id such as "xy12345678" looks up "xy", and any other length, for
            // example 9, throws InvalidClientId.
            if (ClientId.Length == 8 || ClientId.Length == 7)
            {
                // Repositorium in "Standard"-Region
                cloudUri = "https://cloud.example/Cloud";
            }
            else if (ClientId.Length == 10)
            {
                // Extended Client Id Format: Erste beide Zeichen werden als CloudRegion interpretiert
                string cloudRegion = ClientId.Substring(0, 2);

                if (!m_redirectorDict.TryGetValue(cloudRegion, out cloudUri))
                    throw new DMSLoginException(LoginResultType.UnknownClientIdPrefix);
            }
            else
            {
                throw new DMSLoginException(LoginResultType.InvalidClientId);
            }

            // The resolve request is sent to the start URI chosen above, before any redirect.
            SetUri(cloudUri);

            // Erst mal REST Routing probieren
            if (!CheckRoutingRest(cloudUri))
            {
                // Dann WCF
                CheckRoutingWCF(cloudUri);
            }
        }

        private bool CheckRoutingRest(string cloudUri)
        {
            CloudServerV2.GetUriResult result = null;
            // The async request is awaited by blocking on Task.Run(...).Result, so any exception
            // not caught inside, including the 401 replacement, reaches the caller wrapped in an
            // AggregateException.
            result = Task.Run(async() =>
            {
                try
                {
                    return await CloudConnectionHelper.PerformCloudRequest<dynamic, CloudServerV2.GetUriResult>(HttpMethod.Get, cloudUri, $"Resolve/{WebUtility.UrlEncode(ClientId)}");
                }
                catch (HttpStatusException e) when (e.StatusCode == HttpStatusCode.Forbidden || e.StatusCode == HttpStatusCode.NotFound || e.StatusCode == HttpStatusCode.MethodNotAllowed) // 404/405 kann auch vorkommen wenn /api behind IIS nicht implementiert ist (falsche route)
                {
                    // 403, 404 and 405 count as "REST not available", which makes CheckRouting
                    // fall back to WCF.
                    return null;
                }
                catch (HttpStatusException e) when (e.StatusCode == HttpStatusCode.Unauthorized)
                {
                    Logging.WriteException(e);
                    throw new Exception("Authentifizierung am Server nicht erfolgreich.");
                }
            }).Result;

            if (result == null)
            {
                // REST wird nicht unterstützt
                return false;
            }

            // Any result other than OK or InvalidID still returns true, so WCF is not tried and
            // m_routed keeps its previous value.
            if (result.Result == CloudServerV2.GetUriResultType.OK)
            {
                Logging.WriteInfo("Redirect to {0}", result.Uri);
                ConnectionUri = result.Uri;
                ClientName = result.Name;
                ResetConnection();
                m_routed = true;
            }
            else if (result.Result == CloudServerV2.GetUriResultType.InvalidID)
            {
                throw new DMSLoginException(LoginResultType.UnknownClientId);
            }

            return true;
        }

        private void CheckRoutingWCF(string cloudUri)
        {
            // Erst Routing: Hole die Uri des Repository
            GetUriRequest request = new GetUriRequest();
            request.ClientId = ClientId;

            CloudServiceV1.GetUriResult result = null;
            DMSCloudServiceClient service = CloudConnectionHelper.GetDMSCloudService(cloudUri, "DMSCloudService");
            try
            {
                // A MessageSecurityException is reported as failed authentication; other
                // exceptions from GetUri propagate unchanged.
                result = service.GetUri(request);
            }
            catch (System.ServiceModel.Security.MessageSecurityException e)
            {
                Logging.WriteException(e);
                throw new Exception("Authentifizierung am Server nicht erfolgreich.");
            }
            service.Close();

            // Same outcome handling as the REST path: OK redirects and marks routed, InvalidID
            // throws, any other result leaves the connection as it is.
            if (result.Result == CloudServiceV1.GetUriResultType.OK)
            {
                Logging.WriteInfo("Redirect to {0}", result.Uri);
                ConnectionUri = result.Uri;
                ClientName = result.Name;
                ResetConnection();
                m_routed = true;
            }
            else if (result.Result == CloudServiceV1.GetUriResultType.InvalidID)
            {
                throw new DMSLoginException(LoginResultType.UnknownClientId);
            }
        }
    }
}
