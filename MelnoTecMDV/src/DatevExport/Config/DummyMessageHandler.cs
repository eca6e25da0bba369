/*
 * Implementation of IMessageHandler that ignores every message, progress update and protocol entry
 * and only stores IsFinished, for use where a RequestHandler needs a handler but nothing should be
 * shown.
 */
using MelnoTec.DATEVconnect;
using MelnoTec.DATEVconnect.TypeWrapper;

namespace TorroNix.DatevExport.Config
{
    internal class DummyMessageHandler : IMessageHandler
    {
        public bool IsFinished { get; set; }

        public void AddProtocolEntries(params ProtocolEntryWrapper[] entries)
        { }

        public void SetMessage(string s, Type type = Type.Info)
        { }

        public void SetProgress(double progress, int currentExport, int maxExports)
        { }

        public void ShowMessage(string message)
        { }
    }
}
