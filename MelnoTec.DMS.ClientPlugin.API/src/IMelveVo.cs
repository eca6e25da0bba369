using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.API
{
    /// <summary>
    /// Public interface to the DMS Application
    /// This interface allows plugin components to interact with the application hosting them, including
    /// the creation of new windows and to access the dms.xml link client
    /// </summary>
    public interface IMelveVo : IConnectionLink
    {
        /// <summary>
        /// Returns the application window without starting anything, whereas GetOrStartDMSWindow
        /// may first create the DMS window.
        /// </summary>
        IParentWindow GetAppWindow();
        IParentWindow GetOrStartDMSWindow();

        /// <summary>
        /// The createWindow factory receives the host's frame and returns the content to place in
        /// it; the Async form does the same without blocking the caller.
        /// </summary>
        Task<IParentWindowEx> ShowAppWindowAsync(string parentId, System.Func<IAppParentWindow, IAppWindow> createWindow);
        IParentWindowEx ShowAppWindow(string parentId, System.Func<IAppParentWindow, IAppWindow> createWindow);
        void OpenConfiguration(string parentId, string path);

        void BringWindowToFront();

        string AppId { get; }

        void UpdateActions();

        /// <summary>
        /// With no type given, the link opens using LinkOpenType.Default.
        /// </summary>
        void GotoLink(string link, LinkOpenType type = LinkOpenType.Default);
        Task<IDMSSystemItem> GetItemAsync(string link);

        // native windows methods

        IScanImportResult ScanImport(ScanImportRequest request);
        /// <summary>
        /// Each of these native dialogs returns a result whose Cancelled flag must be checked
        /// before its other fields are read.
        /// </summary>
        OpenFileResult OpenFile(OpenFileRequest request);
        SaveFileResult SaveFile(SaveFileRequest request);
        SelectFieldsResult SelectFields(SelectFieldsRequest request);

        // paths

        string GetConfigPath();
        string GetExecutablePath();

        // clean config

        event System.EventHandler ResetConfig;
        event System.EventHandler RefreshRequested;

        /// <summary>
        /// PreviewControl for the parent window
        /// </summary>
        /// <param name="parentWindow">parent window</param>
        IPreviewController GetPreviewController(IParentWindow parentWindow);

        /// <summary>
        /// MelveVo has preview support versio >= 9.7
        /// </summary>
        /// <returns>true if preview support is available</returns>
        bool HasPreviewSupport();

        /// <summary>
        /// Manually wake up the NotifcationManager.
        /// </summary>
        void WakeNotifictionManager();

        /// <summary>
        /// Access to the PhoneManager CallerInfo
        /// </summary>
        IPhoneManager PhoneManager
        {
            get;
        }

        /// <summary>
        /// Create a control for preview display in menu actions
        /// </summary>
        /// <returns><see cref="PreviewControl"/> or null if not supported</returns>
        Control CreateMenuPreviewControl();

        /// <summary>
        /// Registers a file for the host to track as temporary.
        /// </summary>
        void AddTempFile(string filename);

        /// <summary>
        /// The byte data is given back later to IConnectionAddon.ResolveExtAction, so its layout is
        /// private to the plugin that owns it.
        /// </summary>
        string GenerateActionLink(string connectionId, byte[] data, string owner);

        void OnConfigurationChanged(string connectionId);

        /// <summary>
        /// notMove restricts the drop effect to copy.
        /// </summary>
        void StartDragAndDrop(IParentWindow parent, bool notMove, params IDMSSystemItem[] items);

        void StartDragAndDrop(IParentWindow parent, bool notMove, Dictionary<string, byte[]> additionalData, params IDMSSystemItem[] items);

        bool UseExtendedLogging { get; }

        string ClientLanguage { get; }

        /// <summary>
        /// Activates and existing webview or create a new one if none exists in the given parent.
        /// </summary>
        /// <param name="parentId">Windows parentid or null/empty for main window</param>
        /// <returns>True if webview was created</returns>
        bool EnsureHasWebView(string parentId);
        /// <summary>
        /// Returns false when no code was obtained; secondFactor is valid only when it returns
        /// true.
        /// </summary>
        bool AskForSecondFactor(IParentWindow parent, string connectionId, out string secondFactor);

        /// <summary>
        /// Returns all known MailConfigurations from all connected connections
        /// </summary>
        /// <param name="connectionId">Id of the connection which uses the mail configurations</param>
        /// <returns>List of known mail configurations</returns>
        /// <remarks>
        /// Implementation detail: During plugin start-up mail config resource will be evaluated
        /// and new discovered mail configurations will be added - as long as we do not provide a way
        /// to create mail configurations dynamically!
        /// </remarks>
        IMailConfiguration[] GetMailConfigurations(string connectionId);

        /// <summary>
        /// The entry point for accounting export uploads through IDatevConnect.
        /// </summary>
        IDatevConnect DatevConnect { get; }

        /// <summary>
        /// Lists all windows under the given parent.
        /// </summary>
        IEnumerable<IParentWindowEx> GetWindows(string parentId);
    }
}
