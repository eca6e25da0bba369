/*
 * View model for a DATEV OAuth connection settings view: Connect starts a login through a new
 * RequestHandler, Revoke revokes the stored tokens and then logs out and deletes them, and
 * UpdateDatevSettingUi reads the connection status to fill Status, AuthenticatedAs, ExpirationDate
 * and AuthentificationTime. The ITokenSafe passed in is the shared state. The constructor
 * subscribes to its TokenChange event, so any token change refreshes the shown fields. CanConnect
 * and CanRevoke always give opposite answers: connecting is allowed only while neither token is
 * stored, and revoking only while at least one is. Failures in Connect and Revoke are logged and
 * reported in a message box on the app window when one exists.
 */
using System;
using System.Threading.Tasks;
using System.Windows;

using MelnoTec.Common;
using MelnoTec.Common.GUI;
using MelnoTec.Common.WPF;
using MelnoTec.DATEVconnect;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.SME.GUI;

using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;

using IdentityModel.OidcClient.Browser;

namespace TorroNix.DatevExport.Config
{
    /// <summary>
    /// This class is able to handle the DATEV Oauth Requests.
    /// </summary>
    internal class DatevManagerModel : ViewModelBase
    {
        /// <summary>
        /// Indicates Whether the <see cref="RequestHandler"/> should use the Datev Sandbox or not.
        /// </summary>
        private bool m_useSandbox;
        /// <summary>
        /// This variable indicates how this component uses offline access.
        /// </summary>
        private bool m_useOfflineAccess;

        /// <summary>
        /// The fields are set before UpdateDatevSettingUi runs because that method builds a
        /// RequestHandler from m_useSandbox, m_useOfflineAccess and TokenSafe, so the first status
        /// shown already uses these settings.
        /// </summary>
        public DatevManagerModel(bool useSandbox, bool useOfflineAccess, ITokenSafe tokenSave)
        {
            // used in model
            m_useSandbox = useSandbox;
            m_useOfflineAccess = useOfflineAccess;

            // used in view
            TokenSafe = tokenSave;
            UpdateDatevSettingUi();
            // A weak handler is used, so the token safe's event does not keep this view model
            // alive; each TokenChange calls OnTokenChange, which refreshes the UI fields.
            WeakEventManager<ITokenSafe, EventArgs>.AddHandler(TokenSafe, nameof(ITokenSafe.TokenChange), OnTokenChange);
        }

        public ITokenSafe TokenSafe { get; }

