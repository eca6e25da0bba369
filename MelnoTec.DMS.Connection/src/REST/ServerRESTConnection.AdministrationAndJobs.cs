/*
 * Implements the administrative, configuration, notification and job operations of the REST server
 * connection. Each operation builds a request object, sends it with PerformRequest to a "dms/Core"
 * or "dms/FileBrowser" endpoint, and converts the reply between server-side and DMS types. Most
 * methods block on the request through Task.Run(...).Result and pass the result through Throw(),
 * which turns a failed result into an exception for synchronous callers. Some replies also update
 * state shared across the connection: MailConfiguration, Configuration (after its permissions are
 * rewritten through GetPermissionList) and the m_jobMessages queue, which
 * GetJobNotificationsInternal drains under a lock. The synchronous server-information and
 * child-entry methods delegate to their async counterparts.
 */
using MelnoTec.DMS.Connection.ServerV2;
using MelnoTec.DMS.Connection.Types;
using FileSystemEntryType = MelnoTec.DMS.Connection.Types.FileSystemEntryType;
using Notification = MelnoTec.DMS.Connection.Types.Notification;
using NotificationType = MelnoTec.DMS.Connection.Types.NotificationType;
using RequestResultType = MelnoTec.DMS.Connection.Types.RequestResultType;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using ServerV2 = MelnoTec.DMS.Connection.ServerV2;
using Types = MelnoTec.DMS.Connection.Types;
using String = System.String;
using LanguageSettings = MelnoTec.DMS.Connection.Types.LanguageSettings;

namespace MelnoTec.DMS.Connection.REST
{
    public partial class ServerRESTConnection : DMSConnection, IServerConnection
    {
        #region impersonalization

        /// <summary>
        /// Sends the given tokens to be dropped; no reply body is read, only success or failure
        /// through Throw().
        /// </summary>
        internal override void DropImpersonalisationTokensInternal(string[] tokens)
        {
            IsAuthenticated(true);


            DropImpersonalisationTokensRequest req = new DropImpersonalisationTokensRequest();
            req.Tokens = tokens;
            // Wrapping the async request in Task.Run and blocking on .Result makes the call
            // synchronous, and the awaited continuation runs on the thread pool rather than on the
            // caller's context.
            Task.Run(async () => { return await PerformRequest(HttpMethod.Post, "dms/Core/DropImpersonalisationTokens", req); }).Result.Throw();

        }

        internal override void DropApplicationImpersonalisationTokensInternal(string applicationName)
        {
            IsAuthenticated(true);

            DropApplicationImpersonalisationTokensRequest req = new DropApplicationImpersonalisationTokensRequest();
            req.ApplicationName = applicationName;

            Task.Run(async () => { return await PerformRequest(HttpMethod.Post, "dms/Core/DropApplicationImpersonalisationTokens", req); }).Result.Throw();
        }

        /// <summary>
        /// A LoginError reply becomes a DMSLoginException built from the response's Result, so
        /// callers can tell a rejected impersonation from other failures, which all go through
        /// Throw().
        /// </summary>
        internal override void ImpersonateInternal(string token, string applicationName)
        {
            IsAuthenticated(true);

            ImpersonateRequest req = new ImpersonateRequest();
            req.ApplicationName = applicationName;
            req.Token = token;

            CallResult<ImpersonateResult> ret = Task.Run(async () => { return await PerformRequest<ImpersonateRequest, ImpersonateResult>(HttpMethod.Post, "dms/Core/Impersonate", req); }).Result;
            if (ret.Type == ServerV2.RequestResultType.LoginError)
            {
                throw new DMSLoginException(ret.Response.Result.ToDMSType());
            }
            else
            {
                ret.Throw();
            }
        }

        #endregion

        #region configuration

        /// <summary>
        /// Returns the configuration parts of the requested groups, converted to DMS types.
        /// </summary>
        internal override ConfigurationPart[] GetConfigurationPartsInternal(string[] groupIds)
        {
            IsAuthenticated(true);

            GetConfigurationPartsRequest req = new GetConfigurationPartsRequest();
            req.GroupIds = groupIds;

            return Task.Run(async () => { return await PerformRequest<GetConfigurationPartsRequest, GetConfigurationPartsResult>(HttpMethod.Post, "dms/Core/GetConfigurationParts", req); }).Result.Throw().Parts.ToDMSArray();
        }

