/*
 * Change-notifying status for a wait window: a main message, a sub message and a flag for showing
 * the sub message. Setting a new main message clears the sub message, and a non-empty sub message
 * turns the flag on.
 */
using System.ComponentModel;

namespace MelnoTec.Common.WPF.Models
{
    public class WaitWindowStatus : INotifyPropertyChanged
    {
        string m_msg = null;
        public string WaitMessage
        {
            get { return m_msg; }
            set
            {
                // Assigning the current value raises nothing and keeps the sub message.
                if (m_msg != value)
                {
                    m_msg = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(WaitMessage)));

                    // Runs after the WaitMessage notification, so listeners see the new message
                    // before the sub message is cleared.
                    WaitSubMessage = string.Empty;
                }
            }
        }

        string m_subMsg = null;
        public string WaitSubMessage
        {
            get { return m_subMsg; }
            set
            {
                if (m_subMsg != value)
                {
                    m_subMsg = value;
                    // Only turns ShowSubMessage on; clearing the sub message leaves the flag
                    // unchanged. The ShowSubMessage notification is raised before the
                    // WaitSubMessage one.
                    if (!string.IsNullOrEmpty(value))
                    {
                        ShowSubMessage = true;
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(WaitSubMessage)));
                }
            }
        }

        bool m_showSubMsg = false;
        public bool ShowSubMessage
        {
            get { return m_showSubMsg; }
            set
            {
                if (m_showSubMsg != value)
                {
                    m_showSubMsg = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShowSubMessage)));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
