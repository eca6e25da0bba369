// Stand-in for the BAF application server (not the real server): the calls the BAF client makes,
// answered from and applied to the Store.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StandInServer;

namespace BafServer
{
    internal class Api
    {
        public const string RootResource = "__baf";

        private readonly Store m_store;
        private readonly Func<Uri> m_baseUri;

        public Api(Store store, Func<Uri> baseUri)
        {
            m_store = store;
            m_baseUri = baseUri;
        }

        /// <summary>Runs a background job over the socket the client opened for it.</summary>
        public bool TryServeSocket(Request req, Stream stream, ConnectionReader reader)
        {
            var args = req.Match("GET", "app/core/socket/*/*");
            if (args == null || !WebSocketChannel.IsUpgrade(req))
                return false;
            BackgroundJob job;
            lock (m_store.SyncRoot)
            {
                if (!m_store.Jobs.TryGetValue(args[1], out job) || job.SessionId != args[0] || job.Running)
                {
                    new Reply { Status = 404, Type = ResultType.InvalidId }.Write(stream);
                    return true;
                }
                job.Running = true;
            }
            try
            {
                job.Run(WebSocketChannel.Accept(req, stream, reader));
            }
            finally
            {
                lock (m_store.SyncRoot)
                    m_store.Jobs.Remove(job.Id);
            }
            return true;
        }

        public Reply Handle(Request req)
        {
            lock (m_store.SyncRoot)
            {
                string[] args;
                var auth = req.Header("Authorization");
                var token = auth != null && auth.StartsWith("Bearer ") ? auth.Substring(7) : null;
                var session = m_store.Sessions.FirstOrDefault(s => s.Token == token);
                if (session == null)
                    return Reply.Error(ResultType.NotAuthenticated);

                if (req.Match("POST", "app/core/initialize") != null)
                    return Initialize(req, session);
                if (!session.Initialized)
                    return Reply.Error(ResultType.NotInitialized);

                if (req.Match("GET", "app/core/menu") != null)
                    return Reply.Ok(new { mainItems = m_store.ActiveApplications.SelectMany(app => app.Menu.Select(m => Stamp(m, app))).ToArray() });
                if (req.Match("GET", "app/core/extactions") != null)
                    return Reply.Ok(new { actions = m_store.ActiveApplications.SelectMany(app => app.Actions.Select(x => { x.ApplicationId = app.Id.ToString(); x.ApplicationName = app.DisplayName; return x; })).ToArray() });
                if (req.Match("POST", "app/core/execute") != null)
                    return ExecuteAction(req);
                if (req.Match("GET", "app/core/imports") != null)
                    return Reply.Ok(new { imports = m_store.ActiveApplications.SelectMany(app => app.Imports.Select(x => { x.ApplicationId = app.Id.ToString(); x.ApplicationName = app.DisplayName; return x; })).ToArray() });
                if ((args = req.Match("POST", "app/core/import/*/*")) != null)
                    return PerformImport(req, session, args[0], args[1]);
                if (req.Match("GET", "app/config") != null)
                    return Reply.Ok(new { applications = m_store.Applications.Select(ToConf).ToArray() });
                if (req.Match("POST", "app/config/save") != null)
                    return SaveConfigurations(req);
                if ((args = req.Match("GET", "app/core/acquirelock/*")) != null)
                    return AcquireLock(session, args[0], req.Query.TryGetValue("exclusive", out var ex) && ex == "true");
                if ((args = req.Match("GET", "app/core/releaselock/*")) != null)
                    return ReleaseLock(session, args[0]);
                if (req.Match("POST", "app/core/credrules/get") != null)
                    return GetCredRules(Json.Deserialize<CredRulesRequest>(req.BodyText));
                if (req.Match("POST", "app/core/credrules/set") != null)
                    return SetCredRules(Json.Deserialize<CredRulesRequest>(req.BodyText));
                if (req.Match("GET", "app/apps/list") != null)
                    return Reply.Ok(new { applications = m_store.Applications.ToArray() });
                if ((args = req.Match("GET", "app/apps/*/*")) != null)
                    return ChangeApplication(args[0], args[1]);
                if (req.Match("PUT", "app/apps") != null)
                    return SaveApplication(Json.Deserialize<ApplicationRequest>(req.BodyText).Application);
                if ((args = req.Match("DELETE", "app/apps/*")) != null)
                    return DeleteApplication(session, args[0]);
                if ((args = req.Match("GET", "app/apps/package/validate/*")) != null)
                    return Reply.Ok(Validate(args[0], out _));
                if ((args = req.Match("GET", "app/apps/package/install/*")) != null)
                    return InstallPackage(session, args[0], req.Query.TryGetValue("rootDir", out var dir) ? dir : null);

                return new Reply { Status = 404, Type = ResultType.InvalidResource };
            }
        }

