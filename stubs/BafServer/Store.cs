// Stand-in for the BAF application server (not the real server): its in-memory state, which the
// requests read and change. Tests and Program fill it the way an administrator sets up a server.
using System;
using System.Collections.Generic;
using System.Linq;

namespace BafServer
{
    public class Store
    {
        public object SyncRoot { get; } = new object();

        /// <summary>The API versions this server speaks.</summary>
        public uint MinApi { get; set; } = 1;
        public uint MaxApi { get; set; } = 2;

        /// <summary>Handed to the client when it initialises its session.</summary>
        public Dictionary<string, string> Configuration { get; } = new Dictionary<string, string>();

        public List<Session> Sessions { get; } = new List<Session>();
        public List<Application> Applications { get; } = new List<Application>();

        /// <summary>Application packages under the id of the file the client uploaded to the DMS.</summary>
        public Dictionary<string, Package> Packages { get; } = new Dictionary<string, Package>();

        /// <summary>Files handed in through external actions, under their new file id.</summary>
        public Dictionary<string, StoredFile> Files { get; } = new Dictionary<string, StoredFile>();

        public List<PerformedImport> PerformedImports { get; } = new List<PerformedImport>();

        /// <summary>Named locks: holder session ids, and whether the lock is exclusive.</summary>
        public Dictionary<string, LockState> Locks { get; } = new Dictionary<string, LockState>();

        /// <summary>Permission rules per resource, per credential object id.</summary>
        public Dictionary<string, Dictionary<string, CredRule>> Rules { get; } = new Dictionary<string, Dictionary<string, CredRule>>();

        internal Dictionary<string, BackgroundJob> Jobs { get; } = new Dictionary<string, BackgroundJob>();

        private int m_nextId = 1;
        internal int NextId() => m_nextId++;

        public Session AddSession(string id, string token, string userName, string secondFactorCode = null)
        {
            var session = new Session { Id = id, Token = token, UserName = userName, SecondFactorCode = secondFactorCode };
            lock (SyncRoot)
                Sessions.Add(session);
            return session;
        }

        public Application FindApplication(Guid id) => Applications.FirstOrDefault(a => a.Id == id);

        /// <summary>Applications whose menus, actions and imports are offered: running and enabled.</summary>
        internal IEnumerable<Application> ActiveApplications => Applications.Where(a => a.State == ProcessState.Running && !a.Disabled);
    }

    public class LockState
    {
        public bool Exclusive { get; set; }
        public List<string> Holders { get; } = new List<string>();
    }
}
