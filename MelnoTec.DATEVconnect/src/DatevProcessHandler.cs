/*
 * Runs one complete upload of ledger import files to a DATEV client and reports status, progress
 * and protocol entries through the message handler. PerformUpload checks file sizes and the
 * booking period, logs in with saved tokens or interactively, finds the single client matching the
 * client and consultant numbers, validates that client's fiscal year, account length and ledger,
 * creates a job, uploads each file, finalizes the job, polls until a final status and then fetches
 * protocol entries. The private helpers return a value or throw DatevException, and one details
 * dictionary is passed along so exceptions carry the context gathered so far. All network calls go
 * through a RequestHandler created per upload.
 */
using MelnoTec.DATEVconnect.DatevDataTypes;
using MelnoTec.DATEVconnect.DatevTypes;
using MelnoTec.DATEVconnect.TypeWrapper;
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Threading.Tasks;
using Type = MelnoTec.DATEVconnect.TypeWrapper.Type;

namespace MelnoTec.DATEVconnect
{
    /// <summary>
    /// Holds the collaborators injected at construction and reuses them for every upload; each
    /// PerformUpload call creates its own RequestHandler from them.
    /// </summary>
    public class DatevProcessHandler
    {
        private const int MB = 1024 * 1024;

        private IMessageHandler m_messageHandler { get; }
        IdentityModel.OidcClient.Browser.IBrowser m_browser { get; }
        private ITokenSafe m_tokenSafe { get; }
        private ITranslationHelper tr { get; }
        private StatusMessageConstants m_statusMessages { get; }
        /// <summary>
        /// Passed unchanged to each RequestHandler this class creates.
        /// </summary>
        private bool m_useOfflineAccess = false; 
        

        /// <summary>
        /// Central access point to the datev api
        /// </summary>
        /// <param name="tokenSafe">Access token for auth</param>
        /// <param name="messageHandler">provide the DmsCow object to report process information</param>
        /// <param name="browser">Browser component for authenticate</param>
        /// <param name="tr">TranslationHelper for translation of messages</param>
        public DatevProcessHandler(ITokenSafe tokenSafe, IMessageHandler messageHandler, IdentityModel.OidcClient.Browser.IBrowser browser, ITranslationHelper tr, bool useOfflineAccess)
        {
            this.tr = tr;
            this.m_tokenSafe = tokenSafe;
            this.m_messageHandler = messageHandler;
            this.m_browser = browser;
            this.m_useOfflineAccess = useOfflineAccess;
            // Status texts are built once from the translation helper and used by every message
            // and protocol entry below.
            this.m_statusMessages = new StatusMessageConstants(tr);
           
        }

