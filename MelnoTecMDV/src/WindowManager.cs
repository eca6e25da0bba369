/*
 * Keeps the registry of the client's top-level windows and tab windows, and drives start-up and
 * shutdown around them. RunHomeView preloads plugins, builds the first tab window from the home
 * tab, runs the first-window checks, restores favourite windows and then pumps the dispatcher
 * until shutdown; Start must run before it so that activateWindowTask exists. The lists
 * tabWindows, topWindows and mainWindows are shared across threads under tabWindowLock.
 * finalCloseList, guarded by its own lock, holds every window whose close counts toward shutdown,
 * and emptying it shuts the dispatcher down so Run returns. Lookups such as GetOrStartDMSWindow
 * and GetAppWindowInt resolve a parent id to a tab window, choose among candidates by
 * Helper.GetZOrder, and open new windows through ShowAppWindowInt when nothing fits.
 */
using MelnoTec.Common;
using System;
using System.Linq;
using System.Security;
using System.Threading;
using System.Windows;
using System.Windows.Forms.Integration;
using System.Collections.Generic;
using IWin32Window = System.Windows.Forms.IWin32Window;
using System.Threading.Tasks;
using SystemIcons = System.Drawing.SystemIcons;
using System.Windows.Threading;
using Microsoft.Win32;
using TorroNix.HomeView.Views;
using TorroNix.HomeView.Models;
using TorroNix.FileView.Views;
using TorroNix.FileView.Models;
using TorroNix.Notifications;
using MelnoTec.DMS.ClientPlugin.API;
using TorroNix.Models;
using System.ComponentModel;
using System.Runtime.InteropServices;
using MelnoTec.Common.WPF.Models;
using MelnoTec.Common.WPF;
using TorroNix.Properties;

namespace TorroNix
{
	/// <summary>
	/// Main window manager class
	/// </summary>
	partial class WindowManager : Singleton<WindowManager>
	{
	    /// <summary>
	    /// Win32 GetFocus returns the window with keyboard focus only if it belongs to the calling
	    /// thread's message queue, otherwise zero; IsWindowFocussed uses it as the fallback for
	    /// handles not in topWindows.
	    /// </summary>
	    [DllImport("user32.dll")]
	    static extern IntPtr GetFocus();

        /// <summary>
        /// InitialMainWindowShown shows the agreement dialog while both the helper value and the
        /// stored setting are below this number, e.g. a stored 206 triggers the dialog and
        /// acceptance stores 207.
        /// </summary>
        public const int CurrentEulaVersion = 207;

        /// <summary>
        /// Lowest accepted add-in version; an add-in found by OfficePlugin below it is treated as
        /// incompatible in InitialMainWindowShown.
        /// </summary>
        public const string MinOfficePluginVersion = "6.2.0.0";

	    #region child types

	    /// <summary>
	    /// Bookkeeping entry for one TabWindow: its model with the tab list, the window, and the
	    /// optional initial tab with the parent window that stands for it. Instances are created
	    /// only by CreateTabWindow and stay in tabWindows until the window closes.
	    /// </summary>
	    public class TabWindowInfo
	    {
	        public TabWindowModel Model { get; set; }
	        public TabWindow Window { get; set; }
	        /// <summary>
	        /// Gets or sets the alternative window associated with the initial tab
	        /// </summary>
	        /// <remarks>From an application perspective, this window is to be preferred over <see cref="Window"/>
	        /// when opening windows of that tab's type in order to avoid a domino effect when closing tabs
	        /// (i.e. whole window-structure closes when a single not-closeable tab is closed after re-opening it
	        /// from a new window)</remarks>
	        public ITabModel InitialTab { get; set; }
	        /// <summary>
	        /// Set right after the entry is added to tabWindows; GetFromExistingTabWindow returns
	        /// it whenever the initial tab is selected or matches the requested type, and its
	        /// handle is what GetAppWindowInt orders by z-order.
	        /// </summary>
	        public ParentWindowEx InitialWindow { get; set; }
        }

        /// <summary>
        /// Parent window of the initial tab, identified by the tab's id if available
        /// </summary>
        private sealed partial class InitialTabParentWindow : WpfParentWindowEx
        {
            /// <summary>
            /// Captured once at construction; null when the tab is null.
            /// </summary>
            private string tabId;

            /// <summary>
            /// A null tab passes a null type to the base and leaves tabId null, so Id then falls
            /// back to the base implementation.
            /// </summary>
            public InitialTabParentWindow(TabWindow window, ITabModel tab) : base(window, tab?.Type)
            {
                tabId = tab?.Id;
            }

            /// <summary>
            /// Reports the tab's id so that lookups comparing window ids with tab ids, as in
            /// GetFromExistingTabWindow and GetWindows, match this window to its initial tab.
            /// </summary>
            public override string Id
            {
                get
                {
                    if (!string.IsNullOrEmpty(tabId))
                        return tabId;

                    return base.Id;
                }
            }
        }

        #endregion

        public WindowManager()
	    {
        }

	    /// <summary>
	    /// Windows whose closing counts toward shutdown: initial windows of tab windows that have
	    /// an initial tab, plus every parent window registered by ShowAppWindowInt. Guarded by
	    /// lock(finalCloseList); when a close handler empties it, the dispatcher is shut down and
	    /// temporary files are cleaned up.
	    /// </summary>
	    readonly List<IParentWindowEx> finalCloseList = new List<IParentWindowEx>();
	    /// <summary>
	    /// Models of open DMS main windows, added by PushDMSMainWindow and removed in
	    /// OnDMSMainWindowClosed; guarded by tabWindowLock.
	    /// </summary>
	    readonly List<MainWindowModel> mainWindows = new List<MainWindowModel>();
	    /// <summary>
	    /// Parent windows of DMS and app main windows; OnMainWindowClosing uses it to detect the
	    /// last app window, and the lookup helpers use it to map tab ids to windows. Guarded by
	    /// tabWindowLock.
	    /// </summary>
	    readonly List<IParentWindowEx> topWindows = new List<IParentWindowEx>();
	    
        /// <summary>
        /// One entry per open TabWindow, added by CreateTabWindow and removed when that window
        /// closes.
        /// </summary>
        readonly List<TabWindowInfo> tabWindows = new List<TabWindowInfo>();
        /// <summary>
        /// Created with recursion support, so a thread already holding it may enter it again;
        /// ShowAppWindowInt and GetOrStartDMSWindow also take the write lock while holding the
        /// upgradeable read lock.
        /// </summary>
        readonly ReaderWriterLockSlim tabWindowLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        /// <summary>
        /// Pending while a DMS main window is being opened; GetOrStartDMSWindow waits on it before
        /// looking at mainWindows, and PushDMSMainWindow completes it once the new window is
        /// registered. Null until the first opening starts.
        /// </summary>
        TaskCompletionSource<object> dmsWindowOpening;

        /// <summary>
        /// Factory for the initial tab of further tab windows; set by RunHomeView after plugin
        /// preloading and reset to null after the message loop ends, so CreateTabWindow outside
        /// that span builds a window with no initial tab.
        /// </summary>
        Func<ITabModel> createInitialTab;
        /// <summary>
        /// Dispatcher of the thread running RunHomeView; used to shut the loop down and by
        /// OnShutdown, and null until the home view has been set up.
        /// </summary>
        Dispatcher dispatcher;

        /// <summary>
        /// Created by Start and completed by RunHomeView once the first tab window exists;
        /// ApplicationActive reports on it.
        /// </summary>
        TaskCompletionSource<object> activateWindowTask;
	    /// <summary>
	    /// Thread that called Start; ApplicationActive does not block on that thread.
	    /// </summary>
	    int activateWindowThreadId;

	    EventHandler applicationExit;
	    /// <summary>
	    /// Custom accessors keep the handler list in applicationExit; it is raised after the
	    /// message loop in RunHomeView has returned and plugins have been disposed.
	    /// </summary>
	    public event EventHandler ApplicationExit
	    {
	        add
	        {
	            // Lock-free update: read the current delegate, build the combined one, and publish
	            // it only if the field still holds what was read; if another thread changed it in
	            // between, CompareExchange returns a different value and the loop retries with the
	            // new one.
	            EventHandler prevHandler, newHandler;
	            do
	            {
	                prevHandler = applicationExit;
	                newHandler = (EventHandler)Delegate.Combine(prevHandler, value);
	            } while (Interlocked.CompareExchange(ref applicationExit, newHandler, prevHandler) != prevHandler);
	        }
	        remove
	        {
	            // Same retry scheme as add; removing a handler that is not in the list leaves the
	            // delegate unchanged, so the exchange succeeds on the first pass.
	            EventHandler prevHandler, newHandler;
	            do
	            {
	                prevHandler = applicationExit;
	                newHandler = (EventHandler)Delegate.Remove(prevHandler, value);
	            } while (Interlocked.CompareExchange(ref applicationExit, newHandler, prevHandler) != prevHandler);
	        }
	    }

