using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MelnoTec.Common;
using MelnoTec.DMS.Connection;
using MelnoTec.DMS.Connection.Types;
using Xunit;
using Server = DmsServer;

namespace Program.Tests.Client
{
    /// <summary>
    /// The calls the server's configuration pages (017, WPF: followed through the code) make through
    /// 019, against the DMS stand-in: the pages' locks as their error branches read them, and the DMS
    /// parameters page's save as the next configuration brings it back.
    /// </summary>
    public class ConfigurationPagesTests : IDisposable
    {
        private readonly Server.Server m_server;
        /// <summary>
        /// Every connection opened by LoggedIn is kept here, so Dispose can close it before the
        /// server stops.
        /// </summary>
        private readonly List<DMSConnection> m_connections = new List<DMSConnection>();

        public ConfigurationPagesTests()
        {
            var store = new Server.Store();
            store.AddUser("alice", "alice-pw", admin: true);
            store.AddUser("carol", "carol-pw");
            m_server = new Server.Server(store);
            m_server.Start();
        }

        public void Dispose()
        {
            m_connections.ForEach(c => c.Dispose());
            m_server.Dispose();
        }

        private DMSConnection LoggedIn(string user)
        {
            var connection = DMSConnectionFactory.GetConnection(m_server.BaseUri.ToString(), "DMS", null, null);
            m_connections.Add(connection);
            // Passwords follow the user name plus "-pw", as registered in the constructor.
            connection.Login(DummyProgressStatus.Instance, user, user + "-pw", null);
            return connection;
        }

        private static DMSException Refused(Action call)
        {
            var ex = Record.Exception(call);
            // Refusals can arrive wrapped, and the wrappers may be nested, so the loop unwraps
            // until neither wrapper is left. A call that does not throw leaves null, which fails
            // the assertion.
            while (ex is AggregateException || ex is TargetInvocationException)
                ex = ex.InnerException;
            return Assert.IsAssignableFrom<DMSException>(ex);
        }

        [Fact]
        public void ThePagesLocksRefuseOthersWithTheHolder_AndGoWithTheSession()
        {
            var alice = LoggedIn("alice");
            var carol = LoggedIn("carol");
            // The users page locks its name (SystemConnection.AcquireLock(id, blockWrite: false)), the push page a named lock.
            alice.AcquireLock(new[] { TorroNix.Config.UserManagementItem.LockName }, false, true);
            alice.AcquireNamedLock("systemconfig");

            Assert.Equal(RequestResultType.AlreadyLocked, Refused(() => carol.AcquireLock(new[] { "UserManagement" }, false, true)).Type);
            var push = Refused(() => carol.AcquireNamedLock("systemconfig"));
            Assert.Equal(RequestResultType.NamedLockExists, push.Type);
            // The named-lock refusal names its holder.
            Assert.Contains("alice", push.SubMessage);

            alice.Disconnect(false); // the server's disconnect is sent in the background
            // Waits at most 100 × 50 ms = 5 s for alice's session to leave, with only carol's
            // remaining.
            for (int i = 0; i < 100 && m_server.Store.Sessions.Count > 1; i++)
                System.Threading.Thread.Sleep(50);
            // These succeed only because alice's locks went with her session. Each is released at
            // once.
            carol.AcquireLock(new[] { "UserManagement" }, false, true).Release(true);
            carol.AcquireNamedLock("systemconfig").Release(true);
        }

        [Fact]
        public void SavedDmsParametersAreWhatThePageReadsNext()
        {
            // Alice is the admin user here.
            LoggedIn("alice").ModifyDmsParameters(new DmsParameters
            {
                DisplayedVersionFields = 3,
                DefaultVersionIncrement = new CKVersion("0.1.0.0"),
                Timespans = new[] { new ArchiveTimespan { Name = "Rechnungen", Years = 10 } },
            });

            // A second connection as carol reads the values from the server, not from the saving
            // connection.
            var config = LoggedIn("carol").GetServerInformation().Configuration;
            Assert.Equal((3, "0.1.0.0"), (config.DisplayedVersionFields, config.DefaultVersionIncrement));
            Assert.Equal(10, config.ArchiveTimespans.Single(t => t.Name == "Rechnungen").Years);
        }
    }
}
