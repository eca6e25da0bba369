using System.Collections.Generic;
using MelnoTec.DMS.ClientPlugin.API;

namespace Program.Tests.PluginBase
{
    /// <summary>
    /// The host's side of the plug-in link (the desktop client's part): hands out one handle, keeps
    /// the callback handler, records every action request and answers from a table.
    /// </summary>
    internal class FakeConnectionLink : IConnectionLink
    {
        public readonly List<ConnectionActionRequest> Requests = new List<ConnectionActionRequest>();
        public readonly Dictionary<string, ConnectionActionResult> Answers = new Dictionary<string, ConnectionActionResult>();
        public IConnectionCallbackHandler Callback;
        public string DestroyedHandle;

        public ConnectionCreateHandleResult ConnectionCreateHandle(ConnectionCreateHandleRequest request)
        {
            Callback = request.CallbackHandler;
            return new ConnectionCreateHandleResult { ConnectionHandle = "handle-1" };
        }

        public void ConnectionDestroyHandle(ConnectionDestroyHandleRequest request)
        {
            DestroyedHandle = request.ConnectionHandle;
        }

        public ConnectionActionResult ConnectionAction(ConnectionActionRequest request)
        {
            Requests.Add(request);
            return Answers.TryGetValue(request.Action, out var answer) ? answer : new ConnectionActionResult();
        }

        public void Answer(string action, object value)
        {
            Answers[action] = new ConnectionActionResult { SerializedReturn = ConnectAPI.Serialize(value) };
        }
    }
}