        private Reply Initialize(Request req, Session session)
        {
            if (session.SecondFactorCode != null && !session.SecondFactorPassed)
            {
                var code = req.Header("SecondFactor");
                if (code != session.SecondFactorCode)
                    return Reply.Error(ResultType.SecondFactorRequired, 0, code == null ? null : "invalid code");
                session.SecondFactorPassed = true;
            }
            var initializeRequest = Json.Deserialize<InitializeRequest>(req.BodyText);
            uint version = Math.Min(initializeRequest.MaxServerApi, m_store.MaxApi);
            if (version < Math.Max(initializeRequest.MinServerApi, m_store.MinApi))
                return Reply.Error(ResultType.InitializeError, 0, null, new InitializeResult { Result = InitializeResultType.InvalidClientVersion });
            session.Initialized = true;
            session.ApiVersion = version;
            return Reply.Ok(new InitializeResult { Result = InitializeResultType.Ok, ServerApiVersion = version, Configuration = m_store.Configuration });
        }

        private static MainMenuItem Stamp(MainMenuItem item, Application app)
        {
            foreach (var i in new SubMenuItem[] { item, item.MainAction }.Concat(item.Items ?? new SubMenuItem[0]).Where(i => i != null))
            {
                i.ApplicationId = app.Id.ToString();
                i.ApplicationName = app.DisplayName;
            }
            return item;
        }

        /// <summary>An application the client names by id or by name, among the running ones.</summary>
        private Application FindActive(string application) =>
            m_store.ActiveApplications.FirstOrDefault(app => app.Id.ToString() == application || app.Name == application);

        private Reply ExecuteAction(Request req)
        {
            var parts = Multipart.Parse(req.Header("Content-Type"), req.Body);
            var requestPart = parts.FirstOrDefault(p => p.Name == "request");
            if (requestPart == null)
                return Reply.Error(ResultType.InvalidData);
            var actionRequest = Json.Deserialize<ExtActionRequest>(requestPart.Text);
            var app = FindActive(actionRequest.ApplicationId);
            var action = app?.Actions.FirstOrDefault(x => x.ActionId == actionRequest.ActionId);
            if (action == null)
                return Reply.Error(ResultType.InvalidId);

            ExtActionResultFile Store(ExtActionFile file)
            {
                var part = parts.FirstOrDefault(p => p.Name == "file_" + file.Id);
                if (part == null)
                    throw new InvalidDataException("file_" + file.Id);
                var stored = new StoredFile { Id = Guid.NewGuid().ToString(), Name = part.FileName, Content = part.Content, FieldData = file.FieldData };
                m_store.Files[stored.Id] = stored;
                return new ExtActionResultFile
                {
                    Id = file.Id,
                    FileId = stored.Id,
                    Link = new Uri(m_baseUri(), "app/core/file/" + stored.Id).ToString(),
                    SubFiles = file.SubFiles?.Select(Store).ToArray(),
                };
            }

            try
            {
                return Reply.Ok(new ExtActionResult { ActionLink = action.Url, Files = (actionRequest.Files ?? new ExtActionFile[0]).Select(Store).ToArray() });
            }
            catch (InvalidDataException e)
            {
                return Reply.Error(ResultType.InvalidData, 0, e.Message);
            }
        }

