using System;

namespace MelnoTec.Common
{
    /// <summary>
    /// Writes progress to the console, one line per changed text: "[ 42%] line1 - line2", or
    /// "[??%]" for a negative (unknown) value. Otherwise as DummyProgressStatus.
    /// </summary>
    public class ConsoleProgressStatus : DummyProgressStatus
    {
        private string m_lastWrite;

        public static new ConsoleProgressStatus Instance => Singleton<ConsoleProgressStatus>.Instance;

        public override void Status(double val, string line1, string line2, bool force)
        {
            string percent = val >= 0 ? string.Format("{0,3:0}%", val) : "??%";
            string write = string.IsNullOrEmpty(line2) ? string.Format("[{0}] {1}", percent, line1) : string.Format("[{0}] {1} - {2}", percent, line1, line2);
            if (force || write != m_lastWrite)
            {
                Console.WriteLine(write);
                m_lastWrite = write;
            }
        }
    }
}
