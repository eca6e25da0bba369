using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.Base;
using Xunit;

namespace Program.Tests.PluginBase
{
    public class MelveVoConnectionTests
    {
        [Fact]
        public void CallsGoOutAsActionRequestsAndCallbacksComeBackAsEvents()
        {
            var link = new FakeConnectionLink();
            link.Answer("GetUserName", "anna");
            var connection = MelveVoConnection.OpenConnection(link, new Uri("https://dms.example/"));

            connection.RenameEntry("id-7", "new name");
            Assert.Equal("anna", connection.UserName);

            var rename = link.Requests[0];
            // Every request names the connection's handle, and Dispose destroys that same handle.
            Assert.Equal(("handle-1", "RenameEntry"), (rename.ConnectionHandle, rename.Action));
            Assert.Equal(new[] { "id-7", "new name" }, rename.SerializedParameters);

            var added = new ManualResetEventSlim();
            // Both namespaces define ItemNotificationEventArgs. The App.Connect one is raised by
            // the connection, and the API one is what is serialized in the callback.
            MelnoTec.DMS.App.Connect.ItemNotificationEventArgs seen = null;
            connection.ItemAdded += (s, e) => { seen = e; added.Set(); };
            link.Callback.Callback(new CallbackRequest
            {
                Type = ConnectAPI.EventItemAdded,
                SerializedContent = ConnectAPI.Serialize(new MelnoTec.DMS.ClientPlugin.API.ItemNotificationEventArgs
                {
                    ParentId = "folder-1",
                    Entries = new[] { new Dictionary<string, string> { { "id", "file-9" } } },
                }),
            });

            // The event may not be raised on the calling thread, so the test waits up to 5 seconds
            // instead of checking at once.
            Assert.True(added.Wait(5000));
            Assert.Equal("folder-1", seen.ParentId);
            Assert.Equal("file-9", seen.Entries.Single()["id"]);

            connection.Dispose();
            Assert.Equal("handle-1", link.DestroyedHandle);
        }

        [Fact]
        public void AServerErrorComesBackAsItsException()
        {
            var link = new FakeConnectionLink();
            var connection = MelveVoConnection.OpenConnection(link, new Uri("https://dms.example/"));
            // The answer is set after opening, so only the GetFolders call meets the error.
            link.Answers["GetFolders"] = new ConnectionActionResult
            {
                Exception = new SerializedException
                {
                    Type = ConnectAPI.ConnectionException,
                    SerializedParameters = new[] { ConnectAPI.Serialize(ExceptionErrorType.InvalidId), ConnectAPI.Serialize(4L), "no such folder" },
                },
            };

            var ex = Assert.Throws<ConnectionException>(() => connection.GetFolders(new[] { "x" }));
            Assert.Equal((ExceptionErrorType.InvalidId, 4L, "no such folder"), (ex.Type, ex.Code, ex.Message));
        }
    }
}
