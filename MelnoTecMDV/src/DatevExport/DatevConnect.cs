/*
 * Uploads DATEV export archives one after another on a worker task, while a progress dialog bound
 * to a new message handler shows protocol entries. performUpload first asks the helper service's
 * dispatcher to host the dialog. The worker then waits for the dialog's Loaded event, sorts the
 * archives, and for each one calls DatevProcessHandler.PerformUpload and blocks until it finishes.
 * Flags shared with the worker record whether any upload succeeded, whether all did, and how the
 * final message is reported. After the worker ends, the calling thread writes the final message
 * and sets IsFinished. The caller is blocked for the whole upload, and the returned task is
 * already completed.
 */
using MelnoTec.Common;
using MelnoTec.DATEVconnect;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.PAC;
using MelnoTec.Mapping;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelnoTec.Common.WPF;
using MelnoTec.DATEVconnect.TypeWrapper;
using Type = MelnoTec.DATEVconnect.TypeWrapper.Type;
using System.Windows;
using System.Windows.Threading;
using IdentityModel.OidcClient.Browser;

namespace TorroNix.DatevExport
{
    /// <summary>
    /// Implementation of the IDatevConnect interface. Wraps calls to the DATEV SDK.
    /// </summary>
    internal class DatevConnect : IDatevConnect
    {
        /// <summary>
        /// State held for every upload; a new message handler, browser and DatevProcessHandler are
        /// created for each performUpload call.
        /// </summary>
        private ITokenSafe tokenSafe;
        private MessageHandlerFactory mgsHandlerFactory;
        private ITranslationHelper translationHelper;
        private readonly bool useSandbox;

        /// <summary>
        /// Constuctor.
        /// </summary>
        /// <param name="tokenSafe">Instance that is used to get Datev Tokens.</param>
        /// <param name="msgHandlerFactory">Message Handler Factory to create new message handler instances on new Datev jobs.</param>
        /// <param name="translationHelper">Instance that handles translations.</param>
        /// <param name="useSandbox">If set, the Datev Sandbox will be used.</param>
        public DatevConnect(ITokenSafe tokenSafe, MessageHandlerFactory msgHandlerFactory, ITranslationHelper translationHelper, bool useSandbox = true)
        {
            this.tokenSafe = tokenSafe;
            mgsHandlerFactory = msgHandlerFactory;
            this.translationHelper = translationHelper;
            this.useSandbox = useSandbox;
        }

