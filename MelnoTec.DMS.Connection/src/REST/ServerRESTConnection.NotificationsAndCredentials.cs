/*
 * Turns batches of server notifications into item-change events and wraps the credential and rule
 * endpoints of the REST server as blocking calls. DispatchNotifications sorts incoming
 * notifications by type, keeps only the latest one per item for most file-system and credential
 * kinds, and raises a single DoItemNotifications event per batch. Notification types it does not
 * handle go one by one to DispatchNotification. Each credential method calls
 * IsAuthenticated(true), builds a request object, converts DMS types with
 * ServerRESTTypeConversions, runs PerformRequest on the thread pool and waits for its result.
 * GenerateChallengeResponseData builds the key and device data for the challenge-response protocol
 * from AppId and a server id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using MelnoTec.Common;
using MelnoTec.DMS.Connection.ServerV2;
using MelnoTec.DMS.Connection.Types;
using MelnoTec.DMS.PAC;
using CredObject = MelnoTec.DMS.Connection.Types.CredObject;
using CredObjectType = MelnoTec.DMS.Connection.Types.CredObjectType;
using CredRule = MelnoTec.DMS.Connection.Types.CredRule;
using Credential = MelnoTec.DMS.Connection.Types.Credential;
using SavedLogin = MelnoTec.DMS.Connection.Types.SavedLogin;
using SaveRulesInfo = MelnoTec.DMS.Connection.Types.SaveRulesInfo;
using Notification = MelnoTec.DMS.Connection.ServerV2.Notification;
using NotificationType = MelnoTec.DMS.Connection.ServerV2.NotificationType;

namespace MelnoTec.DMS.Connection.REST
{
    public partial class ServerRESTConnection : DMSConnection, IServerConnection
    {
        /// <summary>
        /// Collects notifications into separate buckets so that the batch can be reordered and
        /// deduplicated, then fires one event for the whole array. Because ToDictionary throws
        /// ArgumentException on duplicate keys, a notification whose Values repeat a key aborts the
        /// whole batch.
        /// </summary>
        private void DispatchNotifications(Notification[] notify)
        {
            // Holds favorite and recent-edit notifications in arrival order; the other buckets are
            // appended to it after the loop.
            List<DMSItemNotification> notifyList = new List<DMSItemNotification>();

            // Not written to by any case below, so it never contributes to the event.
            Dictionary<string, DMSItemNotification> credNotifyList = new Dictionary<string, DMSItemNotification>();

            // Keyed by item name, so a later credential change for the same item replaces the
            // earlier one instead of adding a second entry.
            Dictionary<string, DMSItemNotification> changedCredentialNotifyList = new Dictionary<string, DMSItemNotification>();

            Dictionary<string, DMSItemNotification> addedList = new Dictionary<string, DMSItemNotification>();

            Dictionary<string, DMSItemNotification> removedList = new Dictionary<string, DMSItemNotification>();

            Dictionary<string, DMSItemNotification> changedList = new Dictionary<string, DMSItemNotification>();

            // A plain list rather than a dictionary, so every lock change for an item is kept,
            // including repeats.
            List<DMSItemNotification> lockChangedList = new List<DMSItemNotification>();

            foreach (Notification n in notify)
            {
                switch (n.Type)
                {
                    case NotificationType.FSEntryAdded:
                        {
                            Dictionary<string, string> values =
                                n.Values.ToDictionary(v => v.Key, v => v.Value);

                            // A notification without a "parent" or "item" key is skipped; continue
                            // moves to the next notification, not out of the switch.
                            if (!values.ContainsKey("parent"))
                                continue;
                            string parentName = values["parent"];
                            if (!values.ContainsKey("item"))
                                continue;
                            string itemName = values["item"];

                            // An empty item name cannot serve as a dictionary key for
                            // deduplication, so the notification is dropped.
                            if (string.IsNullOrEmpty(itemName))
                                continue;

                            // Last one wins: if "A" is added twice and "B" once, addedList ends
                            // with two entries, and A's entry carries the values of the second
                            // notification.
                            if (addedList.ContainsKey(itemName))
                                addedList[itemName] = new DMSItemNotification(DMSItemNotification.NotificationType.ItemAdded,
                                    values);
                            else
                                addedList.Add(itemName, new DMSItemNotification(DMSItemNotification.NotificationType.ItemAdded,
                                    values));
                        }
                        break;

                    case NotificationType.FSEntryRemoved:
                        {
                            Dictionary<string, string> values =
                                n.Values.ToDictionary(v => v.Key, v => v.Value);

                            if (!values.ContainsKey("parent"))
                                continue;
                            string parentName = values["parent"];
                            if (!values.ContainsKey("item"))
                                continue;
                            string itemName = values["item"];

                            if (string.IsNullOrEmpty(itemName))
                                continue;

                            // Same last-one-wins rule as for additions, kept in its own bucket so
                            // that an add and a remove of the same item both survive.
                            if (removedList.ContainsKey(itemName))
                                removedList[itemName] = new DMSItemNotification(DMSItemNotification.NotificationType.ItemRemoved,
                                    values);
                            else
                                removedList.Add(itemName, new DMSItemNotification(DMSItemNotification.NotificationType.ItemRemoved,
                                    values));
                        }
                        break;

                    case NotificationType.FSEntryChanged:
                        {
                            Dictionary<string, string> values =
                                n.Values.ToDictionary(v => v.Key, v => v.Value);

                            // Unlike additions and removals, a change only needs "item"; "parent"
                            // is not checked.
                            if (!values.ContainsKey("item"))
                                continue;
                            string itemName = values["item"];

                            if (string.IsNullOrEmpty(itemName))
                                continue;

                            if (changedList.ContainsKey(itemName))
                                changedList[itemName] = new DMSItemNotification(DMSItemNotification.NotificationType.ItemChanged,
                                    values);
                            else
                                changedList.Add(itemName, new DMSItemNotification(DMSItemNotification.NotificationType.ItemChanged,
                                    values));
                        }
                        break;

                    case NotificationType.FSEntryLockChanged:
                        {
                            Dictionary<string, string> values =
                                n.Values.ToDictionary(v => v.Key, v => v.Value);

                            // Skips lock changes without a usable item name but does not
                            // deduplicate the rest.
                            if (!values.ContainsKey("item") ||
                                string.IsNullOrEmpty(values["item"]))
                                continue;

                            lockChangedList.Add(new DMSItemNotification(DMSItemNotification.NotificationType.ItemLockChanged,
                                values));
                        }
                        break;

                    case NotificationType.CredentialChange:
                        {
                            Dictionary<string, string> values =
                                n.Values.ToDictionary(v => v.Key, v => v.Value);

                            if (!values.ContainsKey("item"))
                                continue;
                            string itemName = values["item"];

                            if (string.IsNullOrEmpty(itemName))
                                continue;

                            if (changedCredentialNotifyList.ContainsKey(itemName))
                                changedCredentialNotifyList[itemName] = new DMSItemNotification(
                                    DMSItemNotification.NotificationType.ItemCredentialsChanged, values);
                            else
                                changedCredentialNotifyList.Add(itemName, new DMSItemNotification(
                                    DMSItemNotification.NotificationType.ItemCredentialsChanged, values));
                        }
                        break;

                    case NotificationType.FavoriteAdded:
                        {
                            Dictionary<string, string> values =
                                n.Values.ToDictionary(v => v.Key, v => v.Value);

                            // Favorite additions and removals need an "item" key but may carry an
                            // empty name, since they are not keyed by it.
                            if (!values.ContainsKey("item"))
                                continue;

                            notifyList.Add(new DMSItemNotification(DMSItemNotification.NotificationType.FavoriteAdded, values));
                        }
                        break;

                    case NotificationType.FavoriteRemoved:
                        {
                            Dictionary<string, string> values =
                                n.Values.ToDictionary(v => v.Key, v => v.Value);

                            if (!values.ContainsKey("item"))
                                continue;

                            notifyList.Add(new DMSItemNotification(DMSItemNotification.NotificationType.FavoriteRemoved, values));
                        }
                        break;

                    case NotificationType.FavoriteChanged:
                        {
                            Dictionary<string, string> values =
                                n.Values.ToDictionary(v => v.Key, v => v.Value);

                            // Favorite changes and recent-edit changes are passed on with whatever
                            // values arrived; no key is required.
                            notifyList.Add(new DMSItemNotification(DMSItemNotification.NotificationType.FavoriteChanged, values));
                        }
                        break;

                    case NotificationType.RecentEditsChanged:
                        {
                            Dictionary<string, string> values =
                                n.Values.ToDictionary(v => v.Key, v => v.Value);

                            notifyList.Add(new DMSItemNotification(DMSItemNotification.NotificationType.RecentEditsChanged,
                                values));
                        }
                        break;

                    default:
                        // unknown type
                        DispatchNotification(n);
                        break;
                }
            }

            // Fixed order of the final list: favorites and recent edits in arrival order, then
            // credential changes, additions, removals, content changes and finally lock changes.
            notifyList.AddRange(changedCredentialNotifyList.Values);
            notifyList.AddRange(addedList.Values);
            notifyList.AddRange(removedList.Values);
            notifyList.AddRange(changedList.Values);
            notifyList.AddRange(lockChangedList);

            // No event is raised for a batch that produced no item notifications, for example one
            // holding only unknown types.
            if (notifyList.Count > 0)
                DoItemNotifications(this, new DMSItemNotificationEventArgs(notifyList));
        }

        private void PerformApplicationKill(Notification n)
        {
            Dictionary<string, string> values = n.Values.ToDictionary(v => v.Key, v => v.Value);
            int timeoutSeconds = 300;

            if (values.ContainsKey("message"))
            {
                string message = values["message"];
            }

            if (values.ContainsKey("timeout"))
                int.TryParse(values["timeout"], out timeoutSeconds);
        }

        /// <summary>
        /// Sends the parent and the requested object types, and converts each returned object back
        /// to the DMS type. A null types array makes Select throw ArgumentNullException before any
        /// request is made.
        /// </summary>
        internal override CredObject[] GetCredObjectsInternal(string parent, CredObjectType[] types)
        {
            IsAuthenticated(true);

            GetObjectsRequest req = new GetObjectsRequest();
            req.Parent = parent;
            req.Types = types.Select(t => ServerRESTTypeConversions.ToRESTType(t)).ToArray();
            // Task.Run followed by .Result blocks the calling thread until the HTTP call finishes.
            // Running the async call on the thread pool keeps its continuations off the caller's
            // synchronization context. An exception inside the task reaches the caller wrapped in
            // AggregateException.
            GetObjectsResult res = Task.Run<CallResult<GetObjectsResult>>(async () =>
                await PerformRequest<GetObjectsRequest, GetObjectsResult>(
                    System.Net.Http.HttpMethod.Post, "dms/Credentials/GetObjects", req)).Result.Throw();

            return res.Objects.Select(o => ServerRESTTypeConversions.ToDMSType(o)).ToArray();
        }

        /// <summary>
        /// Returns the rules of one object, and reports through the out parameters whether
        /// inheritance is stopped and whether inaccessible items are hidden. The nullable value is
        /// passed on exactly as the server sent it.
        /// </summary>
        internal override CredRule[] GetCredRulesInternal(string obj, out bool stopInheritance, out bool? hideInaccesible)
        {
            IsAuthenticated(true);

            GetRulesRequest req = new GetRulesRequest();
            req.Obj = obj;
            GetRulesResult res = Task.Run<CallResult<GetRulesResult>>(async () =>
                await PerformRequest<GetRulesRequest, GetRulesResult>(
                    System.Net.Http.HttpMethod.Post, "dms/Credentials/GetRules", req)).Result.Throw();
            stopInheritance = res.StopInheritance;
            hideInaccesible = res.HideInaccessible;

            return ServerRESTTypeConversions.ToDMSArray(res.Rules);
        }

        /// <summary>
        /// Writes the full rule set of one object in a single POST, together with both inheritance
        /// flags and the source name and display name.
        /// </summary>
        internal override void SaveCredRulesInternal(string obj, CredRule[] rules, bool stopInheritance,
            bool? hideInaccessible, string sourceName, string sourceDisplayName)
        {
            IsAuthenticated(true);

            SaveRulesRequest req = new SaveRulesRequest();
            req.Obj = obj;
            req.Rules = ServerRESTTypeConversions.ToServerArray(rules);
            req.StopInheritance = stopInheritance;
            req.HideInaccessible = hideInaccessible;
            req.SourceName = sourceName;
            req.SourceDisplayName = sourceDisplayName;

            Task.Run<CallResult<object>>(async () =>
                await PerformRequest<SaveRulesRequest>(
                    System.Net.Http.HttpMethod.Post, "dms/Credentials/SaveRules", req)).Result.Throw();
        }

        /// <summary>
        /// Asks the server which credentials apply to the given object and converts the returned
        /// array to DMS credentials.
        /// </summary>
        internal override Credential[] GetCredentialsInternal(string obj)
        {
            IsAuthenticated(true);

            GetCredentialsRequest req = new GetCredentialsRequest();
            req.Obj = obj;
            GetCredentialsResult res = Task.Run<CallResult<GetCredentialsResult>>(async () =>
                await PerformRequest<GetCredentialsRequest, GetCredentialsResult>(
                    System.Net.Http.HttpMethod.Post, "dms/Credentials/GetCredentials", req)).Result.Throw();

            return ServerRESTTypeConversions.ToDMSArray(res.Credentials);
        }

        internal override CredRule[] GetConnectionRulesInternal()
        {
            IsAuthenticated(true);

            // A GET without a request body, since server-wide rules need no object reference.
            GetServerRulesResult res = Task.Run<CallResult<GetServerRulesResult>>(async () =>				
                await PerformRequest<GetServerRulesResult>(
                    System.Net.Http.HttpMethod.Get, "dms/Credentials/GetServerRules")).Result.Throw();

            return ServerRESTTypeConversions.ToDMSArray(res.Rules);
        }

        /// <summary>
        /// Builds the list locally without a server call: eight credentials are always included,
        /// and up to three more depend on Configuration.HasPermission. The result therefore has 8
        /// to 11 entries.
        /// </summary>
        internal override IEnumerable<Credential> GetConnectionCredentialsInternal()
        {
            List<Credential> ret = new List<Credential>();

            ret.Add(Credential.Login);

            // When granted, user management sits directly after Login in the returned list.
            if (Configuration.HasPermission("user_mgr_enabled"))
                ret.Add(Credential.UserManagement);

            ret.Add(Credential.ChangeServerCredentials);
            ret.Add(Credential.CustomArchiveTimespan);
            ret.Add(Credential.DropLocks);
            ret.Add(Credential.Favorites);
            ret.Add(Credential.ModifyFields);
            ret.Add(Credential.HostView);
            ret.Add(Credential.PACCheckout);

            if (Configuration.HasPermission(DMS_PARAMETERS))
                ret.Add(Credential.ChangeDMSParameters);

            if (Configuration.HasPermission("impersonalisation"))
                ret.Add(Credential.ImpersonateUser);

            return ret;
        }

        /// <summary>
        /// Replaces the server-wide rules with the converted array.
        /// </summary>
        internal override void SaveConnectionRulesInternal(CredRule[] rules)
        {
            IsAuthenticated(true);

            SaveServerRulesRequest req = new SaveServerRulesRequest();
            req.Rules = ServerRESTTypeConversions.ToServerArray(rules);

            Task.Run<CallResult<object>>(async () =>
                await PerformRequest<SaveServerRulesRequest>(
                    System.Net.Http.HttpMethod.Post, "dms/Credentials/SaveServerRules", req)).Result.Throw();
        }

        /// <summary>
        /// The hint text is passed through tr._ so it is translated before display.
        /// </summary>
        public override string WarnTextDiskQuota => tr._("Wenden Sie sich bitte an Ihren Administrator, um zusätzlichen Speicherplatz zu erhalten.");

        /// <summary>
        /// Overload that saves rules for several objects in one request, built from SaveRulesInfo
        /// entries instead of a single object and flag set.
        /// </summary>
        internal override void SaveCredRulesInternal(SaveRulesInfo[] saveRulesInfo)
        {
            IsAuthenticated(true);

            SaveCredRulesRequest req = new SaveCredRulesRequest();
            req.Rules = ServerRESTTypeConversions.ToServerArray(saveRulesInfo);

            Task.Run<CallResult<object>>(async () =>
                await PerformRequest<SaveCredRulesRequest>(
                    System.Net.Http.HttpMethod.Post, "dms/Credentials/SaveCredRules", req)).Result.Throw();
        }

        /// <summary>
        /// An empty array is rejected with ArgumentException before any request is sent. A null
        /// array is not rejected here and goes on to the conversion and the request. The call goes
        /// to the Core endpoint rather than to Credentials.
        /// </summary>
        internal override void DropSavedLoginsInternal(SavedLogin[] logins)
        {
            IsAuthenticated(true);
            if ((logins != null) && (logins.Length == 0))
                throw new ArgumentException();

            DropSavedLoginsRequest req = new DropSavedLoginsRequest();
            req.Logins = ServerRESTTypeConversions.ToServerArray(logins);

            Task.Run<CallResult<object>>(async () =>
                await PerformRequest<DropSavedLoginsRequest>(
                    System.Net.Http.HttpMethod.Post, "dms/Core/DropSavedLogins", req)).Result.Throw();
        }

        #region Challenge Response Protocol

        /// <summary>
        /// Both static properties forward to ServerConnection, so every connection shares one
        /// crypto provider and one device name.
        /// </summary>
        public static IChallengeResponseCrypto ChallengeResponseCrypto => ServerConnection.ChallengeResponseCrypto;

        public static string DeviceName => ServerConnection.DeviceName;

        /// <summary>
        /// Returns null in three cases: AppId or serverId is empty, the crypto provider returns no
        /// key, or key generation throws. Callers must therefore handle a null result.
        /// </summary>
        private ChallengeResponseData GenerateChallengeResponseData(string serverId)
        {
            if (string.IsNullOrEmpty(AppId) || string.IsNullOrEmpty(serverId))
                return null;

            try
            {
                // The key is tied to the application and the server. For AppId "app" and serverId
                // "s1", the key name is "app-s1".
                ChallengeResponseKey crk =
                    ChallengeResponseCrypto.GenerateChallengeResponseKey(string.Format("{0}-{1}", AppId, serverId));
                if (crk == null)
                    return null;

                return new ChallengeResponseData()
                {
                    PublicKey = crk.PublicKey,
                    KeyId = crk.KeyId,
                    Description = string.Format("[{0}] {1}", Environment.UserName, Environment.MachineName),
                    DeviceId = ChallengeResponseCrypto.GenerateDeviceId(AppId),
                };
            }
            catch (Exception e)
            {
                // Failures are logged and swallowed. The method then falls through to return null
                // instead of passing the exception on.
                Logging.WriteError("Unable to generate challenge response keys.");
                Logging.WriteException(e);
            }

            return null;
        }

        #endregion
    }
}
