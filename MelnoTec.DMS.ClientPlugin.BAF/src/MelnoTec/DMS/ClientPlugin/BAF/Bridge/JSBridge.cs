/*
 * Exposes desktop document-system functions to a web page hosted in WebView2: public properties
 * give the page session data and a feature list, and the methods open, print, download, scan,
 * navigate to, upload to DATEV and print PDF files. Most methods first resolve the owning window
 * from the parent element, then hand the work to the addon's DMS connection or to PdfPrintManager.
 * CallMethod is a generic dispatcher. It finds a method of this class by name, deserializes one
 * JSON string per parameter, invokes the method and posts a ResultMessage tagged with the request
 * id back through the WebView, waiting for returned tasks first. Long-running calls run on
 * Task.Run and turn exceptions into a log entry and a null result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using System.Windows;
using MelnoTec.BAF;
using MelnoTec.Common;
using MelnoTec.DMS.App.Connect;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.BAF.DatevConnect;
using MelnoTec.PDF.Print;
using MelnoTec.SME.GUI.Progress;
using Microsoft.Web.WebView2.Core;
using JsonSerializer = System.Text.Json.JsonSerializer;

namespace MelnoTec.DMS.ClientPlugin.BAF.Bridge
{
    /// <summary>
    /// A dual class interface with ComVisible lets COM automation reach the public members;
    /// internal members are not exposed that way, but CallMethod can still invoke them.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class JSBridge
    {
        /// <summary>
        /// Nothing is checked here, so a null addon or web view only fails once a member uses it.
        /// </summary>
        internal JSBridge(ConnectionAddon addon, FrameworkElement parent, CoreWebView2 webView, string applicationId)
        {
            Addon = addon;
            appId = applicationId;
            WebView = webView;
            Parent = parent;
        }

        /// <summary>
        /// Used when CallMethod deserializes arguments. Case-insensitive matching lets "initPath"
        /// bind to InitPath. Result messages are serialized without these options and rely on their
        /// JsonPropertyName attributes instead.
        /// </summary>
        public static System.Text.Json.JsonSerializerOptions JsonSerializerOptions = new System.Text.Json.JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            AllowTrailingCommas = true,
            PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase,
        };

        private ConnectionAddon Addon { get; }

        private FrameworkElement Parent { get; }
        private CoreWebView2 WebView { get; }

        /// <summary>
        /// These values are read from the addon on every access, so the page sees the current
        /// connection state rather than a snapshot taken at construction.
        /// </summary>
        public string sessionId => Addon.SessionId;
        public string appId { get; }
        public string token => Addon.BearerToken;
        public string serverUserId => Addon.DMSConnection.ServerUserId;
        public string sessionUserName => Addon.DMSConnection.UserName;
        public string sessionUserDisplayName => Addon.DMSConnection.UserDisplayName;
        public string baseUri => Addon.RedirectURI;

        /// <summary>
        /// Each read builds a new array, so callers cannot change the list other callers see.
        /// </summary>
        public string[] features
        {
            get => new string[]
            {
                "open",
                "print",
                "download",
                "download.native",
                "goto",
                "scan",
                "datevconnect.upload",
                "client-method.call",
                "pdfprint.print",
                "pdfprint.printer.list",
                "pdfprint.printer.info",
            };
        }

        /// <summary>
        /// Entries that are not strings are skipped without notice. Files open one after another
        /// against the same window, and an exception from one file stops the rest.
        /// </summary>
        public void OpenFiles(object[] files)
        {
            var window = WindowParent.FromFrameworkElement(Parent);
            foreach (var file in files.OfType<string>())
            {
                Addon.DMSConnection.OpenFile(window, file, null);
            }
        }

        public void PrintFiles(object[] files)
        {
            var window = WindowParent.FromFrameworkElement(Parent);
            foreach (var file in files.OfType<string>())
            {
                Addon.DMSConnection.PrintFileDirect(window, file);
            }
        }

        /// <summary>
        /// Returns true only when the handler list for the file name contains the exact entry
        /// "open".
        /// </summary>
        public bool CanPrint(string fileName)
        {
            return FileTypeRegistry.GetOpenWithHandlers(fileName).Contains("open");
        }

        /// <summary>
        /// Returns before the save runs. The window is resolved on the calling thread before the
        /// work moves to the thread pool, and failures are only logged, so the caller gets no
        /// result.
        /// </summary>
        public void DownloadFile(string file)
        {
            var window = WindowParent.FromFrameworkElement(Parent);

            Task.Run(() =>
            {
                try
                {
                    Addon.DMSConnection.SaveFile(window, file, null, false);
                }
                catch (Exception e)
                {
                    Logging.WriteException(e);
                }
            });
        }

        /// <summary>
        /// The names "Desktop", "Documents", "Downloads", "Music", "Pictures" and "Videos" become
        /// real folder paths; any other value, such as "C:\Temp", reaches SaveFile unchanged.
        /// Downloads goes through KnownFolders because Environment.SpecialFolder has no Downloads
        /// entry. The result is SaveFile's return value, or null after a logged failure.
        /// </summary>
        public async Task<string> DownloadFilePath(string file, string initPath, bool askCheckout)
        {
            var window = WindowParent.FromFrameworkElement(Parent);

            return await Task.Run(() =>
            {
                try
                {
                    switch (initPath)
                    {
                        case "Desktop":
                            initPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                            break;
                        case "Documents":
                            initPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                            break;
                        case "Downloads":
                            initPath = KnownFolders.GetFolderPath(KnownFolders.SpecialFolderKind.Downloads);
                            break;
                        case "Music":
                            initPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyMusic);
                            break;
                        case "Pictures":
                            initPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures);
                            break;
                        case "Videos":
                            initPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyVideos);
                            break;
                    }

                    return Addon.DMSConnection.SaveFile(window, file, initPath, askCheckout);
                }
                catch (Exception e)
                {
                    Logging.WriteException(e);
                    return null;
                }
            });
        }

        public Task OpenBinary(string base64data, string filename)
        {
            IParentWindow window = WindowParent.FromFrameworkElement(Parent);
            // Accepts a data URL or bare base64. For "data:application/pdf;base64,JVBE" the index
            // points at the comma and only "JVBE" is decoded. Without a comma the index is -1, so
            // Substring(0) decodes the whole string. The work runs synchronously, and the returned
            // task is already complete.
            int dataIndex = base64data.IndexOf(",");
            byte[] data = Convert.FromBase64String(base64data.Substring(dataIndex + 1));

            Addon.DMSConnection.OpenFileBinary(window, data, filename);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The attribute names fix the JSON keys "id" and "path" for each file in a multi-download
        /// request.
        /// </summary>
        internal class DownloadFileInfo
        {
            [JsonPropertyName("id")]
            public string Id { get; set; }

            [JsonPropertyName("path")]
            public string Path { get; set; }
        }

        internal class MultiDownloadRequest
        {
            public DownloadFileInfo[] Files { get; set; }

            public string InitPath { get; set; }
        }

        /// <summary>
        /// Not visible through COM; the page reaches it through CallMethod. It maps folder names
        /// the same way as DownloadFilePath but writes the result back into the request object. A
        /// null Files array throws inside the try, so it is logged and null is returned.
        /// </summary>
        internal async Task<string> DownloadFileMulti(MultiDownloadRequest request)
        {
            var window = WindowParent.FromFrameworkElement(Parent);

            return await Task.Run(() =>
            {
                try
                {
                    switch (request.InitPath)
                    {
                        case "Desktop":
                            request.InitPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
                            break;
                        case "Documents":
                            request.InitPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                            break;
                        case "Downloads":
                            request.InitPath = KnownFolders.GetFolderPath(KnownFolders.SpecialFolderKind.Downloads);
                            break;
                        case "Music":
                            request.InitPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyMusic);
                            break;
                        case "Pictures":
                            request.InitPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures);
                            break;
                        case "Videos":
                            request.InitPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyVideos);
                            break;
                    }

                    // Each file is passed as "id|path"; id "42" with path "a/b.pdf" becomes
                    // "42|a/b.pdf".
                    var path = Addon.DMSConnection.SaveFiles(
                        window,
                        request.Files.Select(a => a.Id + "|" + a.Path)
                        .ToArray(),
                        request.InitPath);

                    return path;
                }
                catch (Exception e)
                {
                    Logging.WriteException(e);
                    return null;
                }
            });
        }

        public void GotoFile(string fileId)
        {
            string validLink = DMSHelper.ToValidLink(Addon.DMSConnection, fileId);
            MelveVoHolder.GetMelveVo().GotoLink(validLink, default(LinkOpenType));
        }

        internal Task<DocumentContainer> ScanFiles(ScanSettingsModel request)
        {
            IParentWindow window = WindowParent.FromFrameworkElement(Parent);
            // InvokeAsync runs the scan dialog on the window's thread, and the returned task
            // completes with the dialog's DocumentContainer.
            return window.InvokeAsync(() => ScanDataProvider.ShowScanDialog(window, Addon, request));
        }

        /// <summary>
        /// argsJson is a JSON array of strings, and each string is itself JSON for one parameter.
        /// For DownloadFilePath, ["\"f1\"","\"Desktop\"","true"] yields "f1", "Desktop" and true.
        /// </summary>
        public void CallMethod(string requestId, string methodName, string argsJson)
        {
            var args = JsonSerializer.Deserialize<string[]>(argsJson, JsonSerializerOptions);
            // IgnoreCase lets "downloadfilepath" match DownloadFilePath. DeclaredOnly limits the
            // search to methods declared on JSBridge, and NonPublic makes internal methods
            // callable.
            var method = typeof(JSBridge).GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.IgnoreCase | BindingFlags.DeclaredOnly);
            // Public property accessors such as get_features pass this check; non-public
            // special-name methods are rejected as unknown.
            if (method == null || (method.IsSpecialName && !method.IsPublic))
            {
                throw new Exception("Unknown method " + methodName + ".");
            }
            var parameters = method.GetParameters();
            // The counts must match exactly, so a parameter with a default value, such as options
            // in PrintPdfData, still needs an argument, for example "null".
            if (parameters.Length != args.Length)
            {
                throw new Exception("Diffrent parameter count. Contract=" + parameters.Length + ", Args=" + args.Length);
            }
            var convertedArgs = new object[args.Length];
            for (int i = 0; i < convertedArgs.Length; i++)
            {
                var param = args[i];
                var parameterInfo = parameters[i];
                // Deserialization runs before the try block, so a malformed argument throws to the
                // caller instead of being posted back as an error message.
                var obj = JsonSerializer.Deserialize(param, parameterInfo.ParameterType, JsonSerializerOptions);
                convertedArgs[i] = obj;
            }

            try
            {
                var result = method.Invoke(this, convertedArgs);
                // A result that is not a task is posted at once, with a null Data for void
                // methods.
                var task = result as Task;
                if (task == null)
                {
                    WebView.PostWebMessageAsJson(JsonSerializer.Serialize(new ResultMessage
                    {
                        RequestId = requestId,
                        Data = result,
                    }));
                }
                else
                {
                    // The continuation runs on the synchronization context that is current when
                    // CallMethod runs. The try/catch inside it turns a faulted task into an error
                    // message.
                    task.ContinueWith(a =>
                    {
                        try
                        {
                            // Task<T> has a Result property, and reading it on a faulted task
                            // throws, which sends the failure to the catch below. A plain task
                            // such as Task.CompletedTask has no Result property, so Data is null.
                            var propResult = task.GetType().GetProperty("Result");
                            var contentResult = propResult != null ? propResult.GetValue(task) : null;
                            WebView.PostWebMessageAsJson(JsonSerializer.Serialize(new ResultMessage
                            {
                                RequestId = requestId,
                                Data = contentResult,
                            }));
                        }
                        catch (Exception e)
                        {
                            WebView.PostWebMessageAsJson(JsonSerializer.Serialize(new ResultMessage
                            {
                                RequestId = requestId,
                                Error = e.Unwrap().Message,
                            }));
                        }
                    }, TaskScheduler.FromCurrentSynchronizationContext());
                }
            }
            catch (Exception e)
            {
                // This catches failures in the synchronous part of the invoked method, which
                // reflection wraps; its message is taken from the unwrapped exception.
                WebView.PostWebMessageAsJson(JsonSerializer.Serialize(new ResultMessage
                {
                    RequestId = requestId,
                    Error = e.Unwrap().Message,
                }));
            }
        }

        /// <summary>
        /// The reply sent for each CallMethod request. The page matches it by requestId, and each
        /// code path above sets either Error or Data.
        /// </summary>
        public class ResultMessage
        {
            [JsonPropertyName("requestId")]
            public string RequestId { get; set; }

            [JsonPropertyName("error")]
            public string Error { get; set; }

            [JsonPropertyName("data")]
            public object Data { get; set; }
        }

        /// <summary>
        /// Downloads each archive to a temporary file inside a modal progress job and loads it. The
        /// archives are then uploaded through DatevConnect, which reports the upload's archive ids
        /// through a callback. The temporary files are deleted in the finally block.
        /// </summary>
        internal async Task<string[]> DatevConnectUpload(DatevConnectArchive[] archives)
        {
            var window = WindowParent.FromFrameworkElement(Parent);

            List<(string FileId, string Path)> localArchives = new List<(string FileId, string Path)>();
            try
            {
                var dtos = new List<DatevArchive>();

                ProgressWrapper.RunJob(window, tr._("Exportiere DATEV ..."), _ =>
                {
                    var downloadDtos = archives.Select(a => a.FileId).ToArray();
                    var downloadedFiles = Addon.DMSConnection.GetFiles(downloadDtos).ToDictionary(a => a.Id);
                    // Each requested archive must have a matching result; asking for 3 and finding
                    // 2 aborts the whole export.
                    if (downloadedFiles.Count != archives.Length)
                    {
                        throw new Exception(tr._("Die angegebenen Datein wurden nicht gefunden."));
                    }

                    foreach (var fileInfo in archives)
                    {
                        var dto = downloadedFiles[fileInfo.FileId];

                        var tempFile = System.IO.Path.GetTempFileName();
                        // The temporary path is recorded before the download starts, so the
                        // finally block removes the file even if the download or Load fails.
                        localArchives.Add((dto.Id, tempFile));
                        Addon.DMSConnection.DownloadToStream(dto, File.OpenWrite(tempFile));
                        var archive = new DatevArchive(fileInfo, tempFile);
                        archive.Load();
                        dtos.Add(archive);
                    }
                }, options: ProgressWindow.Options.Modal);

                // The await sits inside the try, so cleanup waits for the upload to finish, and
                // upload exceptions reach the catch below.
                return await Task.Run(async () =>
                {
                    var archiveIds = new List<string>();
                    bool result = await MelveVoHolder.GetMelveVo().DatevConnect.performUpload(
                        dtos,
                        a => archiveIds.Add(((DatevArchive)a).GetArchiveId()),
                        new WebViewHelper(() => window, true));

                    // A false result from performUpload returns null, even when some ids were
                    // already collected.
                    if (!result)
                    {
                        return null;
                    }
                    return archiveIds.ToArray();
                });
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                // Failures are shown to the user in a message box and also return null, so the
                // page cannot tell them apart from a declined upload.
                window.ShowMessage(ex.Message, tr._("DATEV Export Übertragung"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return null;
            }
            finally
            {
                foreach (var t in localArchives)
                {
                    try
                    {
                        if (File.Exists(t.Path))
                        {
                            File.Delete(t.Path);
                        }
                    }
                    catch
                    {
                        // dont care
                    }
                }
            }
        }

        public string[] availablePdfPrinters
        {
            // Null when the manager reports no printer list.
            get => PdfPrintManager.Instance.AvailablePrinters?.ToArray();
        }

        internal MelnoTec.BAF.PrinterInfo GetPdfPrinterInfo(string printerName)
        {
            return PrintConversions.ToBafPrinterInfo(PdfPrintManager.Instance.GetPrinterInfo(printerName));
        }

        /// <summary>
        /// Unlike OpenBinary, no data-URL prefix is removed, so the input must be bare base64. The
        /// stream is disposed after PrintPdf returns.
        /// </summary>
        public Task PrintPdfData(string base64data, MelnoTec.BAF.PrintOptions options = null)
        {
            using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(base64data)))
            {
                PdfPrintManager.Instance.PrintPdf(stream, options != null ? PrintConversions.ToPdfPrintOptions(options) : null);
            }

            return Task.CompletedTask;
        }

        public async Task PrintPdfFile(string fileId, MelnoTec.BAF.PrintOptions options = null)
        {
            await Task.Run(() =>
            {
                var fileInfos = Addon.DMSConnection.GetFiles(new String[] { fileId });
                MelnoTec.DMS.App.Connect.FileDataInfo fileInfo = fileInfos?.FirstOrDefault();
                if (fileInfo == null)
                {
                    // The exception faults the returned task, and CallMethod then posts its
                    // message as the error.
                    throw new Exception("Invalid fileId provided");
                }

                MemoryStream fileStream = new MemoryStream();
                try
                {
                    Addon.DMSConnection.DownloadToStream(fileInfo, fileStream);
                    // Copying the downloaded bytes into a new stream leaves its position at zero,
                    // so PrintPdf reads the document from the start.
                    fileStream = new MemoryStream(fileStream.ToArray());
                    PdfPrintManager.Instance.PrintPdf(fileStream, options != null ? PrintConversions.ToPdfPrintOptions(options) : null);
                }
                finally
                {
                    fileStream.Dispose();
                }
            });
        }
    }
}