        private Reply PerformImport(Request req, Session session, string application, string import)
        {
            var app = FindActive(application);
            if (app == null || !app.Imports.Any(i => i.Id == import))
                return Reply.Error(ResultType.InvalidId);
            var run = new PerformedImport { ApplicationId = app.Id.ToString(), ImportId = import, SessionId = session.Id };
            foreach (var p in Multipart.Parse(req.Header("Content-Type"), req.Body))
            {
                if (p.FileName != null)
                    run.Files[p.Name] = new StoredFile { Id = p.Name, Name = p.FileName, Content = p.Content };
                else
                    run.Data[p.Name] = p.Text;
            }
            m_store.PerformedImports.Add(run);
            return Reply.Ok();
        }

        private static ConfApplication ToConf(Application app) => new ConfApplication
        {
            Id = app.Id,
            Name = app.Name,
            DisplayName = app.DisplayName,
            DeleteDenied = !app.CanDelete,
            VirtualGroups = app.VirtualGroups.ToArray(),
        };

        /// <summary>Applies the Create, Edit and Delete marks of groups and members.</summary>
        private Reply SaveConfigurations(Request req)
        {
            var saved = new List<ConfApplication>();
            foreach (var conf in Json.Deserialize<Dictionary<string, ConfApplication[]>>(req.BodyText)["applications"] ?? new ConfApplication[0])
            {
                var app = m_store.FindApplication(conf.Id);
                if (app == null)
                    return Reply.Error(ResultType.InvalidId, 0, conf.Id.ToString());
                foreach (var g in conf.VirtualGroups ?? new ConfVirtualGroup[0])
                {
                    var group = app.VirtualGroups.FirstOrDefault(x => x.Id == g.Id);
                    if (g.State == ChangeState.Create)
                    {
                        group = new ConfVirtualGroup { Id = m_store.NextId(), Members = new ConfVirtualGroupMember[0] };
                        app.VirtualGroups.Add(group);
                    }
                    else if (group == null)
                        return Reply.Error(ResultType.InvalidId, 0, g.Id.ToString());
                    else if (g.State == ChangeState.Delete)
                    {
                        app.VirtualGroups.Remove(group);
                        continue;
                    }
                    if (g.State != ChangeState.Unchanged)
                    {
                        group.Name = g.Name;
                        group.DisplayName = g.DisplayName;
                        group.Description = g.Description;
                    }
                    var members = group.Members.ToList();
                    foreach (var m in g.Members ?? new ConfVirtualGroupMember[0])
                    {
                        if (m.State == ChangeState.Create)
                            members.Add(new ConfVirtualGroupMember { Id = m_store.NextId(), Object = m.Object });
                        else if (m.State == ChangeState.Delete)
                            members.RemoveAll(x => x.Id == m.Id);
                        else if (m.State == ChangeState.Edit)
                            members.Where(x => x.Id == m.Id).ToList().ForEach(x => x.Object = m.Object);
                    }
                    group.Members = members.ToArray();
                }
                saved.Add(ToConf(app));
            }
            return Reply.Ok(new { applications = saved });
        }

        private Reply AcquireLock(Session session, string name, bool exclusive)
        {
            if (m_store.Locks.TryGetValue(name, out var lockState))
            {
                var other = lockState.Holders.FirstOrDefault(h => h != session.Id);
                if (other != null && (lockState.Exclusive || exclusive))
                    return Reply.Error(ResultType.ItemLocked, 0, m_store.Sessions.FirstOrDefault(s => s.Id == other)?.UserName);
                lockState.Exclusive |= exclusive;
            }
            else
                m_store.Locks[name] = lockState = new LockState { Exclusive = exclusive };
            lockState.Holders.Add(session.Id);
            return Reply.Ok();
        }

        private Reply ReleaseLock(Session session, string name)
        {
            if (!m_store.Locks.TryGetValue(name, out var lockState) || !lockState.Holders.Remove(session.Id))
                return Reply.Error(ResultType.NotLocked);
            if (lockState.Holders.Count == 0)
                m_store.Locks.Remove(name);
            return Reply.Ok();
        }

        /// <summary>Rules exist for the BAF root and for each installed application.</summary>
        private bool IsResource(string resource) =>
            resource == RootResource || (Guid.TryParse(resource, out var id) && m_store.FindApplication(id) != null);

        private static Func<string, bool> InPermissions(string[] permissions) =>
            p => permissions == null || permissions.Length == 0 || permissions.Contains(p);

