using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MelnoTec.Common;

namespace MelnoTec.BAF.Connection
{
    /// <summary>
    /// Event args for progress events
    /// </summary>
    public class BackgroundProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Parameters is stored as passed and may be null; only code inside this library can create
        /// these args.
        /// </summary>
        internal BackgroundProgressEventArgs(double progress, string status, Dictionary<string, string> parameters)
        {
            Progress = progress;
            Status = status;
            Parameters = parameters;
        }

        /// <summary>
        /// The current state of the progress
        /// </summary>
        public double Progress { get; }

        /// <summary>
        /// A message that describes the current status 
        /// </summary>
        public string Status { get; }

        /// <summary>
        /// Additional progress parameters, progress type specific and not at all guaranteed to exist
        /// </summary>
        public Dictionary<string, string> Parameters { get; }
    }

    /// <summary>
    /// Event args for output events
    /// </summary>
    public class BackgroundOutputEventArgs : EventArgs
    {
        /// <summary>
        /// Also internal; Parameters may be null.
        /// </summary>
        internal BackgroundOutputEventArgs(string message, bool error, Dictionary<string, string> parameters)
        {
            Message = message;
            Error = error;
            Parameters = parameters;
        }

        /// <summary>
        /// Text output message
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// true if an error occurred
        /// </summary>
        public bool Error { get; }

        /// <summary>
        /// Additional progress parameters, progress type specific and not at all guaranteed to exist
        /// </summary>
        public Dictionary<string, string> Parameters { get; }
    }

    /// <summary>
    /// Controls execution of the server operation, which has two components:
    /// <list type="number">
    /// <item>
    /// <description>An awaitable task for completion of the asynchronous call itself</description>
    /// </item>
    /// <item>
    /// <description>Additional background state and facilities</description>
    /// </item>
    /// </list>
    /// </summary>
    public class BackgroundTaskBase
    {
        /// <summary>
        /// An optional event that signals progress information of the server operation.
        /// </summary>
        public event EventHandler<BackgroundProgressEventArgs> Progress;

        /// <summary>
        /// An optional event that signals text output from the server operation.
        /// </summary>
        public event EventHandler<BackgroundOutputEventArgs> Output;

        /// <summary>
        /// Optional handler for halt requests of the server operation.
        /// </summary>
        public Func<Dictionary<string, string>, Task<Dictionary<string, string>>> HaltHandler { get; set; }

        internal void OnProgress(double progress, string status, Dictionary<string, string> parameters)
        {
            // With no subscriber the args are never allocated; handlers run synchronously on the
            // caller's thread and their exceptions reach the caller.
            Progress?.Invoke(this, new BackgroundProgressEventArgs(progress, status, parameters));
        }

        internal void OnOutput(string message, bool error, Dictionary<string, string> parameters)
        {
            Output?.Invoke(this, new BackgroundOutputEventArgs(message, error, parameters));
        }
    }

    /// <summary>
    /// <inheritdoc />
    /// A background task that returns a value when completed
    /// </summary>
    public class BackgroundTask<T> : BackgroundTaskBase
    {
        private System.Threading.Tasks.TaskCompletionSource<T> m_completionSource;
        private Task<T> m_task;

        /// <summary>
        /// Creates a new BackgroundTask
        /// </summary>
        public BackgroundTask()
        {
            m_completionSource = new System.Threading.Tasks.TaskCompletionSource<T>();
            // Awaiting code sees this continuation, not the completion source, so faults that
            // ExceptionHandling flags are rethrown in transformed form.
            m_task = m_completionSource.Task.ContinueWith(t =>
            {
                if (t.IsFaulted && ExceptionHandling.NeedsExceptionTransform(t.Exception))
                {
                    throw ExceptionHandling.TransformException(t.Exception);
                }
                // Reading Result of a faulted or canceled source rethrows its exception wrapped in
                // an AggregateException.
                return t.Result;
            });
        }

        /// <summary>
        /// Task from the BackgroundTask that returns T
        /// </summary>
        public Task<T> Task { get { return m_task; } }

        /// <summary>
        /// Gets an awaiter for the background task
        /// </summary>
        public TaskAwaiter<T> GetAwaiter() => m_task.GetAwaiter();

        /// <summary>
        /// Library code completes the task through this source; completing it twice with the Set
        /// methods throws InvalidOperationException.
        /// </summary>
        internal TaskCompletionSource<T> CompletionSource { get { return m_completionSource; } }
    }

    /// <summary>
    /// A background task that signals completion without a value
    /// </summary>
    public class BackgroundTask : BackgroundTaskBase
    {
        private TaskCompletionSource<object> m_completionSource;
        private Task m_task;

        /// <summary>
        /// Constructor for BackgroundTask
        /// </summary>
        public BackgroundTask()
        {
            m_completionSource = new TaskCompletionSource<object>();
            // Same wrapping as BackgroundTask<T>; the object result is dropped because Task is
            // exposed as non-generic.
            m_task = m_completionSource.Task.ContinueWith(t =>
            {
                if (t.IsFaulted && ExceptionHandling.NeedsExceptionTransform(t.Exception))
                {
                    throw ExceptionHandling.TransformException(t.Exception);
                }
                return t.Result;
            });
        }

        /// <summary>
        /// Task that signals completion of the background task
        /// </summary>
        public Task Task { get { return m_task; } }

        /// <summary>
        /// Get the awaiter for the BackgroundTask
        /// </summary>
        public TaskAwaiter GetAwaiter() => m_task.GetAwaiter();

        internal TaskCompletionSource<object> CompletionSource { get { return m_completionSource; } }
    }
}
