/*
 * Builds every DATEV endpoint URI used for login and for the accounting job API, switching between
 * sandbox and productive hosts with one flag. Base addresses come from static properties that
 * start from appSettings or the built-in constants and can be replaced at run time. Job URIs are
 * built as a chain: the clients list, then one encoded client id, then the job collection, then
 * one encoded job id, ending in the file upload or protocol entries path. Each call reads the
 * current property values, so a change takes effect on the next call.
 */
using System;
using System.Configuration;
using System.Net;

namespace MelnoTec.DATEVconnect
{
    public class DatevApis
    {
        private const string _BaseUriSandbox = "https://accounting-dxso-jobs.api.datev.de/platform-sandbox/";
        private const string _BaseUriProductive = "https://accounting-dxso-jobs.api.datev.de/platform/";
       
        private const string _AuthorityProductive = "https://login.datev.de/openid";
        private const string _AuthoritySandbox = "https://login.datev.de/openidsandbox";

        /// <summary>
        /// The addresses in use: the constants above, unless the host's appSettings
        /// (DatevBaseUriSandbox, DatevBaseUriProductive, DatevAuthoritySandbox,
        /// DatevAuthorityProductive) or a caller set others, such as a stand-in on this machine.
        /// </summary>
        public static string BaseUriSandbox { get; set; } = ConfigurationManager.AppSettings["DatevBaseUriSandbox"] ?? _BaseUriSandbox;
        /// <summary>
        /// The ?? only covers a missing key; a key present with an empty value is kept, and
        /// building a Uri from it then throws.
        /// </summary>
        public static string BaseUriProductive { get; set; } = ConfigurationManager.AppSettings["DatevBaseUriProductive"] ?? _BaseUriProductive;
        public static string AuthoritySandbox { get; set; } = ConfigurationManager.AppSettings["DatevAuthoritySandbox"] ?? _AuthoritySandbox;
        public static string AuthorityProductive { get; set; } = ConfigurationManager.AppSettings["DatevAuthorityProductive"] ?? _AuthorityProductive;

        internal static readonly string[] AdditionalEndpoints = { "https://sandbox-api.datev.de", "https://api.datev.de", "https://api-test.datev.de", "https://api-qsa.datev.de", "https://api.dev.datev.de", "https://api.qs.datev.de", "https://api.pp.datev.de" };
        private const string _GetClients = "v2/clients";
        private const string _CreateJobId = "dxso-jobs";
        private const string _FilesToJob = "/files";
        private const string _ProtocolEntries = "/protocol-entries";

        /// <summary>
        /// Chooses the productive or sandbox login authority; a value that is not an absolute URI
        /// makes the Uri constructor throw.
        /// </summary>
        public static System.Uri AuhorityUri(bool useSandbox)
        {
            string baseUri = AuthorityProductive;
            if(useSandbox)
            {
                baseUri = AuthoritySandbox;
            }

            return new System.Uri(baseUri);
        }

        public static System.Uri GetClientsUri(bool useSandbox)
        {
            string baseUri = BaseUriProductive;    
            if (useSandbox)
            {
                baseUri = BaseUriSandbox;
            }

            string getClientsUri = _GetClients;

            // The path is resolved relative to the base, so the base must end in a slash:
            // "platform/" plus "v2/clients" gives "platform/v2/clients", while a base ending in
            // "platform" would lose that last segment.
            return new System.Uri(new System.Uri(baseUri), getClientsUri);
        }

        public static System.Uri GetClientUri(bool useSandbox, string clientId)
        {
            // UrlEncode escapes reserved characters and turns a space into "+", so client id "a b"
            // becomes the segment "a+b".
            string requestedClientId = WebUtility.UrlEncode(clientId); 
            return new System.Uri(GetClientsUri(useSandbox).ToString() + "/" + requestedClientId);
        }

        public static System.Uri CreateJobIdUri(bool useSandbox, string clientId)
        {
            return new System.Uri(GetClientUri(useSandbox, clientId) + "/" + _CreateJobId);
        }

        public static System.Uri GetFilesToJobUri(bool useSandbox, string clientId, string jobId)
        {
            string requestedJobId = WebUtility.UrlEncode(jobId);
            // Appends the encoded job id and "/files" to the job collection URI, giving
            // clients/{client}/dxso-jobs/{job}/files.
            return new System.Uri(CreateJobIdUri(useSandbox, clientId) + "/" + requestedJobId + _FilesToJob);
        }

        public static System.Uri GetJobIdUri(bool useSandbox, string clientId, string jobId)
        {
            string requestedJobId = WebUtility.UrlEncode(jobId);
            return new System.Uri(CreateJobIdUri(useSandbox, clientId) + "/" + requestedJobId);
        }

        public static System.Uri GetProtocolUri(bool useSandbox, string clientId, string jobId)
        {
            // Same job URI as GetJobIdUri with "/protocol-entries" added.
            return new System.Uri(GetJobIdUri(useSandbox, clientId, jobId) + _ProtocolEntries);
        }
    }
}
