// Stand-in for the DMS server (not the real server): the calls of the client's server configuration -
// users, groups and password policies (user management), the users and groups rights are given to,
// the server's own rules, configuration parts and settings, the DMS parameters, the mail
// configuration, saved logins and named locks - answered from and applied to the Store.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using StandInServer;

namespace DmsServer
{
    internal partial class Api
    {
        private Reply HandleConfig(Request req, JsonElement body, Session session)
        {
            if (req.Match("POST", "dms/Credentials/GetObjects") != null)
                return GetObjects(body);
            if (req.Match("GET", "dms/Credentials/GetServerRules") != null)
                return Reply.Ok(new { stopInheritance = false, rules = m_store.ServerRules.Select(r => ToCredRule(r, null, false)).ToArray() });
            if (req.Match("POST", "dms/Credentials/SaveServerRules") != null)
                return SaveServerRules(session, body);
            if (req.Match("POST", "dms/Core/GetConfigurationParts") != null)
                return GetConfigurationParts(body);
            if (req.Match("POST", "dms/Core/SetConfigurationParts") != null)
                return SetConfigurationParts(body);
            if (req.Match("POST", "dms/Core/ModifyDmsParameters") != null)
                return ModifyDmsParameters(session, body);
            if (req.Match("GET", "dms/Core/GetMailConfiguration") != null)
                return Reply.Ok(new { configuration = OutgoingMail() });
            if (req.Match("POST", "dms/Core/SetMailConfiguration") != null)
                return SetMailConfiguration(body);
            if (req.Match("GET", "dms/Core/GetSavedLogins") != null)
                return Reply.Ok(new { logins = m_store.Keys.Where(k => k.Value.User == session.User).Select(k => new { id = k.Key }).ToArray() });
            if (req.Match("POST", "dms/Core/AcquireNamedLock") != null)
                return AcquireName(session, m_store.NamedLocks, body.Str("name"));
            if (req.Match("POST", "dms/Core/ReleaseNamedLock") != null)
                return ReleaseName(session, m_store.NamedLocks, body.Str("name"), false);
            if (req.Match(req.Method, "dms/UserManagement/*") is string[] um)
                return UserManagement(session, req.Method, um[0], body);
            return null;
        }

        #region Rights

        private CredObject ToCredObject(User u) => new CredObject { Id = u.Id, Type = CredObjectType.User, Name = u.DisplayName, Login = u.Name, Description = u.Description };

        private static CredObject ToCredObject(Group group) => new CredObject { Id = group.Id, Type = CredObjectType.Group, Name = group.Name, Description = group.Description };

        private CredRule ToCredRule(Rule rule, string resourceId, bool inherited)
        {
            var user = m_store.Users.FirstOrDefault(u => u.Id == rule.ObjectId);
            var group = m_store.Groups.FirstOrDefault(g => g.Id == rule.ObjectId);
            return new CredRule
            {
                ResourceId = resourceId,
                Object = user != null ? ToCredObject(user) : group != null ? ToCredObject(group) : new CredObject { Id = rule.ObjectId, Type = CredObjectType.Unknown },
                Allowed = Store.Split(rule.Allowed), Denied = Store.Split(rule.Denied), Inherited = inherited, Inheritable = rule.Inheritable,
            };
        }

        /// <summary>The users and groups of the types asked for (all, when none are named); the stand-in has no other sources of them, so the parent names none.</summary>
        private Reply GetObjects(JsonElement body)
        {
            var types = Json.Deserialize<CredObjectType[]>(body.Get("types"));
            bool Wanted(CredObjectType t) => types == null || types.Length == 0 || types.Contains(t);
            var objects = (Wanted(CredObjectType.User) ? m_store.Users.Select(ToCredObject) : new CredObject[0])
                .Concat(Wanted(CredObjectType.Group) ? m_store.Groups.Select(ToCredObject) : new CredObject[0]);
            return Reply.Ok(new { objects = objects.ToArray() });
        }