        private Reply GetCredRules(CredRulesRequest request)
        {
            if (!IsResource(request.Resource))
                return Reply.Error(ResultType.InvalidResource);
            var inPermissions = InPermissions(request.Permissions);
            var rules = m_store.Rules.TryGetValue(request.Resource, out var dict) ? dict.Values : Enumerable.Empty<CredRule>();
            return Reply.Ok(new
            {
                rules = rules.Select(x => new CredRule
                {
                    Object = x.Object,
                    Allowed = x.Allowed.Where(inPermissions).ToArray(),
                    Denied = x.Denied.Where(inPermissions).ToArray(),
                    InheritedAllowed = new string[0],
                    InheritedDenied = new string[0],
                }).Where(x => x.Allowed.Length + x.Denied.Length > 0).ToArray()
            });
        }

        /// <summary>The given rules replace the ones held for the named permissions.</summary>
        private Reply SetCredRules(CredRulesRequest request)
        {
            if (!IsResource(request.Resource))
                return Reply.Error(ResultType.InvalidResource);
            var inPermissions = InPermissions(request.Permissions);
            if (!m_store.Rules.TryGetValue(request.Resource, out var dict))
                m_store.Rules[request.Resource] = dict = new Dictionary<string, CredRule>();
            foreach (var x in dict.Values)
            {
                x.Allowed = x.Allowed.Where(p => !inPermissions(p)).ToArray();
                x.Denied = x.Denied.Where(p => !inPermissions(p)).ToArray();
            }
            foreach (var rule in request.Rules ?? new CredRule[0])
            {
                if (!dict.TryGetValue(rule.Object.Id, out var x))
                    dict[rule.Object.Id] = x = new CredRule { Object = rule.Object, Allowed = new string[0], Denied = new string[0] };
                x.Allowed = x.Allowed.Union((rule.Allowed ?? new string[0]).Where(inPermissions)).ToArray();
                x.Denied = x.Denied.Union((rule.Denied ?? new string[0]).Where(inPermissions)).ToArray();
            }
            foreach (var id in dict.Where(kv => kv.Value.Allowed.Length + kv.Value.Denied.Length == 0).Select(kv => kv.Key).ToList())
                dict.Remove(id);
            return Reply.Ok();
        }

        private Reply ChangeApplication(string change, string id)
        {
            var app = Guid.TryParse(id, out var g) ? m_store.FindApplication(g) : null;
            if (app == null)
                return Reply.Error(ResultType.InvalidId);
            switch (change)
            {
                case "start":
                    if (app.Disabled)
                        return Reply.Error(ResultType.InvalidState);
                    app.State = ProcessState.Running;
                    break;
                case "stop":
                    app.State = ProcessState.Stopped;
                    break;
                case "enable":
                    app.Disabled = false;
                    break;
                case "disable":
                    app.Disabled = true;
                    app.State = ProcessState.Stopped;
                    break;
                default:
                    return new Reply { Status = 404, Type = ResultType.InvalidResource };
            }
            return Reply.Ok();
        }

        private Reply SaveApplication(Application changed)
        {
            var app = changed == null ? null : m_store.FindApplication(changed.Id);
            if (app == null)
                return Reply.Error(ResultType.InvalidId);
            app.DisplayName = changed.DisplayName;
            app.Description = changed.Description;
            app.RootDir = changed.RootDir;
            return Reply.Ok(new { application = app });
        }

        private Reply DeleteApplication(Session session, string id)
        {
            var app = Guid.TryParse(id, out var g) ? m_store.FindApplication(g) : null;
            if (app == null)
                return Reply.Error(ResultType.InvalidId);
            if (!app.CanDelete)
                return Reply.Error(ResultType.PermissionDenied);
            return StartJob(session, "delete", job =>
            {
                job.Progress(0, "Stopping");
                lock (m_store.SyncRoot)
                    app.State = ProcessState.Stopped;
                job.Output("Removing " + app.DisplayName);
                lock (m_store.SyncRoot)
                {
                    m_store.Applications.Remove(app);
                    m_store.Rules.Remove(app.Id.ToString());
                }
                job.Progress(100, "Removed");
                job.Finish();
            });
        }