        internal override void SetConfigurationPartsInternal(ConfigurationPart[] parts)
        {
            IsAuthenticated(true);

            SetConfigurationPartsRequest req = new SetConfigurationPartsRequest();
            req.Parts = parts.ToServerArray();

            Task.Run(async () => { return await PerformRequest(HttpMethod.Post, "dms/Core/SetConfigurationParts", req); }).Result.Throw();
        }

        /// <summary>
        /// Reuses the GetConfigurationParts endpoint with an empty group id array and keeps only
        /// the Configurations map from the reply, placed in a new Dictionary that is returned to
        /// the caller.
        /// </summary>
        internal override IDictionary<string, string> GetConfigurationStringsInternal()
        {
            IsAuthenticated(true);

            GetConfigurationPartsRequest req = new GetConfigurationPartsRequest();
            req.GroupIds = new string[0];

            return new Dictionary<string, string>(Task.Run(async () => { return await PerformRequest<GetConfigurationPartsRequest, GetConfigurationPartsResult>(HttpMethod.Post, "dms/Core/GetConfigurationParts", req); }).Result.Throw().Configurations);
        }

        /// <summary>
        /// Sends only the Configurations map; Parts is left unset on the request, unlike
        /// SetConfigurationPartsInternal.
        /// </summary>
        internal override void SetConfigurationStringsInternal(IDictionary<string, string> configurations)
        {
            IsAuthenticated(true);

            SetConfigurationPartsRequest req = new SetConfigurationPartsRequest();
            req.Configurations = configurations.ToDictionary(k => k.Key, v => v.Value);

            Task.Run(async () => { return await PerformRequest(HttpMethod.Post, "dms/Core/SetConfigurationParts", req); }).Result.Throw();
        }

        #endregion

        #region System

        /// <summary>
        /// Besides returning the mail configuration, stores a converted copy in MailConfiguration;
        /// the reply is converted twice, once for the stored value and once for the return value.
        /// </summary>
        internal override Types.MailConnectionConfiguration GetMailConfigurationInternal()
        {
            IsAuthenticated(true);

            GetMailConfigurationResult ret = Task.Run(async () => { return await PerformRequest<GetMailConfigurationResult>(HttpMethod.Get, "dms/Core/GetMailConfiguration"); }).Result.Throw();
            MailConfiguration = ret.Configuration.ToDMSType();

            return ret.Configuration.ToDMSType();
        }

        internal override void SetMailConfigurationInternal(Types.MailConnectionConfiguration mcc)
        {
            IsAuthenticated(true);

            SetMailConfigurationRequest req = new SetMailConfigurationRequest();
            req.Configuration = mcc.ToServerType();
            Task.Run(async () => { return await PerformRequest(HttpMethod.Post, "dms/Core/SetMailConfiguration", req); }).Result.Throw();
        }

        internal override void GenerateNewMailCertificateInternal(string profileName)
        {
            IsAuthenticated(true);

            GenerateNewMailCertificateRequest req = new GenerateNewMailCertificateRequest();
            // The profile name is sent in the request's SmtpConfiguration field.
            req.SmtpConfiguration = profileName;

            // This lambda returns PerformRequest's task directly instead of awaiting it; Task.Run
            // unwraps the inner task, so the result is the same as in the neighbouring methods.
            Task.Run(() => { return PerformRequest(HttpMethod.Post, "dms/Core/GenerateNewMailCertificate", req); }).Result.Throw();
        }

        /// <summary>
        /// Only Timespans, DisplayedVersionFields and DefaultVersionIncrement reach the server, and
        /// the increment is sent as its ToString() text.
        /// </summary>
        internal override void ModifyDmsParametersInternal(DmsParameters dmsParams)
        {
            IsAuthenticated(true);

            ModifyDMSParametersRequest req = new ModifyDMSParametersRequest();
            req.Timespans = dmsParams.Timespans.ToRESTArray();
            req.DisplayedVersionFields = dmsParams.DisplayedVersionFields;
            req.DefaultVersionIncrement = dmsParams.DefaultVersionIncrement.ToString();

            Task.Run(async () => { return await PerformRequest(HttpMethod.Post, "dms/Core/ModifyDmsParameters", req); }).Result.Throw();
        }

