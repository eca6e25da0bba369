namespace MelnoTec.ERP.Connection.ServerV2
{
    /// <summary>
    /// Defines the severity of the debug message
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    internal enum DebugMessageLevel
    {
        /// <summary>
        /// Normal application information
        /// </summary>
        Info,
        /// <summary>
        /// Debugging information
        /// </summary>
        Debug,
        /// <summary>
        /// Warning, indicates that something unexpected (but not necessarily
        /// an error) occured
        /// </summary>
        Warning,
        /// <summary>
        /// Some kind of error, but execution can still continue
        /// </summary>
        Error,
        // Names the ERP plug-in uses (the same as the members above, then new ones)
        Information = Info, Warn = Warning, Fatal = 4, Trace = 5,
    }
}
