/*
 * Runs one scan-and-import session. Each Import overload builds a scan data provider (view, dialog
 * or external-reference uploader), and StartScan opens a ScanWindow bound to a new
 * ScanWindowModel, subscribes to provider, model and session events, then shows the window modally
 * in the parent or on its own. Finalize undoes all of this once: it unsubscribes, closes and
 * disposes model and provider, and drops window and helper. Between ImportStarted and
 * ImportFinished Finalize declines to run, so session loss or abort cannot tear down a running
 * import; ImportFinished then finalizes. The instance also serves its PDFExtractor, supplying
 * config, connection, view action and wait messages.
 */
namespace MelnoTec.DMS.ClientPlugin.ERP.Scan_Import
{
    using MelnoTec.Common;
    using MelnoTec.Common.WPF.Models;
    using MelnoTec.SME.GUI;
    using MelnoTec.DMS.ClientPlugin.API;
    using MelnoTec.DMS.ClientPlugin.ERP.EntityEdit.Models;
    using MelnoTec.ERP.Connection;
    using MelnoTec.ERP.Util.ScanImporter;
    using MelnoTec.Scanning.ScanGui;
    using System;
    using System.Windows;
    using MelnoTec.Scanning.ScanGui.Models;
    using MelnoTec.DMS.ClientPlugin.ERP.Scan_Import.Uploaders;

    class DirectScanImporter : IPDFExtractor
    {
        /// <summary>
        /// May be null; it is handed unchanged to the view uploader and exposed through ViewAction.
        /// </summary>
        private readonly ERPViewAction _action;

        private PDFExtractor _extractor;
        private IParentWindow _wndParent;
        private ConnectionAddon _addon;
        private IScanDataProvider _scanProvider;
        private ScanWindowModel _scanWindowModel;
        private ScanWindow _scanWindow;
        private DocumentImportHelper _helper;
        /// <summary>
        /// Shared wait status: SetWaitMessage and SetWaitSubMessage write it, and each
        /// ProgressStatus model wraps it.
        /// </summary>
        private WaitWindowStatus _waitStatus = new WaitWindowStatus();
        private bool _modal;
        /// <summary>
        /// True while an import runs; Finalize returns false without doing anything while it is
        /// set.
        /// </summary>
        private bool _blurWall;
        /// <summary>
        /// Makes teardown happen once; later Finalize calls return true immediately.
        /// </summary>
        private bool _finalized;

        public DirectScanImporter(IParentWindow parentWnd, ConnectionAddon addon, 
            ERPViewAction action = null,
            bool modalWindow = false)
        {
            _wndParent = parentWnd;
            _addon = addon;
            _action = action;
            _modal = modalWindow;

            _extractor = new PDFExtractor(this);
            var pdfCreator = ScanWindowModel.PdfCreator;
            // Construction fails when no PDF creator is available, because the import helper
            // cannot be built without it.
            if (pdfCreator == null) throw new Exception(tr._("No PDF plugin installed/loaded!"));
            _helper = new DocumentImportHelper(parentWnd, pdfCreator, _extractor);
            
        }

        /// <summary>
        /// Each access builds a new progress model over the same wait status and parent window.
        /// </summary>
        public IProgressStatus ProgressStatus => new WaitWindowProgressModel(_waitStatus, _wndParent);

        public IConfig Config
        {
            get
            {
                // The local config section is read under the shared config lock.
                lock (Helper.ConfigLockObj)
                {
                    return Helper.Config.GetSection(ConfigSections.Local);
                }
            }
        }

        public ERPConnection ERPConnection => _addon.ERPConnection;

        public ERPViewAction ViewAction => _action;

        public void SetWaitMessage(string message)
        {
            _waitStatus.WaitMessage = message;
        }
        public void SetWaitSubMessage(string message)
        {
            _waitStatus.WaitSubMessage = message;
        }

        private void SessionLost(object sender, EventArgs e)
        {
            Finalize();
        }

        public bool Finalize(string message = null)
        {
            // Returning false tells the caller nothing was torn down because an import is still
            // running.
            if (_blurWall) return false;

            if (!_finalized)
            {
                _finalized = true;
            }
            else return true;

            // Handlers are removed before disposal so the addon, provider and model no longer
            // reference this instance.
            _addon.SessionLost -= SessionLost;
            if (_scanProvider != null)
            {
                _scanProvider.ImportStarted -= Scan_ImportStarted;
                _scanProvider.ImportFinished -= Scan_ImportFinished;
                try
                {
                    _scanProvider?.Dispose();
                }
                catch (Exception ex)
                {
                    Logging.WriteDebug(nameof(DirectScanImporter) + ".Finalize; dispose error: {0}", ex.Message);
                }
                _scanProvider = null;
            }
            if (_scanWindowModel != null)
            {
                _scanWindowModel.ScanAborted -= _scanWindowModel_ScanAborted;
                // Close errors are swallowed so disposal still runs; the optional message is
                // passed to the close.
                try { _scanWindowModel.CloseAndDiscard(message); } catch { }

                try
                {
                    _scanWindowModel.Dispose();
                }
                catch (Exception ex)
                {
                    Logging.WriteDebug(nameof(DirectScanImporter) + ".Finalize; dispose error: {0}", ex.Message);
                }
                _scanWindowModel = null;
            }
            // After this the helper is null, so a later Import on this instance hands null to the
            // uploader constructors.
            _scanWindow = null;
            _helper = null;
            return true;
        }