        /// <summary>
        /// Performes a datev upload with given parameters.
        /// </summary>
        /// <param name="useSandbox">Indicates whether sandbox- or productive-env for communication with datev. In case of sandbox mode files and jobs will be deleted after 90 days automatically.</param>
        /// <param name="clientNumber">number of the mandant. mandatory for assigning datev-mandant</param>
        /// <param name="consultantNumber">consultant number. mandatory for assigning datev-mandant</param>
        /// <param name="isPayable">indicates if the rootcategory is sales or not. In case of sales the basic accounting info of the clients is additionaly checked. </param>
        /// <param name="files">list of import files that should be uploaded to datev</param>
        /// <param name="accountLength">necessary account length of the defined basic accounting parameters (e.g. "SKRFiBu": 4)</param>
        /// <param name="bookingPeriod">the period in which the upload will take place.</param>
        /// <param name="folderName">The folder name, which is available in the import folder configuration. Selects to which folder in datev the files should be uploaded.</param>
        /// <exception cref="DatevException"></exception>
        public async Task<ProcessOutput> PerformUpload(bool useSandbox, int clientNumber, int consultantNumber, 
            bool isPayable, IEnumerable<DatevImportFile> files, int accountLength, string bookingPeriod, string folderName, int currentExportNumber, int totalExports)
        {
           
            // Shared context for the DatevExceptions thrown during this upload; keys are added as
            // steps run, so the size checks below throw with it still empty.
            var exceptionDetails = new Dictionary<string, string>();

            // sum of all file sizes
            long size = files.Sum(x => x.FileSize);
            // Both limits use >=, so a total of exactly 150 MB or a single file of exactly 20 MB
            // is refused before any login or network call.
            if (size >= DatevConstants.MAX_JOBSIZE) //150 MB = Data package size limit
                throw new DatevException(DatevExceptionType.SumOfFilesToLarge, exceptionDetails);

            //check for 20 MB limit of single files
            if (files.Any(x => x.FileSize >= DatevConstants.MAX_FILESIZE)) //20 MB = File size limit
                throw new DatevException(DatevExceptionType.FileToLarge, exceptionDetails);

            // Created for each upload so the sandbox choice applies to every request it makes.
            RequestHandler reqHandler = new RequestHandler(useSandbox, m_messageHandler, m_browser, m_tokenSafe, m_useOfflineAccess, tr);

            ProcessOutput output = new ProcessOutput();
            output.ProcessSuccessful = false;
            // Progress runs from 0 towards 1 across the whole upload and is reported together with
            // the current and total export numbers.
            double progressFactor = 0;

            exceptionDetails[DatevExceptionDetails.FiscalYear] = bookingPeriod;
            // The period must be a four-digit year, a dash and a two-digit month; it parses to the
            // first day of that month at midnight, which IsClientDataValid compares with the
            // fiscal years.
            if (!DateTime.TryParseExact(bookingPeriod, "yyyy-MM", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime bookingDate))
            {
                m_messageHandler.SetMessage(m_statusMessages.WRONG_BOOKINGPERIOD_FORMAT, Type.Error);            
                throw new DatevException(DatevExceptionType.BookingPeriodHasWrongFormat, exceptionDetails);
            }

            try
            {
                // Total progress is split into 5 plus the file count steps: client lookup, basic
                // data, job creation, one per file, finalize and final status. With 3 files each
                // step is 1/8, and a successful run reaches 8/8 = 1.0.
                double stepFactor = 1.0 / (5 + files.Count()); //Login, GetClient, GetBasicData, CreateJobId, UploadFiles(count), FinalizeUpload, WaitForFinish, Protocolls

                bool userInteraction = true;
                string safedAccessToken = m_tokenSafe.GetAccessToken();
                string safedRefreshToken = m_tokenSafe.GetRefreshToken();
                m_messageHandler.SetMessage(m_statusMessages.LOGIN_INITIALIZED, Type.Information);
                // Saved tokens are used only when both the access and the refresh token are
                // non-empty; otherwise userInteraction stays true and the browser login runs.
                if (!String.IsNullOrEmpty(safedAccessToken) && !String.IsNullOrEmpty(safedRefreshToken))
                {
                    userInteraction = false;
                    reqHandler.InitializeApiClient(safedAccessToken, safedRefreshToken);
                    m_messageHandler.SetMessage(m_statusMessages.LOGIN_WITH_SAFED_CREDENTIALS, Type.Information);

                    // Each protocol entry is both written to the log and handed to the message
                    // handler, so it appears in both places.
                    ProtocolEntryWrapper tempEntry = new ProtocolEntryWrapper(DateTime.Now, m_statusMessages.EXISTING_CONNECTION_USED, "MelveVo", "", Type.Information);
                    ProtocolEntryWrapper.LogProtocolEntries(new[] { tempEntry });
                    m_messageHandler.AddProtocolEntries(new[] { tempEntry });

                    string tokenName = m_tokenSafe.Name;
                    ProtocolEntryWrapper protocolEntry = new ProtocolEntryWrapper(DateTime.Now, String.Format(m_statusMessages.LOGGED_IN_AS, tokenName),
                        "MelveVo", "", Type.Information);
                    ProtocolEntryWrapper.LogProtocolEntries(new[] {protocolEntry});
                    m_messageHandler.AddProtocolEntries(new[] {protocolEntry});
                }

                if (userInteraction)
                    await reqHandler.LoginRequest();

                // Progress is reported as 0 only after the login has completed.
                m_messageHandler.SetProgress(progressFactor, currentExportNumber, totalExports);

                DatevClient[] clients = await reqHandler.GetClients();
                // Throws with consultant and client number details when no client or more than one
                // client matches.
                DatevClient client = FindCorrectClient(clients, clientNumber, consultantNumber);
                m_messageHandler.SetMessage(String.Format(m_statusMessages.CONNECTED_WITH, client.ConsultantNumber, client.ClientNumber, client.Name), Type.Information);

                progressFactor += stepFactor;

                {
                    ProtocolEntryWrapper protocolEntry = new ProtocolEntryWrapper(DateTime.Now, String.Format(m_statusMessages.USERINFORMATION, client.ClientNumber,
                        client.ConsultantNumber, client.Name), "MelveVo", "", Type.Information);
                    ProtocolEntryWrapper.LogProtocolEntries(new[] { protocolEntry });
                    m_messageHandler.AddProtocolEntries(new[] { protocolEntry });
                }

                m_messageHandler.SetProgress(progressFactor, currentExportNumber, totalExports);

                // Basic data is requested by the matched client's Id from the clients list, not by
                // its number.
                DatevClientData clientData = await reqHandler.GetBasicData(client.Id);
                // Checks fiscal year, account length and ledger for this period; failed checks
                // throw a DatevException, which the outer catch passes on unchanged.
                if (IsClientDataValid(clientData, accountLength, bookingDate, isPayable, exceptionDetails))
                {
                    m_messageHandler.SetMessage(String.Format(m_statusMessages.USER_VALID), Type.Information);

                    progressFactor += stepFactor;

                    m_messageHandler.SetProgress(progressFactor, currentExportNumber, totalExports);

                    UploadHelper uploadHelper = new UploadHelper();
                    uploadHelper.AccountingMonth = bookingPeriod;
                    // The import type follows isPayable: payable ledger import when true,
                    // receivable ledger import when false.
                    if (isPayable)
                        uploadHelper.ImportType = DatevConstants.PayableLedgerImport;
                    else
                        uploadHelper.ImportType = DatevConstants.ReceivableLedgerImport;

                    DatevDxsoJob createdJob =
                        await reqHandler.PostCreateJobId(client.Id, bookingPeriod, folderName, uploadHelper);

                    // A missing job stops the upload before any file is sent.
                    if (createdJob == null)
                        throw new DatevException(DatevExceptionType.UnexpectedJobCreationError, exceptionDetails);

                    //update exceptionDetails with folder_name info
                    exceptionDetails[DatevExceptionDetails.FolderName] = folderName;
                    // The folder must match one of the job's ledger folder names exactly, case
                    // included; an empty folder name always fails because the found value is
                    // tested with IsNullOrEmpty.
                    exceptionDetails[DatevExceptionDetails.ConfiguratedFolderNames] = String.Join(", ", createdJob.LedgerFolderNames);

                    //check for correct folder name
                    if (String.IsNullOrEmpty(createdJob.LedgerFolderNames.FirstOrDefault(f => f.Equals(folderName))))
                        throw new DatevException(DatevExceptionType.WrongLedgerFolderName, exceptionDetails);

                    m_messageHandler.SetMessage(m_statusMessages.JOBID_CREATED, Type.Information);

                    progressFactor += stepFactor;

                    m_messageHandler.SetProgress(progressFactor, currentExportNumber, totalExports);

                    // index is 1-based for the messages, giving texts such as file 2 of 3.
                    int index = 1;
                    foreach (DatevImportFile file in files)
                    {
                        m_messageHandler.SetMessage(String.Format(m_statusMessages.UPLOAD_FILE, index, files.Count()), Type.Information);
                        // A DatevException from the upload passes on as it is; any other exception
                        // is reported and logged here, then rethrown and turned into UnknownError
                        // by the outer catch, so the remaining files are not sent.
                        try
                        {
                            await reqHandler.PostFilesToJob(client.Id, createdJob.Id, file.FileContent, file.FileName);
                        } catch(DatevException)
                        {
                            throw;
                        } 
                        catch(Exception ex) 
                        {
                            m_messageHandler.SetMessage(String.Format(m_statusMessages.UPLOAD_UNSUCCESSFUL, index, files.Count()), Type.Error);
                            Common.Logging.WriteExceptionWithSource(DatevConstants.DATEV_SOURCE, ex);
                            throw; 
                        }

                        m_messageHandler.SetMessage(String.Format(m_statusMessages.UPLOAD_SUCCESSFUL, index, files.Count()), Type.Information);

                        progressFactor += stepFactor;

                        m_messageHandler.SetProgress(progressFactor, currentExportNumber, totalExports);

                        index++;
                    }

                    // A null or non-success response ends the run with a null result instead of an
                    // exception, so callers must handle null as well as a ProcessOutput.
                    var result = await reqHandler.PutFinalizeJob(client.Id, createdJob.Id);
                    if (result.Item1 == null || !result.Item1.IsSuccessStatusCode)
                    {
                        m_messageHandler.SetMessage(m_statusMessages.FINALIZE_UPLOAD_UNSUCCESSFUL, Type.Error);
                        return null;
                    }

                    m_messageHandler.SetMessage(m_statusMessages.FINALIZE_UPLOAD_SUCCESSFUL, Type.Information);

                    progressFactor += stepFactor;

                    m_messageHandler.SetProgress(progressFactor, currentExportNumber, totalExports);

                    //wait for job status -> SUCCESSFUL, FULLY_PROCESSED, PARTLY_PROCESSED 
                    DatevProcessStatus processStatus = await WaitForFinish(reqHandler, client.Id, createdJob.Id, exceptionDetails);
                    // A null status from WaitForFinish means the service returned none, and it is
                    // treated as an unexpected status error.
                    if (processStatus == null)
                    {
                        m_messageHandler.SetMessage(m_statusMessages.MISSING_PROCESS_STATUS, Type.Error);
                        Common.Logging.WriteErrorWithSource(DatevConstants.DATEV_SOURCE, m_statusMessages.MISSING_PROCESS_STATUS);
                        throw new DatevException(DatevExceptionType.UnexpectedStatusError, exceptionDetails);
                    }
                    output.ProcessStatus = new ProcessStatusWrapper(processStatus);
                    // Successfully and PartlyProcessed both count as success and fill the last
                    // progress step; any other final status, such as not processed or a
                    // cancellation, is reported as an error but still returns the output with
                    // ProcessSuccessful false.
                    switch (output.ProcessStatus.Status)
                    {
                        //process successfully
                        case Transferstatus.Successfully:
                        {
                            m_messageHandler.SetMessage(m_statusMessages.PROCESS_SUCCESSFUL, Type.Information);
                            progressFactor += stepFactor;

                            m_messageHandler.SetProgress(progressFactor, currentExportNumber, totalExports);

                            output.ProcessSuccessful = true;
                            break;
                        }
                        //process partly processed
                        case Transferstatus.PartlyProcessed:
                        {
                            output.ProcessSuccessful = true;
                            m_messageHandler.SetMessage(m_statusMessages.PROCESS_PARTLY_SUCCESSFUL, Type.Warning);
                            progressFactor += stepFactor;

                            m_messageHandler.SetProgress(progressFactor, currentExportNumber, totalExports);

                            break;
                        }
                        //unsuccessful process
                        default:
                        {
                            m_messageHandler.SetMessage(m_statusMessages.PROCESS_UNSUCCESSFUL, Type.Error);
                            output.ProcessSuccessful = false;
                            break;
                        }
                    }
                    
                    //get protocol entries if possible
                    try
                    {
                        // Protocol entries are fetched for every final status; a failure here does
                        // not change the outcome and only adds one error entry stamped with the
                        // current time.
                        var info = await reqHandler.GetProtocolEntries(client.Id, createdJob.Id);
                        var protocolEntries = ProtocolEntryWrapper.DatevEntriesToWrapper(info);
                        m_messageHandler.AddProtocolEntries(protocolEntries);
                    }
                    catch (Exception ex)
                    {
                        m_messageHandler.SetMessage(m_statusMessages.UNABLE_TO_GET_PROTOCOLLENTRIES, Type.Error);
                        Common.Logging.WriteExceptionWithSource(DatevConstants.DATEV_SOURCE, ex);
                        m_messageHandler.AddProtocolEntries(new ProtocolEntryWrapper[]
                        {
                            new ProtocolEntryWrapper()
                            {
                                Time = DateTime.Now,
                                Type = TypeWrapper.Type.Error,
                                Text = m_statusMessages.UNABLE_TO_GET_PROTOCOLLENTRIES
                            }
                        });
                    }

                    // Reached after the status has been evaluated, whether or not the job
                    // succeeded.
                    return output;
                }
                else
                {
                    m_messageHandler.SetMessage(m_statusMessages.USER_UNVALID, Type.Error);
                    return null;
                }
            } catch(DatevException)
            {
                // DatevException is rethrown as it is so its type and details stay intact; any
                // other exception is logged and wrapped as UnknownError with the details collected
                // up to that point.
                throw;
            } catch(Exception ex)
            {
                m_messageHandler.SetMessage(m_statusMessages.UNKNOWN_ERROR, Type.Error);
                Common.Logging.WriteExceptionWithSource(DatevConstants.DATEV_SOURCE, ex);
                throw new DatevException(DatevExceptionType.UnknownError, exceptionDetails);
            }


        }