        /// <summary>
        /// Must be called before RunHomeView, which completes activateWindowTask without a null
        /// check.
        /// </summary>
        public void Start()
	    {
	        activateWindowTask = new TaskCompletionSource<object>();
	        // Remembered so that ApplicationActive can avoid waiting on the starting thread.
	        activateWindowThreadId = Thread.CurrentThread.ManagedThreadId;
	    }

	    /// <summary>
        /// Register the MainWindow class as top level active window
        /// </summary>
        /// <param name="wnd">The newly opened window</param>
        public void PushDMSMainWindow(MainWindowModel wnd)
        {
            // Both lists and the pending-opening signal change under one write lock, so a caller
            // of GetOrStartDMSWindow that wakes from the signal sees the new window in
            // mainWindows.
            tabWindowLock.EnterWriteLock();

            try
            {
                mainWindows.Add(wnd);
                topWindows.Add(wnd.Window);

                // Completes any pending opening started by GetOrStartDMSWindow or
                // RemoteCallWrapper; TrySetResult does nothing if it is already completed.
                dmsWindowOpening?.TrySetResult(null);
            }
            finally
            {
                tabWindowLock.ExitWriteLock();
            }

            // Hooked after the lock is released; the handler removes the window from both lists
            // again.
            wnd.Window.Closed += OnDMSMainWindowClosed;
        }

        /// <summary>
        /// Register the MainWindow class as top level active window
        /// </summary>
        /// <param name="wnd">The newly opened window</param>
        public void PushAppMainWindow(ParentWindowEx wnd)
        {
            // App main windows only enter topWindows, not mainWindows, so they count for
            // last-app-window detection but are never returned as DMS windows.
            tabWindowLock.EnterWriteLock();

            try
            {
                topWindows.Add(wnd);
            }
            finally
            {
                tabWindowLock.ExitWriteLock();
            }

            wnd.Closed += OnAppMainWindowClosed;
        }

        /// <summary>
        /// Run the home view model and the application's message loop
        /// </summary>
        /// <param name="connections">The available connections</param>
        /// <param name="initialModel">Home view model to show in the initial window</param>
        /// <param name="createRootTabModel">Function creating the home view model of further windows</param>
        public void RunHomeView(IEnumerable<SystemConnection> connections, HomeViewModel initialModel, Func<HomeViewModel> createRootTabModel)
        {
            // Invoke returns once the async lambda reaches its first await that has not yet
            // completed; the remaining steps then run as continuations on this dispatcher after
            // Application.Current.Run below starts pumping messages.
            Dispatcher.CurrentDispatcher.Invoke(async () =>
            {
                // Each preload is wrapped so that a failing plugin is swallowed and cannot fault
                // the Task.WhenAll below. Select is lazy, so the preloads start only when AddRange
                // enumerates it.
                var pluginPreload = PluginManager.Instance.PreviewPlugins.Select(async p =>
                {
                    try
                    {
                        await p.Value.Preload();
                    }
                    catch
                    {
                    }
                });

                // Looks up the system icon for every shell-new extension on a pool thread; the
                // results are discarded, only the lookups themselves are wanted before the first
                // window appears.
                var tasks = new List<Task>
                {
                    Task.Run(new Action(() =>
                    {
                        foreach (var entry in Singleton<ShellNewEntries>.Instance.Entries)
                        {
                            MainActions.IconWrapper.getSystemIconForExtension(entry.Extension);
                        }
                    })),
                };
                tasks.AddRange(pluginPreload);

                //Wait so plugins are loaded
                await Task.WhenAll(tasks);

                // Set only after preloading, so tab windows created from here on get a fresh home
                // tab built by createRootTabModel.
                createInitialTab = () => HomeViewModel.CreateHomeViewTab(createRootTabModel());
                dispatcher = Dispatcher.CurrentDispatcher;

                // The first tab window uses the supplied initialModel rather than the factory; its
                // initial tab is in finalCloseList, so closing it can end the loop.
                var initTab = CreateTabWindow(true, HomeViewModel.CreateHomeViewTab(initialModel));

                // Hooked once the first window exists; see OnUnhandledException for which
                // exceptions are swallowed.
                dispatcher.UnhandledException += OnUnhandledException;

                // From here ApplicationActive returns true on other threads, which until now
                // blocked in it.
                activateWindowTask.SetResult(null);
                // Session-end and events-thread shutdown are watched only after the dispatcher
                // field is set, which OnShutdown checks before closing anything.
                SubscribeSystemEventsThread();
                // The first window's start checks (licence agreement, registry, update check, Office add-in version).
                await InitialMainWindowShown(initTab.InitialWindow);

                // Restores favourite windows into the first tab window; the returned task
                // completes when all of them have been shown, and the command-line handling below
                // is chained after it.
                var initCall = RemoteCallWrapper(connections, initialModel.SelectedConnection?.Connection, initTab);

                // Runs when a debug link or a file was given on the command line, either as a
                // plain parameter or in wrapped form. ContinueWith with no scheduler runs outside
                // the dispatcher here, so UI work inside goes through InvokeAsync or BeginInvoke.
                if (CommandLineHelper.AnyDefined(Program.CLParamDebug, Program.CLParamFiles) || CommandLineHelper.HasWrappedValue(Program.CLParamDebug))
                {
                    initCall = initCall.ContinueWith(t =>
                    {
                        // GetOrStartDMSWindow may open a new DMS window and blocks while another
                        // one is being opened.
                        var mainWindow = GetOrStartDMSWindow();

                        if (CommandLineHelper.IsDefined(Program.CLParamDebug) || CommandLineHelper.HasWrappedValue(Program.CLParamDebug))
                        {
                            var win = mainWindow.Window;

                            // The plain parameter wins over the wrapped value when both are
                            // present.
                            string path = CommandLineHelper.IsDefined(Program.CLParamDebug)
                                ? CommandLineHelper.GetValue(Program.CLParamDebug)
                                : CommandLineHelper.GetWrappedValue(Program.CLParamDebug);
                            // If the resolved link carries LinkFlagNoOpen, the first tab window is
                            // minimised instead of bringing the DMS window to the front; either
                            // way a resolved link is then processed into a new window.
                            var link = LinkHelper.Instance.ResolveLink(win, path, mainWindow, true, true);

                            if (link != null && link.Flags.HasFlag(LinkFlags.LinkFlagNoOpen))
                            {
                                initTab.Window.Dispatcher.BeginInvoke(() =>
                                {
                                    try
                                    {
                                        initTab.Window.WindowState = WindowState.Minimized;
                                    }
                                    catch (Exception ex)
                                    {
                                        Logging.WriteException(ex);
                                    }
                                });
                            }
                            else
                            {
                                //Bring window to the front
                                win.InvokeAsync(() => mainWindow.Window.Activate());
                            }

                            if (link != null)
                            {
                                // Link processing is marshalled to the home-view dispatcher when
                                // the continuation is not running on it.
                                if (dispatcher?.CheckAccess() == false)
                                {
                                    dispatcher.BeginInvoke(() => link.Process(win, LinkOpenType.LinkOpenInNew));
                                }
                                else
                                {
                                    link.Process(win, LinkOpenType.LinkOpenInNew);
                                }
                            }
                        }
                        else if (CommandLineHelper.IsDefined(Program.CLParamFiles))
                        {
                            //Bring window to the front
                            mainWindow.Window.InvokeAsync(() => mainWindow.Window.Activate());

                            // Queued after the Activate call on the same window; dispatcher items
                            // of equal priority run in order, so the file link opens after the
                            // window has come to the front.
                            mainWindow.Window.InvokeAsync(() =>
                            {
                                mainWindow.GotoLink(MainActions.FilenameToPACLink(CommandLineHelper.GetValue(Program.CLParamFiles)),
                                    LinkOpenType.LinkOpenInNew, false);
                            });
                        }
                    });
                }

                // A connected selection without menu items opens its start path in a DMS window;
                // the command-line conditions mirror the branch above, which handles the debug
                // link and file cases.
                if (initialModel.SelectedConnection?.HasMenuItems == false)
                {
                    if (initialModel.SelectedConnection?.Connection.Connected == true
                        && CommandLineHelper.NotDefined(Program.CLParamDebug, Program.CLParamFiles)
                        && !CommandLineHelper.HasWrappedValue(Program.CLParamDebug))
                    {
                        initCall = initCall.ContinueWith(t =>
                        {
                            var mainWindow = GetOrStartDMSWindow();

                            Action gotoStart = () =>
                            {
                                mainWindow.Window.Activate();
                                var gotoPath = new GotoPath();
                                gotoPath.Server = initialModel.SelectedConnection.Connection;
                                Logging.WriteDebug("Open start path of the selected connection");
                                mainWindow.GotoPath(gotoPath);
                            };

                            // Runs gotoStart directly when already on the window's thread,
                            // otherwise queues it there.
                            if (mainWindow.Window.InvokeRequired)
                            {
                                mainWindow.Window.InvokeAsync(gotoStart);
                            }
                            else
                            {
                                gotoStart();
                            }
                        });
                    }
                }
            });

            // Enables Windows Forms interop for forms opened from this WPF application; called
            // before the loop starts.
            WindowsFormsHost.EnableWindowsFormsInterop();

            // Blocks until the dispatcher shuts down, which the close handlers trigger once
            // finalCloseList is empty.
            Application.Current.Run();

            // Cleared first so no further tab window can build a home tab during teardown; then
            // plugins and the TokenSafe singleton are disposed before ApplicationExit subscribers
            // run.
            createInitialTab = null;

            Singleton<PluginManager>.Instance.DisposePlugins();

            Singleton<DatevExport.TokenSafe>.DisposeSingleton();

            applicationExit?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Handled is set only for the first three cases; any other exception is logged and
        /// reported but left unhandled, so the dispatcher's default handling still applies.
        /// </summary>
        private void OnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs ev)
        {
            // Cross-thread access errors are recognised by the start of their message text and
            // dropped without logging.
            if (ev.Exception is InvalidOperationException && ev.Exception.Message.StartsWith("The calling thread cannot access this object because"))
            {
                ev.Handled = true;
            }
            else if (ev.Exception is ObjectDisposedException disposedExc && string.Equals(disposedExc.ObjectName, "System.Windows.Window", StringComparison.OrdinalIgnoreCase))
            {
                // A disposed-window error is dropped without logging as well.
                ev.Handled = true;
            }
            else if (ev.Exception is ExternalException externalException && externalException.ErrorCode == -2147221040) //CO_E_NOTINITIALIZED (error can't happen if COM is initialized)
            {
                // This COM failure is logged and shown with code 109, then marked handled, so the
                // application keeps running.
                Logging.WriteException(externalException);
                Message.Error(null, 109, ev.Exception, null,
                    tr._("COM ausnahme aufgetreten: {0}", externalException.Message));

                ev.Handled = true;
            }
            else if (ev.Exception != null)
            {
                Logging.WriteException(ev.Exception);
                Message.Error(null, 104, ev.Exception, null, tr._("Ausnahme aufgetreten: {0}", ev.Exception.Message));
            }
        }
        