        /// <summary>The server's own rules are replaced by those sent; each must name a known user or group.</summary>
        private Reply SaveServerRules(Session session, JsonElement body)
        {
            if (!m_store.ServerRight(session.User, Credential.ChangeServerCredentials))
                return Reply.Error(RequestResultType.PermissionDenied);
            var rules = Json.Deserialize<CredRule[]>(body.Get("rules")) ?? new CredRule[0];
            if (rules.Any(r => r.Object?.Id == null || (m_store.Users.All(u => u.Id != r.Object.Id) && m_store.Groups.All(g => g.Id != r.Object.Id))))
                return Reply.Error(RequestResultType.InvalidData);
            m_store.ServerRules.Clear();
            m_store.ServerRules.AddRange(rules.Select(r => new Rule
            {
                ObjectId = r.Object.Id, Inheritable = r.Inheritable,
                Allowed = (r.Allowed ?? new Credential[0]).Aggregate((Credential)0, (a, b) => a | b),
                Denied = (r.Denied ?? new Credential[0]).Aggregate((Credential)0, (a, b) => a | b),
            }));
            return Reply.Ok();
        }

        #endregion

        #region Configuration

        /// <summary>
        /// The stored parts of the groups asked for (all for none; only the settings for an empty
        /// list) and the server's settings.
        /// </summary>
        private Reply GetConfigurationParts(JsonElement body)
        {
            var ids = body.Get("groupIds").ValueKind == JsonValueKind.Array ? body.Strs("groupIds") : null;
            var parts = ids == null ? m_store.ConfigurationParts.Values : ids.Where(m_store.ConfigurationParts.ContainsKey).Select(i => m_store.ConfigurationParts[i]);
            return Reply.Ok(new { parts = parts.ToArray(), configurations = m_store.Settings });
        }

        /// <summary>Parts replace the stored part of their group; settings are set, or removed with a null value.</summary>
        private Reply SetConfigurationParts(JsonElement body)
        {
            foreach (var part in Json.Deserialize<ConfigurationPart[]>(body.Get("parts")) ?? new ConfigurationPart[0])
            {
                if (string.IsNullOrEmpty(part.GroupId))
                    return Reply.Error(RequestResultType.InvalidData);
                m_store.ConfigurationParts[part.GroupId] = part;
            }
            foreach (var kv in Json.Deserialize<Dictionary<string, string>>(body.Get("configurations")) ?? new Dictionary<string, string>())
            {
                if (kv.Value == null)
                    m_store.Settings.Remove(kv.Key);
                else
                    m_store.Settings[kv.Key] = kv.Value;
            }
            return Reply.Ok();
        }

        private Reply ModifyDmsParameters(Session session, JsonElement body)
        {
            if (!m_store.ServerRight(session.User, Credential.ChangeDMSParameters))
                return Reply.Error(RequestResultType.PermissionDenied);
            var increment = body.Str("defaultVersionIncrement");
            var fields = (int)body.Num("displayedVersionFields");
            if (fields < 1 || fields > 4 || increment == null || Versions.IsZero(increment))
                return Reply.Error(RequestResultType.InvalidData);
            m_store.DisplayedVersionFields = fields;
            m_store.DefaultVersionIncrement = increment;
            m_store.ArchiveTimespans.Clear();
            m_store.ArchiveTimespans.AddRange(Json.Deserialize<ArchiveTimespan[]>(body.Get("timespans")) ?? new ArchiveTimespan[0]);
            return Reply.Ok();
        }

        /// <summary>The stored profiles without their password and client secret, which are only flagged as set.</summary>
        private MailConfiguration OutgoingMail() => new MailConfiguration
        {
            AdditionalData = m_store.MailConfiguration.AdditionalData,
            SmtpConfigurations = m_store.MailConfiguration.SmtpConfigurations.Select(p =>
            {
                var copy = (JsonObject)JsonNode.Parse(p.ToJsonString());
                Secret(copy, "user", "password", "passwordSet", null);
                Secret(copy["oauth"] as JsonObject, "clientCredentials", "clientSecret", "secretSet", null);
                return copy;
            }).ToArray(),
        };