        /// <summary>
        /// Polls the job status once per second until it reaches one of five final states:
        /// Successfully, NotProcessed, PartlyProcessed, CancelledSuccessfully or CouldNotCancel. A
        /// failed request is logged and becomes UnexpectedStatusError, and a null status is
        /// returned as null.
        /// </summary>
        private async Task<DatevProcessStatus> WaitForFinish(RequestHandler reqHandler, string clientId, string jobId, Dictionary<string, string> exceptionDetails)
        {
            bool isFinished = false;
            DatevProcessStatus status = null;
            int loopCounter = 1;
            while(!isFinished)
            {
                try
                {
                    status = await reqHandler.GetProcessStatus(clientId, jobId);
                }
                catch (Exception ex)
                {
                    Common.Logging.WriteExceptionWithSource(DatevConstants.DATEV_SOURCE, ex);
                    m_messageHandler.SetMessage(String.Format(m_statusMessages.PROCESS_STATUS_ERROR, ex.Message), Type.Information);
                    throw new DatevException(DatevExceptionType.UnexpectedStatusError, exceptionDetails);
                }

                if (status == null)
                    return null;

                //check for job status
                //https://developer.api.datev.de/en/api/v2/181844#tag/Dxso-Jobs/paths/~1clients~1%7Bclient-id%7D~1dxso-jobs~1%7Bdxso-job-id%7D/get
                if (status.Status == (int)Transferstatus.Successfully || status.Status == (int)Transferstatus.NotProcessed || status.Status == (int)Transferstatus.PartlyProcessed || status.Status == (int)Transferstatus.CancelledSuccessfully || status.Status == (int)Transferstatus.CouldNotCancel) 
                {
                    isFinished = true;                 
                    return status;
                }
                else //wait and get status request after a few seconds
                {
                    //wait..
                    double maximumInterval = DatevConstants.PAUSE_LENGTH_TO_RETRY;
                    // loopCounter starts at 1 and rises before each pause, so the timeout fires
                    // after the 299th pause, when it reaches MAX_RETRY_TIMER (300), about five
                    // minutes after the first poll.
                    loopCounter++;
                    System.Threading.Thread.Sleep((int)maximumInterval);
                    if (loopCounter >= DatevConstants.MAX_RETRY_TIMER)
                        throw new DatevException(DatevExceptionType.MaxUploadTimeExceeded, exceptionDetails);
                }
            }

            return status;
        }