        /// <summary>
        /// Runs on the system events thread when the Windows session ends. Only the first call
        /// closes the windows; shutdownFlag makes later calls just detach the handler.
        /// </summary>
        private void OnShutdown(object sender, SessionEndingEventArgs e)
        {
            var ownerThreadDispatcher = dispatcher;
            if (ownerThreadDispatcher != null)
            {
                // CompareExchange sets the flag from 0 to 1 and returns the previous value, so a
                // result above zero means a shutdown already began.
                if (Interlocked.CompareExchange(ref shutdownFlag, 1, 0) > 0)
                {
                    SystemEvents.SessionEnding -= OnShutdown;
                    return;
                }

                Logging.WriteDebug("WM.OnShutdown");

                int timeout = 15;
                // Close runs on the UI dispatcher and returns a task; this thread then waits up to
                // 15 * 1000 = 15000 ms for it and only logs a warning if it has not finished,
                // cancelling nothing.
                if (!ownerThreadDispatcher.Invoke(Close).Wait(timeout * 1000))
                {
                    Logging.WriteWarn("Session ending has no effect because {0}s timeout has been reached", timeout);
                }
            }
            else
            {
                Logging.WriteDebug("WM.OnShutdown despite no initialized ui");
            }
        }

        /// <summary>
        /// Detaches both system event handlers when the system events thread ends.
        /// </summary>
        private void OnEventsThreadShutdown(object sender, EventArgs args)
        {
            UnsubscribeSystemEventsThread();
        }

        void SubscribeSystemEventsThread()
        {
            // Removing first keeps the handlers from being added twice when this is called again.
            UnsubscribeSystemEventsThread();

            SystemEvents.EventsThreadShutdown += OnEventsThreadShutdown;
            SystemEvents.SessionEnding += OnShutdown;
        }

        void UnsubscribeSystemEventsThread()
        {
            SystemEvents.EventsThreadShutdown -= OnEventsThreadShutdown;
            SystemEvents.SessionEnding -= OnShutdown;
        }

        /// <summary>
        /// Builds a tab window around a fresh initial tab from createInitialTab, or with no initial
        /// tab when the factory is not set.
        /// </summary>
        internal TabWindowInfo CreateTabWindow(bool show = true)
	    {
            return CreateTabWindow(show, createInitialTab?.Invoke());
        }

	    /// <summary>
	    /// Creates the TabWindow with its model, registers it in tabWindows and wires its handlers.
	    /// A non-null tabModel becomes the initial tab, is put in finalCloseList and gets the
	    /// closing check; a null tabModel gives a window whose close does not count toward
	    /// shutdown.
	    /// </summary>
	    TabWindowInfo CreateTabWindow(bool show, ITabModel tabModel)
	    {
	        var win = new TabWindow();
            // Restores the saved window state once on first load and then detaches itself.
            void tabWindowLoaded(object a, RoutedEventArgs b)
	        {
                win.RestoreState(show);

                win.Loaded -= tabWindowLoaded;
	        };
            win.Loaded += tabWindowLoaded;
	        var model = new TabWindowModel();
	        win.DataContext = model;
	        win.tabCtrl.ItemsSource = model.Tabs;

            var wTab = new TabWindowInfo
            {
                Model = model,
                Window = win,
                InitialTab = tabModel
            };

            tabWindowLock.EnterWriteLock();
            tabWindows.Add(wTab);
            tabWindowLock.ExitWriteLock();

            // Created after the entry is registered so the handlers below can capture it; the
            // wrapper reports the tab id as its Id.
            wTab.InitialWindow = new InitialTabParentWindow(win, tabModel);
	        // Runs when the initial window is activated: synchronously on the window's thread, it
	        // selects the initial tab if nothing is selected, restores a minimised window and
	        // activates it.
	        void focusTabWindow(object a, EventArgs b)
	        {
	            win.Dispatcher.Invoke(() =>
	            {
                    if (model.SelectedTab == null)
	                    model.SelectedTab = wTab.InitialTab;

	                if (win.WindowState == WindowState.Minimized && win.Window != null)
	                {
	                    Win32.ShowWindow(win.Window.Handle, (uint)Win32.ShowCommands.SW_RESTORE);
	                }

	                win.Activate();
	            });
	        };
            wTab.InitialWindow.Activated += focusTabWindow;

	        // On close the window leaves tabWindows and finalCloseList; if that empties
	        // finalCloseList the dispatcher is shut down, which ends RunHomeView's loop. The
	        // initial tab is told last.
	        void tabWindowClosed(object a, EventArgs b)
	        {
                win.Closing -= OnMainWindowClosing;
                tabWindowLock.EnterWriteLock();
                tabWindows.Remove(wTab);
                tabWindowLock.ExitWriteLock();

                lock (finalCloseList)
	            {
                    finalCloseList.Remove(wTab.InitialWindow);
	                if (finalCloseList.Count == 0)
	                {
	                    dispatcher.InvokeShutdown();
	                    Program.CleanUpTempFiles();
	                }
	            }

                tabModel?.OnWindowManagerClosing();
	        };
            win.Closed += tabWindowClosed;

            // Only a window with an initial tab shows it, gets the last-window closing check and
            // counts toward shutdown.
            if (tabModel != null)
            {
                model.Tabs.Add(tabModel);

                win.Closing += OnMainWindowClosing;

                lock (finalCloseList)
                {
                    finalCloseList.Add(wTab.InitialWindow);
                }
            }

            // Shown windows get their initial tab selected and are placed just below the splash
            // screen in the z-order, with NOSIZE and NOMOVE keeping their size and position.
            if (show)
            {
                model.SelectedTab = tabModel;
                win.Show();
                win.Activate();

                //Send window behind splashscreen window
                var splashHandle = ((IWin32Window)SplashScreen.Window)?.Handle ?? IntPtr.Zero;
                if (splashHandle != IntPtr.Zero)
                {
                    Microsoft.DwayneNeed.Win32.NativeMethods.SetWindowPos(wTab.InitialWindow.Handle, splashHandle, 0, 0, 0, 0,
                        Microsoft.DwayneNeed.Win32.User32.SWP.NOSIZE | Microsoft.DwayneNeed.Win32.User32.SWP.NOMOVE | Microsoft.DwayneNeed.Win32.User32.SWP.NOCOPYBITS);
                }
            }
            else
            {
                // Hidden windows instead select their first remaining tab when the window raises
                // LastTabClosed, through a weak event subscription.
                WeakEventManager<TabWindow, EventArgs>.AddHandler(win, "LastTabClosed", (sender, e) => { model.SelectedTab = model.Tabs.FirstOrDefault(); });
            }

            return wTab;
        }
        
        /// <summary>
        /// Show an app window.
        /// </summary>
        /// <param name="parentId">The parent window id.</param>
        /// <param name="createWindow">The function to create the window.</param>
        /// <param name="tabModel">Optionally the tab container model. If not specified a new parent window / tab container is created.</param>
        /// <returns>The AppParentWindow</returns>
        public Task<IParentWindowEx> ShowAppWindowAsync(string parentId, Func<IAppParentWindow, IAppWindow> createWindow, AppWindowTabModel tabModel = null)
        {
            // Always queues onto the application dispatcher, even from the UI thread, and returns
            // the task of that operation.
            var disp = Application.Current.Dispatcher;
            return disp.InvokeAsync(() => ShowAppWindowInt(parentId, createWindow, tabModel)).Task;
        }

