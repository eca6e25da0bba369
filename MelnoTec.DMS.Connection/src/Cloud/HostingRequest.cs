/*
 * Asks the cloud service for a detail view with its check and process templates, and sends JSON
 * requests to it. Each public method first calls the REST endpoint through
 * CloudConnectionHelper.PerformCloudRequest and blocks on the result. It falls back to the WCF
 * request service when that call returns null, which happens on 403, 404 or a JSON null body.
 * Detail views are accepted only after all three RSA signatures verify. Sent requests carry a
 * SHA-256 hex hash of the JSON with a fixed suffix.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using System.Threading.Tasks;
using MelnoTec.Common;
using MelnoTec.DMS.Connection.CloudServiceV1;
using MelnoTec.DMS.Connection.REST;
using MelnoTec.DMS.Connection.Types;

namespace MelnoTec.DMS.Connection.Cloud
{
    public class HostingRequest
    {
        /// <summary>
        /// The out values stay null unless the server answers Ok and every signature verifies.
        /// Exceptions thrown inside Task.Run reach the caller through .Result wrapped in an
        /// AggregateException.
        /// </summary>
        public static bool GetDetailView(
            string updateID, 
            string clientVersion,
            out string detailView,
            out string[] checkTemplate, 
            out string[] processTemplate)
        {
            detailView = null;
            checkTemplate = null;
            processTemplate = null;

            var req = new CloudServerV2.GetDetailViewRequest();
            req.UpdateID = updateID;
            req.ClientVersion = clientVersion; 

            CloudServerV2.GetDetailViewResult resp = null;
            // The await runs on a thread-pool task, and the caller then blocks on its Result,
            // which makes this method synchronous.
            resp = Task.Run(async () =>
            {
                try
                {
                    return await CloudConnectionHelper.PerformCloudRequest<
                        CloudServerV2.GetDetailViewRequest, 
                        CloudServerV2.GetDetailViewResult>(
                        System.Net.Http.HttpMethod.Post,
                        "https://cloud.dms-hosting.example/Cloud", "GetDetailView", null, req);
                }
                catch (REST.HttpStatusException e) when (e.StatusCode == System.Net.HttpStatusCode.Forbidden || e.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    return null;
                }
                catch (REST.HttpStatusException e) when (e.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    throw new DMSException(RequestResultType.DataCorrupted, 0,
                        "Ungültige Daten vom Server empfangen");
                }
            }).Result;

            // A null resp means the REST call gave 403, 404 or a JSON null. The same question is
            // then asked over WCF with the V1 types.
            if (resp == null)
            {
                return GetDetailViewWCF(updateID, clientVersion, out detailView, out checkTemplate,
                    out processTemplate);
            }
            
            if (resp.Result == CloudServerV2.GetDetailViewResultType.Ok)
            {
                // All three parts must pass. If any signature fails, the method throws
                // DataCorrupted and the outs stay null.
                if (!RSA_Helper.CheckSignature(resp.DetailView, resp.DetailViewSignature)
                    || !RSA_Helper.CheckSignature(resp.CheckTemplate, resp.CheckTemplateSignature)
                    || !RSA_Helper.CheckSignature(resp.ProcessTemplate, resp.ProcessTemplateSignature))
                {
                    throw new DMSException(RequestResultType.DataCorrupted, 0,
                        "Ungültige Daten vom Server empfangen");
                }

                detailView = resp.DetailView;
                checkTemplate = resp.CheckTemplate;
                processTemplate = resp.ProcessTemplate;
            }
            else if (resp.Result == CloudServerV2.GetDetailViewResultType.InvalidClientVersion)
            {
                // The server's MinClientVersion becomes the exception message, with code -1.
                throw new DMSException(RequestResultType.InvalidVersion, -1, resp.MinClientVersion);
            }
            else if (resp.Result == CloudServerV2.GetDetailViewResultType.Error)
            {
                // Only Error returns false. A result value other than the three handled ones
                // reaches return true with the outs still null.
                return false;
            }
            

            return true;
        }

        /// <summary>
        /// This mirrors GetDetailView on the WCF contract. The client is disposed before resp is
        /// read, and a MessageSecurityException becomes DataCorrupted.
        /// </summary>
        static bool GetDetailViewWCF(string updateID, string clientVersion, out string detailView, out string[] checkTemplate, out string[] processTemplate)
        {
            detailView = null;
            checkTemplate = null;
            processTemplate = null;
            
            CloudServiceV1.GetDetailViewRequest req = new CloudServiceV1.GetDetailViewRequest();
            req.UpdateID = updateID;
            req.ClientVersion = clientVersion;

            CloudServiceV1.GetDetailViewResult resp = null;
            using (var server = CloudConnectionHelper.GetDMSRequestService("https://cloud.dms-hosting.example/Cloud", "DMSRequestService"))
            {
                try
                {
                    resp = server.GetDetailView(req);
                }
                catch (System.ServiceModel.Security.MessageSecurityException)
                {
                    throw new DMSException(RequestResultType.DataCorrupted, 0,
                        "Ungültige Daten vom Server empfangen");
                }
            }

            if (resp.Result == CloudServiceV1.GetDetailViewResultType.Ok)
            {
                if (!RSA_Helper.CheckSignature(resp.DetailView, resp.DetailViewSignature)
                    || !RSA_Helper.CheckSignature(resp.CheckTemplate, resp.CheckTemplateSignature)
                    || !RSA_Helper.CheckSignature(resp.ProcessTemplate, resp.ProcessTemplateSignature))
                {
                    throw new DMSException(RequestResultType.DataCorrupted, 0,
                        "Ungültige Daten vom Server empfangen");
                }

                detailView = resp.DetailView;
                checkTemplate = resp.CheckTemplate;
                processTemplate = resp.ProcessTemplate;
            }
            else if (resp.Result == CloudServiceV1.GetDetailViewResultType.InvalidClientVersion)
            {
                throw new DMSException(RequestResultType.InvalidVersion, -1, resp.MinClientVersion);
            }
            else if (resp.Result == CloudServiceV1.GetDetailViewResultType.Error)
            {
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Returns true only for an Ok result. error takes the server's Errormessage in both cases.
        /// A 401 is logged and rethrown as a plain Exception, which reaches the caller wrapped by
        /// .Result.
        /// </summary>
        public static bool SendRequest(string updateID, string clientVersion, string jsonRequest, out string error)
        {
            CloudServerV2.SendRequestRequest req = new CloudServerV2.SendRequestRequest();
            req.JsonRequest = jsonRequest;
            // The hash covers exactly the JSON that is sent. For jsonRequest "{}", the string
            // "{}_ck" is hashed.
            req.Hash = CreateHash(req.JsonRequest).ToHexString();
            req.UpdateID = updateID;
            req.ClientVersion = clientVersion;

            CloudServerV2.SendRequestResult resp = null;
            resp = Task.Run(async () =>
            {
                try
                {
                    return await CloudConnectionHelper.PerformCloudRequest<
                        CloudServerV2.SendRequestRequest, CloudServerV2.SendRequestResult>(
                        System.Net.Http.HttpMethod.Post,
                        "https://cloud.dms-hosting.example/Cloud", "SendRequest", null, req);
                }
                catch (REST.HttpStatusException e) when (e.StatusCode == System.Net.HttpStatusCode.Forbidden || e.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    return null;
                }
                catch (REST.HttpStatusException e) when (e.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    MelnoTec.Common.Logging.WriteException(e);
                    throw new Exception("Authentifizierung am Server nicht erfolgreich.");
                }
            }).Result;

            if (resp == null)
            {
                return SendRequestWCF(updateID, clientVersion, jsonRequest, out error);
            }

            error = resp.Errormessage;

            return resp.Result == CloudServerV2.SendRequestResultType.Ok;
        }

        /// <summary>
        /// This is the WCF counterpart of SendRequest, with the same hash and fields. A
        /// MessageSecurityException is logged and turned into the same authentication Exception.
        /// </summary>
        static bool SendRequestWCF(string updateID, string clientVersion, string jsonRequest,out string error)
        {
            CloudServiceV1.SendRequestRequest req = new CloudServiceV1.SendRequestRequest();
            req.JsonRequest = jsonRequest;
            req.Hash = CreateHash(req.JsonRequest).ToHexString();
            req.UpdateID = updateID;
            req.ClientVersion = clientVersion;

            CloudServiceV1.SendRequestResult resp = null;
            using (var server = CloudConnectionHelper.GetDMSRequestService("https://cloud.dms-hosting.example/Cloud", "DMSRequestService"))
            {
                try
                {
                    resp = server.SendRequest(req);
                }
                catch (System.ServiceModel.Security.MessageSecurityException ex)
                {
                    MelnoTec.Common.Logging.WriteException(ex);

                    throw new Exception("Authentifizierung am Server nicht erfolgreich.");
                }
            }
            error = resp.Errormessage;
            return resp.Result == CloudServiceV1.SendRequestResultType.Ok;
        }

        /// <summary>
        /// Appends "_ck" and returns the raw SHA-256 digest, which is 32 bytes. Callers hex-encode
        /// it.
        /// </summary>
        static byte[] CreateHash(string req)
        {
            return Hash.CalculateHash(req + "_ck", HashType.SHA256);
        }
    }
}
