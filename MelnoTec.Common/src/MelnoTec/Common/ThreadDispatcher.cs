using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace MelnoTec.Common
{
    /// <summary>
    /// Runs delegates one after the other on its own (STA) thread. BeginInvoke queues and returns
    /// at once; Invoke waits for the result (and runs directly when called on that thread). A
    /// failed queued job is logged; a failed Invoke throws to the caller.
    /// </summary>
    public class ThreadDispatcher
    {
        private readonly Queue<KeyValuePair<Func<object>, TaskCompletionSource<object>>> m_queue = new Queue<KeyValuePair<Func<object>, TaskCompletionSource<object>>>();
        private readonly Thread m_thread;
        private readonly DispatcherPriority m_priority = DispatcherPriority.Normal;
        private bool m_running;

        public ThreadDispatcher() : this(true, null)
        {
        }

        public ThreadDispatcher(string name) : this(true, name)
        {
        }

        public ThreadDispatcher(DispatcherPriority priority) : this(true, null)
        {
            m_priority = priority;
        }

        public ThreadDispatcher(bool isBackground, string name)
        {
            m_thread = new Thread(Run) { IsBackground = isBackground, Name = name };
            m_thread.SetApartmentState(ApartmentState.STA);
            m_thread.Start();
        }

        public DispatcherPriority Priority
        {
            get { return m_priority; }
        }

        public bool HasPendingJobs
        {
            get { lock (m_queue) return m_queue.Count > 0; }
        }

        public bool IsRunningJob
        {
            get { lock (m_queue) return m_running; }
        }

        /// <summary>
        /// True when called from another thread than the dispatcher's.
        /// </summary>
        public bool InvokeRequired
        {
            get { return Thread.CurrentThread != m_thread; }
        }

        /// <summary>
        /// Waits until the queued jobs and the running one have ended, at most the given time.
        /// </summary>
        public void WaitForFinish(int milliseconds)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            lock (m_queue)
            {
                while ((m_queue.Count > 0 || m_running) && InvokeRequired)
                {
                    TimeSpan left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero || !Monitor.Wait(m_queue, left))
                        break;
                }
            }
        }

        public Task BeginInvoke(Action action)
        {
            return Enqueue(() => { action(); return null; });
        }

        public Task BeginInvoke(Delegate method, params object[] args)
        {
            return Enqueue(() => method.DynamicInvoke(args));
        }

        public Task BeginInvoke(DispatcherPriority priority, Delegate method)
        {
            return BeginInvoke(method);
        }

        public void Invoke(Action action)
        {
            Invoke<object>(() => { action(); return null; });
        }

        public T Invoke<T>(Func<T> func)
        {
            if (Thread.CurrentThread == m_thread)
                return func();

            Task task = Enqueue(() => func());
            try
            {
                return (T)((Task<object>)task).Result;
            }
            catch (AggregateException ex)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }

        /// <summary>
        /// Drops all jobs not yet started (their tasks are cancelled); with waitForRunningJob the
        /// call returns only after the running job has ended.
        /// </summary>
        public void CancelQueuedJobs(bool waitForRunningJob)
        {
            lock (m_queue)
            {
                while (m_queue.Count > 0)
                    m_queue.Dequeue().Value.TrySetCanceled();

                while (waitForRunningJob && m_running && Thread.CurrentThread != m_thread)
                    Monitor.Wait(m_queue);
            }
        }

        private Task<object> Enqueue(Func<object> job)
        {
            var tcs = new TaskCompletionSource<object>();
            lock (m_queue)
            {
                m_queue.Enqueue(new KeyValuePair<Func<object>, TaskCompletionSource<object>>(job, tcs));
                Monitor.PulseAll(m_queue);
            }
            return tcs.Task;
        }

        private void Run()
        {
            while (true)
            {
                KeyValuePair<Func<object>, TaskCompletionSource<object>> job;
                lock (m_queue)
                {
                    m_running = false;
                    Monitor.PulseAll(m_queue);
                    while (m_queue.Count == 0)
                        Monitor.Wait(m_queue);
                    job = m_queue.Dequeue();
                    m_running = true;
                }

                try
                {
                    job.Value.TrySetResult(job.Key());
                }
                catch (Exception ex)
                {
                    Exception inner = ex is System.Reflection.TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                    Logging.WriteException(inner);
                    job.Value.TrySetException(inner);
                }
            }
        }
    }
}
