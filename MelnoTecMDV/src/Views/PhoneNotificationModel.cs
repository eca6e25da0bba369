using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DevExpress.Mvvm;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using TorroNix.IPC;

namespace TorroNix.Views
{
    /// <summary>
    /// The pop-up of a call (PhoneNotifications): who is called or calling - the number looked up at the connections
    /// that look up phone numbers (their plug-ins' hits with their actions) -, the call's state, hang up. Made for a
    /// call, it looks the number up and then shows itself; it closes when the call ends.
    /// </summary>
    internal class PhoneNotificationModel : ViewModelBase, IDisposable
    {
        private readonly IPhoneCall m_call;

        public event EventHandler Close;

        public PhoneNotificationModel(IPhoneCall call, bool dialing, string number = null)
        {
            m_call = call;
            IsDialing = dialing;
            Number = number ?? (dialing ? call?.CalledId : call?.CallerId) ?? string.Empty;
            if (m_call != null) m_call.Changed += Call_Changed;
            CloseCommand = new DelegateCommand(() => Close?.Invoke(this, EventArgs.Empty));
            HangUpCommand = new DelegateCommand(() => m_call?.HangUp(), () => m_call != null);
            ActionCommand = new DelegateCommand<PhoneLookupAction>(a => Singleton<PluginBridge>.Instance.GotoLink(a.ActionLink), a => !string.IsNullOrEmpty(a?.ActionLink));
            Task.Run(() => MainService.LookupPhoneNumber(null, Number)).ContinueWith(t =>
            {
                if (t.IsFaulted) Logging.WriteException(t.Exception);
                else Results = t.Result.Results?.SelectMany(a => a.Results ?? new PhoneLookupResult[0]).ToArray();
                PhoneNotifications.Instance.ShowNotification(this);
            });
        }

        public bool IsDialing { get; }

        public string Number { get; }

        public string Caption => IsDialing ? tr._("Anruf an {0}", Number) : tr._("Anruf von {0}", Number);

        public CallState State => m_call?.State ?? CallState.Unknown;

        /// <summary>The plug-ins' hits for the number (none when nobody knows it).</summary>
        public PhoneLookupResult[] Results
        {
            get => GetValue<PhoneLookupResult[]>();
            private set => SetValue(value);
        }

        public ICommand CloseCommand { get; }

        public ICommand HangUpCommand { get; }

        /// <summary>Runs a hit's action (its link).</summary>
        public ICommand ActionCommand { get; }

        /// <summary>Right before the pop-up appears: its texts as they are now.</summary>
        public void BeforeShow() => RaisePropertiesChanged(nameof(Caption), nameof(State), nameof(Results));

        private void Call_Changed(object sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(State));
            if (State == CallState.Idle || State == CallState.Disconnected)
                Close?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            if (m_call != null) m_call.Changed -= Call_Changed;
        }
    }
}
