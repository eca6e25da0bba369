using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace MelnoTec.Common
{
    /// <summary>
    /// Writes log messages to the registered trace listeners (for example an AppTraceListener,
    /// which writes the CSV log file). Exceptions and errors are traced as Critical, warnings as
    /// Warning, infos as Information and debug messages as Verbose. The "WithSource" variants pass
    /// the source on to the listeners, so a CKTraceFilter can route them.
    /// </summary>
    public static class Logging
    {
        private static readonly ListenerList listeners = new ListenerList();

        public static ListenerList Listeners
        {
            get { return listeners; }
        }

        /// <summary>
        /// The registered listeners. They are added and removed while other threads log (each
        /// Office host adds its own, the import robot's jobs detach them while disposing), so
        /// every change and every copy takes the list's lock.
        /// </summary>
        public sealed class ListenerList
        {
            private readonly List<TraceListener> list = new List<TraceListener>();

            public void Add(TraceListener listener)
            {
                lock (list) list.Add(listener);
            }

            public bool Remove(TraceListener listener)
            {
                lock (list) return list.Remove(listener);
            }

            public void Clear()
            {
                lock (list) list.Clear();
            }

            public TraceListener[] ToArray()
            {
                lock (list) return list.ToArray();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WriteException(Exception ex)
        {
            Write(TraceEventType.Critical, null, FormatException(ex) + new CallSiteInfo(new StackFrame(1, true)));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WriteExceptionWithSource(string source, Exception ex)
        {
            Write(TraceEventType.Critical, source, FormatException(ex) + new CallSiteInfo(new StackFrame(1, true)));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WriteWarnException(Exception ex)
        {
            Write(TraceEventType.Warning, null, FormatException(ex) + new CallSiteInfo(new StackFrame(1, true)));
        }

        public static string FormatException(Exception ex)
        {
            return new ExceptionFormatter(ex).ToString();
        }

        public static void WriteError(string message, params object[] args)
        {
            Write(TraceEventType.Critical, null, Format(message, args));
        }

        /// <summary>
        /// The message, then the exception as WriteException writes it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WriteError(string message, Exception ex)
        {
            Write(TraceEventType.Critical, null, message + Environment.NewLine + FormatException(ex) + new CallSiteInfo(new StackFrame(1, true)));
        }

        public static void WriteErrorWithSource(string source, string message, params object[] args)
        {
            Write(TraceEventType.Critical, source, Format(message, args));
        }

        public static void WriteWarn(string message, params object[] args)
        {
            Write(TraceEventType.Warning, null, Format(message, args));
        }

        public static void WriteWarning(string message, params object[] args)
        {
            WriteWarn(message, args);
        }

        public static void WriteWarnWithSource(string source, string message, params object[] args)
        {
            Write(TraceEventType.Warning, source, Format(message, args));
        }

        public static void WriteInfo(string message, params object[] args)
        {
            Write(TraceEventType.Information, null, Format(message, args));
        }

        public static void WriteInfoWithSource(string source, string message, params object[] args)
        {
            Write(TraceEventType.Information, source, Format(message, args));
        }

        public static void WriteDebug(string message, params object[] args)
        {
            Write(TraceEventType.Verbose, null, Format(message, args));
        }

        public static void WriteDebugWithSource(string source, string message, params object[] args)
        {
            Write(TraceEventType.Verbose, source, Format(message, args));
        }

        private static string Format(string message, object[] args)
        {
            return args != null && ArrayHelper.HasElements(args) ? string.Format(message, args) : message;
        }

        private static void Write(TraceEventType type, string source, string message)
        {
            TraceListener[] current = listeners.ToArray();
            var cache = new TraceEventCache();
            foreach (TraceListener listener in current)
            {
                listener.TraceEvent(cache, source, type, 0, message);
            }
        }
    }
}