        /// <summary>
        /// Show an app window.
        /// </summary>
        /// <param name="parentId">The parent window id.</param>
        /// <param name="createWindow">The function to create the window.</param>
        /// <returns>The AppParentWindow</returns>
        public IParentWindowEx ShowAppWindow(string parentId, Func<IAppParentWindow, IAppWindow> createWindow)
        {
            // Calls ShowAppWindowInt directly on the UI thread and otherwise blocks until the
            // dispatcher has run it.
            var disp = Application.Current.Dispatcher;
            if (disp.CheckAccess())
            {
                return ShowAppWindowInt(parentId, createWindow, null);
            }

            return disp.Invoke(() => ShowAppWindowInt(parentId, createWindow, null));
        }

        /// <summary>
        /// Show an app window internal. To be called from UI context, otherwise you'll create more trouble than want.
        /// </summary>
        /// <param name="parentId">The parent window id.</param>
        /// <param name="createWindow">The function to create the window.</param>
        /// <param name="tabModel">Optionally the tab container model. If not specified a new parent window / tab container is created.</param>
        /// <returns>The AppParentWindow</returns>
        public IParentWindowEx ShowAppWindowInt(string parentId, Func<IAppParentWindow, IAppWindow> createWindow, AppWindowTabModel tabModel = null)
        {
            // With no tabModel a new tab is created and placed into a tab window; a supplied
            // tabModel is expected to be in a tab window already, as RemoteCallWrapper arranges
            // before calling.
            bool isNewTab = false;
            if (tabModel == null)
            {
                tabModel = new AppWindowTabModel();
                isNewTab = true;
            }

            // The window factory receives the tab's parent window; returning null aborts before
            // anything is registered, and null is returned.
            var win = createWindow(tabModel.TabParentWindow);
            if (win == null)
                return null;

            if (isNewTab)
            {
                // Held while searching and, if needed, creating a tab window; CreateTabWindow
                // takes the write lock from under it.
                tabWindowLock.EnterUpgradeableReadLock();
                try
                {
                    TabWindowInfo wTab = null;
                    // parentId may name a tab or a tab window's own window; with no match or no
                    // id, a new tab window with a fresh initial tab is shown to host the tab.
                    if (!string.IsNullOrEmpty(parentId))
                        wTab = tabWindows.FirstOrDefault(a => a.Model.Tabs.Any(b => b.Id == parentId) || string.Equals(a.Window.Window?.Id, parentId));

                    if (wTab == null)
                        wTab = CreateTabWindow(true, createInitialTab?.Invoke());

                    tabModel.Window = win;
                    wTab.Model.Tabs.Add(tabModel);
                    wTab.Model.SelectedTab = tabModel;
                }
                finally
                {
                    tabWindowLock.ExitUpgradeableReadLock();
                }
            }


            // Every app window counts toward shutdown and gets the last-window closing check;
            // OnTabWindowClosed removes it again.
            lock (finalCloseList)
            {
                finalCloseList.Add(tabModel.TabParentWindow);
            }

            tabModel.TabParentWindow.Closing += OnMainWindowClosing;
            tabModel.TabParentWindow.Closed += OnTabWindowClosed;

            return tabModel.TabParentWindow;
        }

