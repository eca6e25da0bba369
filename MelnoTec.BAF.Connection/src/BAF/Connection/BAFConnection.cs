/*
 * Defines the client-facing surface of a connection to a BAF server as an abstract class. Derived
 * classes supply every operation through the internal abstract *Internal methods, and the public
 * methods call them and pass the results back. Each awaited public wrapper catches only the
 * exceptions that ExceptionHandling.NeedsExceptionTransform accepts and rethrows the replacement
 * from TransformException, while DeleteApplication and InstallPackage hand back their
 * BackgroundTask unwrapped. Two-factor prompts reach callers through the TwoFactorAuthRequired
 * event, which derived classes raise via DoTwoFactorAuthRequired. The static CallSync overloads
 * let synchronous callers block on any of these asynchronous methods.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using MelnoTec.Common;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;

namespace MelnoTec.BAF.Connection
{
    /// <summary>
    /// Derived classes implement InitializeSession and every internal abstract member; the public
    /// methods contain no server logic of their own.
    /// </summary>
    public abstract class BAFConnection : IDisposable
    {
        /// <summary>
        /// Becomes true on the first Dispose(bool) call; later calls find it set and change
        /// nothing.
        /// </summary>
        private bool disposedValue;

        /// <summary>
        /// The server configuration
        /// </summary>
        public Dictionary<string, string> ServerConfiguration { get; protected set; }

        #region Internal Methods

        // Menu

        internal abstract Task<MainMenuItem[]> GetMenuItemsInternal ();

        // Ext action

        internal abstract Task<ExtAction[]> GetExtActionsInternal ();
        /// <summary>
        /// Each main file may carry field data and its own sub-files, and the ExtActionResult
        /// mirrors that main/sub shape with links.
        /// </summary>
        internal abstract Task<ExtActionResult> ExecuteExtActionInternal (string application, string action, ExtActionMainFileData[] files);

        // Imports

        internal abstract Task<ImportDefinition[]> GetImportsInternal ();
        /// <summary>
        /// Because ImportData and ImportFile both derive from ImportBase, one sequence can mix text
        /// entries and stream entries.
        /// </summary>
        internal abstract Task PerformImportInternal (string application, string import, IEnumerable<ImportBase> files);

        // Configuration

        internal abstract Task<ConfApplication[]> GetConfigurationsInternal ();
        internal abstract Task<ConfApplication[]> SaveConfigurationsInternal (ConfApplication[] apps);

        // Lock

        internal abstract Task<EntryLock> AcquireLockInternal (string name, bool exclusive);

        // CredObject

        internal abstract Task<BAFCredRule[]> GetCredRulesInternal (string resource, string[] permissions);
        internal abstract Task SetCredRulesInternal (string resource, string[] permissions, BAFCredRule[] rules);

        // Applications

        internal abstract Task<BAFApplication[]> GetApplicationsInternal ();
        internal abstract Task StartApplicationInternal (Guid id);
        internal abstract Task StopApplicationInternal (Guid id);
        internal abstract Task EnableApplicationInternal (Guid id);
        internal abstract Task DisableApplicationInternal (Guid id);
        internal abstract Task<BAFApplication> SaveApplicationInternal (BAFApplication app);

        /// <summary>
        /// Unlike the Task-returning members, deletion and package installation return a
        /// BackgroundTask directly, and their public counterparts pass it through without the
        /// exception transform.
        /// </summary>
        internal abstract BackgroundTask DeleteApplicationInternal (Guid id);

        // Packages (Install, Upgrade, Downgrade)

        internal abstract Task<ValidateImportResult> ValidatePackageInternal (string fileId);
        internal abstract BackgroundTask InstallPackageInternal (string fileId, string rootDir);

        #endregion

        /// <summary>
        /// Initializes a session for the BAF connection.
        /// This includes authentication (if any).
        /// </summary>
        public abstract Task InitializeSession ();

        /// <summary>
        /// A field-like event can only be invoked from its declaring class, so derived connections
        /// call this to fire TwoFactorAuthRequired; it forwards sender and args to Raise.
        /// </summary>
        protected void DoTwoFactorAuthRequired(object sender, TwoFactorEventArgs args) {
            TwoFactorAuthRequired.Raise (sender, args);
        }

        /// <summary>
        /// Handlers receive a TwoFactorEventArgs whose Code and Cancel they can set in response.
        /// </summary>
        public event EventHandler<TwoFactorEventArgs> TwoFactorAuthRequired;

        #region Public Methods

        /// <summary>
        /// An exception filter runs before any unwinding, so exceptions it rejects leave the method
        /// exactly as thrown. Only a TimeoutException carrying an inner exception is caught, and it
        /// is replaced by a plain Exception from TransformException that keeps the original as its
        /// InnerException. Every awaited wrapper below follows this same pattern.
        /// </summary>
        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification="<Pending>")]
        public async Task<MainMenuItem[]> GetMenuItems () {
            try {
                // The result is awaited here rather than the task returned directly, which is what
                // brings faults from the derived implementation inside this try block.
                return await GetMenuItemsInternal ();
            } catch (Exception ex) when (ExceptionHandling.NeedsExceptionTransform(ex)) {
                // A new exception object is thrown, so its stack trace starts here; the original
                // trace stays reachable through InnerException.
                throw ExceptionHandling.TransformException (ex);
            }
        }

        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification="<Pending>")]
        public async Task<ExtAction[]> GetExtActions () {
            try {
                return await GetExtActionsInternal ();
            } catch (Exception ex) when (ExceptionHandling.NeedsExceptionTransform(ex)) {
                throw ExceptionHandling.TransformException (ex);
            }
        }

        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification="<Pending>")]
        public async Task<ExtActionResult> ExecuteExtAction (string application, string action, ExtActionMainFileData[] files) {
            try {
                return await ExecuteExtActionInternal (application, action, files);
            } catch (Exception ex) when (ExceptionHandling.NeedsExceptionTransform(ex)) {
                throw ExceptionHandling.TransformException (ex);
            }
        }

        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification="<Pending>")]
        public async Task<ImportDefinition[]> GetImports () {
            try {
                return await GetImportsInternal ();
            } catch (Exception ex) when (ExceptionHandling.NeedsExceptionTransform(ex)) {
                throw ExceptionHandling.TransformException (ex);
            }
        }

        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification="<Pending>")]
        public async Task PerformImport (string application, string import, IEnumerable<ImportBase> files) {
            try {
                await PerformImportInternal (application, import, files);
            } catch (Exception ex) when (ExceptionHandling.NeedsExceptionTransform(ex)) {
                throw ExceptionHandling.TransformException (ex);
            }
        }

        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification="<Pending>")]
        public async Task<ConfApplication[]> GetConfigurations () {
            try {
                return await GetConfigurationsInternal ();
            } catch (Exception ex) when (ExceptionHandling.NeedsExceptionTransform(ex)) {
                throw ExceptionHandling.TransformException (ex);
            }
        }

        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification="<Pending>")]
        public async Task<ConfApplication[]> SaveConfigurations (ConfApplication[] apps) {
            try {
                return await SaveConfigurationsInternal (apps);
            } catch (Exception ex) when (ExceptionHandling.NeedsExceptionTransform(ex)) {
                throw ExceptionHandling.TransformException (ex);
            }
        }

        /// <summary>
        /// exclusive defaults to false. Disposing the returned EntryLock invokes the release
        /// delegate the derived class gave it, at most once.
        /// </summary>
        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification="<Pending>")]
        public async Task<EntryLock> AcquireLock (string name, bool exclusive = false) {
            try {
                return await AcquireLockInternal (name, exclusive);
            } catch (Exception ex) when (ExceptionHandling.NeedsExceptionTransform(ex)) {
                throw ExceptionHandling.TransformException (ex);
            }
        }

        /// <summary>
        /// permissions is a params array, so GetCredRules(resource) passes an empty array and
        /// GetCredRules(resource, "a", "b") passes two elements; SetCredRules takes a plain array
        /// instead.
        /// </summary>
        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification="<Pending>")]
        public async Task<BAFCredRule[]> GetCredRules (string resource, params string[] permissions) {
            try {
                return await GetCredRulesInternal (resource, permissions);
            } catch (Exception ex) when (ExceptionHandling.NeedsExceptionTransform(ex)) {
                throw ExceptionHandling.TransformException (ex);
            }
        }

        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification="<Pending>")]
        public async Task SetCredRules (string resource, string[] permissions, BAFCredRule[] rules) {
            try {
                await SetCredRulesInternal (resource, permissions, rules);
            } catch (Exception ex) when (ExceptionHandling.NeedsExceptionTransform(ex)) {
                throw ExceptionHandling.TransformException (ex);
            }
        }

        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification="<Pending>")]
        public async Task<BAFApplication[]> GetApplications () {
            try {
                return await GetApplicationsInternal ();
            } catch (Exception ex) when (ExceptionHandling.NeedsExceptionTransform(ex)) {
                throw ExceptionHandling.TransformException (ex);
            }
        }

        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification="<Pending>")]
        public async Task StartApplication (Guid id) {
            try {
                await StartApplicationInternal (id);
            } catch (Exception ex) when (ExceptionHandling.NeedsExceptionTransform(ex)) {
                throw ExceptionHandling.TransformException (ex);
            }
        }

        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification="<Pending>")]
        public async Task StopApplication (Guid id) {
            try {
                await StopApplicationInternal (id);
            } catch (Exception ex) when (ExceptionHandling.NeedsExceptionTransform(ex)) {
                throw ExceptionHandling.TransformException (ex);
            }
        }

        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification="<Pending>")]
        public async Task EnableApplication (Guid id) {
            try {
                await EnableApplicationInternal (id);
            } catch (Exception ex) when (ExceptionHandling.NeedsExceptionTransform(ex)) {
                throw ExceptionHandling.TransformException (ex);
            }
        }

        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification="<Pending>")]
        public async Task DisableApplication (Guid id) {
            try {
                await DisableApplicationInternal (id);
            } catch (Exception ex) when (ExceptionHandling.NeedsExceptionTransform(ex)) {
                throw ExceptionHandling.TransformException (ex);
            }
        }

        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification="<Pending>")]
        public async Task<BAFApplication> SaveApplication (BAFApplication app) {
            try {
                return await SaveApplicationInternal (app);
            } catch (Exception ex) when (ExceptionHandling.NeedsExceptionTransform(ex)) {
                throw ExceptionHandling.TransformException (ex);
            }
        }

        /// <summary>
        /// This is neither async nor wrapped, so an exception thrown synchronously by
        /// DeleteApplicationInternal reaches the caller untransformed.
        /// </summary>
        public BackgroundTask DeleteApplication (Guid id) => DeleteApplicationInternal (id);

        [SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification="<Pending>")]
        public async Task<ValidateImportResult> ValidatePackage (string fileId) {
            try {
                return await ValidatePackageInternal (fileId);
            } catch (Exception ex) when (ExceptionHandling.NeedsExceptionTransform(ex)) {
                throw ExceptionHandling.TransformException (ex);
            }
        }


        /// <summary>
        /// Like DeleteApplication, this passes the BackgroundTask through with no exception
        /// transform.
        /// </summary>
        public BackgroundTask InstallPackage (string fileId, string rootDir) => InstallPackageInternal (fileId, rootDir);

        #endregion

        #region IDisposable Support

        /// <summary>
        /// Only marks the instance as disposed; a derived class that holds resources can override
        /// this to release them.
        /// </summary>
        protected virtual void Dispose (bool disposing) {
            if (!disposedValue) {
                disposedValue = true;
            }
        }

        public void Dispose () {
            // Do not change this code. Put cleanup code in Dispose (bool disposing) above.
            Dispose (true);
            // No finalizer is declared in this class, so this call matters only if a derived class
            // adds one.
            GC.SuppressFinalize (this);
        }

        #endregion

        #region Synchronous Calls

        /// <summary>
        /// Blocks the calling thread until the asynchronous action completes. Task.Run starts the
        /// action on the thread pool, so its awaits do not try to resume on a synchronization
        /// context that the blocked caller owns. Wait reports a failure as an AggregateException;
        /// the catch passes it to Unwrap and rethrows the result through ExceptionDispatchInfo,
        /// which keeps the original stack trace.
        /// </summary>
        public static void CallSync (Func<Task> action) {
            try {
#pragma warning disable AsyncFixer03 // Avoid fire & forget async void methods
                Task.Run (async () => { await action (); }).Wait ();
#pragma warning restore AsyncFixer03 // Avoid fire & forget async void methods
            } catch (Exception ex) {
                ExceptionDispatchInfo.Capture (ex.Unwrap ()).Throw ();
            }
        }

        /// <summary>
        /// The parameter overloads capture their arguments in the lambda. For example,
        /// CallSync(conn.StartApplication, id) awaits StartApplication(id) on the pool.
        /// </summary>
        public static void CallSync<P1> (Func<P1, Task> action, P1 p1) {
            try {
#pragma warning disable AsyncFixer03 // Avoid fire & forget async void methods
                Task.Run (async () => { await action (p1); }).Wait ();
#pragma warning restore AsyncFixer03 // Avoid fire & forget async void methods
            } catch (Exception ex) {
                ExceptionDispatchInfo.Capture (ex.Unwrap ()).Throw ();
            }
        }

        public static void CallSync<P1, P2> (Func<P1, P2, Task> action, P1 p1, P2 p2) {
            try {
#pragma warning disable AsyncFixer03 // Avoid fire & forget async void methods
                Task.Run (async () => { await action (p1, p2); }).Wait ();
#pragma warning restore AsyncFixer03 // Avoid fire & forget async void methods
            } catch (Exception ex) {
                ExceptionDispatchInfo.Capture (ex.Unwrap ()).Throw ();
            }
        }

        public static void CallSync<P1, P2, P3> (Func<P1, P2, P3, Task> action, P1 p1, P2 p2, P3 p3) {
            try {
#pragma warning disable AsyncFixer03 // Avoid fire & forget async void methods
                Task.Run (async () => { await action (p1, p2, p3); }).Wait ();
#pragma warning restore AsyncFixer03 // Avoid fire & forget async void methods
            } catch (Exception ex) {
                ExceptionDispatchInfo.Capture (ex.Unwrap ()).Throw ();
            }
        }

        /// <summary>
        /// These are the value-returning variants: Result blocks like Wait and wraps failures the
        /// same way, so the same unwrap-and-rethrow applies.
        /// </summary>
        public static T CallSync<T> (Func<Task<T>> action) {
            try {
                return Task.Run<T> (async () => { return await action (); }).Result;
            } catch (Exception ex) {
                ExceptionDispatchInfo.Capture (ex.Unwrap ()).Throw ();
                // Never reached, since Throw does not return; the compiler still requires a return
                // on this path.
                return default (T);
            }
        }

        public static T CallSync<T, P1> (Func<P1, Task<T>> action, P1 p1) {
            try {
                return Task.Run<T> (async () => { return await action (p1); }).Result;
            } catch (Exception ex) {
                ExceptionDispatchInfo.Capture (ex.Unwrap ()).Throw ();
                return default (T);
            }
        }

        public static T CallSync<T, P1, P2> (Func<P1, P2, Task<T>> action, P1 p1, P2 p2) {
            try {
                return Task.Run<T> (async () => { return await action (p1, p2); }).Result;
            } catch (Exception ex) {
                ExceptionDispatchInfo.Capture (ex.Unwrap ()).Throw ();
                return default (T);
            }
        }

        public static T CallSync<T, P1, P2, P3> (Func<P1, P2, P3, Task<T>> action, P1 p1, P2 p2, P3 p3) {
            try {
                return Task.Run<T> (async () => { return await action (p1, p2, p3); }).Result;
            } catch (Exception ex) {
                ExceptionDispatchInfo.Capture (ex.Unwrap ()).Throw ();
                return default (T);
            }
        }


        #endregion
    }
}