        /// <summary>
        /// These display properties are stored through ViewModelBase's GetValue and SetValue, which
        /// raise change notification when the value changes.
        /// </summary>
        public string ExpirationDate
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }
        public string AuthentificationTime
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }
        public string Status
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }
        public string AuthenticatedAs
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// The service is resolved again on every access, and UpdateDatevSettingUi checks it for
        /// null before use.
        /// </summary>
        public ISMEHelperService HelperService => this.GetService<ISMEHelperService>();

        [Command]
        public async Task Connect()
        {
            try
            {
                // A new RequestHandler is built for each attempt. The BrowserHelper gets a lambda
                // instead of the service, so HelperService is looked up only when the browser
                // needs it.
                RequestHandler accessTokenRequest = new RequestHandler(m_useSandbox, new DummyMessageHandler(),
                    new WebViewBrowser(new BrowserHelper(() => HelperService, false)), TokenSafe, m_useOfflineAccess,
                    new TranslationHelper());

                // Check Access and Refresh Token whether it already exists
                await accessTokenRequest.LoginRequest();
            }
            catch (Exception e)
            {
                Logging.WriteException(e);
                Logging.WriteExceptionWithSource(DatevConstants.DATEV_SOURCE, e);

                // When a DatevException is found through SelfOrInner, its message replaces the
                // default text; otherwise the generic text and caption from tr._ stay.
                var datevException = e.SelfOrInner<DatevException>();
                string info = tr._(Vk64.lc);
                string caption = tr._(Vk64.ju);
                MessageBoxImage icon = MessageBoxImage.Hand;
                
                if (datevException != null)
                {
                    info = DatevOnlineHelper.GetDatevExceptionMessage(datevException);

                    // A refresh token that was already used is shown as a warning with its own
                    // caption instead of the error icon.
                    if (datevException.Type == DatevExceptionType.RefreshTokenAlreadyUsed)
                    {
                        caption = tr._(Vk64.jv);
                        icon = MessageBoxImage.Warning;
                    }
                }

                IParentWindow appWindow = Singleton<WindowManager, WindowManager>.Instance.GetAppWindow();
                // With no app window, the error is only logged and nothing is shown.
                appWindow?.ShowMessage(info, caption, MessageBoxButton.OK, icon, MessageBoxResult.None);
            }
        }

        public bool CanConnect()
        {
            // True only when both the refresh token and the access token are null or empty; one
            // stored token is enough to block a new login.
            if (System.String.IsNullOrEmpty(TokenSafe.GetRefreshToken()) && System.String.IsNullOrEmpty(TokenSafe.GetAccessToken()))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs whenever the token safe raises TokenChange, for example after DeleteTokens in
        /// Revoke.
        /// </summary>
        private void OnTokenChange(object? sender, EventArgs e)
        {
            UpdateDatevSettingUi();
        }

        [Command]
        public async Task Revoke()
        {
            try
            {
                string? accessToken = TokenSafe.GetAccessToken();
                string? refreshToken = TokenSafe.GetRefreshToken();

                // Nothing happens unless at least one token is present; a missing token counts as
                // already revoked.
                if (!String.IsNullOrEmpty(accessToken) || !String.IsNullOrEmpty(refreshToken))
                {
                    // Thanks to short-circuiting, the revoke request is sent only for a non-empty
                    // token, and an empty token counts as already revoked.
                    bool accessRevoked = String.IsNullOrEmpty(accessToken) || RequestHandler.RevokeAccessToken(m_useSandbox, accessToken);
                    bool refreshRevoked = String.IsNullOrEmpty(refreshToken) || RequestHandler.RevokeRefreshToken(m_useSandbox, refreshToken);

                    // Logout and local deletion run only after every stored token is revoked; if
                    // a revocation fails, the tokens stay stored and can be revoked again.
                    if (accessRevoked && refreshRevoked)
                    {
                        // Logout uses a BrowserHelper created with true, where Connect and
                        // UpdateDatevSettingUi pass false.
                        await new RequestHandler(m_useSandbox, new DummyMessageHandler(), 
                            new WebViewBrowser(new BrowserHelper(() => HelperService, true)), TokenSafe, 
                            m_useOfflineAccess, new TranslationHelper()).DatevLogout();

                        TokenSafe.DeleteTokens();
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception before DeleteTokens leaves the tokens stored, so CanRevoke stays
                // true and the user can try again.
                Logging.WriteExceptionWithSource(DatevConstants.DATEV_SOURCE, e);
                Logging.WriteException(e);
                IParentWindow appWindow = Singleton<WindowManager, WindowManager>.Instance.GetAppWindow();
                string info = tr._(Vk64.nr);
                string caption = tr._(Vk64.ju);
                if (appWindow != null)
                {
                    appWindow.ShowMessage(info, caption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand, System.Windows.MessageBoxResult.None);
                }
            }
        }

        /// <summary>
        /// Builds a RequestHandler only to read the connection status. A DatevException resets the
        /// view to disconnected, but other exceptions are not caught here and reach the caller,
        /// including the constructor.
        /// </summary>
        public void UpdateDatevSettingUi()
        {
            try
            {
                var connectionStatus = new RequestHandler(m_useSandbox, new DummyMessageHandler(), 
                    new WebViewBrowser(new BrowserHelper(() => HelperService, false)), TokenSafe, m_useOfflineAccess,
                    new TranslationHelper()).GetConnectionStatus(TokenSafe);

                Status = connectionStatus.IsConnected ? tr._(Vk64.jw) : tr._(Vk64.jx);

                if (connectionStatus.IsConnected)
                {
                    AuthenticatedAs = connectionStatus.AuthenticatedAs;
                    // When RefreshTokenExpiration or FirstConnect is null, the property becomes
                    // null instead of empty.
                    ExpirationDate = connectionStatus.RefreshTokenExpiration?.ToString(Vk64.ky);
                    AuthentificationTime = connectionStatus.FirstConnect?.ToString(Vk64.ky);
                }
                else
                {
                    AuthenticatedAs = System.String.Empty;
                    ExpirationDate = System.String.Empty;
                    AuthentificationTime = System.String.Empty;
                }
            }
            catch (DatevException exp)
            {
                Logging.WriteExceptionWithSource(DatevConstants.DATEV_SOURCE, exp);

                Status = tr._(Vk64.jx);
                AuthenticatedAs = System.String.Empty;
                ExpirationDate = System.String.Empty;
                AuthentificationTime = System.String.Empty;
            }

            // RaisePropertiesChanged is queued on the helper service's dispatcher so the whole
            // view refreshes on that thread; without the service, only the setters' own
            // notifications are raised.
            if (HelperService != null)
            {
                HelperService.ThreadDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, () =>
            {
                Logging.WriteDebug(Vk64.jy);
                RaisePropertiesChanged();
            });
            }
        }

        /// <summary>
        /// Exactly the opposite of CanConnect: revoking is offered as soon as either token is
        /// stored.
        /// </summary>
        public bool CanRevoke()
        {
            return !CanConnect();
        }
    }
}
