/*
 * Reports progress to receivers, either through instance wrappers or through a static hub.
 * ProgressStatusRange rescales a child's 0–100 value into its own from–to slice of the parent's
 * scale and forwards it, so nested ranges compose by chaining. The static Progress class keeps
 * global state: a receiver stack, the last computed status, and a stack of ranges pushed with
 * PushProgressRange that it applies the same way. Progress.Status throttles receiver updates to
 * about one per 500 ms with a timer and echoes status to the console. RunJob queues delegates onto
 * a single background worker that runs them in order while the receiver is marked as busy.
 * Negative values mean an unknown percentage.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Collections;

namespace MelnoTec.Common
{
    /// <summary>
    /// These overloads fill unspecified message lines with null and force with false.
    /// </summary>
    public static class ProgressStatusExt
    {
        public static void Status(this IProgressStatus s, double val, string line1)
        {
            s.Status(val, line1, null, false);
        }
        public static void Status(this IProgressStatus s, double val, string line1, string line2)
        {
            s.Status(val, line1, line2, false);
        }
        public static void Status(this IProgressStatus s, double val, string line1, bool force)
        {
            s.Status(val, line1, null, force);
        }
        public static IProgressStatusRange GetProgressRange(this IProgressStatus s, double from, double to)
        {
            return s.GetProgressRange(from, to, null, null, null);
        }
        public static IProgressStatusRange GetProgressRange(this IProgressStatus s, double from, double to, string line1)
        {
            return s.GetProgressRange(from, to, line1, null, null);
        }
        public static IProgressStatusRange GetProgressRange(this IProgressStatus s, double from, double to, string line1, string line2)
        {
            return s.GetProgressRange(from, to, line1, line2, null);
        }
        public static IProgressStatusRange GetProgressRange(this IProgressStatus s, double from, double to, string line1, string line2, ProgressStatusFilterDelegate filter)
        {
            // A null status yields a null range, so callers without a status receive nothing to
            // report into.
            if (s == null)
                return null;

            return new ProgressStatusRange(s, from, to, line1, line2, filter);
        }
        public static IProgressStatusRange GetProgressRange(this IProgressStatusRange s, double from, double to, string line1)
        {
            return s.GetProgressRange(from, to, line1, null, null);
        }
        public static IProgressStatusRange GetProgressRange(this IProgressStatusRange s, double from, double to, string line1, string line2)
        {
            return s.GetProgressRange(from, to, line1, line2, null);
        }
    }
    /// <summary>
    /// Maps values a child reports on 0–100 into this range's slice of the parent's scale. Cancel,
    /// Handle and the Invoke members all forward to the parent.
    /// </summary>
    public class ProgressStatusRange : IProgressStatusRange
    {
        IProgressStatus m_parent = null;
        double m_from;
        double m_to;
        string m_line1;
        string m_line2;
        ProgressStatusFilterDelegate m_filter;

        public ProgressStatusRange(IProgressStatus parent, double from, double to, string line1, string line2, ProgressStatusFilterDelegate filter)
        {
            m_parent = parent;
            m_from = from;
            m_to = to;
            m_line1 = line1;
            m_line2 = line2;
            m_filter = filter;
        }
        public bool Cancel
        {
            get
            {
                return m_parent.Cancel;
            }
        }

        public void Status(double val, string line1, string line2, bool force)
        {
            RangedStatus(m_parent, m_from, m_to, m_line1, m_line2, m_filter, val, line1, line2, force);
        }

        /// <summary>
        /// Values outside -100..100 are dropped silently. The filter runs next and may rewrite the
        /// value, lines or force flag by reference, or return false to drop the update. Only the
        /// magnitude is scaled. For range 20–60, an input of 50 gives 20 + 50 × 0.01 × 40 = 40, and
        /// -50 gives -40.
        /// </summary>
        public static void RangedStatus(IProgressStatus receiver, double rangeFrom, double rangeTo, string rangeLine1, string rangeLine2, ProgressStatusFilterDelegate rangeFilter, double statusValue, string statusLine1, string statusLine2, bool statusForce)
        {
            if (statusValue < -100 || statusValue > 100)
                return;

            if (rangeFilter != null)
                if (!rangeFilter(ref statusValue, ref statusLine1, ref statusLine2, ref statusForce))
                    return;

            var val = statusValue;
            if (statusValue < 0)
                val = val * -1;

            // A range caption pushes the caller's first line down to the second line and takes the
            // first line itself. A range second line then overrides that.
            if (!string.IsNullOrEmpty(rangeLine1))
            {
                statusLine2 = statusLine1;
                statusLine1 = rangeLine1;
            }

            if (!string.IsNullOrEmpty(rangeLine2))
            {
                statusLine2 = rangeLine2;
            }
            val = rangeFrom + val * 0.01 * (rangeTo - rangeFrom);
            // If scaling gives a value that is not finite, it falls back to rangeFrom, or to 0
            // when rangeFrom is itself not finite.
            if (!val.IsFinite())
                val = rangeFrom.IsFinite() ? rangeFrom : 0;
            // The sign is restored after scaling, so an unknown-progress value stays negative.
            if (statusValue < 0)
                val = val * -1;

            receiver.Status(val, statusLine1, statusLine2, statusForce);
        }
        public IProgressStatusRange GetProgressRange(double from, double to, string line1, string line2, ProgressStatusFilterDelegate filter)
        {
            // Nesting composes the mappings. A child range 0–50 inside this range 20–60 turns a
            // report of 100 into 50, then 20 + 50 × 0.4 = 40 at the parent.
            return new ProgressStatusRange(this, from, to, line1, line2, filter);
        }


        public nint Handle => m_parent.Handle;

        public bool InvokeRequired => m_parent.InvokeRequired;

        public void Invoke(Action action)
        {
            m_parent.Invoke(action);
        }

        public T Invoke<T>(Func<T> action)
        {
            return m_parent.Invoke(action);
        }

        public System.Threading.Tasks.Task InvokeAsync(Action action)
        {
            return m_parent.InvokeAsync(action);
        }

        public System.Threading.Tasks.Task<T> InvokeAsync<T>(Func<T> action)
        {
            return m_parent.InvokeAsync(action);
        }

        bool m_disposed = false;
        /// <summary>
        /// Disposing releases nothing and leaves the parent untouched; it only marks the instance
        /// as disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                m_disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }

    public class Progress
    {
        public delegate void NoArgsDelegate();
        /// <summary>
        /// Returning false drops the status update. The ref parameters let the filter rewrite the
        /// value, lines and force flag before scaling.
        /// </summary>
        public delegate bool FilterStatusDelegate(ref double value, ref string line1, ref string line2, ref bool forced);
        public Progress()
        {
        }
        private static bool m_printToConsole = true;
        /// <summary>
        /// The top of the stack is the active receiver.
        /// </summary>
        static Stack<IProgressReceiver> m_receiverStack = new Stack<IProgressReceiver>();
        /// <summary>
        /// The most recent computed status. It is stored before throttling so a delayed timer tick
        /// delivers the latest values.
        /// </summary>
        static double s_current = 0;
        static string s_line1 = null;
        static string s_line2 = null;
        static ManualResetEvent m_event = new ManualResetEvent(false);
        static object m_lock = new object();
        static bool m_workerRunning = false;
        static Thread m_worker = null;
        /// <summary>
        /// Parallel queues: m_args[i] holds the arguments for m_funcs[i].
        /// </summary>
        static List<Delegate> m_funcs = null;
        static List<object[]> m_args = null;
        /// <summary>
        /// Each entry is object[5]: from, to, line1, line2 and filter, in that order.
        /// </summary>
        static List<object[]> m_rangeStatusStack = null;
        static System.Timers.Timer m_timer = null;
        static System.Timers.Timer m_hideTimer = null;
        static DateTime m_lastTimer = DateTime.Now;
        static bool m_hasConsole = true;
        static string m_lastConsoleWrite = null;
        static bool m_jobRunning = false;
        /// <summary>
        /// The receiver captured when the throttle timer started. Any change to the receiver stack
        /// clears it, which stops a pending tick from delivering.
        /// </summary>
        static IProgressReceiver m_lastReceiver = null;
        static IProgressReceiver m_lastHideReceiver = null;
        /// <summary>
        /// Replaces the top receiver instead of pushing a new one. While a job runs, the old
        /// receiver is hidden and loses the running flag, and the new one gains both.
        /// </summary>
        public static void SetReceiver(IProgressReceiver receiver)
        {
            lock (m_lock)
            {
                IProgressReceiver old = null;
                if (m_receiverStack.Count > 0)
                    old = m_receiverStack.Pop();
                if (m_jobRunning)
                {
                    if (old != null)
                    {
                        old.SetJobRunning(false);
                        old.HideProgress();
                    }
                    receiver.SetJobRunning(true);
                    receiver.ShowProgress();
                }
                m_receiverStack.Push(receiver);
                m_lastReceiver = null;
            }
        }

        /// <summary>
        /// The same hand-over as SetReceiver, but the old receiver stays underneath and returns
        /// when popped.
        /// </summary>
        public static void PushReceiver(IProgressReceiver receiver)
        {
            lock (m_lock)
            {
                if (m_jobRunning)
                {
                    var old = Receiver;
                    if (old != null)
                    {
                        old.SetJobRunning(false);
                        old.HideProgress();
                    }
                    receiver.SetJobRunning(true);
                    receiver.ShowProgress();
                }
                m_receiverStack.Push(receiver);
                m_lastReceiver = null;
            }
        }
        /// <summary>
        /// Does nothing on an empty stack. Otherwise, during a job the popped receiver is hidden
        /// and the one beneath is shown again.
        /// </summary>
        public static void PopReceiver()
        {
            lock (m_lock)
            {
                if (m_receiverStack.Count == 0)
                    return;

                m_lastReceiver = null;
                if (m_jobRunning)
                {
                    var old = Receiver;
                    if (old != null)
                    {
                        old.SetJobRunning(false);
                        old.HideProgress();
                    }
                }
                m_receiverStack.Pop();
                if (m_jobRunning)
                {
                    var neo = Receiver;
                    if (neo != null)
                    {
                        neo.SetJobRunning(true);
                        neo.ShowProgress();
                    }
                }
            }
        }
        public static IProgressReceiver Receiver
        {
            get
            {
                lock (m_lock)
                {
                    if (m_receiverStack.Count == 0)
                        return null;

                    return m_receiverStack.Peek();
                }
            }
        }

        public static bool HasConsole
        {
            get { return m_hasConsole; }
            set
            {
                m_hasConsole = value;
            }
        }


        public static nint WindowHandle
        {
            get
            {
                var r = Receiver;
                if (r != null)
                    return r.WindowHandle;
                return IntPtr.Zero;
            }
        }
        /// <summary>
        /// False when no receiver is set.
        /// </summary>
        public static bool Cancel
        {
            get
            {
                IProgressReceiver r = Receiver;
                return r != null && r.Cancel;
            }
        }

        /// <summary>
        /// Runs its release action at most once, on Release or Dispose. Clear disarms it without
        /// running it.
        /// </summary>
        public class Range : IDisposable
        {
            Action m_releaseFunc;
            public Range(Action releaseFunc)
            {
                m_releaseFunc = releaseFunc;
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            protected virtual void Dispose(bool disposing)
            {
                if (disposing)
                {
                    Release();
                }
            }
            public void Clear()
            {
                m_releaseFunc = null;
            }
            public void Release()
            {
                if (m_releaseFunc != null)
                {
                    var proc = m_releaseFunc;
                    m_releaseFunc = null;
                    proc();
                }
            }
        }
        public static void Status(double val, string line1)
        {
            Status(val, line1, null, false);
        }
        public static void Status(double val, string line1, string line2)
        {
            Status(val, line1, line2, false);
        }
        public static void Status(double val, string line1, bool force)
        {
            Status(val, line1, null, force);
        }

        /// <summary>
        /// Throttled global status update. The value is filtered and scaled through the pushed
        /// ranges, stored, echoed to the console, and then sent to the receiver at once or later by
        /// the timer.
        /// </summary>
        public static void Status(double val, string line1, string line2, bool force)
        {
            if (val < -100 || val > 100)
                return;

            var nve = val;
            // Only the filter of the topmost range is applied, before any scaling.
            if (m_rangeStatusStack != null && m_rangeStatusStack.Count > 0)
            {
                lock (m_rangeStatusStack)
                {
                    FilterStatusDelegate del = m_rangeStatusStack[m_rangeStatusStack.Count - 1][4] as FilterStatusDelegate;
                    if (del != null)
                    {
                        if (!del(ref nve, ref line1, ref line2, ref force))
                            return;
                    }
                }
            }
            // Ranges are applied from the top down, each mapping into the one below. With 0–50 at
            // the bottom and 20–60 on top, 50 becomes 20 + 50 × 0.4 = 40, then 0 + 40 × 0.5 = 20.
            if (val >= 0 && m_rangeStatusStack != null && m_rangeStatusStack.Count > 0)
            {
                lock (m_rangeStatusStack)
                {
                    for (int irs = m_rangeStatusStack.Count - 1; irs >= 0; irs--)
                    {
                        double rs_from = (double)m_rangeStatusStack[irs][0];
                        double rs_to = (double)m_rangeStatusStack[irs][1];
                        string rs_line1 = (string)m_rangeStatusStack[irs][2];
                        string rs_line2 = (string)m_rangeStatusStack[irs][3];
                        if (!string.IsNullOrEmpty(rs_line1))
                        {
                            line2 = line1;
                            line1 = rs_line1;
                        }
                        if (!string.IsNullOrEmpty(rs_line2))
                        {
                            line2 = rs_line2;
                        }

                        nve = rs_from + nve * 0.01 * (rs_to - rs_from);
                    }
                }
            }
            else if (val < 0 && m_rangeStatusStack != null && m_rangeStatusStack.Count > 0)
            {
                nve *= -1;
                lock (m_rangeStatusStack)
                {
                    for (int irs = m_rangeStatusStack.Count - 1; irs >= 0; irs--)
                    {
                        double rs_from = (double)m_rangeStatusStack[irs][0];
                        double rs_to = (double)m_rangeStatusStack[irs][1];
                        string rs_line1 = (string)m_rangeStatusStack[irs][2];
                        string rs_line2 = (string)m_rangeStatusStack[irs][3];
                        if (!string.IsNullOrEmpty(rs_line1))
                        {
                            line2 = line1;
                            line1 = rs_line1;
                        }
                        if (!string.IsNullOrEmpty(rs_line2))
                        {
                            line2 = rs_line2;
                        }

                        nve = rs_from + nve * 0.01 * (rs_to - rs_from);
                    }
                }
            }
            else if (val < 0)
            {
                // With no ranges pushed, any negative value becomes -1, which is printed as
                // unknown.
                nve = -1;
            }
            s_current = nve;
            s_line1 = line1;
            s_line2 = line2;
            if (m_printToConsole && HasConsole)
            {
                try
                {
                    string write;
                    // The width-3 format right-aligns whole numbers, for example 40 becomes " 40",
                    // while fractions print in full, such as 33.3. Identical text is not written
                    // again, and shorter text is padded with spaces to cover the previous write.
                    // Any console error turns console output off.
                    if (nve >= 0)
                        write = string.Format("[{0,3}%] {1}", nve, line1);
                    else
                        write = string.Format("[??%] {0}", line1);
                    if (write != m_lastConsoleWrite)
                    {
                        Console.Write(write);
                        for (int l = 0; m_lastConsoleWrite != null && l < m_lastConsoleWrite.Length - write.Length; ++l)
                            Console.Write(" ");
                        m_lastConsoleWrite = write;
                    }
                }
                catch (Exception)
                {
                    HasConsole = false;
                }
            }
            // While the timer is pending, a non-forced update only refreshes the stored status,
            // and the tick delivers it.
            if (m_timer != null && m_timer.Enabled && !force)
                return;
            if (m_timer != null && m_timer.Enabled)
                m_timer.Stop();
            var time = DateTime.Now;
            var span = time - m_lastTimer;
            // The update is sent now if forced or if more than 500 ms have passed since the last
            // send. Otherwise the 500 ms timer is started, created once on first use, and the
            // current receiver is captured for the tick.
            if (force || span.TotalMilliseconds > 500)
            {
                UpdateStatus();
                m_lastTimer = time;
            }
            else
            {
                if (m_timer == null)
                {
                    m_timer = new System.Timers.Timer();
                    m_timer.Elapsed += new System.Timers.ElapsedEventHandler(Timer_Tick);
                    m_timer.AutoReset = true;
                    m_timer.Interval = 500;
                }
                m_lastReceiver = Receiver;
                m_timer.Start();
            }
        }
        /// <summary>
        /// After one second, the hide timer hides the receiver captured here and ends the console
        /// line.
        /// </summary>
        public static void ResetStatus()
        {
            if (m_hideTimer == null)
            {
                m_hideTimer = new System.Timers.Timer();
                m_hideTimer.Elapsed += new System.Timers.ElapsedEventHandler(HideTimer_Tick);
                m_hideTimer.AutoReset = true;
                m_hideTimer.Interval = 1000;
            }
            if (m_hideTimer != null)
            {
                m_lastHideReceiver = Receiver;
                m_hideTimer.Start();
            }
        }
        /// <summary>
        /// Runs on a timer thread. It delivers the stored status only if no job is marked running
        /// and a receiver was captured. Stopping here makes the auto-reset timer fire once per
        /// start.
        /// </summary>
        static void Timer_Tick(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (!HasRunningJobs && m_lastReceiver != null)
            {
                UpdateStatus();
                m_lastTimer = DateTime.Now;
            }
            m_timer.Stop();
        }
        /// <summary>
        /// Receivers may be called on the caller's thread or on a timer thread, so their
        /// SetProgress and SetMessage must cope with either.
        /// </summary>
        private static void UpdateStatus()
        {
            var current = s_current;
            if (Receiver != null)
            {
                Receiver.SetProgress(current);
                Receiver.SetMessage(s_line1, s_line2);
            }
        }
        public static Range PushProgressRange(double from, double to, string line1)
        {
            return PushProgressRange(from, to, line1, null, null);
        }
        public static Range PushProgressRange(double from, double to, string line1, string line2)
        {
            return PushProgressRange(from, to, line1, line2, null);
        }
        /// <summary>
        /// The returned Range removes this entry together with any entries pushed above it. Entries
        /// are matched by reference. If A and then B are pushed, releasing A removes both, and a
        /// later release of B does nothing.
        /// </summary>
        public static Range PushProgressRange(double from, double to, string line1, string line2, FilterStatusDelegate filter)
        {
            if (m_rangeStatusStack == null)
                m_rangeStatusStack = new List<object[]>();
            object[] rangeEntry = new object[5] { from, to, line1, line2, filter };
            lock (m_rangeStatusStack)
            {
                m_rangeStatusStack.Add(rangeEntry);
            }
            return new Range(
                delegate ()
                {
                    if (m_rangeStatusStack == null)
                        return;
                    lock (m_rangeStatusStack)
                    {
                        if (m_rangeStatusStack.Count == 0)
                        {
                            return;
                        }
                        if (m_rangeStatusStack.Contains(rangeEntry))
                        {
                            while (m_rangeStatusStack[m_rangeStatusStack.Count - 1] != rangeEntry)
                            {
                                m_rangeStatusStack.RemoveAt(m_rangeStatusStack.Count - 1);
                            }
                            m_rangeStatusStack.RemoveAt(m_rangeStatusStack.Count - 1);
                        }
                    }
                }
            );
        }
        /// <summary>
        /// Starting a job shows the receiver. Stopping does not hide it; ResetStatus does that
        /// later.
        /// </summary>
        public static void SetJobRunning(bool running)
        {
            lock (m_lock)
            {
                m_jobRunning = running;
                if (Receiver != null)
                {
                    Receiver.SetJobRunning(running);
                    if (running)
                        Receiver.ShowProgress();
                }
            }
        }
        /// <summary>
        /// Worker loop. It drains the queue in order, then waits up to 300 ms for a new job, and
        /// exits once the queue is found empty. m_workerRunning is cleared under the same lock that
        /// RunJob checks, so a job queued after the worker exits starts a new thread.
        /// </summary>
        static void RunJobsThread()
        {
            lock (m_lock)
            {
                if (m_funcs == null || m_funcs.Count == 0)
                {
                    m_workerRunning = false;
                    return;
                }
            }
            try
            {
                SetJobRunning(true);
                while (true)
                {
                    lock (m_lock)
                    {
                        if (m_funcs == null || m_funcs.Count == 0)
                        {
                            m_workerRunning = false;
                            break;
                        }
                        m_event.Reset();
                    }
                    while (true)
                    {
                        Delegate func;
                        object[] args;
                        lock (m_lock)
                        {
                            if (m_funcs.Count == 0)
                                break;
                            func = m_funcs[0];
                            args = m_args[0];
                            m_funcs.RemoveAt(0);
                            m_args.RemoveAt(0);
                        }
                        try
                        {
                            // Thread abort and interrupt end the worker. Any other failure of a
                            // job is swallowed, and the next job runs.
                            func.DynamicInvoke(args);
                        }
                        catch (ThreadAbortException)
                        {
                            throw;
                        }
                        catch (ThreadInterruptedException)
                        {
                            throw;
                        }
                        catch (Exception) { }
                    }
                    m_event.WaitOne(300);
                }
            }
            finally
            {
                bool current;
                lock (m_lock)
                {
                    // Only the registered worker resets the shared state, so a worker that has
                    // been replaced cannot clear a newer worker's flags.
                    current = m_worker == Thread.CurrentThread;
                    if (current)
                    {
                        m_workerRunning = false;
                        SetJobRunning(false);
                    }
                }
                if (current)
                {
                    if (HasConsole && m_printToConsole)
                    {
                        try { Console.WriteLine(); }
                        catch (Exception) { HasConsole = false; }
                    }
                    ResetStatus();
                }
            }
        }
        /// <summary>
        /// Appends the job under the lock and starts a worker if none is marked running. Setting
        /// the event wakes a worker that is waiting between batches. args must match the job's
        /// parameters, because they are passed to DynamicInvoke.
        /// </summary>
        public static void RunJob(Delegate job, params object[] args)
        {
            try
            {
                lock (m_lock)
                {
                    if (m_funcs == null)
                    {
                        m_funcs = new List<Delegate>();
                        m_args = new List<object[]>();
                    }
                    m_funcs.Add(job);
                    m_args.Add(args);
                    if (!m_workerRunning)
                    {
                        m_workerRunning = true;
                        m_worker = new Thread(RunJobsThread);
                        m_worker.Start();
                    }
                    m_event.Set();
                }
            }
            catch (ThreadAbortException) { }
            catch (ThreadInterruptedException) { }
        }

        static void HideTimer_Tick(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (m_lastHideReceiver != null)
                m_lastHideReceiver.HideProgress();
            if (HasConsole && m_printToConsole)
            {
                try { Console.WriteLine(); }
                catch (Exception) { HasConsole = false; }
            }
            m_hideTimer.Stop();
        }
        /// <summary>
        /// On the worker thread this reports whether the queue is empty; on any other thread,
        /// whether the worker is marked running.
        /// </summary>
        public static bool HasRunningJobs
        {
            get
            {
                if (m_worker == null)
                    return false;
                if (m_worker == Thread.CurrentThread)
                    return m_funcs.Count == 0;
                return m_workerRunning;
            }
        }
        /// <summary>
        /// Clears queued jobs and aborts the worker. If no job was ever queued the lists are null,
        /// and that exception is swallowed along with any other.
        /// </summary>
        public static void CancelRunningJobs()
        {
            try
            {
                m_funcs.Clear();
                m_args.Clear();
                if (m_worker.IsAlive)
                    m_worker.Abort();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Returns at once when there is no live worker or when called from the worker itself,
        /// which avoids a self-join. Otherwise it waits up to timeout ms without reporting whether
        /// the worker finished.
        /// </summary>
        public static void WaitForFinish(int timeout)
        {
            if (m_worker == null)
                return;
            if (Thread.CurrentThread == m_worker)
                return;
            if (!m_worker.IsAlive)
                return;
            m_worker.Join(timeout);
        }
        /// <summary>
        /// Turns console echo of status lines on or off; console echo also needs HasConsole.
        /// </summary>
        public static bool ConsoleProgress { get { return m_printToConsole; } set { m_printToConsole = value; } }
    }
}