        /// <summary>
        /// Stores the profiles sent. A profile's password or client secret that comes empty keeps
        /// the one stored for the profile of the same name (the client sends them only when changed).
        /// </summary>
        private Reply SetMailConfiguration(JsonElement body)
        {
            var sent = body.Get("configuration");
            var profiles = sent.Get("smtpConfigurations").ValueKind == JsonValueKind.Array
                ? sent.Get("smtpConfigurations").EnumerateArray().Select(p => (JsonObject)JsonNode.Parse(p.GetRawText())).ToArray() : new JsonObject[0];
            foreach (var p in profiles)
            {
                var old = m_store.MailConfiguration.SmtpConfigurations.FirstOrDefault(o => (string)o["name"] == (string)p["name"]);
                Secret(p, "user", "password", "passwordSet", old?["user"] as JsonObject);
                Secret(p["oauth"] as JsonObject, "clientCredentials", "clientSecret", "secretSet", old?["oauth"]?["clientCredentials"] as JsonObject);
            }
            m_store.MailConfiguration = new MailConfiguration
            {
                SmtpConfigurations = profiles,
                AdditionalData = Json.Deserialize<Dictionary<string, string>>(sent.Get("additionalData")) ?? new Dictionary<string, string>(),
            };
            return Reply.Ok();
        }

        /// <summary>
        /// A secret in owner[section][key]: with keep given, an empty one takes keep's; without,
        /// it is taken out. Its flag says whether one is there.
        /// </summary>
        private static void Secret(JsonObject owner, string section, string key, string flag, JsonObject keep)
        {
            if (!(owner?[section] is JsonObject sectionObject))
                return;
            var value = (string)sectionObject[key];
            if (keep != null && string.IsNullOrEmpty(value))
                sectionObject[key] = value = (string)keep[key];
            sectionObject[flag] = !string.IsNullOrEmpty(value);
            if (keep == null)
                sectionObject.Remove(key);
        }

        #endregion

        #region Named locks

        private Reply AcquireName(Session session, Dictionary<string, LockInfo> locks, string name)
        {
            if (string.IsNullOrEmpty(name))
                return Reply.Error(RequestResultType.InvalidId);
            if (locks.TryGetValue(name, out var held) && held.SessionId != session.Id)
                return Reply.Error(RequestResultType.AlreadyLocked, 0, held.LockedBy);
            locks[name] = new LockInfo { LockedBy = session.User.Name, LockId = session.Id, Flags = LockFlags.SessionLock, LockTimestamp = DateTime.Now, SessionId = session.Id };
            return Reply.Ok();
        }

        /// <summary>Releases a name this session holds (or, with drop, anyone's).</summary>
        private Reply ReleaseName(Session session, Dictionary<string, LockInfo> locks, string name, bool drop)
        {
            if (name == null || !locks.TryGetValue(name, out var held))
                return Reply.Error(RequestResultType.NotLocked);
            if (held.SessionId != session.Id && !drop)
                return Reply.Error(RequestResultType.NotOwnLock, 0, held.LockedBy);
            locks.Remove(name);
            return Reply.Ok();
        }

        #endregion

        #region User management

        private Reply UserManagement(Session session, string method, string call, JsonElement body)
        {
            if (!m_store.ServerRight(session.User, Credential.UserManagement))
                return Reply.Error(RequestResultType.PermissionDenied);
            var user = Json.Deserialize<UserManagementUser>(body.Get("user"));
            var group = Json.Deserialize<UserManagementGroup>(body.Get("group"));
            switch (method + " " + call)
            {
                case "GET GetAllUser": return Reply.Ok(new { users = m_store.Users.Select(ToUser).ToArray() });
                case "GET GetAllGroups": return Reply.Ok(new { groups = m_store.Groups.Select(ToGroup).ToArray() });
                case "GET GetAllPasswordPolicies": return Reply.Ok(new { pwdPolicies = m_store.PasswordPolicies.ToArray() });
                case "POST CreateUser": return SaveUser(null, user);
                case "POST ModifyUser": return SaveUser(user?.Id ?? "", user);
                case "POST DeleteUser": return DeleteUser(body.Str("userID"));
                case "POST UnlockUser": return WithUser(body.Str("userID"), u => u.Locked = false);
                case "POST ResetTwoFactor": return WithUser(body.Str("userID"), u => { u.SecondFactorKey = u.PendingSecondFactorKey = null; u.TrustedDevices.Clear(); }, new { configuration = Configuration() });
                case "POST CreateGroup": return SaveGroup(null, group);
                case "POST ModifyGroup": return SaveGroup(group?.Id ?? "", group);
                case "POST DeleteGroup": return DeleteGroup(body.Str("groupID"));
                case "POST CreatePasswordPolicy": return SavePolicy(true, Json.Deserialize<PasswordPolicy>(body.Get("pwdPolicy")));
                case "POST ModifyPasswordPolicy": return SavePolicy(false, Json.Deserialize<PasswordPolicy>(body.Get("pwdPolicy")));
                case "POST DeletePasswordPolicy": return DeletePolicy(body.Str("pwdPolicyName"));
                default: return null;
            }
        }

