/*
 * Serializes WPF dispatcher work across UI threads. Each instance registers itself for the thread
 * that creates it and hooks that thread's dispatcher. A top-level operation must hold one
 * process-wide lock until it and any operations nested in it on the same synchronization context
 * complete. A registered thread that posts to another hooked dispatcher while holding the lock
 * releases it. If the lock cannot be taken within 500 ms and no one else got it meanwhile, the
 * lock object is replaced and stack traces of the other registered threads are logged. Dispose
 * must run on the creating thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using MelnoTec.Common;

namespace MelnoTec.SME.GUI
{
    public sealed class WindowMessageSync : IDisposable
    {
        /// <summary>
        /// Maps each registered thread to its instance; OnOperationPosted uses it to find the
        /// posting thread's instance, and the stall log walks it.
        /// </summary>
        private static ConcurrentDictionary<Thread, WindowMessageSync> _instances = new ConcurrentDictionary<Thread, WindowMessageSync>();
        private Dispatcher _dispatcher;
        /// <summary>
        /// Depth of counted operations; the lock is entered when this rises from zero and exited
        /// when it returns to zero or a post resets it.
        /// </summary>
        private int _entry_counter;
        /// <summary>
        /// Context captured when the lock was taken; only operations started under the same context
        /// count as nested.
        /// </summary>
        private SynchronizationContext _context;
        private object _lockobj;
        /// <summary>
        /// Shared lock object. Each instance copies it into _lockobj before entering, so it exits
        /// that same object even after the shared one is replaced.
        /// </summary>
        private static object _instancelockobj = new object();
        /// <summary>
        /// Counts successful acquisitions; a timeout with an unchanged count means no thread got
        /// the lock during the wait.
        /// </summary>
        private static int _counter = 0;
        private Thread _thread;
        /// <summary>
        /// Operations started under another context while the lock is held; their completion is
        /// ignored, so the depth stays balanced.
        /// </summary>
        private HashSet<DispatcherOperation> _uncounted = new HashSet<DispatcherOperation>();

        /// <summary>
        /// Must be built on the thread whose dispatcher it guards; a second instance on the same
        /// thread still hooks the dispatcher but is not added to the map.
        /// </summary>
        public WindowMessageSync()
        {
            _thread = Thread.CurrentThread;
            _instances.TryAdd(Thread.CurrentThread, this);
            _dispatcher = Dispatcher.CurrentDispatcher;
            _dispatcher.Hooks.OperationStarted += OnOperationStarted;
            _dispatcher.Hooks.OperationCompleted += OnOperationCompleted;
            _dispatcher.Hooks.OperationPosted += OnOperationPosted;
        }

        private void OnOperationPosted(object sender, DispatcherHookEventArgs e)
        {
            WindowMessageSync current;
            if(_instances.TryGetValue(Thread.CurrentThread, out current))
            {
                // When the posting thread is another registered thread that holds the lock, it
                // releases the lock on its own thread and resets its depth, so this dispatcher can
                // take the lock for the posted work.
                if (current != null && !ReferenceEquals(current, this) && current._entry_counter > 0)
                {
                    Monitor.Exit(current._lockobj);
                    current._entry_counter = 0;
                }
            }
        }

        private void OnOperationStarted(object sender, DispatcherHookEventArgs e)
        {
            if (_entry_counter == 0)
            {
                while(true)
                {
                    // Snapshot of the acquisition count, compared after a timeout to tell a stall
                    // apart from ordinary contention.
                    var cnt = _counter;
                    this._lockobj = _instancelockobj;
                    // Waits up to 500 ms per attempt and loops until the lock is entered.
                    if (Monitor.TryEnter(this._lockobj, 500))
                    {
                        _entry_counter++;
                        Interlocked.Increment(ref _counter);
                        _context = SynchronizationContext.Current;
                        break;
                    }
                    else if (cnt == _counter)
                    {
                        // Nothing was acquired during the wait, so a fresh lock object is
                        // installed and the next pass enters it; the old holder later exits its
                        // own copy.
                        _instancelockobj = new object();
                        LinkedList<string> list = new LinkedList<string>();
                        list.AddLast($"Failed Message Sync ({DateTime.Now.ToString("HH:mm:ss.fff")}, Thread: {Thread.CurrentThread.ManagedThreadId} {Thread.CurrentThread.Name})");
                        foreach (var wnd in _instances.ToArray())
                        {
                            if(wnd.Key != Thread.CurrentThread)
                            {
                                var st = StackTraceForAllThreads(wnd.Key);
                                if(st == null)
                                {
                                    list.AddLast($"Thread: {wnd.Key.ManagedThreadId} {wnd.Key.Name} has message loop");
                                }
                                else
                                {
                                    list.AddLast($"Thread: {wnd.Key.ManagedThreadId} {wnd.Key.Name} has no message loop");
                                    list.AddLast(StackTraceString(st));
                                }
                            }
                        }
                        Logging.WriteError(string.Join(Environment.NewLine, list));
                    }
                }
            }
            else if(ReferenceEquals(this._context, SynchronizationContext.Current))
            {
                _entry_counter++;
            }
            else
            {
                // Started under a different context, so it is tracked apart and leaves the depth
                // unchanged.
                _uncounted.Add(e.Operation);
            }
        }

        private void OnOperationCompleted(object sender, DispatcherHookEventArgs e)
        {
            // Uncounted operations return early, so they neither lower the depth nor release the
            // lock.
            if (_uncounted.Remove(e.Operation))
                return;
            if (_entry_counter > 0)
            {
                this._entry_counter--;
                if (_entry_counter == 0)
                {
                    // The last counted operation finished; releases the object this instance
                    // entered, which may be older than the current shared lock.
                    Monitor.Exit(this._lockobj);
                }
            }
        }

        public void Dispose()
        {
            // TryRemove keys on the calling thread, so calling Dispose from another thread leaves
            // the registration in place.
            _dispatcher.Hooks.OperationStarted -= OnOperationStarted;
            _dispatcher.Hooks.OperationCompleted -= OnOperationCompleted;
            _dispatcher.Hooks.OperationPosted -= OnOperationPosted;
            WindowMessageSync o;
            _instances.TryRemove(Thread.CurrentThread, out o);
        }

        #region stack trace
        /// <summary>
        /// Suspends the target to read its stack with file information, then resumes it, while a
        /// helper started first also resumes it after 200 ms. Returns null when capture throws or
        /// when the final Resume throws.
        /// </summary>
        private StackTrace StackTraceForAllThreads(Thread thread)
        {
            var state = new ThreadStackCapture();
            state.target = thread;

            StackTrace stackTrace = null;
            state.started = new ManualResetEventSlim();
            new Thread(state.SignalAndResume).Start();
            // Waits until the helper is running before suspending, so its delayed resume is
            // already scheduled.
            state.started.Wait();

            state.target.Suspend();
            try
            {
                stackTrace = new StackTrace(state.target, true);
            }
            catch { }
            finally
            {
                try
                {
                    state.target.Resume();
                }
                catch
                {
                    stackTrace = null;
                }
            }
            return stackTrace;
        }
        /// <summary>
        /// Formats one frame as Type.Method[generic args](ParamType name, ...) with a file and
        /// line, or with the IL offset, metadata token and assembly name; returns null when the
        /// frame has no method. Example: Get&lt;int&gt;(string key) in nested class A+B of
        /// namespace N gives N.A.B.Get[Int32](String key).
        /// </summary>
        private static String StackFrameToString(StackFrame sf, bool needFileInfo)
        {
            var method = sf.GetMethod();
            if (method == null)
                return null;
            StringBuilder sb = new StringBuilder();
            var type = method.DeclaringType;
            if (type != null)
            {
                // FullName marks nested types with '+', which is replaced here to give the dotted
                // form.
                sb.Append(type.FullName.Replace('+', '.'));
                sb.Append('.');
            }
            sb.Append(method.Name);

            if (method is System.Reflection.MethodInfo mi && mi.IsGenericMethod)
            {
                Type[] genericParameters = mi.GetGenericArguments();
                sb.Append("[");
                int j = 0;
                bool fFirstParam = true;
                while (j < genericParameters.Length)
                {
                    if (!fFirstParam)
                        sb.Append(",");
                    else
                        fFirstParam = false;

                    sb.Append(genericParameters[j].Name);
                    j++;
                }
                sb.Append("]");
            }

            sb.Append("(");
            System.Reflection.ParameterInfo[] pi = method.GetParameters();
            bool fFirstMethodParam = true;
            for (int z = 0; z < pi.Length; z++)
            {
                if (!fFirstMethodParam)
                    sb.Append(", ");
                else
                    fFirstMethodParam = false;

                String typeName = "<UnknownType>";
                if (pi[z].ParameterType != null)
                    typeName = pi[z].ParameterType.Name;
                sb.Append(typeName + " " + pi[z].Name);
            }
            sb.Append(")");

            // Location details are appended only when the IL offset is known.
            if (needFileInfo && sf.GetILOffset() != StackFrame.OFFSET_UNKNOWN)
            {
                String fileName = null;
                try
                {
                    fileName = sf.GetFileName();
                }
                catch (System.Security.SecurityException)
                {
                    // If we are not allowed access to a particular frame, we'll skip it.
                }

                if (fileName != null)
                {
                    // Filename:
                    sb.Append(' ');
                    sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "in {0}:line {1}", fileName, sf.GetFileLineNumber());
                }
                else
                {
                    sb.Append(' ');
                    sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "[{0} byte(s) into method, MVID {1:D} in {2}]", sf.GetILOffset(), method.MetadataToken, method.Module.Assembly.GetName().Name);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Joins the formatted frames, each prefixed with '   at ' and separated by newlines, skips
        /// frames without a method, and ends with one trailing newline.
        /// </summary>
        private static string StackTraceString(StackTrace trace)
        {
            bool fFirstFrame = true;
            StringBuilder sb = new StringBuilder(255);
            for (int iFrameIndex = 0; iFrameIndex < trace.FrameCount; iFrameIndex++)
            {
                StackFrame sf = trace.GetFrame(iFrameIndex);
                String stackF = StackFrameToString(sf, true);
                if (stackF != null)
                {
                    if (fFirstFrame)
                        fFirstFrame = false;
                    else
                        sb.Append(Environment.NewLine);

                    sb.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "   at {0}", stackF);
                }
            }
            sb.Append(Environment.NewLine);
            return sb.ToString();
        }

        /// <summary>
        /// State shared with the helper thread: started lets the caller wait for the helper, and
        /// target is the thread it resumes.
        /// </summary>
        private sealed class ThreadStackCapture
        {
            public ManualResetEventSlim started;
            public Thread target;

            internal void SignalAndResume()
            {
                started.Set();
                // Gives the capturing thread 200 ms to take the trace; any exception from Resume,
                // such as the target no longer being suspended, is swallowed.
                Thread.Sleep(200);
                try
                {
                    target.Resume();
                }
                catch { }
            }
        }
        #endregion
    }
}