        /// <summary>
        /// Acquires the named lock on the server before returning, without an IsAuthenticated
        /// check, and returns an EntryLock whose callback asks the server to release it.
        /// </summary>
        internal override EntryLock AcquireNamedLockInternal(string name)
        {
            AcquireNamedLockRequest req = new AcquireNamedLockRequest();
            req.Name = name;
            Task.Run(async () => { return await PerformRequest(HttpMethod.Post, "dms/Core/AcquireNamedLock", req); }).Result.Throw();

            // The release callback sends a request only while Connected and swallows every
            // exception, so releasing a lock after the connection is gone or the server fails
            // never throws.
            return new EntryLock(() =>
            {
                if (Connected)
                {
                    try
                    {
                        ReleaseNamedLockRequest req2 = new ReleaseNamedLockRequest();
                        req2.Name = name;

                        Task.Run(async () => { return await PerformRequest(HttpMethod.Post, "dms/Core/ReleaseNamedLock", req); }).Result.Throw();
                    }
                    catch { }
                }
            });
        }

        internal override void UpdateLanguagesInternal(LanguageSettings languageSettings)
        {
            UpdateLanguagesRequest req = new UpdateLanguagesRequest();

            // A null languageSettings yields a server LanguageSettings with both languages null,
            // because of the ?. accesses.
            req.LanguageSettings = new ServerV2.LanguageSettings { ApplicationLanguage = languageSettings?.ApplicationLanguage, ClientLanguage = languageSettings?.ClientLanguage };

            Task.Run(async () => { return await PerformRequest(HttpMethod.Post, "dms/Core/UpdateLanguages", req); }).Result.Throw();
        }

        internal override void UpdateCurrentClientLanguageInternal(string language)
        {
            UpdateCurrentClientLanguageRequest req = new UpdateCurrentClientLanguageRequest();

            req.CurrentLanguage = language;

            Task.Run(async () => { return await PerformRequest(HttpMethod.Post, "dms/Core/UpdateCurrentClientLanguage", req); }).Result.Throw();
        }
        /// <summary>
        /// Forwards recipients, copies, subject, mail profile and language unchanged.
        /// </summary>
        internal override void SendSystemMailInternal(string To, string[] cc, string[] bcc, string subject, string profile, string language)
        {
            SendSystemMailRequest req = new SendSystemMailRequest();
            req.MailTo = To;
            req.MailCc = cc;
            req.MailBcc = bcc;
            req.MailSubject = subject;
            req.ProfileName = profile;
            req.Language = language;

            Task.Run(async () => { return await PerformRequest(HttpMethod.Post, "dms/Core/SendSystemMail", req); }).Result.Throw();
        }
        #endregion

        /// <summary>
        /// Starts two-factor setup and converts the server's second-factor info with this
        /// connection passed to the conversion.
        /// </summary>
        internal override Types.SecondFactorInfo InitTwoFactorInternal()
        {
            IsAuthenticated(true);

            var response = Task.Run(async () => { return await this.PerformRequest<InitTwoFactorAuthResult>(System.Net.Http.HttpMethod.Get, "dms/Core/InitTwoFactor"); }).Result.Throw();
            return response.SecondFactorInfo.ToDMSType(this);
        }

        internal override void ConfirmTwoFactorInternal(string code)
        {
            IsAuthenticated(true);

            ConfirmTwoFactorAuthRequest req = new ConfirmTwoFactorAuthRequest();
            req.Code = code;
            var r = Task.Run(async () => { return await this.PerformRequest<ConfirmTwoFactorAuthRequest, ConfirmTwoFactorAuthResult>(System.Net.Http.HttpMethod.Post, "dms/Core/ConfirmTwoFactor", req); }).Result.Throw();
            // When confirmation returns a configuration, its permissions are rewritten through
            // GetPermissionList with m_srvAPI before it replaces Configuration, as
            // GetServerInformationInternalAsync also does.
            if (r.Configuration != null)
            {
                IEnumerable<string> perms = GetPermissionList(m_srvAPI, r.Configuration.Permissions);
                r.Configuration.Permissions = perms.ToArray();
                Configuration = r.Configuration.ToDMSType();
            }
        }