        /// <summary>The groups an entity is in.</summary>
        private string[] ParentGroups(string id) => m_store.Groups.Where(g => g.Members.Contains(id)).Select(g => g.Id).ToArray();

        private UserManagementUser ToUser(User u) => new UserManagementUser
        {
            Name = u.Name, Id = u.Id, ParentGroups = ParentGroups(u.Id), Description = u.Description, EntityAttributes = u.EntityAttributes, CustomIds = u.CustomIds,
            Forename = u.Forename, Surname = u.Surname, DisplayName = u.DisplayName, PasswordPolicyName = m_store.Policy(u).Name, Enabled = !u.Disabled,
            PasswordChangeForced = u.PasswordChangeForced, PasswordChangeDenied = u.PasswordChangeDenied, Expires = u.Expires, Locked = u.Locked,
        };

        private UserManagementGroup ToGroup(Group g) => new UserManagementGroup
        {
            Name = g.Name, Id = g.Id, ParentGroups = ParentGroups(g.Id), Description = g.Description, EntityAttributes = g.EntityAttributes, CustomIds = g.CustomIds,
            ChildUsers = g.Members.Where(m => m_store.Users.Any(u => u.Id == m)).ToArray(),
            ChildGroups = g.Members.Where(m => m_store.Groups.Any(x => x.Id == m)).ToArray(),
        };

        /// <summary>Puts an entity into exactly the given groups (unknown group ids are refused).</summary>
        private Reply SetParents(string id, string[] parents)
        {
            parents = parents ?? new string[0];
            if (parents.Any(p => m_store.Groups.All(g => g.Id != p)))
                return Reply.Error(RequestResultType.InvalidData, 0, "Unknown group");
            foreach (var g in m_store.Groups)
            {
                g.Members.Remove(id);
                if (parents.Contains(g.Id))
                    g.Members.Add(id);
            }
            return null;
        }

        /// <summary>
        /// Creates (id null) or changes a user. The name must be free, the policy known, and a
        /// password given (on creation it must be) within the policy's lengths.
        /// </summary>
        private Reply SaveUser(string id, UserManagementUser data)
        {
            var user = id == null ? new User { Id = Guid.NewGuid().ToString() } : m_store.Users.FirstOrDefault(u => u.Id == id);
            if (data == null || user == null)
                return Reply.Error(RequestResultType.NotExists);
            var policy = m_store.PasswordPolicies.FirstOrDefault(p => p.Name == (data.PasswordPolicyName ?? m_store.Policy(user).Name));
            if (string.IsNullOrWhiteSpace(data.Name) || m_store.Users.Any(u => u != user && string.Equals(u.Name, data.Name, StringComparison.OrdinalIgnoreCase)))
                return Reply.Error(RequestResultType.InvalidName);
            if (policy == null)
                return Reply.Error(RequestResultType.InvalidData, 0, "Unknown password policy");
            if ((id == null || !string.IsNullOrEmpty(data.Password)) && ((data.Password ?? "").Length < policy.MinLength || (data.Password ?? "").Length > policy.MaxLength))
                return Reply.Error(RequestResultType.InvalidData, 0, "Password does not meet the policy " + policy.Name);
            var refused = SetParents(user.Id, data.ParentGroups);
            if (refused != null)
                return refused;
            user.Name = data.Name;
            user.DisplayName = string.IsNullOrEmpty(data.DisplayName) ? data.Name : data.DisplayName;
            user.Forename = data.Forename;
            user.Surname = data.Surname;
            user.Description = data.Description;
            user.PasswordPolicyName = policy.Name;
            user.Disabled = !data.Enabled;
            user.PasswordChangeForced = data.PasswordChangeForced;
            user.PasswordChangeDenied = data.PasswordChangeDenied;
            user.Expires = data.Expires;
            user.EntityAttributes = data.EntityAttributes;
            user.CustomIds = data.CustomIds;
            if (!string.IsNullOrEmpty(data.Password))
                user.Password = data.Password;
            if (id == null)
                m_store.Users.Add(user);
            return Reply.Ok(new { id = user.Id });
        }

