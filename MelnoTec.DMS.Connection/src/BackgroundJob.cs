/*
 * Runs one delegate on its own thread and reports its life cycle as a queue of Notification
 * objects that another thread drains with GetNotifications. Start posts JobStarted, then
 * JobFinished with the delegate's return values, or JobError if it throws. While it runs, the
 * delegate can call NotifyProgress, which keeps only the newest progress entry queued. It can also
 * call WaitForResume, which posts JobHalt and blocks until Resume or Cancel signals the shared
 * AutoResetEvent. Resume passes new parameters to the halted job through m_params, and the job
 * reads them as a copy through Params. The two EventArgs classes are read-only carriers of
 * progress and output data.
 */
using MelnoTec.Common;
using MelnoTec.DMS.Connection.Types;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace MelnoTec.DMS.Connection
{
    /// <summary>
    /// Progress callback... for background work
    /// </summary>
    public class BackgroundProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Only code in this assembly can create these, and the dictionary is stored as passed, not
        /// copied.
        /// </summary>
        internal BackgroundProgressEventArgs(double progress, string status, Dictionary<string, string> parameters)
        {
            Progress = progress;
            Status = status;
            Parameters = parameters;
        }

        public double Progress { get; }
        public string Status { get; }
        public Dictionary<string, string> Parameters { get; }
    }

    public class BackgroundOutputEventArgs : EventArgs
    {
        internal BackgroundOutputEventArgs(string message, bool error, Dictionary<string, string> parameters)
        {
            Message = message;
            Error = error;
            Parameters = parameters;
        }

        public string Message { get; }
        public bool Error { get; }
        public Dictionary<string, string> Parameters { get; }
    }

    public class BackgroundJob
    {
        private int m_id;
        private Thread m_thread;
        private bool m_cancel;

        /// <summary>
        /// Auto-reset means each Set releases one WaitOne, and a Set with no waiter stays pending,
        /// so the next WaitForResume returns at once.
        /// </summary>
        private AutoResetEvent m_event = new AutoResetEvent(false);
        private Dictionary<string, string> m_params = new Dictionary<string, string>();
        private List<Notification> m_notifications = new List<Notification>();

        public BackgroundJob()
        {
            // A random non-negative int that goes into every posted notification as the "id"
            // value.
            m_id = new System.Random().Next();
        }

        public int Id => m_id;

        /// <summary>
        /// Returns as soon as the thread starts. The args reach func through DynamicInvoke, so
        /// their count and types must match its parameters at run time, or the call throws and
        /// JobError is posted.
        /// </summary>
        public void Start(string name, Delegate func, params object[] args)
        {
            ThreadStart action = new ThreadStart(() =>
            {
                // This scratch dictionary is reused, and each notification gets its own copy of
                // it, so clearing it for the next notification can't alter one already queued.
                Dictionary<string, string> n_params = new Dictionary<string, string>();

                try
                {
                    Notification n = new Notification();

                    n.Type = NotificationType.JobStarted;
                    n_params.Clear();
                    n_params.Add("id", Id.ToString());

                    if (!string.IsNullOrEmpty(name))
                        n_params.Add("name", name);

                    n.Values = new Dictionary<string, string>(n_params);
                    AddNotification(n, false);

                    // Nothing here checks Cancel, so the delegate itself decides whether to stop
                    // early.
                    object rtn = func.DynamicInvoke(args);

                    n = new Notification();

                    n.Type = NotificationType.JobFinished;
                    n_params.Clear();
                    n_params.Add("id", Id.ToString());
                    n_params.Add("cancel", m_cancel.ToString());

                    if (!string.IsNullOrEmpty(name))
                        n_params.Add("name", name);

                    // A dictionary result is flattened into the values, and any other result
                    // becomes "return" through ToString. Add throws on a key already present, such
                    // as "id", "cancel" or "name", and a null value in the object dictionary makes
                    // ToString throw; either case ends in the catch block, so a JobError follows
                    // the JobStarted.
                    if (rtn != null)
                    {
                        if (rtn is IDictionary<string, string>)
                        {
                            foreach (KeyValuePair<string, string> kvp in rtn as IDictionary<string, string>)
                                n_params.Add(kvp.Key, kvp.Value);
                        }
                        else if(rtn is IDictionary<string, object>)
                        {
                            foreach (KeyValuePair<string, object> kvp in rtn as IDictionary<string, object>)
                                n_params.Add(kvp.Key, kvp.Value.ToString());
                        }
                        else
                            n_params.Add("return", rtn.ToString());
                    }

                    n.Values = new Dictionary<string, string>(n_params);
                    AddNotification(n, false);
                }
                catch (Exception ex)
                {
                    // DynamicInvoke wraps anything the delegate throws in
                    // TargetInvocationException, so the inner exception carries the real type and
                    // message.
                    if (ex is TargetInvocationException)
                        ex = ex.InnerException;

                    Logging.WriteException(ex);

                    Notification n = new Notification();

                    n.Type = NotificationType.JobError;
                    n.Values.Add("id", Id.ToString());

                    if (!string.IsNullOrEmpty(name))
                        n.Values.Add("name", name);

                    if (!string.IsNullOrEmpty(ex.Message))
                        n.Values.Add("message", ex.Message);

                    if (ex is DMSException)
                    {
                        n.Error = ex as DMSException;
                    }
                    else
                    {
                        // Other exceptions are wrapped as InternalError with the original as inner
                        // exception, so Error on a JobError is a DMSException in both branches.
                        n.Error = new DMSException(RequestResultType.InternalError, 0, ex.Message, null, ex);
                    }

                    AddNotification(n, false);
                }
            });

            // A new Thread is a foreground thread by default, so a running job keeps the process
            // alive.
            m_thread = new Thread(action);
            m_thread.Start();
        }

        public bool Cancel
        {
            get { return m_cancel; }
            set
            {
                m_cancel = value;

                if (m_cancel && m_thread != null && m_thread.IsAlive)
                {
                    // Releases a blocked WaitForResume first, then polls up to 50 times at 100 ms,
                    // about 5 seconds, before aborting a thread that has not ended.
                    m_event.Set();

                    int count = 0;

                    while (count++ < 50 && m_thread.IsAlive)
                        Thread.Sleep(100);

                    if (m_thread.IsAlive)
                        m_thread.Abort();
                }
            }
        }

        public bool IsAlive
        {
            get
            {
                if (m_thread == null)
                    return false;

                return m_thread.IsAlive;
            }
        }

        public void Resume(Dictionary<string, string> param)
        {
            // Parameters are replaced, not merged: keys from an earlier Resume are cleared, and a
            // null param leaves m_params empty.
            lock (m_params)
            {
                m_params.Clear();

                if (param != null)
                {
                    foreach (KeyValuePair<string, string> kvp in param)
                        m_params[kvp.Key] = kvp.Value;
                }
            }

            m_event.Set();
        }

        public List<Notification> GetNotifications()
        {
            lock (m_notifications)
            {
                // Copying and emptying happen in one locked step, so each notification is handed
                // out once.
                List<Notification> rtn = new List<Notification>(m_notifications);

                m_notifications.Clear();

                return rtn;
            }
        }

        public void AddNotification(Notification n, bool replaceLast)
        {
            lock (m_notifications)
            {
                // Only the newest queued notification of the same type is removed before
                // appending, so progress updates collapse: [JobStarted, JobProgress 10] followed
                // by progress 20 gives [JobStarted, JobProgress 20].
                if (replaceLast)
                {
                    for (int i = m_notifications.Count - 1; i >= 0; i--)
                    {
                        if (m_notifications[i].Type == n.Type)
                        {
                            m_notifications.RemoveAt(i);
                            break;
                        }
                    }
                }

                m_notifications.Add(n);
            }
        }

        public Dictionary<string, string> Params
        {
            get { return new Dictionary<string, string>(m_params); }
        }

        public void NotifyProgress(long progress, long maxProgress, string action)
        {
            NotifyProgress(progress, maxProgress, action, null);
        }

        /// <summary>
        /// Values are stored as strings; for example, progress 3 of 10 gives "progress"="3" and
        /// "max_progress"="10". An args key equal to id, progress, max_progress or action makes Add
        /// throw.
        /// </summary>
        public void NotifyProgress(long progress, long maxProgress, string action, Dictionary<string, string> args)
        {
            Notification n = new Notification();

            n.Type = NotificationType.JobProgress;
            n.Values.Add("id", Id.ToString());
            n.Values.Add("progress", progress.ToString());
            n.Values.Add("max_progress", maxProgress.ToString());

            if (!string.IsNullOrEmpty(action))
                n.Values.Add("action", action);

            if (args != null)
            {
                foreach (KeyValuePair<string, string> kvp in args)
                    n.Values.Add(kvp.Key, kvp.Value);
            }

            AddNotification(n, true);
        }

        public void WaitForResume(Dictionary<string, string> args, DMSException dex = null)
        {
            // Only the job's own thread can halt; from any other thread the call returns at once
            // without posting JobHalt.
            if(m_thread == Thread.CurrentThread)
            {
                Notification n = new Notification();

                n.Type = NotificationType.JobHalt;
                n.Values.Add("id", Id.ToString());
                n.Error = dex;

                if (args != null)
                {
                    foreach (KeyValuePair<string, string> kvp in args)
                        n.Values.Add(kvp.Key, kvp.Value);
                }

                AddNotification(n, false);

                // Blocks until Resume or Cancel calls Set; a Set that arrived earlier with no
                // waiter lets this return immediately.
                m_event.WaitOne();
            }
        }
    }
}