        /// <summary>
        /// Returns true only when the account length equals the expected one and the ledger for the
        /// chosen direction is available; every failure throws instead of returning false.
        /// </summary>
        private bool IsBasicInformationValid(BasicAccountingInformation accountingInformation, int expectedAccountLength, bool isPayable, Dictionary<string, string> exceptionDetails)
        {
            if (accountingInformation.AccountLength != expectedAccountLength)
            {
                throw new DatevException(DatevExceptionType.WrongAccountLength, exceptionDetails);
            }

            if (isPayable)
            {
                // A null Ledgers object counts as not available, because the null-conditional
                // yields null and null != true.
                if (accountingInformation.Ledgers?.IsAccountsPayableLedgerAvailable != true)
                    throw new DatevException(DatevExceptionType.NoPayableLedger, exceptionDetails);
            }
            else
            {
                if (accountingInformation.Ledgers?.IsAccountsReceivableLedgerAvailable != true)
                    throw new DatevException(DatevExceptionType.NoReceivableLedger, exceptionDetails);
            }

            return true;
        }

        /// <summary>
        /// Requires a list of basic accounting information, picks the first entry whose fiscal year
        /// covers the booking date, then hands the remaining checks to IsBasicInformationValid.
        /// </summary>
        private bool IsClientDataValid(DatevClientData clientData, int expectedAccountLength, DateTime bookingDate, bool isPayable, Dictionary<string, string> exceptionDetails)
        {
            if (clientData.BasicAccountingInformation == null)
            {
                throw new DatevException(DatevExceptionType.AccountingInformationNull, exceptionDetails);
            }

            // The end is extended by one year, so a booking month up to twelve months after a
            // fiscal year's end still matches that year; when years overlap, list order decides.
            BasicAccountingInformation accountingInformation = clientData.BasicAccountingInformation
                .FirstOrDefault(c => c.FiscalYearStart <= bookingDate
                    && bookingDate <= c.FiscalYearEnd.AddYears(1));

            if (accountingInformation == null)
            {
                throw new DatevException(DatevExceptionType.NoFittingFiscalYear, exceptionDetails);
            }

            return IsBasicInformationValid(accountingInformation, expectedAccountLength, isPayable, exceptionDetails);
        }

