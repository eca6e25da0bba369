/*
 * Result of an upload run; setters are internal, so only this assembly fills it.
 */
using MelnoTec.DATEVconnect.TypeWrapper;

namespace MelnoTec.DATEVconnect
{
    public class ProcessOutput
    {
        public ProcessStatusWrapper ProcessStatus { get; internal set; }
        public bool ProcessSuccessful { get; internal set; }
    }
}
