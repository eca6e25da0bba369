/*
 * Creates the clients that talk to the cloud service, either as JSON over HTTP or as WCF SOAP. One
 * static HttpClient serves every PerformCloudRequest call. It is built with an authenticating
 * message handler and sends a User-Agent that carries the library version. PerformCloudRequest
 * sends camelCase JSON to {uri}/api/{path} and turns error statuses into exceptions. The WCF
 * factories join a base URI and a postfix into the endpoint and choose a Basic-auth binding from
 * the URI scheme. They also lift the serializer's object graph limit and attach the same account
 * credentials that the HttpClient's handler uses.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;
using MelnoTec.DMS.Connection.CloudServiceV1;
using MelnoTec.DMS.Connection.CloudServerV2;
using MelnoTec.DMS.Connection.REST;
using MelnoTec.DMS.Connection.ServerV2;
using MelnoTec.DMS.Connection.Types;
using RequestResultType = MelnoTec.DMS.Connection.Types.RequestResultType;

namespace MelnoTec.DMS.Connection.Cloud
{
    class CloudConnectionHelper
    {
        /// <summary>
        /// These two fields feed both the HttpClient's auth handler and the WCF client credentials.
        /// Static initializers run in textual order, so they must stay above HttpClient, whose
        /// initializer reads them. Declared below it, they would still be null when it runs.
        /// </summary>
        private static readonly string m_username = "dms_cloud_client";
        private static readonly string m_password = "<cloud-password>";


        /// <summary>
        /// The same options are used to serialize requests and to deserialize responses. A property
        /// such as UpdateID is written and expected as "updateID". Trailing commas in the server's
        /// JSON are accepted.
        /// </summary>
        private static System.Text.Json.JsonSerializerOptions SerializerOptions { get; } = new JsonSerializerOptions()
        {
            AllowTrailingCommas = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        };

        /// <summary>
        /// This is one client for the whole process. disposeHandler: true ties the handler's
        /// lifetime to this client.
        /// </summary>
        private static System.Net.Http.HttpClient HttpClient { get; }
            = new System.Net.Http.HttpClient(ServerConnection.GetAuthHttpMessageHandler(new System.Net.NetworkCredential(m_username, m_password)), disposeHandler: true);
        
        /// <summary>
        /// The static constructor runs after the static field initializers, so HttpClient already
        /// exists here. The header goes on every request sent through it.
        /// </summary>
        static CloudConnectionHelper()
        {
         
            HttpClient.DefaultRequestHeaders.Add("User-Agent", $"MelnoTec.DMS {DMSConnection.LibraryVersion}");
        }

        /// <summary>
        /// The endpoint is the base URI, a slash and the postfix, so base "X" with postfix "Svc"
        /// gives "X/Svc". The binding comes from the base URI's scheme. An extended client is
        /// created but returned as its base type.
        /// </summary>
        internal static DMSCloudServiceClient GetDMSCloudService(string uri, string postfix)
        {
            System.ServiceModel.EndpointAddress endpointAddress = new System.ServiceModel.EndpointAddress(uri + "/" + postfix);
            DMSCloudServiceClientExt service = new DMSCloudServiceClientExt(GetBinding(uri), endpointAddress);

            ProcessServiceClient<IDMSCloudService>(service);

            return service;
        }

        /// <summary>
        /// This builds the same endpoint and binding as GetDMSCloudService. HostingRequest's WCF
        /// fallbacks call it and dispose the client with using.
        /// </summary>
        internal static DMSRequestServiceClient GetDMSRequestService(string uri, string postfix)
        {
            System.ServiceModel.EndpointAddress endpointAddress = new System.ServiceModel.EndpointAddress(uri + "/" + postfix);
            DMSRequestServiceClient service = new DMSRequestServiceClient(GetBinding(uri), endpointAddress);

            ProcessServiceClient<IDMSRequestService>(service);

            return service;
        }

        /// <summary>
        /// The graph limit and the user name credentials are set on the client before it is
        /// returned. The Basic transport credential type in GetBinding sends these credentials.
        /// </summary>
        private static void ProcessServiceClient<T>(System.ServiceModel.ClientBase<T> client) where T : class
        {
            SetupChannel(client.ChannelFactory);

            client.ClientCredentials.UserName.UserName = m_username;
            client.ClientCredentials.UserName.Password = m_password;
        }

        /// <summary>
        /// Each contract operation that carries a DataContractSerializerOperationBehavior has its
        /// item limit raised to Int32.MaxValue, so large result graphs are not rejected for their
        /// item count. Operations without that behavior are left as they are.
        /// </summary>
        private static void SetupChannel(System.ServiceModel.ChannelFactory channel)
        {
            foreach (var op in channel.Endpoint.Contract.Operations)
            {
                var dataContractBehavior =
                    op.Behaviors.Find<System.ServiceModel.Description.DataContractSerializerOperationBehavior>();
                if (dataContractBehavior != null)
                {
                    dataContractBehavior.MaxItemsInObjectGraph = Int32.MaxValue;
                }
            }
        }

        /// <summary>
        /// A relative or malformed address throws before the scheme is checked. The scheme is
        /// compared in lower case, so "HTTPS" counts as https. http gets TransportCredentialOnly,
        /// which sends Basic credentials without TLS, and https gets Transport security. Any other
        /// scheme, such as "ftp", throws.
        /// </summary>
        private static System.ServiceModel.Channels.Binding GetBinding(string uriStr)
        {
            System.ServiceModel.Channels.Binding binding = null;

            if (!Uri.IsWellFormedUriString(uriStr, UriKind.Absolute))
            {
                throw new Exception("Ungültige Serveradresse: " + uriStr);
            }

            Uri uri = new Uri(uriStr);

            if (uri.Scheme.ToLower() == "http")
            {
                System.ServiceModel.BasicHttpBinding bind = new System.ServiceModel.BasicHttpBinding(
                    System.ServiceModel.BasicHttpSecurityMode.TransportCredentialOnly);

                bind.Security.Transport.ClientCredentialType
                    = System.ServiceModel.HttpClientCredentialType.Basic;

                WCFGlobals.SetupBindingLimits(bind, false);

                binding = bind;
            }
            else if (uri.Scheme.ToLower() == "https")
            {
                System.ServiceModel.BasicHttpBinding bind = new System.ServiceModel.BasicHttpBinding(
                    System.ServiceModel.BasicHttpSecurityMode.Transport);

                bind.Security.Transport.ClientCredentialType
                    = System.ServiceModel.HttpClientCredentialType.Basic;

                WCFGlobals.SetupBindingLimits(bind, false);

                binding = bind;
            }
            else
            {
                throw new Exception("Ungültiges Serverprotokoll: " + uri.Scheme);
            }

            return binding;
        }
        

        private static void CheckCommunicationObject<T>(ref T obj) where T : class
        {
            System.ServiceModel.ICommunicationObject comObj = obj as System.ServiceModel.ICommunicationObject;

            if (comObj == null)
            {
                return;
            }

            var state = comObj.State;

            for (int i = 0; state == System.ServiceModel.CommunicationState.Opening && i < 100; i++)
            {
                state = comObj.State;
            }

            if (state == System.ServiceModel.CommunicationState.Opened || state == System.ServiceModel.CommunicationState.Created)
            {
                return;
            }

            //Commuicationobjekt ist out-of-date => Löschen
            obj = null;

            try
            {
                comObj.Abort();
            }
            catch
            {
                ;
            }
        }


        
        /// <summary>
        /// For a base uri "X" and path "SendRequest", the request goes to "X/api/SendRequest". The
        /// body is present only when req is non-null. ExpectContinue is turned off so the body goes
        /// out without waiting for a 100 response. A successful body is deserialized as U, and a
        /// JSON null body yields null.
        /// </summary>
        internal static async Task<U> PerformCloudRequest<T,U>(System.Net.Http.HttpMethod method, string uri, string path, IDictionary<string, string> headers = null, T req = null, System.Threading.CancellationToken canncellationToken = default(System.Threading.CancellationToken))
            where T : class
            where U : class
        {
            var httpReq = new HttpRequestMessage(method, $"{uri}/api/{path}");

            if (headers != null)
            {
                foreach (var h in headers)
                {
                    httpReq.Headers.Add(h.Key, h.Value);
                }
            }

            HttpContent content = null;
            if (req != null)
            {
                content = httpReq.Content = new StringContent(JsonSerializer.Serialize(req, SerializerOptions), System.Text.Encoding.UTF8, "application/json");
            }

            httpReq.Headers.ExpectContinue = false;

                
            var httpResp = await HttpClient.SendAsync(httpReq);

            // 403, 404 and 401 are thrown as HttpStatusException before the general success check.
            // This lets callers filter them by StatusCode: HostingRequest falls back to WCF on 403
            // and 404.
            if (httpResp.StatusCode == System.Net.HttpStatusCode.Forbidden)
            {
                throw new MelnoTec.DMS.Connection.REST.HttpStatusException(httpResp.StatusCode, "Zugriff verweigert");
            }

            if (httpResp.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                throw new MelnoTec.DMS.Connection.REST.HttpStatusException(httpResp.StatusCode);
            }

            if (httpResp.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                throw new MelnoTec.DMS.Connection.REST.HttpStatusException(httpResp.StatusCode);
            }

            if (!httpResp.IsSuccessStatusCode)
            {
                string errorResp;
                // If the error body can't be read, a fixed text takes its place, so the
                // DMSException still reports the status code.
                try
                {
                    errorResp = await httpResp.Content.ReadAsStringAsync();
                }
                catch
                {
                    errorResp = "Server consumed response stream before client could read it";
                }
                
                throw new DMSException(RequestResultType.RequestCouldNotBeSend, 0,
                    $"Server return code {httpResp.StatusCode}, error={errorResp}");
            }

            var stream = await httpResp.Content.ReadAsStreamAsync();

            // A null result here looks, to HostingRequest, the same as a 403 or 404 and sends it
            // to the WCF path.
            var resp = await JsonSerializer.DeserializeAsync<U>(stream, SerializerOptions, canncellationToken);

            return resp;
        }
    }
}
