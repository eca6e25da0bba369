namespace MelnoTec.SME.GUI.Progress
{
    /// <summary>
    /// Provides an extended interface for progress status
    /// </summary>
    public interface IExtProgressStatus : Common.IProgressStatus, Common.IWindow
    {
        /// <summary>
        /// Sets the job running status
        /// </summary>
        /// <param name="b">True if job is running, false otherwise</param>
        void SetJobRunning(bool b);
    }
}