        /// <summary>
        /// Construction errors and a null provider are both reported to the parent window, and the
        /// method returns without opening a scan window.
        /// </summary>
        public void Import(int viewId = -1, ERPViewEntity entity = null)
        {
            Logging.WriteInfo("Starting scan operation, config view...");
            IScanDataProvider sdp = null;
            try
            {
                sdp = new ViewUploader(_addon, _helper, viewId, _action, entity, _wndParent.ToIWindow());
            }
            catch (Exception ex)
            {
                Logging.WriteError("Error starting scan operation", ex);
                _wndParent?.ShowMessage(tr._("Error starting scan operation!\n\n{0}", ex.Message),
                    tr._("Information"),
                    MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                return;
            }
            if (sdp == null)
            {
                Logging.WriteError("Error starting scan operation");
                _wndParent?.ShowMessage(tr._("The ScanProvider could not be created!"),
                    tr._("Information"),
                    MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                return;
            }
            StartScan(sdp);
        }
        public void Import(EntityEditModel dialogModel, bool includeExternalReferences = true)
        {
            IScanDataProvider sdp = null;
            try
            {
                // Finalize is passed as a callback so the dialog uploader can end the session
                // itself.
                sdp = new DialogUploader( _addon, dialogModel, 
                    _helper, new Action(() => Finalize()), 
                    includeExternalReferences, _wndParent.ToIWindow());
            }
            catch (Exception ex)
            {
                Logging.WriteError("Error starting scan operation", ex);
                _wndParent?.ShowMessage(tr._("Error starting scan operation!\n\n{0}", ex.Message),
                    tr._("Information"),
                    MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                return;
            }
            if (sdp == null)
            {
                Logging.WriteError("Error starting scan operation");
                _wndParent.ShowMessage(tr._("The ScanProvider could not be created!"),
                    tr._("Information"),
                    MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                return;
            }
            StartScan(sdp);
        }
        public void Import(EntityExtReferencePropertyModel extRefModel)
        {
            IScanDataProvider sdp = null;
            try
            {
                // Unlike the other overloads, this uploader receives the parent window object
                // itself rather than its IWindow form.
                sdp = new ExtRefDialogUploader(_addon, extRefModel, _helper, _wndParent);
            }
            catch (Exception ex)
            {
                Logging.WriteError("Error starting scan operation", ex);
                _wndParent?.ShowMessage(tr._("Error starting scan operation!\n\n{0}", ex.Message),
                    tr._("Information"),
                    MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                return;
            }
            if (sdp == null)
            {
                Logging.WriteError("Error starting scan operation");
                _wndParent.ShowMessage(tr._("The ScanProvider could not be created!"),
                    tr._("Information"),
                    MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK);
                return;
            }
            StartScan(sdp);
        }

        private void StartScan(IScanDataProvider sdp)
        {
            // When CanCreateModelPreview is false, the current scan window is shown instead, and
            // both the new provider and any held one are disposed, so no session starts.
            if (!ScanWindowModel.CanCreateModelPreview())
            {
                ScanWindowModel.ShowCurrentScanWindow();
                try
                {
                    sdp?.Dispose();
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
                if (_scanProvider != null)
                {
                    try
                    {
                        _scanProvider.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                    }
                    _scanProvider = null;
                }
                return;
            }

            bool extendedLogging = Helper.MelveVo.UseExtendedLogging;

            _scanWindow = new ScanWindow();

            // Create may return null; then the window is dropped and no events are subscribed.
            _scanWindowModel = ScanWindowModel.Create(_scanWindow, sdp,
                _wndParent, Helper.MelveVo.GetConfigPath(),
                Helper.MelveVo.ClientLanguage, extendedLogging, _modal);
            if (_scanWindowModel == null)
            {
                _scanWindow = null;
                try
                {
                    _scanProvider.Dispose();
                }
                catch (Exception ex)
                {
                    Logging.WriteException(ex);
                }
                _scanProvider = null;
                return;
            }

            _scanWindow.DataContext = _scanWindowModel;

            // Subscriptions are made only once the model exists and the provider is stored here,
            // so Finalize can undo each of them.
            _scanWindowModel.ScanAborted += _scanWindowModel_ScanAborted;
            _scanProvider = sdp;
            _scanProvider.ImportStarted += Scan_ImportStarted;
            _scanProvider.ImportFinished += Scan_ImportFinished;
            _addon.SessionLost += SessionLost;
            // Modal mode hosts the window in the parent when there is one; otherwise the window is
            // shown modelessly.
            if (_modal && _wndParent != null)
                _wndParent.HostDialog(_scanWindow);
            else
                _scanWindow.Show();

        }

        private void Scan_ImportStarted(object sender, EventArgs e)
        {
            // Marks the import as running so Finalize declines teardown until it ends.
            _blurWall = true;
        }
        private void Scan_ImportFinished(object sender, EventArgs e)
        {
            // The flag must be cleared first, or the following Finalize would return false and
            // leave the session open.
            _blurWall = false;
            Finalize();
        }

        /// <summary>
        /// Aborting the scan ends the session; during a running import this call has no effect.
        /// </summary>
        private void _scanWindowModel_ScanAborted(object sender, EventArgs e)
         => Finalize();
    }
}
