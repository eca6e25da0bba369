/*
 * WCF service object that answers IPC requests from client processes and passes each one to
 * MainService. The methods without a return value log and swallow every error. Methods that return
 * results turn errors into result contracts through IPCHelper, so clients get a Type and Code
 * instead of a fault. Initialize gates the link: it refuses until the application is active and
 * agrees on an API version.
 */
using System;
using System.ServiceModel;
using MelnoTec.Common;
using System.Reflection;

namespace TorroNix.IPC
{
    /// <summary>
    /// One shared instance serves every call, and concurrent calls are allowed, so handlers can run
    /// in parallel on the same object.
    /// </summary>
    [ServiceBehavior(Namespace = "http://schemas.melnotec.example/RenlarelSME/", InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, MaxItemsInObjectGraph = int.MaxValue)]
    internal class IPCInterface : IDisposable, IIPCMainService
    {
        // Minimum version this server is compatible with as *client*.
        internal const uint MinSupportedAsClientAPIVersion = 1;
        // Maximum version this server is compatible with as *client*.
        internal const uint MaxSupportedAsClientAPIVersion = 2;

        public IPCInterface()
        {
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Nothing to dispose in here!
        }

        /// <summary>
        /// Errors are logged only, and the caller never learns about them.
        /// </summary>
        public void BringWindowToFront()
        {
            try
            {
                MainService.BringWindowToFront();
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
            }
        }

        public void DocumentClosed(DocumentClosedRequest req)
        {
            try
            {
                // A request without StopAfterUpdate is treated as false.
                MainService.DocumentClosed(req.FilePath, req.StopAfterUpdate.GetValueOrDefault());
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
            }
        }

        public void GotoLink(GotoLinkRequest req)
        {
            try
            {
                MainService.GotoLink(req.Uri, req.Action);
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
            }
        }

        public InitializeResult Initialize(InitializeRequest req)
        {
            try
            {
                // Throwing here sends the request through the catch block, where ConvertException
                // reports InstanceNotReady with code -1.
                if (!Singleton<WindowManager, WindowManager>.Instance.ApplicationActive)
                {
                    throw new RequestException(RequestResultType.InstanceNotReady, -1);
                }
                InitializeResult res = new InitializeResult();
                res.APIVersion = MaxSupportedAsClientAPIVersion;
                res.ClientVersion = (Assembly.GetExecutingAssembly()).GetName().Version.ToString();
                // Rejects a client whose range does not overlap 1 to 2. A MaxAPIVersion of 0 means
                // no maximum, and then MinAPIVersion is checked against 1. For example, Min 3 and
                // Max 5 is refused, and so is Min 0 with Max 0. The refusal still reports
                // APIVersion 2.
                if (req.MaxAPIVersion > 0 && req.MaxAPIVersion < MinSupportedAsClientAPIVersion || req.MaxAPIVersion == 0 && req.MinAPIVersion < MinSupportedAsClientAPIVersion || req.MinAPIVersion > MaxSupportedAsClientAPIVersion)
                {
                    res.Type = RequestResultType.InvalidAPIVersion;
                    return IPCHelper.OnReturn<InitializeResult>(res);
                }
                // The agreed version is the lower of the client's maximum and 2. For example, a
                // client asking for 2 to 2 gets 2, and a client with no maximum also gets 2.
                res.APIVersion = req.MaxAPIVersion > 0 ? Math.Min(req.MaxAPIVersion, MaxSupportedAsClientAPIVersion) : MaxSupportedAsClientAPIVersion;
                return IPCHelper.OnReturn<InitializeResult>(res);
            }
            catch (Exception e)
            {
                return IPCHelper.OnReturn<InitializeResult>(e);
            }
        }

        /// <summary>
        /// The result from MainService is returned as is, only stamped with the call id. Exceptions
        /// become failure results.
        /// </summary>
        public PerformFileActionResult PerformFileAction(PerformFileActionRequest req)
        {
            try
            {
                return IPCHelper.OnReturn<PerformFileActionResult>(MainService.PerformFileAction(req.ActionLink, req.FileData));
            }
            catch (Exception e)
            {
                return IPCHelper.OnReturn<PerformFileActionResult>(e);
            }
        }

        public SaveFileAsResult SaveFileAs(SaveFileAsRequest req)
        {
            try
            {
                return IPCHelper.OnReturn<SaveFileAsResult>(MainService.SaveFileAs(req.SourceFile, req.FileName, req.CreateCheckout));
            }
            catch (Exception e)
            {
                return IPCHelper.OnReturn<SaveFileAsResult>(e);
            }
        }

        public LookupPhoneNumberResult LookupPhoneNumber(LookupPhoneNumberRequest req)
        {
            try
            {
                return IPCHelper.OnReturn<LookupPhoneNumberResult>(MainService.LookupPhoneNumber(req.ConnectionUris, req.PhoneNumber));
            }
            catch (Exception e)
            {
                return IPCHelper.OnReturn<LookupPhoneNumberResult>(e);
            }
        }
    }
}
