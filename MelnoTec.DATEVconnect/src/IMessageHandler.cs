/*
 * Declares a receiver for status texts tagged with a Type, progress with export counts, protocol
 * entries, shown messages and a settable IsFinished flag.
 */
using MelnoTec.DATEVconnect.TypeWrapper;

namespace MelnoTec.DATEVconnect
{
    public interface IMessageHandler
    {
        bool IsFinished { get; set; }
        void SetMessage(string s, Type type = Type.Information);

        void SetProgress(double progress, int currentExport, int totalExports);

        void AddProtocolEntries(params ProtocolEntryWrapper[] entries);

        void ShowMessage(string message);
    }
}
