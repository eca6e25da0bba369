/*
 * Serves another program's app connection over WCF as one shared instance that may take calls
 * concurrently: the caller checks its API version through Initialize, asks for impersonation
 * tokens, then calls Exit. The static Initialize loads translations and the connections that token
 * requests are looked up in. Each token request runs on the WPF dispatcher thread. There the user
 * is asked, the server connection is opened if needed, and the server issues the token. Exceptions
 * are logged and returned as a Failed result rather than crossing the service boundary.
 */
using System;
using System.ServiceModel;
using System.Windows;
using MelnoTec.Common;
using AA = MelnoTec.DMS.App.Connect.AppAccess;

namespace TorroNix.IPC
{
    /// <summary>
    /// The client started for another program's app connection ("appconnect"): on the user's consent it
    /// gives that program a token to act as the user on a server session (impersonation), then ends
    /// when the program says Exit.
    /// </summary>
    [ServiceBehavior(Namespace = "http://schemas.melnotec.com/MelveVo/AppAccess", InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    internal class IPCAppAccess : AA.IIPCAppAccess
    {
        internal const uint ApiVersion = 1;

        /// <summary>Loads the connections the tokens are made on.</summary>
        public static void Initialize()
        {
            Singleton<TranslationManager, TranslationManager>.Instance.Initialize();
            ConnectionManager.InitConnections();
        }

        public AA.RequestResult Initialize(AA.InitializeRequest request)
        {
            // A null request is accepted. Otherwise ApiVersion must lie between MinAPIVersion and
            // MaxAPIVersion, where a MaxAPIVersion of 0 means no upper limit. For example, Min 1
            // with Max 0 passes, and Min 2 fails.
            bool ok = request == null || (request.MinAPIVersion <= ApiVersion && (request.MaxAPIVersion == 0 || request.MaxAPIVersion >= ApiVersion));
            return new AA.RequestResult { Type = ok ? AA.RequestResultType.Ok : AA.RequestResultType.Failed, Message = ok ? null : "Unsupported API version." };
        }

        public AA.CreateImpersonalisationTokenResult CreateImpersonalisationToken(AA.CreateImpersonalisationTokenRequest request)
        {
            try
            {
                // Dispatcher.Invoke runs CreateToken on the UI thread because it shows a message
                // box and may show connection dialogs; the calling WCF thread blocks until it
                // returns.
                return Application.Current.Dispatcher.Invoke(() => CreateToken(request));
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
                return new AA.CreateImpersonalisationTokenResult { Type = AA.RequestResultType.Failed, Message = ex.Unwrap().Message };
            }
        }

        /// <summary>Asks the user, connects to the server when needed, and has the server make the token.</summary>
        private static AA.CreateImpersonalisationTokenResult CreateToken(AA.CreateImpersonalisationTokenRequest request)
        {
            // A missing URI, or one that no loaded connection matches, ends with Failed; the out
            // value is discarded.
            var connection = request.ConnectionUri == null ? null : ConnectionManager.ConnectionForUri(request.ConnectionUri, out _);
            if (connection == null)
                return new AA.CreateImpersonalisationTokenResult { Type = AA.RequestResultType.Failed, Message = tr._("The server is not known here.") };
            var owner = new Win32Owner(request.ParentWindow);
            var question = tr._("The application \"{0}\" ({1}) of {2} asks to work as you on {3} for {4}. Do you allow it?",
                request.ApplicationName, request.Description, request.RequestingUserDisplayName ?? request.RequestingUserName, connection.Name, request.LifeTime);
            // Any answer other than Yes and a connect that returns false both report UserCancel,
            // so the caller cannot tell them apart.
            if (Message.Question(owner, question) != MessageBoxResult.Yes)
                return new AA.CreateImpersonalisationTokenResult { Type = AA.RequestResultType.UserCancel };
            if (!connection.Connected && !connection.Connect(null, false, false, false))
                return new AA.CreateImpersonalisationTokenResult { Type = AA.RequestResultType.UserCancel };
            var token = connection.ContentConnection.CreateImpersonalisationToken(request.SessionId, request.ApplicationName, request.RequestingUserName, request.RequestingUserDisplayName, request.LifeTime);
            return new AA.CreateImpersonalisationTokenResult { Type = AA.RequestResultType.Ok, Token = token };
        }

        public void Exit()
        {
            // BeginInvoke queues the shutdown, so Exit returns to the caller before the
            // application ends; the null check covers a call when no application is current.
            Application.Current?.Dispatcher.BeginInvoke(() => Application.Current.Shutdown());
        }

        /// <summary>The asking program's window as the owner of the question.</summary>
        private sealed class Win32Owner : System.Windows.Forms.IWin32Window
        {
            /// <summary>
            /// The handle is the raw window handle sent in the request; wrapping it lets that
            /// window own the question dialog.
            /// </summary>
            public Win32Owner(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; }
        }
    }
}
