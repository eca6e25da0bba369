/*
 * Wraps a TaskCompletionSource so that code inside this assembly finishes a background job through
 * CompletionSource, while callers await the BackgroundTask object itself, because GetAwaiter
 * forwards to a continuation task. Task exposes that continuation, not the raw source task. When
 * the source faults, ExceptionHandling decides whether the aggregate is replaced by a transformed
 * exception before it reaches the awaiter. The shared base carries the Progress and Output events,
 * raised by the internal OnProgress and OnOutput helpers, plus a settable HaltHandler callback.
 */
using MelnoTec.Common;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace MelnoTec.DMS.Connection
{
    public class BackgroundTaskBase
    {
        public event EventHandler<BackgroundProgressEventArgs> Progress;
        public event EventHandler<BackgroundOutputEventArgs> Output;
		public Func<Dictionary<string, string>, Task<Dictionary<string, string>>> HaltHandler { get; set; }

        /// <summary>
        /// With no subscriber the null-conditional skips the whole call, so no event args object is
        /// created.
        /// </summary>
        internal void OnProgress(double progress, string status, Dictionary<string, string> parameters)
        {
            Progress?.Invoke(this, new BackgroundProgressEventArgs(progress, status, parameters));
        }

        internal void OnOutput(string message, bool error, Dictionary<string, string> parameters)
        {
            Output?.Invoke(this, new BackgroundOutputEventArgs(message, error, parameters));
        }
    }

    public class BackgroundTask<T> : BackgroundTaskBase
    {
        private TaskCompletionSource<T> m_completionSource;
        private Task<T> m_task;

        public Task<T> Task => m_task;

        public TaskAwaiter<T> GetAwaiter()
        {
            return m_task.GetAwaiter();
        }

        public BackgroundTask()
            : base()
        {
            m_completionSource = new TaskCompletionSource<T>();
            // On success the continuation passes the source result through unchanged; on a fault
            // it throws either the transformed exception or the original AggregateException.
            m_task = m_completionSource.Task.ContinueWith(t =>
            {
                if (t.IsFaulted)
                    throw ExceptionHandling.NeedsExceptionTransform(t.Exception) ?
                        ExceptionHandling.TransformException(t.Exception) : t.Exception;
                else
                    return t.Result;
            });
        }

        /// <summary>
        /// Producers complete this source; awaiters of Task resume only after the continuation
        /// above has run.
        /// </summary>
        internal TaskCompletionSource<T> CompletionSource => m_completionSource;
    }

    public class BackgroundTask : BackgroundTaskBase
    {
        private TaskCompletionSource<object> m_completionSource;
        private Task m_task;

        public Task Task => m_task;

        public TaskAwaiter GetAwaiter()
        {
            return m_task.GetAwaiter();
        }

        public BackgroundTask()
            : base()
        {
            // Wir benutzen intern ein TaskCompletionSource<object>, da es kein nicht-generisches TaskCompletionSource gibt
            m_completionSource = new TaskCompletionSource<object>();
            // A fault that needs no transform is not thrown explicitly here; reading t.Result on
            // the faulted source rethrows it wrapped in an AggregateException.
            m_task = m_completionSource.Task.ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    if (ExceptionHandling.NeedsExceptionTransform(t.Exception))
                        throw ExceptionHandling.TransformException(t.Exception);
                }
                return t.Result;
            });
        }

        /// <summary>
        /// The object result is only a carrier; the exposed non-generic Task hides it.
        /// </summary>
        internal TaskCompletionSource<object> CompletionSource => m_completionSource;
    }
}