        private ValidateImportResult Validate(string fileId, out Package package)
        {
            if (!m_store.Packages.TryGetValue(fileId, out package))
                return new ValidateImportResult { Error = new ImportError { Type = ImportErrorType.PackageFileMissing } };
            var packaged = package.Application;
            var current = m_store.FindApplication(packaged.Id);
            var result = new ValidateImportResult
            {
                ApplicationId = packaged.Id.ToString(),
                Name = packaged.Name,
                DisplayName = packaged.DisplayName,
                Changelog = packaged.Changelog,
                Description = packaged.Description,
                Copyright = packaged.Copyright,
                Version = packaged.Version,
                Variant = packaged.Variant,
                RootDirSuggestion = package.RootDirSuggestion,
                CurrentInstallation = current,
            };
            int cmp = current == null ? -1 : new Version(current.Version).CompareTo(new Version(packaged.Version));
            if (cmp >= 0)
                result.Error = new ImportError
                {
                    Type = cmp == 0 ? ImportErrorType.CurrentVersionInstalled : ImportErrorType.NewerVersionInstalled,
                    Params = { ["app"] = packaged.DisplayName },
                };
            return result;
        }

        /// <summary>
        /// Installs or upgrades the package's application. A package that needs a root folder and
        /// got none halts to ask the client for one.
        /// </summary>
        private Reply InstallPackage(Session session, string fileId, string rootDir)
        {
            if (m_store.Jobs.Values.Any(j => j.Kind == "install" && j.Running))
                return Reply.Error(ResultType.ActiveInstallation);
            return StartJob(session, "install", job =>
            {
                job.Progress(0, "Validating package");
                ValidateImportResult check;
                Package package;
                lock (m_store.SyncRoot)
                    check = Validate(fileId, out package);
                if (check.Error != null)
                {
                    job.Error(ResultType.InvalidApplicationPackage, (int)check.Error.Type, check.Error.Type.ToString());
                    return;
                }
                var current = check.CurrentInstallation;
                rootDir = string.IsNullOrEmpty(rootDir) ? current?.RootDir : rootDir;
                if (string.IsNullOrEmpty(rootDir) && !string.IsNullOrEmpty(package.RootDirSuggestion))
                {
                    var answer = job.Halt(new Dictionary<string, string> { ["reason"] = "rootDir", ["suggestion"] = package.RootDirSuggestion });
                    if (answer == null)
                    {
                        job.Error(ResultType.Failed, 0, "Installation canceled");
                        return;
                    }
                    rootDir = answer.TryGetValue("rootDir", out var d) && !string.IsNullOrEmpty(d) ? d : package.RootDirSuggestion;
                }
                job.Output("Installing " + check.DisplayName + " " + check.Version + (current != null ? " over " + current.Version : ""));
                job.Progress(50, "Installing");
                lock (m_store.SyncRoot)
                {
                    var packaged = package.Application;
                    var app = new Application
                    {
                        Id = packaged.Id, Name = packaged.Name, DisplayName = packaged.DisplayName, Description = packaged.Description, Copyright = packaged.Copyright,
                        Changelog = packaged.Changelog, Version = packaged.Version, Variant = packaged.Variant, RootDir = rootDir,
                        State = current?.State ?? ProcessState.Stopped, Disabled = current?.Disabled ?? false,
                        Menu = packaged.Menu.ToList(), Actions = packaged.Actions.ToList(), Imports = packaged.Imports.ToList(),
                        VirtualGroups = current?.VirtualGroups ?? packaged.VirtualGroups.ToList(),
                    };
                    if (current != null)
                        m_store.Applications.Remove(current);
                    m_store.Applications.Add(app);
                }
                job.Progress(100, "Installed");
                job.Finish();
            });
        }

        private Reply StartJob(Session session, string kind, Action<BackgroundJob> body)
        {
            var job = new BackgroundJob { SessionId = session.Id, Kind = kind, Body = body };
            m_store.Jobs[job.Id] = job;
            return new Reply { Headers = { ["ResultJobID"] = job.Id } };
        }
    }

    public class ApplicationRequest
    {
        public Application Application { get; set; }
    }
}