        #region notifications

        /// <summary>
        /// Takes the queued notifications of one job out of m_jobMessages and, for halt and error
        /// notifications, attaches a ServerRESTException built from their values.
        /// </summary>
        internal override Notification[] GetJobNotificationsInternal(int jobId)
        {
            IsAuthenticated(true);

            Notification[] ret;
            List<ServerV2.Notification> localMessages;

            // m_jobMessages is shared state; holding its lock while walking and removing nodes
            // keeps the linked list consistent with any code adding to it.
            lock (m_jobMessages)
            {
                localMessages = new List<ServerV2.Notification>();
                var node = m_jobMessages.First;

                while (node != null)
                {
                    // The walk moves node on before removing the current one, since
                    // LinkedList.Remove detaches a node and its Next would no longer lead through
                    // the list.
                    var next = node;
                    node = node.Next;

                    // Matching messages are removed and returned; any other message whose
                    // timestamp (Item2) is over one minute old is discarded. For example, when job
                    // 3 is queried, a message for job 7 stored 90 seconds ago is dropped, one
                    // stored 30 seconds ago stays.
                    if (next.Value.Item1.JobId == jobId)
                    {
                        localMessages.Add(next.Value.Item1.Notification);
                        m_jobMessages.Remove(next);
                    }
                    else
                    {
                        var timeDiff = DateTime.Now - next.Value.Item2;
                        if (timeDiff.TotalMinutes > 1)
                        {
                            m_jobMessages.Remove(next);
                        }
                    }
                }

                ret = localMessages.ToDMSArray();
            }

            // A JobHalt notification without "result_type" keeps no Error; with it, the result_*
            // values fill the exception fields.
            foreach (Notification n in ret.Where(e => e.Type == NotificationType.JobHalt))
            {
                ServerV2.RequestResultType resultType = ServerV2.RequestResultType.Ok;
                uint resultCode = 0;
                int resultCallId = 0;
                String resultMessage = null;

                if (n.Values.ContainsKey("result_type"))
                {
                    try
                    {
                        var type = (ServerV2.RequestResultType)Enum.Parse(typeof(ServerV2.RequestResultType), n.Values["result_type"]);
                        // Enum.Parse also accepts numeric text such as "99" that names no member;
                        // Enum.IsDefined catches that case. Either an undefined value or text
                        // Parse rejects makes the whole method return null.
                        if (Enum.IsDefined(typeof(ServerV2.RequestResultType), type))
                        {
                            resultType = type;
                        }
                        else
                        {
                            return null;
                        }
                    }
                    catch (ArgumentException)
                    {
                        return null;
                    }
                }
                else
                {
                    continue;
                }

                int callId;

                // A missing or non-numeric "result_callid" or "result_code" leaves the default 0.
                if (n.Values.ContainsKey("result_callid") && Int32.TryParse(n.Values["result_callid"], out callId))
                    resultCallId = callId;

                uint code;
                if (n.Values.ContainsKey("result_code") && UInt32.TryParse(n.Values["result_code"], out code))
                    resultCode = code;

                if (n.Values.ContainsKey("result_message"))
                    resultMessage = n.Values["result_message"];

                n.Error = new ServerRESTException(resultType, resultCallId, resultMessage, resultCode, this);
            }

            // JobError notifications use different keys: "type", "code" and "message".
            foreach (Notification n in ret.Where(e => e.Type == NotificationType.JobError))
            {
                var resultType = ServerV2.RequestResultType.Ok;
                uint resultCode = 0;
                int resultCallId = 0;
                String resultMessage = null;

                try
                {
                    // A missing "type" key or text that is not a result type name falls back to
                    // Failed.
                    resultType = (ServerV2.RequestResultType)Enum.Parse(typeof(ServerV2.RequestResultType), n.Values["type"]);
                }
                catch
                {
                    resultType = ServerV2.RequestResultType.Failed;
                }

                try
                {
                    // The "code" value becomes the call id while resultCode stays 0; a missing or
                    // non-numeric value leaves the call id at 0.
                    resultCallId = Int32.Parse(n.Values["code"]);
                }
                catch { }

                if (n.Values.ContainsKey("message"))
                    resultMessage = n.Values["message"];

                n.Error = new ServerRESTException(resultType, resultCallId, resultMessage, resultCode, this);
            }

            return ret;
        }

