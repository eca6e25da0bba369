/*
 * Blocks the calling UI thread with a modal wait display until a Task completes. The display is
 * either a WaitWindow dialog or, when a helper supplies a LoadingDecorator, that decorator's
 * splash screen. Nested calls on one thread reuse the top window. A thread-static stack records
 * each window with the dispatcher's non-public _count. A call whose count is exactly one higher
 * swaps that window's DataContext and pumps its own DispatcherFrame instead of opening a second
 * dialog. The window's Loaded handler awaits the task, stores any fault, waits for nested frames
 * to end, then stops the modal loop; task faults reach callers wrapped in ContainerException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using MelnoTec.Common.WPF.Models;
using DevExpress.Xpf.Core;
using Application = System.Windows.Application;
using Point = System.Windows.Point;

namespace MelnoTec.Common.WPF
{
	/// <summary>
	/// Window for status message during long running operation.
	/// </summary>
	public partial class WaitWindow
	{
		/// <summary>
		/// Fault captured by the Loaded handler. Both ShowDialog overloads and ShowCore's hosted
		/// path clear it before showing and rethrow it afterwards, because the handler itself
		/// cannot throw to the caller.
		/// </summary>
		private Exception exception;
		/// <summary>
		/// Native handle of a hosting parent, set only on ShowCore's hosted path; OnSizeChanged
		/// centers on it when no WPF Owner exists.
		/// </summary>
		private IntPtr parentWindow;

		/// <summary>
		/// The status becomes the DataContext, which is what ShowCore swaps and restores for nested
		/// calls that reuse this window.
		/// </summary>
		public WaitWindow(WaitWindowStatus status)
		{
			this.InitializeComponent();
			this.DataContext = status;

			// Dispatcher _count taken at first render, that is inside this window's modal loop. It
			// stays null if fInfo is missing or the finally block below runs before the first
			// render, and then the nested wait is skipped.
			int? showCount = null;

			// Watch for inner waits and hide our window when all aggregated waits are completed
			this.ContentRendered += (obj, arg) =>
			{
				if (fInfo != null)
				{
					if (!showCount.HasValue)
						showCount = fInfo?.GetValue(this.Dispatcher) as int?;
				}
			};

			// The async handler yields at the await so the dialog keeps pumping messages, and
			// resumes on the UI thread when the task ends in any state.
			this.Loaded += async (obj, arg) =>
			{
				try
				{
					try
					{
						await this.Task;
					}
					catch (TargetInvocationException ex)
					{
						// Unwraps so the stored fault is the real one; ShowDialog wraps it exactly
						// once again.
						this.exception = ex.InnerException;
					}
					catch (Exception ex)
					{
						this.exception = ex;
					}
				}
				finally
				{
					// Example: an outer call starts at count 0 and renders at count 1; a nested
					// ShowCore pushes a frame, raising count to 2. This loop then polls every 100
					// ms until that frame ends and count is back to 1.
					if (showCount != null)
					{
						// We need to wait for all aggregated wait windows to be shown and closed (in ShowModal)
						// until we are allowed to exit.
						while ((fInfo?.GetValue(this.Dispatcher) as int?) > showCount)
						{
							await Task.Delay(100);
						}
					}

					// Complete dialog and sub wait windows

					this.DialogResult = true;
					// Marks success and hides the window before the modal loop is stopped below.
					this.Hide();

					// Window's non-public _dispatcherFrame is found by reflection and its Continue
					// cleared so the modal loop returns; if the field is missing, this step is
					// skipped.
					var frame = (typeof(Window).GetField("_dispatcherFrame", BindingFlags.NonPublic | BindingFlags.Instance))
						?.GetValue(this) as DispatcherFrame;
					if (frame != null)
						frame.Continue = false;
				}
			};
		}

        /// <summary>
        /// Decorators currently showing a splash, each with its list of statuses. Every access
        /// locks this list, because HideDecorator also runs later through BeginInvoke.
        /// </summary>
        static List<DecoratorEntry> cachedLoadingDecorators = new List<DecoratorEntry>();

        /// <summary>
        /// A ThreadStatic field initializer would only run for the first thread, so the property
        /// below creates the stack lazily for each thread.
        /// </summary>
        [ThreadStatic] private static Stack<WaitWindowFrame> waitWindowContext;

        /// <summary>
        /// Reflected Dispatcher field compared across nested calls; when null, window reuse in
        /// ShowCore and the nested wait in Loaded are both off.
        /// </summary>
        static FieldInfo fInfo = typeof(Dispatcher).GetField("_count", BindingFlags.Instance | BindingFlags.NonPublic);

        private static Stack<WaitWindowFrame> WaitWindowContext
        {
            get
            {
                if (waitWindowContext == null)
                    waitWindowContext = new Stack<WaitWindowFrame>();

                return waitWindowContext;
            }
        }

        /// <summary>
        /// Clears the stored fault, shows modally, then rethrows any fault the Loaded handler
        /// stored, wrapped in TargetInvocationException with the same message.
        /// </summary>
        public bool? ShowDialog()
        {
            this.exception = null;
            var res = base.ShowDialog();
            if (this.exception != null)
                throw new TargetInvocationException(this.exception.Message, this.exception);

            return res;
        }

        /// <summary>
        /// Same as the parameterless overload, but the dialog is owned by a native window handle
        /// through WPFExtensions.ShowDialog.
        /// </summary>
        public bool? ShowDialog(IntPtr window)
        {
            this.exception = null;
            var res = WPFExtensions.ShowDialog(this, window);
            if (this.exception != null)
                throw new TargetInvocationException(this.exception.Message, this.exception);

            return res;
        }

        /// <summary>
        /// Gets or sets the task to wait for.
        /// </summary>
        public Task Task { get; set; }

        /// <summary>
        /// Must run on the UI thread whose dispatcher is current, since the count, the frame stack
        /// and the pumping all use Dispatcher.CurrentDispatcher.
        /// </summary>
        private static void ShowCore(WaitWindowStatus status, Task task, IHostingWindow parent)
        {
            // If an initial WaitWindow has been displayed, we want Dispatcher to PushFrame().
            // This lets all WaitWindows to be dismissed when the async task reports result, just
            // like MessageBox will.
            var count = fInfo?.GetValue(Dispatcher.CurrentDispatcher) as int?;
            var context = WaitWindowContext;

            if (count.HasValue && context.Count > 0)
            {
                // Reuse test: the top frame's count was read before its ShowDialog pushed a frame,
                // so a call from inside that loop sees exactly one more. Example: frame count 0,
                // current 1 → reuse; current 2 from some other nested loop → new window.
                if (context.Peek().GetCount() == count - 1)
                {
                    var waitWindowContext = new WaitWindowFrame();
                    waitWindowContext.SetWindow(context.Peek().GetWindow());
                    waitWindowContext.SetCount(count);

                    // Saved so the finally block can give the outer caller its status back when
                    // the nested task ends.
                    var oldContext = waitWindowContext.GetWindow().DataContext;

                    waitWindowContext.GetWindow().DataContext = status;
                    WaitWindowContext.Push(waitWindowContext);

                    try
                    {
                        // ContinueWith runs whether the task succeeds, faults or is canceled, so
                        // PushFrame always returns. It pumps messages meanwhile, keeping the
                        // shared window alive.
                        DispatcherFrame frame = new DispatcherFrame();
                        task.ContinueWith(t => { frame.Continue = false; });
                        Dispatcher.PushFrame(frame);

                        // Mirrors await: an AggregateException with one inner fault becomes
                        // ContainerException(inner); with two or more, the aggregate itself is
                        // wrapped.
                        if (task.IsFaulted && task.Exception != null)
                        {
                            // When 'await' completes, the raised exception in 'task' will be a AggregateException with a vault of InnerExceptions.
                            // To simulate the await exception catch behaviour, we filter the AggregateException to the only InnerException if 
                            // the AggregateException has only one InnerException.

                            if (task.Exception != null && task.Exception.InnerExceptions.Count == 1)
                                throw new ContainerException(task.Exception.InnerException);

                            throw new ContainerException(task.Exception);
                        }
                    }
                    finally
                    {
                        // Popped before restoring, so the stack again matches the dispatcher depth
                        // for later calls.
                        WaitWindowContext.Pop();
                        waitWindowContext.GetWindow().DataContext = oldContext;
                    }

                    return;
                }
            }

            // Otherwise show a new WaitWindow.
            var dlg = new WaitWindow(status);
            dlg.Task = task;

            var newContext = new WaitWindowFrame();
            newContext.SetWindow(dlg);
            // Recorded before ShowDialog pushes its frame; the reuse test in nested calls depends
            // on this order.
            newContext.SetCount(count);
            WaitWindowContext.Push(newContext);

            try
            {
                if (parent == null)
                {
                    // Without a parent, the owner is taken from the application's open windows.
                    dlg.Owner = GetMainWindow(dlg);

                    // If we could not find the owner, simply show it centered.
                    if (dlg.Owner == null)
                    {
                        // With no owner, centering and Topmost keep the dialog visible above other
                        // windows.
                        dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        dlg.Topmost = true;
                    }

                    dlg.ShowDialog();
                }
                else
                {
                    // HostDialog bypasses WaitWindow.ShowDialog, so the clear-and-rethrow of the
                    // stored fault is repeated here.
                    dlg.exception = null;
                    // Lets OnSizeChanged center the dialog on the host's native window.
                    dlg.parentWindow = parent.Handle;
                    parent.HostDialog(dlg);

                    if (dlg.exception != null)
                        throw new TargetInvocationException(dlg.exception.Message, dlg.exception);
                }
            }
            finally
            {
                // Popped even when showing throws, so a faulted wait never leaves a stale frame
                // for later reuse tests.
                WaitWindowContext.Pop();
            }

            // Loop until task is finished, just in case.

            try
            {
                // Pumps Background-priority work between 10 ms waits so queued UI work still runs.
                // Task.Wait itself throws AggregateException for a faulted or canceled task, and
                // the catch below handles that.
                while (!task.Wait(10))
                    Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));

                if (task.IsFaulted && task.Exception != null)
                {
                    // When 'await' completes, the raised exception in 'task' will be a AggregateException with a vault of InnerExceptions.
                    // To simulate the await exception catch behaviour, we filter the AggregateException to the only InnerException if 
                    // the AggregateException has only one InnerException.
                    if (task.Exception != null && task.Exception.InnerExceptions.Count == 1)
                        throw new ContainerException(task.Exception.InnerException);

                    throw new ContainerException(task.Exception);
                }
            }
            catch (AggregateException aggregateException) when (aggregateException.InnerExceptions.Count == 1)
            {
                // Example: a canceled task gives an aggregate with one TaskCanceledException,
                // which is rethrown as ContainerException(TaskCanceledException); aggregates with
                // more inner faults propagate unchanged.
                throw new ContainerException(aggregateException.InnerException);
            }
        }

        /// <summary>
        /// Displays a wait window until task completes.
        /// </summary>
        /// <param name="status">Status message, never null.</param>
        /// <param name="task">Task to await.</param>
        /// <param name="parent">Parent window for host calling dialog or <b>null</b> for auto create it window.</param>
        [SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes", Justification = "Reviewed.")]
        public static void Show(WaitWindowStatus status, Task task, IHostingWindow parent = null)
        {
            ShowCore(status, task, parent);
        }

        /// <summary>
        /// Displays a wait window until task completes.
        /// </summary>
        /// <param name="statusString">Status message, never null.</param>
        /// <param name="task">Task to await.</param>
        /// <param name="parent">Parent window for host calling dialog or <b>null</b> for auto create it window.</param>
        [SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes", Justification = "Reviewed.")]
        public static void Show(string statusString, Task task, IHostingWindow parent = null)
        {
            // Wraps the text in a new status and takes the hosting-window path.
            Show(new WaitWindowStatus() {WaitMessage = statusString}, task, parent);
        }

        /// <summary>
        /// Displays a wait window until task completes.
        /// </summary>
        /// <param name="statusString">Status message, never null.</param>
        /// <param name="task">Task to await.</param>
        /// <param name="helper">Helper service for additional infos.</param>
        [SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes", Justification = "Reviewed.")]
        public static void Show(string statusString, Task task, IHelperService helper)
        {
            // Wraps the text in a new status and takes the helper path, so a loading decorator is
            // used when available.
            Show(new WaitWindowStatus() {WaitMessage = statusString}, task, helper);
        }

        /// <summary>
        /// Displays a wait status until task completes.
        /// </summary>
        /// <param name="status">Status to display, never null.</param>
        /// <param name="task">Task to await.</param>
        /// <param name="helper">Helper service for additional infos.</param>
        [SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes", Justification = "Reviewed.")]
        public static void Show(WaitWindowStatus status, Task task, IHelperService helper)
        {
            // When the helper yields a loading decorator, the wait is shown as its splash instead
            // of a window. A null helper skips this and reaches ShowCore with a null parent.
            var tmp = helper?.GetLoadingDecorator();
            if (tmp != null)
            {

                LoadingDecorator loadingDecorator = tmp;
                ShowDecorator(loadingDecorator, status);

                try
                {
                    // Pumps the helper's dispatcher rather than the current one, so the
                    // decorator's thread keeps rendering.
                    while (!task.Wait(10))
                        helper.ThreadDispatcher
                            .Invoke(DispatcherPriority.Background, new Action(() =>
                            {
                            }));

                    if (task.IsFaulted && task.Exception != null)
                    {
                        // When 'await' completes, the raised exception in 'task' will be a AggregateException with a vault of InnerExceptions.
                        // To simulate the await exception catch behaviour, we filter the AggregateException to the only InnerException if 
                        // the AggregateException has only one InnerException.

                        if (task.Exception != null && task.Exception.InnerExceptions.Count == 1)
                            throw new ContainerException(task.Exception.InnerException);

                        throw new ContainerException(task.Exception);
                    }
                }
                catch (AggregateException aggregateException) when (aggregateException.InnerExceptions.Count == 1)
                {
                    throw new ContainerException(aggregateException.InnerException);
                }
                finally
                {
                    // Hiding is queued with BeginInvoke at Background priority. It runs after
                    // pending UI work, even when the task faulted.
                    helper.ThreadDispatcher
                        .BeginInvoke(new Action(() => { HideDecorator(loadingDecorator, status); }),
                            DispatcherPriority.Background, Array.Empty<object>());
                }

                return;
            }

            // No decorator: falls back to a window hosted by the helper's IWindow, or to an
            // auto-owned window when that is null.
            ShowCore(status, task, helper?.IWindow);
        }

        /// <summary>
        /// Decorators are shared across overlapping waits. Each call appends its status, and the
        /// splash always shows the newest status.
        /// </summary>
        public static void ShowDecorator(LoadingDecorator ld, WaitWindowStatus status)
        {
            lock (cachedLoadingDecorators)
            {
                var cachedLoadingDecorator = cachedLoadingDecorators.FirstOrDefault(wr =>
                {

                    LoadingDecorator item;

                    // Entries whose decorator has been collected never match, so they are pruned
                    // later in HideDecorator instead of being reused.
                    if (wr.GetDecoratorReference().TryGetTarget(out item) && item == ld)
                        return true;

                    return false;
                });

                if (cachedLoadingDecorator != null)
                {
                    // The splash is already shown, so only the displayed status changes.
                    cachedLoadingDecorator.GetStatuses().Add(status);
                    ld.SplashScreenDataContext = status;
                }
                else
                {
                    cachedLoadingDecorator = new DecoratorEntry();
                    // A weak reference keeps the cache from holding a decorator alive after its
                    // view is gone.
                    cachedLoadingDecorator.SetDecoratorReference(
                         new WeakReference<LoadingDecorator>(ld));
                    cachedLoadingDecorator.SetStatuses(new List<WaitWindowStatus>());
                    cachedLoadingDecorator.GetStatuses().Add(status);
                    cachedLoadingDecorators.Add(cachedLoadingDecorator);

                    ld.SplashScreenDataContext = status;
                    ld.IsSplashScreenShown = true;
                }
            }
        }

        public static void HideDecorator(LoadingDecorator ld, WaitWindowStatus status)
        {
            lock (cachedLoadingDecorators)
            {
                // Returns inside the lock, so a null decorator also skips pruning.
                if (ld == null)
                    return;

                var cachedLoadingDecorator = cachedLoadingDecorators.FirstOrDefault(wr =>
                {
                    LoadingDecorator item;

                    if (wr.GetDecoratorReference().TryGetTarget(out item) && item == ld)
                        return true;

                    return false;
                });

                if (cachedLoadingDecorator != null)
                {
                    cachedLoadingDecorator.GetStatuses().Remove(status);

                    // Example: statuses s1 then s2 show s2; hiding s2 falls back to s1; hiding s1
                    // empties the list, drops the entry and hides the splash.
                    if (cachedLoadingDecorator.GetStatuses().Count > 0)
                    {
                        ld.SplashScreenDataContext = cachedLoadingDecorator.GetStatuses().Last();
                    }
                    else
                    {
                        cachedLoadingDecorators.Remove(cachedLoadingDecorator);
                        ld.IsSplashScreenShown = false;
                    }
                }

                // Copied to an array because entries are removed while iterating; this drops
                // entries whose decorator was collected.
                foreach (var cw in cachedLoadingDecorators.ToArray())
                {
                    LoadingDecorator item;

                    if (!cw.GetDecoratorReference().TryGetTarget(out item))
                    {
                        cachedLoadingDecorators.Remove(cw);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when no suitable window exists, when called off the application's
        /// dispatcher thread, or when the pick would be wnd itself.
        /// </summary>
        private static Window GetMainWindow(Window wnd)
        {
            Window mainWnd = null;

            if (Application.Current != null && Application.Current.Dispatcher.CheckAccess())
            {
                // Reversed, so the most recently opened active window wins. Transparent-background
                // windows and other WaitWindows are skipped as owners.
                foreach (var w in Application.Current.Windows.OfType<Window>().Reverse())
                {
                    if (w.IsActive && w.Background != Brushes.Transparent && !(w is WaitWindow))
                    {
                        mainWnd = w;
                        break;
                    }
                }

                // Fallback when nothing is active: the first application window, under the same
                // transparency and WaitWindow rules.
                if (mainWnd == null && Application.Current.Windows.Count > 0)
                {
                    var w = Application.Current.Windows[0];
                    if (w.Background != Brushes.Transparent && !(w is WaitWindow))
                        mainWnd = w;
                }
            }

            // A window cannot own itself.
            if (mainWnd == wnd)
                return null;

            return mainWnd;
        }

        /// <summary>
        /// Re-centers on every size change, on the WPF Owner if set, otherwise on the native parent
        /// handle.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (Owner != null)
            {
                // Example: owner top 100, height 600, dialog ActualHeight 200 → top = 100 + 400 /
                // 2 = 300.
                var top = Owner.Top + (Owner.Height - ActualHeight) / 2;
                var left = Owner.Left + (Owner.Width - ActualWidth) / 2;

                // Owner position is in WPF units; convert to device pixels for the screen clamp.
                var ownerSource = PresentationSource.FromVisual(this);
                // Without a presentation source, the values stay in WPF units.
                if (ownerSource != null)
                {
                    var devicePoint = ownerSource.CompositionTarget.TransformToDevice.Transform(new Point(left, top));
                    left = devicePoint.X;
                    top = devicePoint.Y;
                }

                this.ChangeWindowTopLeft(new System.Windows.Interop.WindowInteropHelper(Owner).Handle, top, left);
            }
            else if (this.parentWindow != IntPtr.Zero)
            {
                NativeRect parent;
                // GetWindowRect gives device pixels already, so no conversion is done on this
                // path.
                if (WPFExtensions.GetWindowRect(parentWindow, out parent))
                {
                    var top = parent.Top + (parent.Bottom - parent.Top - ActualHeight) / 2;
                    var left = parent.Left + (parent.Right - parent.Left - ActualWidth) / 2;

                    this.ChangeWindowTopLeft(parentWindow, top, left);
                }
            }
        }

        /// <summary>
        /// Clamps a device-pixel position to the working area of the screen holding win, then
        /// divides by the DPI scale to set Left and Top in WPF units.
        /// </summary>
        private void ChangeWindowTopLeft(IntPtr win, double top, double left)
        {
            var screen = Screen.FromHandle(win);

            if (screen != null)
            {
                var bounds = screen.WorkingArea;

                // Example: working area 0 to 1920 and left 2000 → 1920; the next step then pulls
                // it back by the window width.
                top = Math.Max(bounds.Top, Math.Min(bounds.Bottom, top));
                left = Math.Max(bounds.Left, Math.Min(bounds.Right, left));

                // Keeps the right and bottom edges on screen. Example: left 1800, ActualWidth 300,
                // width 1920 → min(1800, 1620) = 1620.
                left = Math.Min(left, bounds.Left + bounds.Width - ActualWidth);
                top = Math.Min(top, bounds.Top + bounds.Height - ActualHeight);

                var source = PresentationSource.FromVisual(this);
                if (source != null)
                {
                    var scaleX = source.CompositionTarget.TransformToDevice.M11;
                    var scaleY = source.CompositionTarget.TransformToDevice.M22;

                    // Skips the division for a zero or non-finite scale, which would produce
                    // infinity or NaN. Example: 1620 at scale 1.5 → Left 1080.
                    if (UtilityFunctions.IsFinite(scaleX) && scaleX != 0 && UtilityFunctions.IsFinite(scaleY) && scaleY != 0)
                    {
                        left /= scaleX;
                        top /= scaleY;
                    }
                }

                this.Left = left;
                this.Top = top;
            }
        }

        /// <summary>
        /// Cache entry: a weak reference to a decorator and the statuses shown on it, with the last
        /// one being the one displayed.
        /// </summary>
        private sealed class DecoratorEntry
        {
            private WeakReference<LoadingDecorator> decoratorReference;
            private List<WaitWindowStatus> statuses;

            public WeakReference<LoadingDecorator> GetDecoratorReference()
            {
                return this.decoratorReference;
            }

            public void SetDecoratorReference(WeakReference<LoadingDecorator> value)
            {
                this.decoratorReference = value;
            }

            public List<WaitWindowStatus> GetStatuses()
            {
                return this.statuses;
            }

            public void SetStatuses(List<WaitWindowStatus> value)
            {
                this.statuses = value;
            }
        }

        /// <summary>
        /// Stack entry pairing a wait window with the dispatcher count when it was pushed; ShowCore
        /// compares that count to detect nesting.
        /// </summary>
        private sealed class WaitWindowFrame
        {
            private WaitWindow window;
            private int? count;

            public WaitWindow GetWindow()
            {
                return this.window;
            }

            public void SetWindow(WaitWindow value)
            {
                this.window = value;
            }

            public int? GetCount()
            {
                return this.count;
            }

            public void SetCount(int? value)
            {
                this.count = value;
            }
        }
    }
}