        /// <summary>
        /// Focus the tab window containing the given window
        /// </summary>
        /// <param name="tabModel">The window of the tab</param>
        private void FocusTab(object tabModel, EventArgs args)
        {
            // Ignores senders that are not a ParentWindowEx. Finds the tab window holding a tab
            // with the same id, selects that tab and, at ContextIdle priority, restores the window
            // from minimised and activates it.
            var appTab = tabModel as ParentWindowEx;
            if (appTab == null)
                return;

            tabWindowLock.EnterReadLock();
            try
            {
                var wTab = tabWindows.FirstOrDefault(a => a.Model.Tabs.Any(b => b.Id == appTab.Id));
                if (wTab != null)
                {
                    // First cannot fail here, since the tab window was chosen for holding a tab
                    // with this id.
                    var model = wTab.Model.Tabs.First(m => m.Id == appTab.Id);
                    wTab.Model.SelectedTab = model;
                    wTab.Window.Dispatcher.InvokeAsync(() =>
                    {
                        if (wTab.Window.WindowState == WindowState.Minimized && wTab.Window.Window != null)
                        {
                            Win32.ShowWindow(wTab.Window.Window.Handle, (uint) Win32.ShowCommands.SW_RESTORE);
                        }

                        wTab.Window.Activate();
                    }, DispatcherPriority.ContextIdle);
                }
            }
            finally
            {
                tabWindowLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Raised when a top level window is about to close
        /// </summary>
        private void OnMainWindowClosing(object sender, CancelEventArgs args)
        {
            // Honours a cancellation made by an earlier Closing handler.
            if (args.Cancel)
                return;

            bool lastWindow = false;
            IParentWindow lastAppWindow = null;
            tabWindowLock.EnterReadLock();
            try
            {
                // The sender is the last app window when topWindows holds exactly one entry and it
                // is either the sender or the parent window of the sending TabWindow.
                if (topWindows.Count == 1)
                {
                    if (topWindows[0] == sender)
                        lastAppWindow = sender as IParentWindow;
                    else if (sender is TabWindow && topWindows[0] == ((TabWindow)sender).Window)
                        lastAppWindow = ((TabWindow) sender).Window;
                }

                // The sender is the last window when it is the only remaining TabWindow.
                if (tabWindows.Count == 1 && sender is TabWindow && tabWindows[0].Window == sender)
                {
                    lastWindow = true;
                }
            }
            finally
            {
                tabWindowLock.ExitReadLock();
            }

            // The checkout check runs first; if it cancels, disconnecting in LastWindowClosing is
            // skipped.
            if (lastAppWindow != null)
            {
                args.Cancel = LastAppWindowClosing(lastAppWindow);
            }

            if (args.Cancel)
                return;

            lock (finalCloseList)
            {
                if (lastWindow)
                {
                    var winModel = sender as IParentWindow;
                    if (sender is TabWindow)
                        winModel = ((TabWindow) sender).Window;

                    // OR-ing keeps the close cancelled once LastWindowClosing asks for it.
                    args.Cancel |= LastWindowClosing(winModel);
                }
            }
        }

        /// <summary>
        /// Raised when a DMS main window is about to close, saves its state
        /// </summary>
        private void OnAppDmsWindowClosing(object sender, CancelEventArgs args)
        {
            // Saves the window model's state to the settings, then detaches and disposes the
            // model; DataContext is cleared before Dispose so bindings no longer reach a disposed
            // model.
            if (sender is MainWindow win)
            {
                if (win.DataContext is MainWindowModel vm)
                {
                    vm.SaveState(TorroNix.Properties.Settings.Default.UIState);
                    TorroNix.Properties.Settings.Default.Save();
                    win.DataContext = null;
                    vm.Dispose();
                }
            }
        }

        /// <summary>
        /// Raised when a tab parent window has closed
        /// </summary>
        private void OnTabWindowClosed(object sender, EventArgs args)
        {
            // Detaches its own handlers first; then, if the closing tab was selected, reselects
            // the latest earlier tab from the selection history, removes the tab, and finally
            // removes the window from finalCloseList, ending the loop when that was the last
            // counting window.
            if (sender is TabParentWindow win)
            {
                win.Closing -= OnMainWindowClosing;
                win.Closed -= OnTabWindowClosed;

                var vm = win.Model;
                List<string> history = null;

                var id = vm.Id;
                // Waits at most 300 ms for the lock; if it is not obtained, or the tab has no id
                // or is not the selected one, history stays null and no reselection takes place.
                if (!string.IsNullOrEmpty(id) && tabWindowLock.TryEnterReadLock(300))
                {
                    try
                    {
                        var tabWin = tabWindows.FirstOrDefault(t => t.Model.Tabs.Any(i => i == vm));
                        if (tabWin != null && tabWin.Model.SelectedTab == vm)
                        {
                            lock (tabWin.Model.SelectedTabHistory)
                            {
                                history = tabWin.Model.SelectedTabHistory.ToList();
                                // Trims the copied history back to the latest entry for the
                                // closing tab, e.g. history A, B, X, C with X closing becomes A,
                                // B, X; if X is absent the copy becomes empty.
                                while (history.Count > 0 && history.Last() != id)
                                {
                                    history.RemoveAt(history.Count - 1);
                                }
                            }
                        }
                    }
                    finally
                    {
                        tabWindowLock.ExitReadLock();
                    }
                }
                tabWindowLock.EnterReadLock();
                try
                {
                    var tabWin = tabWindows.FirstOrDefault(t => t.Model.Tabs.Any(i => i == vm));
                    if (tabWin != null)
                    {
                        tabWin.Model.Tabs.Remove(vm);
                        lock (tabWin.Model.SelectedTabHistory)
                        {
                            if (history != null)
                            {
                                ITabModel selectedTab = null;

                                // Drops the last entry and tries the new last one until an id that
                                // is still open is found. With A, B, X: X is dropped and B is
                                // selected if open; if B is gone it is dropped and A is tried. The
                                // trimmed history then replaces the window's history.
                                while (selectedTab == null && history.Count > 0)
                                {
                                    history.RemoveAt(history.Count - 1);

                                    var selectedModel = history.LastOrDefault();
                                    selectedTab = tabWin.Model.Tabs.FirstOrDefault(t => t.Id == selectedModel);
                                }

                                tabWin.Model.SelectedTabHistory.Clear();
                                tabWin.Model.SelectedTabHistory.AddRange(history);

                                if (selectedTab != null)
                                {
                                    tabWin.Model.SelectedTab = selectedTab;
                                }
                                else
                                {
                                    // With no earlier tab left, the initial tab is selected, if
                                    // the window has one.
                                    if (tabWin.InitialTab != null)
                                    {
                                        tabWin.Model.SelectedTab = tabWin.InitialTab;
                                    }
                                }
                            }
                        }
                    }
                }
                finally
                {
                    tabWindowLock.ExitReadLock();
                }

                // When this was the last counting window, the dispatcher is shut down, which ends
                // the message loop in RunHomeView.
                lock (finalCloseList)
                {
                    finalCloseList.Remove(win);
                    if (finalCloseList.Count == 0)
                    {
                        dispatcher.InvokeShutdown();
                        Program.CleanUpTempFiles();
                    }
                }
            }
        }

        /// <summary>
        /// Raised when a DMS main window has closed
        /// </summary>
        private void OnDMSMainWindowClosed(object sender, EventArgs args)
        {
            // Removes the window from mainWindows and topWindows by reference and also detaches
            // the session-end handlers.
            var win = (ParentWindowEx)sender;
            win.Closed -= OnDMSMainWindowClosed;

            tabWindowLock.EnterWriteLock();
            try
            {
                mainWindows.RemoveAll(a => (object)a.Window == win);
                topWindows.RemoveAll(a => (object)a == win);
            }
            finally
            {
                tabWindowLock.ExitWriteLock();
                UnsubscribeSystemEventsThread();
            }
        }

        /// <summary>
        /// Raised when an app main window has closed
        /// </summary>
        private void OnAppMainWindowClosed(object sender, EventArgs args)
        {
            var win = (ParentWindowEx)sender;
            win.Closed -= OnAppMainWindowClosed;

            tabWindowLock.EnterWriteLock();
            try
            {
                topWindows.RemoveAll(a => (object)a == win);
            }
            finally
            {
                tabWindowLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Get all open DMS main windows
        /// </summary>
        public IEnumerable<MainWindowModel> GetDMSWindows()
        {
            // Returns an array copy so callers can enumerate it after the lock is released.
            tabWindowLock.EnterReadLock();
            try
            {
                return mainWindows.ToArray();
            }
            finally
            {
                tabWindowLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Get the topmost open DMS main window
        /// </summary>
        /// <returns>The window model or null if no DMS main window is open</returns>
        public MainWindowModel GetDMSWindow()
        {
            // Picks the first window whose value from Helper.GetZOrder equals the minimum, which
            // the summary calls topmost; the arrays are parallel, so index i maps back to
            // mainWindows[i].
            tabWindowLock.EnterReadLock();
            try
            {
                if (mainWindows.Count == 0)
                    return null;

                var zOrder = Helper.GetZOrder(mainWindows.Select(win => win.Window.Handle).ToArray());
                int minIndex = zOrder.Min();
                for (int i = 0; i < zOrder.Length; ++i)
                {
                    if (zOrder[i] == minIndex)
                        return mainWindows[i];
                }
            }
            finally
            {
                tabWindowLock.ExitReadLock();
            }

            return null;
        }

        /// <summary>
        /// Restore the favorite windows into the given tab window
        /// </summary>
        /// <remarks>The result is not evaluated by the caller except for continuations</remarks>
        private Task RemoteCallWrapper(IEnumerable<SystemConnection> connections, SystemConnection targetConnection, TabWindowInfo tabWin)
        {
            // Only favourites that can be served are restored: entries for another system or for a
            // plugin need a connected connection with a matching ServerUserId and are skipped
            // otherwise. Each restored one gets a titled tab in tabWin before its window is shown.
            var batch = new List<Task>();
            try
            {
                // No stored favourites gives an already completed task.
                if (Properties.Settings.Default.FavoriteWindows == null || Properties.Settings.Default.FavoriteWindows.Count == 0)
                    return Task.CompletedTask;

                foreach (var item in Properties.Settings.Default.FavoriteWindows)
                {
                    SystemConnection conReal = null;
                    if (item.ConnectionId != HomeViewModel.RealLocalSystemId || !string.IsNullOrEmpty(item.PluginName))
                    {
                        conReal = connections.FirstOrDefault(a => a.Connected && a.ServerUserId == item.ConnectionId);
                        if (conReal == null)
                            continue;
                    }

                    var tabModel = new AppWindowTabModel();
                    tabModel.Title = item.Title;

                    Func<IAppParentWindow, IAppWindow> createWindow;
                    if (string.IsNullOrEmpty(item.PluginName)) //Call to runtime
                    {
                        // Marks a DMS window opening so that GetOrStartDMSWindow waits until the
                        // factory's PushDMSMainWindow call completes it, instead of opening a
                        // second window.
                        dmsWindowOpening = new TaskCompletionSource<object>();

                        createWindow = a =>
                        {
                            var win = new MainWindow();
                            var model = new MainWindowModel(a);
                            model.TabModel = tabModel;
                            win.DataContext = model;
                            win.Closing += OnAppDmsWindowClosing;
                            win.ParentWindow = a;
                            PushDMSMainWindow(model);
                            // Opening the start path is queued on the tab window's thread and
                            // happens only for a connected target with no debug link or file on
                            // the command line.
                            tabWin.Window.Dispatcher.InvokeAsync(() =>
                            {
                                if (targetConnection?.Connected == true && CommandLineHelper.NotDefined(Program.CLParamDebug, Program.CLParamFiles)
                                && !CommandLineHelper.HasWrappedValue(Program.CLParamDebug))
                                {
                                    model.GotoPath(new GotoPath { Server = targetConnection });
                                }
                            });
                            tabModel.Window = win;
                            return win;
                        };
                    }
                    else //Call to plugin
                    {
                        // Plugin entries with no matching addon on the connection are skipped.
                        var addon = conReal.Plugins.FirstOrDefault(a => a.Name == item.PluginName);

                        if (addon == null)
                            continue;

                        createWindow = a =>
                        {
                            var win = addon.Addon.RestoreWindow(a, item.RestoreId, item.RestoreParam);

                            // A plugin that cannot restore its window loses its tab again and its
                            // favourite is removed, so it is not tried at the next start;
                            // ShowAppWindowInt then registers nothing.
                            if (win == null)
                            {
                                Application.Current.Dispatcher.InvokeAsync(() => tabWin.Model.Tabs.Remove(tabModel));
                                SetFavorite(conReal, item.PluginName, string.Empty, item.RestoreId, null, false);
                                return null;
                            }

                            tabModel.Window = win;
                            return win;
                        };
                    }
                    // Added before showing, which makes ShowAppWindowInt treat the tab as existing
                    // and not place it in a second tab window.
                    tabWin.Model.Tabs.Add(tabModel);
                    batch.Add(ShowAppWindowAsync(null, createWindow, tabModel));
                }
            }
            catch (Exception ex)
            {
                // An exception stops the loop; windows already queued are still awaited through
                // the returned task.
                Logging.WriteException(ex);
            }

            return Task.WhenAll(batch);
        }

        /// <summary>
        /// Check if the given item is a favorite meaning a window that will be restored is active (i.e. visible) according to the current state.
        /// </summary>
        /// <param name="connection">The connection, or null for the shell</param>
        /// <param name="pluginName">The name of the plugin or null</param>
        /// <param name="restoreId">The window restore id</param>
        public bool IsFavorite(SystemConnection connection, string pluginName, string restoreId)
        {
            // A null connection matches the local system id and a null plugin name matches an
            // empty one, the same normalisation SetFavorite stores.
            var list = Properties.Settings.Default.FavoriteWindows;
            if (list == null)
                return false;

            return list.Any(a => a.ConnectionId == (connection?.ServerUserId ?? HomeViewModel.RealLocalSystemId) && a.PluginName == (pluginName ?? string.Empty) && a.RestoreId == restoreId);
        }

        /// <summary>
        /// Set the given window state to a favorite so it will be opened the next time the application is next started.
        /// </summary>
        /// <param name="connection">The connection, or null for the shell</param>
        /// <param name="pluginName">The name of the plugin or null</param>
        /// <param name="currentTitle">Optional current title</param>
        /// <param name="restoreId">The window restore id</param>
        /// <param name="restoreParam">The window restore parameter</param>
        /// <param name="enable">True to add the favorite, false to remove it</param>
        public void SetFavorite(SystemConnection connection, string pluginName, string currentTitle, string restoreId, string restoreParam, bool enable)
        {
            // lock(this) serialises changes to the list; the settings are saved on every call,
            // also when nothing changed.
            lock (this)
            {
                if (pluginName == null)
                    pluginName = string.Empty;

                if (Properties.Settings.Default.FavoriteWindows == null)
                    Properties.Settings.Default.FavoriteWindows = new WindowFavoriteList();

                if (enable)
                {
                    // Adding an existing favourite does nothing, so this method never creates
                    // duplicates.
                    if (!IsFavorite(connection, pluginName, restoreId))
                        Properties.Settings.Default.FavoriteWindows.Add(new WindowFavorite {ConnectionId = connection?.ServerUserId ?? HomeViewModel.RealLocalSystemId, Title = currentTitle, PluginName = pluginName, RestoreId = restoreId, RestoreParam = restoreParam});
                }
                else
                {
                    // Removing deletes every matching entry.
                    Properties.Settings.Default.FavoriteWindows.RemoveAll(a => a.ConnectionId == (connection?.ServerUserId ?? HomeViewModel.RealLocalSystemId) && a.PluginName == pluginName && a.RestoreId == restoreId);
                }

                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Get the topmost DMS main window or open a new one.
        /// </summary>
        /// <param name="parentId">Optional id of the parent window the DMS window has to belong to</param>
        /// <returns>The model of the DMS main window</returns>
        public MainWindowModel GetOrStartDMSWindow(string parentId = null)
        {
            // Waits for any DMS window being opened, then reuses the frontmost suitable DMS window
            // or opens a new one beside the parent; the opening signal keeps two callers from both
            // opening one.
            tabWindowLock.EnterUpgradeableReadLock();

            try
            {
                // Refers to the live list, not a copy.
                var openWindows = mainWindows;

                // Releases the upgradeable lock while waiting, since completing the signal in
                // PushDMSMainWindow needs the write lock; the loop re-checks because another
                // opening may have started meanwhile.
                while (true)
                {
                    var task = dmsWindowOpening?.Task;
                    if (task == null || task.IsCompleted)
                        break;

                    tabWindowLock.ExitUpgradeableReadLock();
                    task.Wait();
                    tabWindowLock.EnterUpgradeableReadLock();
                }

                // With a parentId, only DMS windows whose window id is a tab of the tab window
                // holding that parent qualify; if no tab window holds it, none qualify and a new
                // one is opened.
                if (!string.IsNullOrEmpty(parentId))
                {
                    var win = tabWindows.FirstOrDefault(a => a.Model.Tabs.Any(b => b.Id == parentId));

                    if (win != null)
                    {
                        var tabs = new HashSet<string>(win.Model.Tabs.Select(b => b.Id));
                        openWindows = mainWindows.Where(a => tabs.Contains(a.Window.Id)).ToList();
                    }
                    else
                    {
                        openWindows = null;
                    }
                }
                
                // Chooses the window with the lowest Helper.GetZOrder value, as GetDMSWindow does.
                if (openWindows != null && openWindows.Count > 0)
                {
                    var zOrder = Helper.GetZOrder(openWindows.Select(win => win.Window.Handle).ToArray());
                    int minIndex = zOrder.Min();
                    for (int i = 0; i < zOrder.Length; ++i)
                    {
                        if (zOrder[i] == minIndex)
                            return openWindows[i];
                    }
                }

                // Starting a new opening under the write lock makes concurrent callers wait in the
                // loop above until this window is pushed.
                tabWindowLock.EnterWriteLock();
                try
                {
                    dmsWindowOpening = new TaskCompletionSource<object>();
                }
                finally
                {
                    tabWindowLock.ExitWriteLock();
                }
            }
            finally
            {
                tabWindowLock.ExitUpgradeableReadLock();
            }


            // No main window open, open a new one
            if (string.IsNullOrEmpty(parentId))
                parentId = ((IParentWindow)GetAppWindowInt(null, null))?.Id;

            // Filled in by the factory, which ShowAppWindow runs before returning; without a
            // parentId the new window goes next to the current app window, whose id was taken
            // above.
            MainWindowModel model = null;
            ShowAppWindow(parentId, _ =>
            {
                var win = new MainWindow();

                model = new MainWindowModel(_);
                win.DataContext = model;
                win.Closing += OnAppDmsWindowClosing;
                win.ParentWindow = _;

                return win;
            });

            // Links the model to the tab whose id equals parentId, if any tab window holds one.
            foreach (var tabWin in tabWindows)
            {
                var tabModel = tabWin.Model.Tabs.FirstOrDefault(a => string.Equals(a.Id, parentId));
                if (tabModel != null)
                {
                    model.TabModel = tabModel;
                    break;
                }
            }

            // Registers the window and completes the opening signal set above.
            PushDMSMainWindow(model);
            return model;
        }

	    /// <summary>
	    /// Expects tabWin.Model.SelectedTab to be set. With a type, the preference is the selected
	    /// tab's window if it has that type, then the initial window if the initial tab has it,
	    /// then any top window of that type among the tabs; null if none.
	    /// </summary>
	    private IParentWindowEx GetFromExistingTabWindow(TabWindowInfo tabWin, string type)
        {
            if (!string.IsNullOrEmpty(type))
	        {
	            if (tabWin.Model.SelectedTab.Type == type)
	            {
	                if (tabWin.Model.SelectedTab == tabWin.InitialTab)
	                    return tabWin.InitialWindow;

	                var selectedWin = topWindows.FirstOrDefault(a => a.Type == type && a.Id == tabWin.Model.SelectedTab.Id);
	                if (selectedWin != null)
	                    return selectedWin;
	            }

	            if (tabWin.InitialTab?.Type == type)
	            {
	                return tabWin.InitialWindow;
	            }

                var tabs = new HashSet<string>(tabWin.Model.Tabs.Select(i => i.Id));
	            return topWindows.FirstOrDefault(a => a.Type == type && tabs.Contains(a.Id));
	        }

	        // Without a type the selected tab's window wins, then the initial window, then any top
	        // window among the tabs.
	        if (tabWin.Model.SelectedTab == tabWin.InitialTab)
	            return tabWin.InitialWindow;

	        var selected = topWindows.FirstOrDefault(a => a.Id == tabWin.Model.SelectedTab.Id);
	        if (selected != null)
	            return selected;

	        //Non initial tab selected, focus initial window of that model
	        if (tabWin.InitialTab != null)
	            return tabWin.InitialWindow;

	        var tabIds = new HashSet<string>(tabWin.Model.Tabs.Select(i => i.Id));
	        return topWindows.FirstOrDefault(a => tabIds.Contains(a.Id));
	    }

	    /// <summary>
	    /// Reads tabWindows and topWindows without locking; GetOrStartAppWindow, GetOrShowAppWindow
	    /// and GetAppWindow call it under a read lock. With parentId, only the tab window holding
	    /// that id as initial tab or any tab is considered, and unknown ids give null.
	    /// </summary>
	    private IParentWindowEx GetAppWindowInt(string parentId, string type)
        {
            if (!string.IsNullOrEmpty(parentId))
            {
                var win = tabWindows.FirstOrDefault(a => a.InitialTab?.Id == parentId || a.Model.Tabs.Any(b => b.Id == parentId));

                if (win != null)
                {
                    return GetFromExistingTabWindow(win, type);
                }

                return null;
            }

            // Without parentId, candidates are tab windows whose initial tab fits the type, or
            // which hold a tab backed by a top window of that type; an empty type accepts any.
            var pIds = new HashSet<string>(topWindows.Select(a => a.Id));
            var winz = tabWindows.Where(a =>
	        {
	            if (a.InitialTab != null && (string.IsNullOrEmpty(type) || a.InitialTab.Type == type))
	                return true;

                return a.Model.Tabs.Any(b => pIds.Contains(b.Id) && (string.IsNullOrEmpty(type) || b.Type == type));
            }).ToArray();

            if (winz.Length == 0)
                return null;

            // The frontmost candidate by initial window handle is resolved through
            // GetFromExistingTabWindow.
            var zOrder = Helper.GetZOrder(winz.Select(win => win.InitialWindow.Handle).ToArray());
            int minIndex = zOrder.Min();
            for (int i = 0; i < zOrder.Length; ++i)
            {
                if (zOrder[i] == minIndex)
                    return GetFromExistingTabWindow(winz[i], type);
            }

            return null;
        }

        /// <summary>
        /// Check whether an app window is open and return its handle or open one.
        /// </summary>
        /// <param name="parentId">The parent window id.</param>
        /// <returns>The open window parent. May return null if no suitable window was open, a new window was opened and then closed before the call could get a result.</returns>
        public IParentWindowEx GetOrStartAppWindow(string parentId = null)
        {
            // Falls back to a DMS main window, opened if needed, and returns its parent window.
            tabWindowLock.EnterReadLock();

            try
            {
                var win = GetAppWindowInt(parentId, null);
                if (win != null)
                    return win;
            }
            finally
            {
                tabWindowLock.ExitReadLock();
            }

            return GetOrStartDMSWindow(parentId).Window;
        }

        /// <summary>
        /// Check whether an app window is open and return its handle or open one.
        /// </summary>
        /// <param name="parentId">The parent window id.</param>
        /// <param name="type">The window type.</param>
        /// <param name="createWindow">The function to create the window if it is not already existing.</param>
        /// <returns>The open window parent. May return null if no suitable window was open, a new window was opened and then closed before the call could get a result.</returns>
        public Task<IParentWindowEx> GetOrShowAppWindow(string parentId, string type, Func<IAppParentWindow, IAppWindow> createWindow)
        {
            // Returns an already completed task when a matching window exists; otherwise the
            // factory runs on the UI dispatcher through ShowAppWindowAsync.
            tabWindowLock.EnterReadLock();
            try
            {
                var win = GetAppWindowInt(parentId, type);
                if (win != null)
                    return Task.FromResult(win);
            }
            finally
            {
                tabWindowLock.ExitReadLock();
            }

            return ShowAppWindowAsync(parentId, createWindow);
        }

        /// <summary>
        /// Get the app window.
        /// </summary>
        /// <returns>The current app window.</returns>
        public IParentWindow GetAppWindow()
        {
            // Returns the frontmost app window, or null when no tab window qualifies.
            tabWindowLock.EnterReadLock();

            try
            {
                return GetAppWindowInt(null, null);
            }
            finally
            {
                tabWindowLock.ExitReadLock();
            }
        }

	    /// <summary>
	    /// Returns arrays, never the live finalCloseList. An empty parentId returns all counting
	    /// windows; otherwise only those whose id is a tab of the tab window holding parentId, and
	    /// an empty array for an unknown parent.
	    /// </summary>
	    public IEnumerable<IParentWindowEx> GetWindows(string parentId)
	    {
	        tabWindowLock.EnterReadLock();

            try
	        {
	            if (finalCloseList.Count == 0)
	                return Array.Empty<ParentWindowEx>();

	            if (string.IsNullOrEmpty(parentId))
	                return finalCloseList.ToArray();

	            var win = tabWindows.FirstOrDefault(a => a.InitialTab?.Id == parentId || a.Model.Tabs.Any(b => b.Id == parentId));
	            if (win != null)
	            {
	                var pIds = new HashSet<string>(win.Model.Tabs.Select(i => i.Id));
	                return finalCloseList.Where(a => pIds.Contains(a.Id)).ToArray();
	            }

                return Array.Empty<ParentWindowEx>();
            }
            finally
            {
                tabWindowLock.ExitReadLock();
            }
	    }

	    /// <summary>
	    /// Close all tab windows if not cancelled by user
	    /// </summary>
	    /// <returns>True if closed, false if closing was cancelled</returns>
	    public Task<bool> Close()
        {
            // Works on a snapshot so windows closing meanwhile do not change the enumeration. The
            // result is true only if every CloseTabWindow call returned true; with no tab windows
            // it is true.
            tabWindowLock.EnterReadLock();
            var copy = tabWindows.ToArray();
            tabWindowLock.ExitReadLock();

            return Task.WhenAll(copy.Select(a => a.Window.CloseTabWindow()).ToArray()).ContinueWith(a => a.Result.All(b => b));
        }

        /// <summary>
        /// 0 until OnShutdown runs the first time, then 1.
        /// </summary>
        private int shutdownFlag;

		/// <summary>
		/// False before Start. On the thread that called Start it reports without waiting whether
		/// RunHomeView has finished its setup; on any other thread it blocks until then and returns
		/// true.
		/// </summary>
		public bool ApplicationActive
		{
			get
			{
				if (activateWindowTask == null)
					return false;

				if (activateWindowThreadId == Thread.CurrentThread.ManagedThreadId)
				{
					return activateWindowTask.Task.IsCompleted;
				}

				activateWindowTask.Task.Wait();
				return true;
			}
		}

	    /// <summary>
	    /// Known top windows answer through their own IsFocussed; other handles are compared with
	    /// GetFocus for the calling thread.
	    /// </summary>
	    public bool IsWindowFocussed(IntPtr handle)
	    {
	        tabWindowLock.EnterReadLock();
	        try
	        {
	            var win = topWindows.FirstOrDefault(a => handle == a.Handle);
	            if (win != null)
	                return win.IsFocussed;
	        }
	        finally
	        {
	            tabWindowLock.ExitReadLock();
	        }

            return GetFocus() == handle;
	    }

        /// <summary>
        /// Set by the first call of InitialMainWindowShown so the start checks run only once.
        /// </summary>
        private bool firstMainWindowShown;

        /// <summary>
        /// The first call closes or hides the splash screens and queues the start checks on the
        /// window's thread: licence agreement, registry setting, plugin framework warning,
        /// background update check, add-in checks and notification setup. Later calls return a
        /// queued no-op, so awaiting it still orders after work already queued on that window.
        /// </summary>
        public Task InitialMainWindowShown(ParentWindowEx win)
        {
            if (firstMainWindowShown)
                return win.InvokeAsync(() => { });

            firstMainWindowShown = true;

            CheckoutManager.Initialize();

            if (DevExpress.Xpf.Core.DXSplashScreen.IsActive)
            {
                DevExpress.Xpf.Core.DXSplashScreen.Close();
            }
            SplashScreen.Hide();

            return win.InvokeAsync(delegate ()
            {
                bool updateChecked = false;
                // Declining closes the window and returns, skipping every later check; accepting
                // stores the version and marks the update check as done, so the background check
                // below is skipped.
                if (Helper.EulaAccepted < CurrentEulaVersion && Properties.Settings.Default.EulaAccepted < CurrentEulaVersion)
                {
                    //Eula not accepted, show dialog
                    StartupModel startupModel = new StartupModel(win);
                    Views.Startup startup = new Views.Startup() { DataContext = startupModel };
                    win.HostDialog(startup);

                    if (!startupModel.Accepted)
                    {
                        win.Close();
                        return;
                    }

                    updateChecked = true;

                    Properties.Settings.Default.EulaAccepted = CurrentEulaVersion;
                    Properties.Settings.Default.Save();
                }

                // Skipped when disabled in the settings or by the helper; Yes sets up the registry
                // entries, and the checkbox disables the check for later starts.
                if (!Properties.Settings.Default.DisableRegCheck && !Helper.DisableRegCheck &&
                    Program.NeedsUpdateRegistry())
                {
                    SimpleTaskDialogModel vm = new SimpleTaskDialogModel(tr._("Warnung, eine wichtige Einstellung ist nicht in der Registry!"))
                    {
                        CheckBoxText = tr._("Nicht mehr anzeigen"),
                        CheckBoxVisible = true
                    };

                    vm.AddControl(new SimpleTaskLabel()
                    {
                        Text = tr._("Diese Applikation SUPPORTIERT Net_Framework_2_0_Support!"),
                        Description = tr._(
                            "Wenn Sie .net 2.0 WIRKLICH verwenden besteht die Möglichkeit Net_Framework_2_0_Support zu setzen oder mir einer entsprechenden Plug-In Lösung zu versehen, " +
                            $"ansonsten könnte es bei späteren Applikationsaktualisierungen zu Problemen kommen.{Environment.NewLine}Bitte fragen Sie Ihren Administrator.")
                    });

                    vm.AddControl(new SimpleTaskButton()
                    {
                        Text = tr._("&Einstellung vornehmen"),
                        Description = tr._("Ja, Registry ändern"),
                        Result = SimpleTaskResult.Yes
                    });

                    vm.AddControl(new SimpleTaskButton()
                    {
                        Text = tr._("&Ignorieren"),
                        Description = tr._("Nein, mit der .net Version zurechtkommen"),
                        Result = SimpleTaskResult.No
                    });

                    SimpleTaskDialog dialog = new SimpleTaskDialog() { DataContext = vm };

                    win.HostDialog(dialog);

                    if (vm.Result == SimpleTaskResult.Yes)
                    {
                        Program.SetupRegistryEntries(win, false);
                    }

                    //Set if to be checked next time
                    if (vm.CheckBoxChecked)
                    {
                        Properties.Settings.Default.DisableRegCheck = true;
                        Properties.Settings.Default.Save();
                    }
                }

                // The checkbox adds "supportedPlugin" to the ignored warnings so this dialog no
                // longer appears.
                if (Helper.InvalidFrameworkVersionForPlugins && !Helper.IsWarningIgnored("supportedPlugin"))
                {
                    var warningViewModel = new SimpleTaskDialogModel(tr._("Warning, outdated plugin!"))
                    {
                        CheckBoxText = tr._("Nicht mehr anzeigen"),
                        CheckBoxVisible = true,
                        ButtonText = tr._("OK")
                    };

                    warningViewModel.AddControl(new SimpleTaskLabel()
                    {
                        Text = tr._("One plugin is not compatible with this version of DMS! " +
                               "It was compiled with an older version of DMS and use a .net framework version lower that the one required!"),
                        Description = tr._("Please contact the plugin manufacturer or the administrator.")
                    });

                    SimpleTaskDialog warningDialog = new SimpleTaskDialog() { DataContext = warningViewModel };

                    win.HostDialog(warningDialog);

                    if (warningViewModel.CheckBoxChecked)
                    {
                        Helper.AddWarningToIgnore("supportedPlugin");
                    }
                }

                // Runs on a pool thread so the start checks are not held up by the update check.
                if (Helper.UpdateCheckDisabled == false && updateChecked == false)
                {
                    ThreadPool.QueueUserWorkItem(a => Singleton<UpdateHandling>.Instance.CheckForUpdates(win, false));
                }

                #region OfficePlugin

                try
                {
                    string path;
                    CKVersion pluginVersion;
                    if (OfficePlugin.FindPlugin(out path, out pluginVersion) && !pluginVersion.IsZero)
                    {
                        var appVersion = new CKVersion(UtilityFunctions.ApplicationVersion);
                        var minVersion = new CKVersion(MinOfficePluginVersion);
                        var pluginBaseVersion = new CKVersion(pluginVersion.Major, pluginVersion.Minor, pluginVersion.Patch, 0u);

                        if (minVersion.IsHigher(pluginVersion) || pluginBaseVersion.IsHigher(appVersion))
                        {
                            // The legacy IPC flag is set whether or not the warning is shown.
                            IPC.LegacyIPCDispatch.IncompatiblePluginVersion = true;
                            if (!Properties.Settings.Default.IgnoreOfficePluginVersion)
                            {
                                var warningViewModel = new SimpleTaskDialogModel(tr._("Warning, outdated plugin!"))
                                {
                                    CheckBoxText = tr._("Nicht mehr anzeigen"),
                                    CheckBoxVisible = true,
                                    ButtonText = tr._("OK")
                                };

                                var label = new SimpleTaskHTMLLabel();
                                label.Text = tr._("Die Office-Erweiterung ist inkompatibel! Im Fehlerfall fragen Sie den Administrator.");
                                label.Description = tr._("Aktuell installierte Version: {0}", pluginVersion.ToString(0));
                                warningViewModel.AddControl(label);

                                SimpleTaskDialog warningDialog = new SimpleTaskDialog() { DataContext = warningViewModel };
                                win.HostDialog(warningDialog);

                                //Set if to be checked next time
                                if (warningViewModel.CheckBoxChecked)
                                {
                                    Properties.Settings.Default.IgnoreOfficePluginVersion = true;
                                    Properties.Settings.Default.Save();
                                }
                            }
                        }
                        else
                        {
                            // A compatible add-in clears the ignore setting so a later
                            // incompatibility warns again; then the applications where it is
                            // disabled are checked.
                            Properties.Settings.Default.IgnoreOfficePluginVersion = false;
                            Properties.Settings.Default.Save();

                            string warningKey = "disabledOfficePlugin";
                            string[] disabledApps = OfficePlugin.GetDisabledPluginApps();
                            if (disabledApps.Length != 0)
                            {
                                Logging.WriteInfo("Office plugin is disabled in: " + string.Join(", ", disabledApps));

                                if (!Helper.IsWarningIgnored(warningKey))
                                {
                                    var disabledViewModel = new SimpleTaskDialogModel(tr._("Warning, outdated plugin!"))
                                    {
                                        CheckBoxText = tr._("Nicht mehr anzeigen"),
                                        CheckBoxVisible = true,
                                        ButtonText = tr._("OK")
                                    };

                                    disabledViewModel.AddControl(new SimpleTaskLabel()
                                    {
                                        Text = tr._("Die Office-Erweiterung wurde deaktiviert!"),
                                        Description = tr._("Die Office-Erweiterung ist in folgenden Anwendungen deaktiviert: {0}", string.Join(", ", disabledApps))
                                    });

                                    disabledViewModel.AddControl(new SimpleTaskButton()
                                    {
                                        Text = tr._("&Aktivieren"),
                                        Description = tr._("Die Office-Erweiterung wieder aktivieren"),
                                        Result = SimpleTaskResult.Yes
                                    });

                                    disabledViewModel.AddControl(new SimpleTaskButton()
                                    {
                                        Text = tr._("&Abbrechen"),
                                        Description = tr._("Die Office-Erweiterung deaktiviert lassen"),
                                        Result = SimpleTaskResult.Cancel
                                    });

                                    SimpleTaskDialog disabledDialog = new SimpleTaskDialog() { DataContext = disabledViewModel };
                                    win.HostDialog(disabledDialog);

                                    // Yes tries to re-enable the add-in and reports the result;
                                    // the checkbox suppresses this warning for later starts.
                                    if (disabledViewModel.Result == SimpleTaskResult.Yes)
                                    {
                                        if (!OfficePlugin.ReenablePlugin())
                                        {
                                            Message.Info(win, tr._("Die Office-Erweiterung konnte nicht wieder aktiviert werden."));
                                        }
                                        else
                                        {
                                            Message.Info(win, tr._("Die Office-Erweiterung wurde wieder aktiviert."));
                                        }
                                    }

                                    if (disabledViewModel.CheckBoxChecked)
                                    {
                                        Helper.AddWarningToIgnore(warningKey);
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {
                }

                #endregion

                // Wired once, in the first window's start checks; saving the configuration wakes
                // the push notification IPC.
                Singleton<ConfigManager>.Instance.ConfigurationSaved += (a, b) =>
                {
                    PushNotificationManager.Instance.WakeUpIpc();
                };

                Singleton<ConfigManager>.Instance.General.ShowNotifications.PropertyChanged +=
                    OnShowNotificationChanged;
                Singleton<ConfigManager>.Instance.Phone.ShowNotifications.PropertyChanged +=
                    OnShowNotificationChanged;

                // The notification centre starts when either general or phone notifications are
                // on; OnShowNotificationChanged repeats this choice on each change.
                if (Singleton<ConfigManager>.Instance.General.ShowNotifications.Value ||
                    PhoneManager.Instance.ShowNotifications)
                {
                    Program.StartNotificationCenter();
                }

                PushNotificationManager.Instance.Start();
            });
        }

        /// <summary>
        /// Starts the notification centre when either setting is on, otherwise closes the push
        /// notification IPC.
        /// </summary>
        private void OnShowNotificationChanged(object sender, PropertyChangedEventArgs e)
        {
            if (Singleton<ConfigManager>.Instance.General.ShowNotifications.Value ||
                PhoneManager.Instance.ShowNotifications)
            {
                Program.StartNotificationCenter();
            }
            else
            {
                PushNotificationManager.Instance.CloseIpc();
            }
        }
        
        /// <summary>
        /// Raised when any app main window is about to close
        /// </summary>
        /// <returns>True to cancel closing, false to allow close</returns>
        public bool LastAppWindowClosing(IParentWindow win)
        {
            // Returns true, cancelling the close, when CheckoutManager.PrepareClose refuses.
            if (!CheckoutManager.PrepareClose(win))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Raised when any app main window is about to close
        /// </summary>
        /// <returns>True to cancel closing, false to allow close</returns>
        public bool LastWindowClosing(IParentWindow win)
        {
            // Disposes the push notification manager, asks each connection in a snapshot to
            // disconnect with a titled prompt, then unloads plugins of all connections and
            // finishes checkout handling; the first connection whose UIDisconnect returns false
            // cancels the close at once and skips the rest.
            Singleton<PushNotificationManager>.DisposeSingleton();

            IEnumerable<SystemConnection> toDisconnect = SystemConnection.Connections.ToArray();
            foreach (SystemConnection systemConnection in toDisconnect)
            {
                if (systemConnection != null)
                {
                    string title = tr._("Trennung...");
                    string message = tr._("Die Verbindung zum Client Plugin wird getrennt.");
                    // Server connections get a leave prompt, others a disconnect prompt.
                    if (systemConnection.IsServerConnection)
                    {
                        title = tr._("Verlassen...");
                        message = tr._("Sie verlassen den DMS Server.");
                    }
                    else
                    {
                        title = tr._("Trennung...");
                        message = tr._("Die Verbindung zum Runtime DMS Server wird getrennt.");
                    }
                    if (!systemConnection.UIDisconnect(win, title, message, false))
                    {
                        return true;
                    }
                }
            }

            foreach (SystemConnection systemConnection in SystemConnection.Connections.ToArray())
            {
                systemConnection.UnloadPlugins();
            }

            CheckoutManager.DoClose();
            return false;
        }

	    /// <summary>
	    /// Get the tab window containing the specified model
	    /// </summary>
	    public TabWindowInfo GetTabWindow(ITabModel model)
	    {
	        // Matches the model through the Tabs collection's Contains; null when no tab window
	        // holds it.
	        tabWindowLock.EnterReadLock();
	        try
	        {
	            return tabWindows.FirstOrDefault(a => a.Model.Tabs.Contains(model));
	        }
	        finally
	        {
	            tabWindowLock.ExitReadLock();
	        }
	    }
	}
}