        private Reply WithUser(string id, Action<User> change, object result = null)
        {
            var user = m_store.Users.FirstOrDefault(u => u.Id == id);
            if (user == null)
                return Reply.Error(RequestResultType.NotExists);
            change(user);
            return Reply.Ok(result);
        }

        /// <summary>Removes a user from the server and its groups; its sessions end.</summary>
        private Reply DeleteUser(string id) => WithUser(id, user =>
        {
            m_store.Users.Remove(user);
            m_store.Groups.ForEach(g => g.Members.Remove(id));
            foreach (var session in m_store.Sessions.Where(x => x.User == user).ToList())
                Disconnect(session);
        });

        /// <summary>Creates (id null) or changes a group with its members and the groups it is in; a group may not end up inside itself.</summary>
        private Reply SaveGroup(string id, UserManagementGroup data)
        {
            var group = id == null ? new Group { Id = Guid.NewGuid().ToString() } : m_store.Groups.FirstOrDefault(g => g.Id == id);
            if (data == null || group == null)
                return Reply.Error(RequestResultType.NotExists);
            if (string.IsNullOrWhiteSpace(data.Name) || m_store.Groups.Any(g => g != group && string.Equals(g.Name, data.Name, StringComparison.OrdinalIgnoreCase)))
                return Reply.Error(RequestResultType.InvalidName);
            var members = (data.ChildUsers ?? new string[0]).Concat(data.ChildGroups ?? new string[0]).Distinct().ToList();
            if (members.Any(m => m_store.Users.All(u => u.Id != m) && m_store.Groups.All(g => g.Id != m)))
                return Reply.Error(RequestResultType.InvalidData, 0, "Unknown member");
            if (members.Contains(group.Id) || (data.ParentGroups ?? new string[0]).Any(p => p == group.Id || Below(p, group.Id, members)))
                return Reply.Error(RequestResultType.InvalidData, 0, "A group cannot contain itself");
            var refused = SetParents(group.Id, data.ParentGroups);
            if (refused != null)
                return refused;
            group.Name = data.Name;
            group.Description = data.Description;
            group.EntityAttributes = data.EntityAttributes;
            group.CustomIds = data.CustomIds;
            group.Members.Clear();
            group.Members.AddRange(members);
            if (id == null)
                m_store.Groups.Add(group);
            return Reply.Ok(new { id = group.Id });
        }

        /// <summary>Whether group id lies among the given members of group, or below them.</summary>
        private bool Below(string id, string group, IEnumerable<string> members)
        {
            var seen = new HashSet<string>();
            var todo = new Stack<string>(members);
            while (todo.Count > 0)
            {
                var member = todo.Pop();
                if (member == id)
                    return true;
                if (seen.Add(member))
                    foreach (var x in m_store.Groups.FirstOrDefault(g => g.Id == member)?.Members ?? new List<string>())
                        todo.Push(x);
            }
            return false;
        }

        private Reply DeleteGroup(string id)
        {
            var group = m_store.Groups.FirstOrDefault(g => g.Id == id);
            if (group == null)
                return Reply.Error(RequestResultType.NotExists);
            m_store.Groups.Remove(group);
            m_store.Groups.ForEach(g => g.Members.Remove(id));
            return Reply.Ok();
        }

        private Reply SavePolicy(bool create, PasswordPolicy policy)
        {
            if (string.IsNullOrWhiteSpace(policy?.Name) || policy.MinLength > policy.MaxLength)
                return Reply.Error(RequestResultType.InvalidData);
            int at = m_store.PasswordPolicies.FindIndex(p => p.Name == policy.Name);
            if (create != (at < 0))
                return Reply.Error(create ? RequestResultType.InvalidName : RequestResultType.NotExists);
            if (create)
                m_store.PasswordPolicies.Add(policy);
            else
                m_store.PasswordPolicies[at] = policy;
            return Reply.Ok();
        }

        /// <summary>A policy goes unless it is the default one or users still name it.</summary>
        private Reply DeletePolicy(string name)
        {
            int at = m_store.PasswordPolicies.FindIndex(p => p.Name == name);
            if (at < 0)
                return Reply.Error(RequestResultType.NotExists);
            if (at == 0 || m_store.Users.Any(u => u.PasswordPolicyName == name))
                return Reply.Error(RequestResultType.InvalidData, 0, "The policy is in use");
            m_store.PasswordPolicies.RemoveAt(at);
            return Reply.Ok();
        }

        #endregion
    }
}