        /// <summary>
        /// Searches all clients for one whose client and consultant numbers both match; a second
        /// match throws ClientValidationMultipleClients and no match throws
        /// ClientValidationNoSuitableClient, both with the two numbers as details and an entry in
        /// the log.
        /// </summary>
        private static DatevClient FindCorrectClient(DatevClient[] clients, int clientNumber, int consultantNumber)
        {
            DatevClient foundClient = null;

            Dictionary<string, string> exceptionDetails = new Dictionary<string, string>()
            {
                [DatevExceptionDetails.ConsultantNum] = consultantNumber.ToString(),
                [DatevExceptionDetails.ClientNum] = clientNumber.ToString()
            };

            foreach (var client in clients)
            {
                if (client.ClientNumber == clientNumber && client.ConsultantNumber == consultantNumber)
                {
                    // The loop keeps going after the first match only to detect duplicates.
                    if (foundClient != null)
                    {
                        Common.Logging.WriteErrorWithSource(DatevConstants.DATEV_SOURCE, "Client Validation: Multiple clients were found with given client- and consultantnumber.");
                        throw new DatevException(DatevExceptionType.ClientValidationMultipleClients, exceptionDetails);
                    }

                    foundClient = client;
                }
            }

            if (foundClient == null)
            {
                Common.Logging.WriteErrorWithSource(DatevConstants.DATEV_SOURCE, "Client Validation: No client found with given client- and consultantnumber.");
                throw new DatevException(DatevExceptionType.ClientValidationNoSuitableClient, exceptionDetails);
            }

            return foundClient;
        }
    }
}