        #endregion

        #region jobs

        internal override void CancelBackgroundJobInternal(int jobId)
        {
            IsAuthenticated(true);

            CancelBackgroundJobRequest req = new CancelBackgroundJobRequest();
            req.JobId = jobId;

            Task.Run(async () => { return await PerformRequest(HttpMethod.Post, "dms/Core/CancelBackgroundJob", req); }).Result.Throw();
        }

        internal override void ResumeBackgroundJobInternal(int jobId, Dictionary<string, string> arguments)
        {
            IsAuthenticated(true);

            ResumeBackgroundJobRequest req = new ResumeBackgroundJobRequest();
            req.JobId = jobId;
            req.Arguments = arguments.Clone();

            Task.Run(async () => { return await PerformRequest(HttpMethod.Post, "dms/Core/ResumeBackgroundJob", req); }).Result.Throw();
        }

        #endregion

        /// <summary>
        /// Synchronous wrapper; authentication is checked here and again inside the async method.
        /// </summary>
        internal override ServerInformations GetServerInformationInternal()
        {
            IsAuthenticated(true);

            return Task.Run(async () => { return await GetServerInformationInternalAsync(); }).Result;
        }

        internal override async Task<ServerInformations> GetServerInformationInternalAsync()
        {
            IsAuthenticated(true);

            // Here Throw() is applied to the pending task, so the failure check happens as part of
            // the await.
            GetServerInformationResult ret = await PerformRequest<GetServerInformationResult>(HttpMethod.Get, "dms/Core/GetServerInformation").Throw();

            ServerInformations r = new ServerInformations
            {
                InformationValues = ret.States.ToDMSArray(),
                ImpersonalisationTokens = ret.ImpersonalisationTokens.ToDMSArray()
            };

            // When the reply has no configuration, the returned information carries whatever
            // Configuration the connection already held.
            if (ret.Configuration != null)
            {
                IEnumerable<string> perms = GetPermissionList(m_srvAPI, ret.Configuration.Permissions);
                ret.Configuration.Permissions = perms.ToArray();
                Configuration = ret.Configuration.ToDMSType();
            }

            r.Configuration = Configuration;

            return r;
        }

        /// <summary>
        /// Returns the saved logins converted to DMS types.
        /// </summary>
        internal override IEnumerable<Types.SavedLogin> GetSavedLoginsInternal()
        {
            IsAuthenticated(true);

            return Task.Run(async () => { return await PerformRequest<GetSavedLoginsResult>(HttpMethod.Get, "dms/Core/GetSavedLogins"); }).Result.Throw().Logins.ToDMSArray();
        }

        #region filesystem methods

        /// <summary>
        /// Synchronous wrapper that blocks on GetChildEntriesInternalAsync, which performs the
        /// authentication check.
        /// </summary>
        internal override EntriesResult GetChildEntriesInternal(string parent, FileSystemEntryType types)
        {
            return Task.Run(async () => { return await GetChildEntriesInternalAsync(parent, types); }).Result;
        }

        internal override async Task<EntriesResult> GetChildEntriesInternalAsync(string parent, FileSystemEntryType types)
        {
            IsAuthenticated(true);

            GetChildEntriesRequest req = new GetChildEntriesRequest();
            req.Parent = parent;
            req.Types = types.ToRESTType(this);
            EntriesResult rv = new EntriesResult();

            // A PermissionDenied failure is turned into the PermissionDenied flag with Entries and
            // Credentials left unset; every other exception propagates to the caller.
            try
            {
                GetChildEntriesResult res = await PerformRequest<GetChildEntriesRequest, GetChildEntriesResult>(HttpMethod.Post, "dms/FileBrowser/GetChildEntries", req).Throw();
                rv.Entries = res.Entries.ToDMSArray();
                // Credentials may be absent from the reply, in which case rv.Credentials stays
                // null.
                rv.Credentials = res.Credentials?.ToDMSArray();
            }
            catch (DMSException ex) when (ex.Type == Types.RequestResultType.PermissionDenied)
            {
                rv.PermissionDenied = true;
            }
            return rv;
        }

        #endregion
    }
}
