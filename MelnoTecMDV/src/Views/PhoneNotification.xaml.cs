using System.Windows;

namespace TorroNix.Views
{
    /// <summary>The templates of the call pop-up ("Notification", "DataContextStyle").</summary>
    internal partial class PhoneNotification : ResourceDictionary
    {
        public PhoneNotification()
        {
            InitializeComponent();
        }
    }
}
