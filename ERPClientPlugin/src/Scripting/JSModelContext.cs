/*
 * Runs an entity edit dialog's scripts on one background thread. Callers queue work through
 * EvaluateAction, which wraps each call in a task. The first queued action starts the thread,
 * which sleeps on a monitor over the pending list, drains it in batches, and then disposes objects
 * handed to DisposeContextObject. EvaluateActionDelayed collects script names for 200 ms and
 * passes them through the UI dispatcher into the same queue. Init must first create a
 * ScriptContext; without one, every evaluation completes at once with the default result. Dispose
 * drains the queue, waits, stops the thread, then releases the context and the V8 runtime.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
using Microsoft.ClearScript;
using DevExpress.Utils;
using Microsoft.ClearScript.V8;

namespace MelnoTec.DMS.ClientPlugin.ERP.Scripting
{
    partial class JSModelContext : IDisposable
    {
        /// <summary>
        /// Null until CreateNewContext finds something to run. It stays null when creation is not
        /// enforced and the dialog has neither a layout nor a script.
        /// </summary>
        private ScriptContext          m_scriptContext;
        /// <summary>
        /// Disposed only by Dispose, after the script context and the runtime.
        /// </summary>
        private List<IDisposable>      m_contextDisposables = new List<IDisposable>();
        /// <summary>
        /// Names of scripts waiting for the delayed run. The list also serves as the key of the
        /// DevExpress delayed execution and as its lock.
        /// </summary>
        private List<string>           m_delayedScripts     = new List<string>();
        /// <summary>
        /// Created once in the constructor and handed to every ScriptContext that CreateNewContext
        /// builds.
        /// </summary>
        private V8Runtime              m_scriptVM;
        /// <summary>
        /// Set by the script thread whenever it finds the queue empty; WaitForPendingActions resets
        /// it and waits for that signal.
        /// </summary>
        private ManualResetEvent       m_actionEvent        = new ManualResetEvent(false);
        private Thread                 m_actionThread;
        private EntityEditModel        m_model;
        /// <summary>
        /// While this is nonzero, delayed evaluation is bypassed and Init only records the context
        /// request.
        /// </summary>
        private int                    m_disableDelayedActions;
        private bool                   m_threadAlive;
        /// <summary>
        /// The context request Init remembers while delayed actions are disabled; it is null after
        /// an Init that runs normally.
        /// </summary>
        private bool?                  m_newContext;
        /// <summary>
        /// The queue of actions for the script thread. It is also the monitor the thread waits on
        /// and is pulsed through.
        /// </summary>
        private List<IPendingAction>   m_pendingActions     = new List<IPendingAction>();
        /// <summary>
        /// True while the script thread is draining the queue; IsRunning reads it.
        /// </summary>
        private bool                   m_actionRunning;
        /// <summary>
        /// Objects the script thread disposes after each batch.
        /// </summary>
        private List<IDisposable>      m_disposables        = new List<IDisposable>();

        public JSModelContext(EntityEditModel model)
        {
            m_scriptVM = new V8Runtime();
            this.Model = model;
        }

        public EntityEditModel Model
        {
            get { return m_model; }
            private set { m_model = value; }
        }

        public ScriptContext ScriptContext
        {
            get { return m_scriptContext; }
        }

        /// <summary>
        /// Disposal is deferred: the object is only queued. The script thread disposes it after its
        /// next batch, or Dispose does.
        /// </summary>
        public void DisposeContextObject(IDisposable obj)
        {
            m_disposables.Add(obj);
        }

        public void ProcessPendingActions()
        {
            // Does nothing except on the live script thread, so a call from any other thread
            // leaves the queue untouched.
            if ((m_actionThread?.IsAlive == true) && (m_actionThread.ManagedThreadId == Thread.CurrentThread.ManagedThreadId))
            {
                while (true)
                {
                    List<IPendingAction> actions = null;
                    lock (this.m_pendingActions)
                    {
                        if (m_pendingActions.Count <= 0)
                            break;
                        // The batch is copied and the queue cleared under the lock, then run
                        // outside it, so other threads can keep queueing while scripts run.
                        actions = this.m_pendingActions.ToList();
                        this.m_pendingActions.Clear();
                    }

                    foreach (IPendingAction action in actions)
                    {
                        try
                        {
                            var result = this.m_scriptContext.ExecuteAction(action.Action, action.Parameters);
                            // Drains actions queued while this one ran, for example by the script
                            // itself, before this action's task completes, so nested work finishes
                            // first.
                            this.ProcessPendingActions();
                            action.SetResult(result);
                        }
                        catch (Exception ex)
                        {
                            // When the thread is being stopped, the failing action gets an
                            // InterruptedException and the rest of the batch is not run.
                            if (!this.m_threadAlive)
                            {
                                action.SetException(new JSModelContext.InterruptedException());
                                return;
                            }
                            action.SetException(ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Calls the script function on the caller's thread, without going through the queue.
        /// </summary>
        public object Invoke(string action, params object[] args)
        {
            return this.m_scriptContext.Invoke(action, args);
        }

        private Task<T> QueueActionTask<T>(Func<object> action, T defaultResult, object[] parameters)
        {
            PendingAction<T> pendingAction = new PendingAction<T>(action, parameters, defaultResult);
            try
            {
                // Under the monitor, this starts the script thread on first use, adds the action,
                // and pulses so that a waiting thread wakes.
                Monitor.Enter(this.m_pendingActions);
                if (m_actionThread == null)
                {
                    m_actionThread = new Thread(() =>
                    {
                        this.m_threadAlive = true;
                        try
                        {
                            while (this.m_threadAlive)
                            {
                                Monitor.Enter(this.m_pendingActions);
                                try
                                {
                                    // With the queue empty, the thread signals that it is idle,
                                    // then releases the monitor and sleeps until pulsed. The
                                    // finally exits the monitor that Wait reacquired.
                                    if (this.m_pendingActions.Count <= 0)
                                    {
                                        this.m_actionEvent.Set();
                                        Monitor.Wait(this.m_pendingActions);
                                        continue;
                                    }
                                }
                                finally
                                {
                                    Monitor.Exit(this.m_pendingActions);
                                }
                                try
                                {
                                    this.m_actionRunning = true;
                                    this.ProcessPendingActions();
                                }
                                finally
                                {
                                    this.m_actionRunning = false;
                                }
                                IDisposable[] localdisposables;
                                lock (this.m_disposables)
                                {
                                    // Objects registered through DisposeContextObject are disposed
                                    // here, after the batch and outside the lock; their exceptions
                                    // are ignored.
                                    localdisposables = this.m_disposables.ToArray<IDisposable>();
                                    this.m_disposables.Clear();
                                }
                                foreach (var item in localdisposables)
                                {
                                    try
                                    {
                                        item.Dispose();
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                        catch (ThreadInterruptedException ex)
                        {
                        }
                    });
                    // A background thread does not keep the process alive. Interrupt from
                    // CancelQueuedJobs wakes Wait with a ThreadInterruptedException, which ends
                    // the loop.
                    m_actionThread.IsBackground = true;
                    m_actionThread.Name         = "LiveScripting:" + this.Model.Title;
                    m_actionThread.Start();
                }

                this.m_pendingActions.Add(pendingAction);
                Monitor.PulseAll(this.m_pendingActions);
                Monitor.Exit(this.m_pendingActions);
            }
            catch (ThreadAbortException ex)
            {
            }

            // The task completes when the script thread runs the action, or faults with the
            // action's exception.
            return pendingAction.Task;
        }

        private sealed class InterruptedException : Exception
        {
            public InterruptedException()
            {
            }
        }

        /// <summary>
        /// A queued call whose script function is produced on demand; as the task completion
        /// source, it completes the caller's task.
        /// </summary>
        private sealed class PendingAction<T0> : TaskCompletionSource<T0>, IPendingAction
        {
            private T0 m_defaultResult;
            private Func<object> m_action;
            private object[] Parameters;

            public PendingAction(Func<object> action, object[] pm, T0 defaultResult)
            {
                this.m_defaultResult = defaultResult;
                this.m_action        = action;
                this.Parameters      = pm;
            }

            public object Action
            {
                get
                {
                    if (m_action == null)
                        return null;
                    // The factory runs when the script thread reads this property, so name lookups
                    // and the evaluation of direct scripts happen on that thread.
                    return m_action();
                }
            }

            object[] IPendingAction.Parameters
            {
                get { return this.Parameters; }
            }

            void IPendingAction.SetResult(object result)
            {
                // Any result that is not a T0, including null, completes with the default. For
                // example, a bool action whose script returns something other than a bool gives
                // false.
                if (result is T0)
                    this.SetResult((T0)result);
                else
                    this.SetResult(this.m_defaultResult);
            }

            void IPendingAction.SetException(Exception ex)
            {
                this.SetException(ex);
            }
        }

        interface IPendingAction
        {
            object   Action { get; }
            object[] Parameters { get; }

            void SetResult(object result);
            void SetException(Exception ex);
        }

        private bool IsAnotherThread
        {
            // Also true before the thread exists.
            get { return this.m_actionThread != Thread.CurrentThread; }
        }

        private bool HasActions
        {
            get
            {
                lock (this)
                {
                    return this.m_pendingActions.Count > 0;
                }
            }
        }

        private bool IsRunning
        {
            get {
                lock (this)
                    return this.m_actionRunning;
            }
        }

        private void WaitForPendingActions(int sleepTimeout)
        {
            // Waiting on the script thread itself would block the only thread that can set the
            // event.
            if (!this.IsAnotherThread)
                throw new TargetInvocationException("Must not be called on same thread", null);

            try
            {
                lock (this)
                {
                    if (!this.HasActions && !this.IsRunning)
                        // nothing todo
                        return;
                    // The event is reset under the lock before waiting, so only a later idle
                    // signal from the script thread ends the wait.
                    this.m_actionEvent.Reset();
                }
                // we'll wait for the script thread to set this event when waiting for actions again
                this.m_actionEvent.WaitOne(sleepTimeout);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Drops all queued actions; their tasks get no result. With abortThread, it clears the
        /// alive flag, interrupts the running script and the thread's wait, and allows 200 ms for
        /// the thread to exit, aborting it if it is still alive. It then clears the field, so the
        /// next queued action starts a new thread. Exceptions are ignored.
        /// </summary>
        public void CancelQueuedJobs(bool abortThread)
        {
            try
            {
                lock (this)
                {
                    lock (this.m_pendingActions)
                        this.m_pendingActions.Clear();
                    if (abortThread && this.m_actionThread != null)
                    {
                        this.m_threadAlive = false;
                        this.m_scriptContext.Interrupt();
                        this.m_actionThread.Interrupt();
                        this.m_actionThread.Join(200);
                        if (this.m_actionThread?.IsAlive == true)
                            this.m_actionThread.Abort();
                        this.m_actionThread = null;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        public void EvaluateActionDelayed(string action)
        {
            // The dispatcher comes from the model's helper service. Without a dispatcher, with
            // async loading off, or with delays disabled, the script is queued at once.
            var dispatcher = ((MelnoTec.Common.WPF.IHelperService)Model.HelperService)?.ThreadDispatcher;
            if (!Model.NoAsyncLoad && dispatcher != null && this.m_disableDelayedActions == 0)
            {
                lock (this.m_delayedScripts)
                {
                    // Earlier copies of the same text are removed before appending. So requests A,
                    // B, A within the delay leave B then A, and each runs once.
                    this.m_delayedScripts.RemoveAll(a => a == action);
                    this.m_delayedScripts.Add(action);
                    // Schedules ProcessDelayedScripts 200 ms later, keyed on the list so that
                    // Dispose can remove the schedule.
                    DevExpress.Data.DelayedExecutionExtension.DelayedExecute(m_delayedScripts, 200,
                        () => this.ProcessDelayedScripts(dispatcher));
                }
            }
            else
                this.EvaluateAction(action);
        }

        private void ProcessDelayedScripts(System.Windows.Threading.Dispatcher dispatcher)
        {
            List<string> scripts;
            lock (this.m_delayedScripts)
            {
                if (this.m_delayedScripts.Count == 0)
                    return;
                // Takes all queued scripts each time and runs them in queue order.
                scripts = this.m_delayedScripts.ToList();
                this.m_delayedScripts.Clear();
                // The batch is posted to the dispatcher, which queues each script onto the script
                // thread in list order.
                dispatcher.BeginInvoke(new Action(() =>
                {
                    foreach (var script in scripts)
                        this.EvaluateAction(script);
                }));
            }
        }

        /// <summary>
        /// Empties the delayed list on the caller's thread and queues its scripts at once, skipping
        /// empty texts. If the lock is not free within 500 ms, nothing happens. When the timer
        /// fires afterwards, the list is empty and ProcessDelayedScripts returns.
        /// </summary>
        public void ProcessDelayedActionsSync()
        {
            List<string> scripts;
            if (!Monitor.TryEnter(this.m_delayedScripts, 500))
                return;
            try
            {
                if (this.m_delayedScripts.Count == 0)
                    return;
                scripts = this.m_delayedScripts.ToList();
                this.m_delayedScripts.Clear();
            }
            finally
            {
                Monitor.Exit(this.m_delayedScripts);
            }
            foreach (var script in scripts)
                if (!string.IsNullOrEmpty(script))
                    this.EvaluateAction(script);
        }

        public Task<bool> EvaluateAction(string action, bool direct = false)
        {
            return this.EvaluateAction<bool>(action, direct);
        }

        /// <summary>
        /// Queues a script action on the script thread: the function the text names (with direct,
        /// the text is the body of the function), called with the arguments. Without a script, or
        /// when the function gives nothing or a value of another type, the result is default(T).
        /// </summary>
        public Task<T> EvaluateAction<T>(string action, bool direct = false, params object[] args)
        {
            return this.EvaluateAction<T>(action, null, direct, args);
        }

        /// <summary>
        /// The same with the script function to call given; the text then only names the action.
        /// </summary>
        public Task<T> EvaluateAction<T>(string action, object function, bool direct, params object[] args)
        {
            var context = this.m_scriptContext;
            // With no context, or with neither a function nor a name, the task completes at once
            // with default(T) and nothing is queued.
            if (context == null || (function == null && string.IsNullOrEmpty(action)))
                return Task.FromResult(default(T));
            // With direct, the text is wrapped as "(function() {\n" + text + "\n})" so that it can
            // use return. A null args array becomes an empty one.
            return this.QueueActionTask<T>(() => function ?? (direct ? context.Evaluate("(function() {\n" + action + "\n})") : context.GetActionByName(action)),
                default(T), args ?? new object[0]);
        }

        /// <summary>
        /// Captures another thread's stack by suspending it. A helper thread, started before the
        /// suspend, resumes the target after 200 ms in case the capture hangs. If the final Resume
        /// then throws because the thread is already running, the trace is dropped and null is
        /// returned.
        /// </summary>
        private StackTrace GetStackTrace(Thread thread)
        {
            StackTrace stackTrace = null;
            using (ManualResetEventSlim resetEvent = new ManualResetEventSlim())
            {
                Thread getStackTraceThread = new Thread(delegate ()
                {
                    resetEvent.Set();
                    Thread.Sleep(200);
                    try
                    {
                        thread.Resume();
                    }
                    catch { }
                });
                getStackTraceThread.Start();
                resetEvent.Wait();
                thread.Suspend();
                try
                {
                    stackTrace = new StackTrace(thread, true);
                }
                catch
                {
                }
                finally
                {
                    try
                    {
                        thread.Resume();
                    }
                    catch
                    {
                        stackTrace = null;
                    }
                }
            }
            return stackTrace;
        }

        /// <summary>
        /// Formats one frame as "Namespace.Type.Method[T1,T2](Int32 id, String name)", with the '+'
        /// of nested types turned into '.'. It appends "file: line n" when a file name is known, or
        /// "+offset [token] in assembly" otherwise. It returns null when the frame has no method.
        /// </summary>
        private static string GetMethodDisplayString(StackFrame stackFrame, bool fileLineNumbers)
        {
            // Special case: no method available
            MethodBase mb = stackFrame.GetMethod();
            if (mb == null)
                return null;

            var sb = new StringBuilder();

            Type type = mb.DeclaringType;
            if (type != null)
            {
                sb.Append(type.FullName.Replace('+', '.'));
                sb.Append(".");
            }

            sb.Append(mb.Name);

            // deal with the generic portion of the method
            if (mb is MethodInfo && ((MethodInfo)mb).IsGenericMethod)
            {
                Type[] typars = ((MethodInfo)mb).GetGenericArguments();
                sb.Append("[");
                int k = 0;
                bool fFirstTyParam = true;
                while (k < typars.Length)
                {
                    if (fFirstTyParam == false)
                        sb.Append(",");
                    else
                        fFirstTyParam = false;

                    sb.Append(typars[k].Name);
                    k++;
                }
                sb.Append("]");
            }

            sb.Append("(");
            var pi        = mb.GetParameters();
            var fFirstParam = true;
            for (var j = 0; j < pi.Length; j++)
            {
                if (fFirstParam == false)
                    sb.Append(", ");
                else
                    fFirstParam = false;

                var typeName = "<UnknownType>";
                if (pi[j].ParameterType != null)
                    typeName = pi[j].ParameterType.Name;
                sb.Append(typeName + " " + pi[j].Name);
            }
            sb.Append(")");

            // source location printing
            if (fileLineNumbers && stackFrame.GetILOffset() != -1)
            {
                // If we don't have a PDB or PDB-reading is blocked, the filename will be null.
                string fileName = null;
                try
                {
                    fileName = stackFrame.GetFileName();
                }
                catch (System.Security.SecurityException)
                {
                    // If the demand for displaying filenames fails, then it won't
                    // succeed later in the StackTrace db either, so don't try.
                }

                if (fileName != null)
                {
                    sb.Append(' ');
                    sb.AppendFormat(CultureInfo.InvariantCulture, "{0}: line {1}", fileName, stackFrame.GetFileLineNumber());
                }
                else
                {
                    sb.Append(' ');
                    sb.AppendFormat(CultureInfo.InvariantCulture, "+{0} [{1}] in {2}", stackFrame.GetILOffset(), mb.MetadataToken, mb.Module.Assembly.GetName().Name);
                }
            }

            return sb.ToString();
        }

        private static string GetFullStackTraceString(StackTrace trace)
        {
            // A null trace gives an empty string. Otherwise each frame with a method becomes an "
            // at ..." line; lines are separated by newlines and the text ends with one.
            if (trace == null)
                return "";

            var needNumberSeparator = true;
            // Include source file location if debug info is available.
            bool fileLineInfo = true;

            var sb = new StringBuilder(255);
            for (var i = 0; i < trace.FrameCount; i++)
            {
                StackFrame sf = trace.GetFrame(i);
                string mi = GetMethodDisplayString(sf, fileLineInfo);
                if (mi != null)
                {
                    if (needNumberSeparator == true)
                        needNumberSeparator = false;
                    else
                        sb.Append(Environment.NewLine);

                    sb.AppendFormat(CultureInfo.InvariantCulture, "   at {0}", mi);
                }
            }

            sb.Append(Environment.NewLine);
            return sb.ToString();
        }

        public void Init(bool newContext)
        {
            // With delays enabled, Init clears any remembered request, rebuilds the context if
            // asked, then queues InitFormCreate for new entities and InitForm, which run in that
            // order. Otherwise it only remembers the request, and once true it stays true:
            // Init(true) followed by Init(false) leaves true.
            if (this.m_disableDelayedActions == 0)
            {
                m_newContext = null;
                if (newContext)
                    CreateNewContext();
                if (this.Model.IsCreate)
                    this.EvaluateAction("InitFormCreate");
                this.EvaluateAction("InitForm");
            }
            else
            {
                if (!m_newContext.GetValueOrDefault())
                    this.m_newContext = newContext;
            }
        }

        private void CreateNewContext()
        {
            // The old context is disposed first. A new one is built only if creation is enforced
            // or the dialog config has a layout or a script; otherwise the field stays null and
            // evaluations return defaults.
            if (m_scriptContext != null)
            {
                m_scriptContext.Dispose();
                m_scriptContext = null;
            }
            if (this.Model.EnforceCreateScriptContext ||
                (!String.IsNullOrEmpty(Model.DialogConfig.LayoutConfig) ||
                !String.IsNullOrEmpty(Model.DialogConfig.Script)))
            {
                m_scriptContext = new ScriptContext(this.m_scriptVM, Model);
            }
        }

        /// <summary>
        /// The script function that gives a script Date as milliseconds since 1970 (UTC).
        /// </summary>
        public const string kDateTimeFromUTCTicks = "_scripting_utcTicksFromDate";

        /// <summary>
        /// A DateTime is returned as is. A long or int counts milliseconds from the Unix epoch in
        /// UTC and is converted to local time; for example, 3600000 gives one hour after the epoch,
        /// shown in local time. Null, or any other type such as a double, gives null.
        /// </summary>
        public static Nullable<DateTime> DateTimeFromUTCTicks(object rv)
        {
            if (rv != null)
            {
                var valueType = rv.GetType();
                Nullable<long> ticks = null;

                if (typeof(DateTime).IsAssignableFrom(valueType))
                    return (DateTime)rv;
                if (typeof(long).IsAssignableFrom(valueType))
                {
                    ticks = (long)rv;
                }
                else if (typeof(int).IsAssignableFrom(valueType))
                {
                    ticks = (int)rv;
                }

                if (ticks != null)
                {
                    DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    return dt.AddMilliseconds((double)ticks).ToLocalTime();
                }
            }
            return null;
        }
        /// <summary>
        /// Null gives 0, which is the epoch itself. A Utc DateTime keeps its instant, while a Local
        /// or Unspecified one is read with the local offset, as the DateTimeOffset constructor
        /// does.
        /// </summary>
        public static long UTCTicksFromDateTime(Nullable<DateTime> dt)
        {
            if (!dt.HasValue)
                return 0;
            return new DateTimeOffset(dt.Value).ToUnixTimeMilliseconds();
        }

        /// <summary>
        /// Calls the script's createNewDate with those milliseconds on the caller's thread,
        /// bypassing the queue.
        /// </summary>
        public object ConvertToJSDate(Nullable<DateTime> dt)
        {
            return this.Invoke("createNewDate", UTCTicksFromDateTime(dt));
        }

        private bool _disposed;

        /// <summary>
        /// First drops queued work, then waits up to a second for a running action to finish, then
        /// stops the thread. Leftover registered disposables join the context list and are disposed
        /// after the script context and then the V8 runtime. Later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    CancelQueuedJobs(false);
                    WaitForPendingActions(1000);
                    CancelQueuedJobs(true);
                    DevExpress.Data.DelayedExecutionExtension.RemoveDelayedExecute(m_delayedScripts);
                    lock (this.m_disposables)
                    {
                        this.m_contextDisposables.AddRange(this.m_disposables);
                        this.m_disposables.Clear();
                    }
                    m_scriptContext?.Dispose();
                    m_scriptContext = null;
                    m_scriptVM?.Dispose();
                    m_scriptVM = null;
                    foreach (var item in this.m_contextDisposables)
                    {
                        try
                        {
                            item.Dispose();
                        }
                        catch
                        {
                        }
                    }
                }
                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