        /// <summary>
        /// Uploads the given archives to Datev online.
        /// </summary>
        /// <param name="exportArchives">Archives to export.</param>
        /// <param name="onSuccess">Function to execute when export succeeds.</param>
        /// <param name="browserHelper">Datev BrowserHelper instance.</param>
        /// <returns>True if at least one archive was uploaded successfully.</returns>
        public Task<bool> performUpload(IEnumerable<IDatevExportArchive> exportArchives, Action<IDatevExportArchive> onSuccess, IWebViewBrowserHelper browserHelper)
        {
            // A new handler for each call, so each upload's dialog shows only its own protocol.
            var messageHandler = mgsHandlerFactory.CreateNewMsgHandler();
            // Completed by the dialog's Loaded event; the worker blocks on it before its first
            // upload.
            var windowIsReady   = new TaskCompletionSource<bool>();

            //Helps to show the dialog window, when exporting, as it is triggered by the server.
            browserHelper.HelperService.Invoke().InvokeAsync(() =>
            {
                // Created inside the dispatcher callback, so the dialog belongs to the helper
                // service's dispatcher thread.
                MessageWindow progressDialog = new MessageWindow();
                progressDialog.DataContext = messageHandler;
                progressDialog.Loaded += (_, _) => windowIsReady.SetResult(true);
                browserHelper.HelperService.Invoke().HostDialog(progressDialog);
            });

            // The worker writes these locals and the calling thread reads them after Wait().
            // success means at least one archive uploaded. allSucceeded turns false on any failure
            // or partial cancel. showMessage and protocolErrorType change only for a used refresh
            // token. addProtocolEntriesFlag and cancelled are set on a partial cancel.
            string finalMessage = string.Empty;
            // Read once on the calling thread and passed to the process handler.
            bool offlineAccess = DatevOnlineHelper.OfflineAccess;
            bool success = false;
            bool allSucceeded = true;
            bool showMessage = true;
            bool addProtocolEntriesFlag = true;
            bool cancelled = false;
            Type protocolErrorType = Type.Error;

            // Wait() at the end blocks the caller until every archive is processed or an exception
            // stops the loop.
            Task.Run(() =>
            {
                var states = new StatusMessageConstants(translationHelper);
                IBrowser browser = new WebViewBrowser(browserHelper);
                DatevProcessHandler processHandler =
                    new DatevProcessHandler(tokenSafe, messageHandler, browser, translationHelper, offlineAccess);

                // Passed with the total archive count so the handler can report progress, for
                // example 0 of 3 for the first of three archives.
                int currentExportCounter = 0;

                //Wait for the WaitWindow to start, otherwise we run into an error if an export is very fast and we set messagehandler.IsFinished 
                windowIsReady.Task.Wait();

                // Holds only the files of the latest archive, so the finally block disposes those.
                IDatevImportFile[] ledgerFiles = null;

                try
                {
                    // Archives are processed grouped by consultant, then client, then booking
                    // period, then folder. An exception leaves the loop, and later archives are
                    // not uploaded.
                    foreach (var archive in exportArchives.OrderBy(a => a.ConsultantId).ThenBy(a => a.ClientId).ThenBy(a => a.BookingPeriod).ThenBy(a => a.Folder))
                    {
                        ledgerFiles = archive.GetFiles().ToArray();
                        // Copies each file's content, name and size into the DatevImportFile type
                        // that the process handler takes.
                        var datevFiles = PreparefilesToUpload(ledgerFiles);

                        string docType = archive.IsIncomingInvoice ? tr._(Vk64.nh) : tr._(Vk64.ni);
                        var firstProtocolEntry = new ProtocolEntryWrapper(DateTime.Now, tr._(Vk64.jz, archive.ConsultantId, archive.ClientId, archive.BookingPeriod, docType), Vk64.ld, string.Empty, Type.Info);

                        ProtocolEntryWrapper.LogProtocolEntries(firstProtocolEntry);
                        messageHandler.AddProtocolEntries(firstProtocolEntry);

                        // Builds a heading followed by one " - id" line per ledger entry; entries
                        // with ids 17 and 18 give the heading, " - 17\n" and " - 18\n".
                        var invoiceIds = $"{translationHelper._(Vk64.ne)}";
                        foreach (var idd in archive.Ledger)
                            invoiceIds += $" - {idd.InternalInvoiceID}\n";

                        var protocolEntryExportedArchives = new ProtocolEntryWrapper(DateTime.Now, invoiceIds, Vk64.ld, string.Empty, Type.Info);

                        ProtocolEntryWrapper.LogProtocolEntries(protocolEntryExportedArchives);
                        messageHandler.AddProtocolEntries(protocolEntryExportedArchives);

                        // exportArchives.Count() enumerates the sequence again on every archive.
                        var task = processHandler.PerformUpload(
                            useSandbox,
                            archive.ClientId,
                            archive.ConsultantId,
                            archive.IsIncomingInvoice,
                            datevFiles,
                            archive.LedgerAccountLength,
                            archive.BookingPeriod,
                            archive.Folder,
                            currentExportCounter,
                            exportArchives.Count());

                        // The upload runs synchronously inside the worker, so archives never
                        // upload in parallel.
                        task.Wait();

                        string message = string.Empty;
                        Type type = Type.Info;
                        bool uploadSuccessful = false;

                        // A null result means the upload status could not be checked; no protocol
                        // entry is added and finalMessage is set.
                        if (task.Result != null)
                        {
                            message = task.Result.ProcessStatus.GetMessage(translationHelper);

                            if (task.Result.ProcessSuccessful)
                            {
                                uploadSuccessful = true;
                                success = true;
                                type = Type.Info;

                                // A partial cancel still counts as an upload (success and
                                // onSuccess), but it marks the run as not fully successful,
                                // downgrades the entry to a warning and suppresses the final
                                // protocol entry.
                                if (task.Result.ProcessStatus.Status == Transferstatus.PartiallyCancelled)
                                {
                                    allSucceeded = false;
                                    type = Type.Warning;
                                    addProtocolEntriesFlag = false;
                                    cancelled = true;
                                }
                            }
                            else
                            {
                                // Only the last failing archive's message is kept, because each
                                // failure overwrites finalMessage.
                                allSucceeded = false;
                                finalMessage = states.PROCESS_UNSUCCESSFUL;
                                type = Type.Error;
                            }

                            var protocolEntry = new ProtocolEntryWrapper(DateTime.Now, tr._(Vk64.nj, message), Vk64.ld, string.Empty, type);

                            ProtocolEntryWrapper.LogProtocolEntries(protocolEntry);
                            messageHandler.AddProtocolEntries(protocolEntry);   //Write Upload result to WaitWindow
                        }
                        else                                    //If the result is null, the location url could not be checked correctly            
                        {
                            allSucceeded = false;
                            finalMessage = states.FINAL_RESULT_NULL;
                            type = Type.Error;
                        }

                        // onSuccess runs per archive right after its upload, including partially
                        // cancelled ones, and is skipped when null.
                        if (uploadSuccessful)
                        {
                            if (onSuccess != null)
                                onSuccess(archive);
                        }

                        ++currentExportCounter;
                    }
                }
                catch (Exception ex)
                {
                    allSucceeded = false;

                    // Covers exceptions from any archive and from task.Wait(), which can wrap the
                    // real error.
                    DatevException datevException = ex.SelfOrInner<DatevException>();
                    if (datevException != null)
                    {
                        Logging.WriteException(datevException);
                        Logging.WriteExceptionWithSource(DatevConstants.DATEV_SOURCE, datevException);
                        finalMessage = DatevOnlineHelper.GetDatevExceptionMessage(datevException);

                        // A used refresh token is reported as a warning in the protocol with no
                        // message box.
                        if (datevException.Type == DatevExceptionType.RefreshTokenAlreadyUsed)
                        {
                            protocolErrorType = Type.Warning;
                            showMessage = false;
                        }
                    }
                    else
                    {
                        Logging.WriteException(ex);
                        Logging.WriteExceptionWithSource(DatevConstants.DATEV_SOURCE, ex);
                        finalMessage = tr._(Vk64.ng);
                    }
                }
                finally
                {
                    // Each dispose has its own try, so one failing stream does not stop the rest
                    // from being disposed.
                    if (ledgerFiles != null)
                    {
                        foreach (var ledgerFile in ledgerFiles)
                        {
                            try
                            {
                                ledgerFile.FileContent.Dispose();
                            }
                            catch (Exception ex)
                            {
                                Logging.WriteException(ex);
                            }
                        }
                    }
                }
            }).Wait();

            // Runs on the calling thread after the worker has ended, so the flags hold their final
            // values.
            if (allSucceeded)
            {
                messageHandler.SetMessage(tr._(Vk64.nn), Type.Info);
            }
            else
            {
                // A default text is used only when no step set finalMessage; for example, a run
                // whose only problem was a partial cancel gets the Vk64.nm text.
                if (string.IsNullOrEmpty(finalMessage))
                {
                    if (cancelled)
                        finalMessage = tr._(Vk64.nm);
                    else
                        finalMessage = tr._(Vk64.nl);
                }

                Logging.WriteErrorWithSource(DatevConstants.DATEV_SOURCE, finalMessage);

                //only log the actual error message to messagelog
                if (addProtocolEntriesFlag)
                {
                    messageHandler.AddProtocolEntries(new ProtocolEntryWrapper(DateTime.Now, finalMessage, Vk64.ld, string.Empty, protocolErrorType));
                }

                if (showMessage)
                {
                    //Show the final error message
                    messageHandler.ShowMessage(finalMessage);
                }
            }

            // Set last, after every message is written; the worker waited for the dialog to load
            // so this never happens before the dialog exists.
            messageHandler.IsFinished = true;

            // success is true when at least one archive uploaded, even if later ones failed.
            return Task.FromResult(success);
        }

        /// <summary>
        /// Maps each import file to a new DatevImportFile with the same content, name and size,
        /// keeping their order; an empty input gives an empty array.
        /// </summary>
        private DatevImportFile[] PreparefilesToUpload(IDatevImportFile[] importFiles)
        {
            List<DatevImportFile> datevImportFiles = new List<DatevImportFile>();
            foreach (var importFile in importFiles)
            {
                datevImportFiles.Add(new DatevImportFile
                {
                    FileContent = importFile.FileContent,
                    FileName = importFile.FileName,
                    FileSize = importFile.FileSize
                });
            }

            return datevImportFiles.ToArray();
        }
    }
}
