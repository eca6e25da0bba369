/*
 * Backs a progress window: code reports progress through Status, which updates a smoothed speed
 * under a lock and then passes the newest value and lines to the window's dispatcher. There
 * StatusInt refreshes the bound properties, either at once when forced or through one delayed call
 * that shows whatever values are newest after 250 ms. StatusInt sets the bar value or an
 * indeterminate state, builds a remaining-time text at most every 5 seconds from the smoothed
 * speed, and fills Line1 and Line2 from the title, the reported lines and the KeepTitle flag.
 * Setting Cancel, which CancelCommand does, replaces what the line and time properties return. The
 * Invoke methods forward to the window's Dispatcher.
 */
using MelnoTec.Common;
using DevExpress.Data;
using DevExpress.Mvvm;
using System;
using System.Text;
using System.Windows.Interop;

namespace MelnoTec.SME.GUI.Progress
{
    /// <summary>View model of <see cref="ProgressWindow"/>. Handles <see cref="IProgressStatus"/> and <see cref="IWindow"/> interfaces.</summary>
    public class ProgressStatusModel : ViewModelBase, IProgressStatus, IWindow
    {
        private ProgressWindow m_window;
        /// <summary>
        /// Flags given at construction; ShowProgress, ShowCancel and the line layout in StatusInt
        /// read them.
        /// </summary>
        private ProgressWindow.Options m_options;
        private string m_title;
        private IntPtr m_handle;
        /// <summary>
        /// Newest value and lines handed over by Status, written only inside its dispatcher
        /// callback and read by StatusInt; the -1 start makes the constructor's StatusInt show an
        /// indeterminate bar.
        /// </summary>
        private double m_newValue = -1;
        private string m_newLine1 = null;
        private string m_newLine2 = null;
        /// <summary>
        /// True while a delayed StatusInt is scheduled, so further non-forced Status calls only
        /// replace the m_new values instead of scheduling again.
        /// </summary>
        private bool m_pendingUpdate = false;
        /// <summary>
        /// Time of the last remaining-time text, or of the last value without known progress;
        /// StatusInt builds a new estimate only once more than 5 seconds have passed since it.
        /// </summary>
        private DateTime m_lastTimeCalc = DateTime.Now;
        /// <summary>
        /// Speed tracking: the last accepted value with its time, and the smoothed speed in
        /// milliseconds per unit of progress value.
        /// </summary>
        private double? m_lastValue = null;
        private DateTime m_lastTime;
        private double? m_lastSpeedValue = null;
        /// <summary>
        /// Guards the speed fields, which Status writes and StatusInt reads on the window's thread.
        /// </summary>
        private readonly object m_speedLock = new object();

        /// <summary>Constructor of <see cref="ProgressStatusModel"/>.</summary>
        /// <param name="window">Progress window.</param>
        /// <param name="title">Title string.</param>
        public ProgressStatusModel(ProgressWindow window, ProgressWindow.Options options, string title)
        {
            m_window = window;
            m_title = title;
            m_options = options;

            // EnsureHandle creates the native window handle without showing the window, so Handle
            // is valid right after construction.
            m_handle = new WindowInteropHelper(m_window).EnsureHandle();

            // With m_newValue at -1 and no lines yet, this shows an indeterminate bar, the title
            // as Line1 and an empty Line2.
            StatusInt();

            // The command sets Cancel to true; its can-execute check is false from then on.
            CancelCommand = new DelegateCommand(() => Cancel = true, () => !Cancel);
        }

        /// <summary>Line 1 text.</summary>
        public string Line1
        {
            // While Cancel is true a fixed cancel text is returned; the stored value stays and
            // returns if Cancel is reset.
            get => Cancel ? tr._("Cancel ...") : GetProperty(() => Line1);
            set => SetProperty(() => Line1, value);
        }

        /// <summary>Line 2 text.</summary>
        public string Line2
        {
            get => Cancel ? string.Empty : GetProperty(() => Line2);
            set => SetProperty(() => Line2, value);
        }

        /// <summary>Time calculated text.</summary>
        public string TimeCalc
        {
            get => Cancel ? string.Empty : GetProperty(() => TimeCalc);
            set => SetProperty(() => TimeCalc, value);
        }

        /// <summary>
        /// Also decides whether Status tracks speed for the remaining-time estimate.
        /// </summary>
        public bool ShowProgress => m_options.HasFlag(ProgressWindow.Options.Progress);
        public bool ShowCancel => m_options.HasFlag(ProgressWindow.Options.Cancel);

        /// <summary>Cancel command.</summary>
        public DelegateCommand CancelCommand { get; }

        /// <summary>Progress value is indeterminate.</summary>
        public bool IsIndeterminate
        {
            get => GetProperty(() => IsIndeterminate);
            set => SetProperty(() => IsIndeterminate, value);
        }

        /// <summary>Progress value for <see cref="ProgressBar"/>.</summary>
        public double ProgressValue
        {
            get => GetProperty(() => ProgressValue);
            set => SetProperty(() => ProgressValue, value);
        }


        /// <summary>True when cancellation was requested. Changing it refreshes all properties.</summary>
        public bool Cancel
        {
            get => GetProperty(() => Cancel);
            set
            {
                // RaisePropertyChanged with null reports every property as changed, so bindings
                // re-read Line1, Line2 and TimeCalc and get their cancel values.
                if (SetProperty(() => Cancel, value))
                    RaisePropertyChanged(null);
            }
        }

        /// <summary>Window handle.</summary>
        public IntPtr Handle => m_handle;

        /// <summary><see cref="IWindow"/> statndard property.</summary>
        public bool InvokeRequired => !m_window.CheckAccess();

        /// <summary><see cref="IProgressStatus"/> statndard function.</summary>
        public void Status(double val, string line1, string line2, bool force)
        {
            // The lock covers only the speed tracking in the if statement, not the dispatcher
            // handoff below.
            lock (m_speedLock)
            if (ShowProgress)
            {
                // A negative or non-finite value means unknown progress: tracking restarts, and so
                // does the 5 second wait before the next estimate.
                if (val < 0 || !val.IsFinite())
                {
                    m_lastTimeCalc = DateTime.Now;
                    m_lastValue = null;
                    m_lastSpeedValue = null;
                }
                else
                {
                    var now = DateTime.Now;
                    // A first value, or one lower than the last, starts a new baseline and drops
                    // the speed; an equal value changes nothing.
                    if (m_lastValue == null || m_lastValue > val)
                    {
                        m_lastValue = val;
                        m_lastTime = now;
                        m_lastSpeedValue = null;
                    }
                    else if (val > m_lastValue)
                    {
                        // collect measures only 10ms apart
                        if ((now - m_lastTime).TotalMilliseconds > 10)
                        {
                            // Milliseconds per unit of value, for example 40 then 42 after 300 ms
                            // gives 150. Samples 10 ms apart or less keep the old baseline, so the
                            // next one spans a longer time.
                            double speed = (now - m_lastTime).TotalMilliseconds / (val - m_lastValue.Value);
                            if (m_lastSpeedValue.HasValue)
                            {
                                // The weight grows with the step, capped at 0.9; with an old speed
                                // of 200 and a step of 2, w is 0.2 and the result is 200*0.8 +
                                // 150*0.2 = 190.
                                double w = Math.Min(0.9, (val - m_lastValue.Value) / 10);
                                m_lastSpeedValue = (m_lastSpeedValue.Value * (1 - w) + speed * w);
                            }
                            // The raw speed is used for the first sample, or when blending gives a
                            // non-finite result.
                            if (m_lastSpeedValue == null || !m_lastSpeedValue.Value.IsFinite())
                                m_lastSpeedValue = speed;

                            m_lastValue = val;
                            m_lastTime = now;
                        }
                    }
                }
            }

            // The display fields change only inside this callback on the window's thread; each
            // call overwrites values not shown yet.
            InvokeAsync(() =>
            {
                m_newValue = val;
                m_newLine1 = line1;
                m_newLine2 = line2;

                if (force)
                {
                    // A forced call drops any scheduled update and refreshes at once.
                    this.RemoveDelayedExecute();
                    m_pendingUpdate = false;
                    StatusInt();
                }
                else if (m_pendingUpdate == false) // update at most every 250 ms
                {
                    m_pendingUpdate = true;
                    // The delayed call reads the m_new values as they are when it runs, not as
                    // they were when it was scheduled.
                    this.DelayedExecute(250, () =>
                    {
                        m_pendingUpdate = false;
                        StatusInt();
                    });
                }
            });
        }

        private void StatusInt()
        {
            // Same rule as in Status: a negative or non-finite value gives an indeterminate bar
            // and clears the time text.
            if (m_newValue < 0 || !m_newValue.IsFinite())
            {
                ProgressValue = 0;
                IsIndeterminate = true;
                TimeCalc = null;
            }
            else
            {
                // Values above 100 show as a full bar.
                ProgressValue = Math.Min(100.0, m_newValue);
                IsIndeterminate = false;

                DateTime lastTimeCalc;
                double? lastSpeedValue, lastValue;
                // Copied under the lock because Status may change these fields meanwhile.
                lock (m_speedLock)
                {
                    lastTimeCalc = m_lastTimeCalc;
                    lastSpeedValue = m_lastSpeedValue;
                    lastValue = m_lastValue;
                }
                // Without a speed yet, TimeCalc keeps its earlier text and m_lastTimeCalc stays,
                // so the check repeats on the next refresh.
                if ((DateTime.Now - lastTimeCalc).TotalSeconds > 5)
                {
                    if (lastSpeedValue != null && lastValue != null)
                    {
                        // Remaining milliseconds are speed times the distance from the last value
                        // to 100, then rounded up to 5 second steps: 1200 ms per unit at 40 gives
                        // 72000 ms, 72000/5000 = 14.4, ceiling 15, so 75 seconds.
                        var val = lastSpeedValue.Value * (100 - lastValue.Value);
                        val = Math.Ceiling(val / 5000) * 5; // calculate to xx:xx:05

                        // Long times are rounded coarser, checked in order: over 3 days to whole
                        // days, over 3 hours to hours, over 3 minutes to minutes; 400 seconds
                        // gives round(6.67) * 60 = 420.
                        if (val > 60 * 60 * 24 * 3) // round to day
                            val = Math.Round(val / (60 * 60 * 24)) * (60 * 60 * 24);

                        if (val > 60 * 60 * 3) // round to hour
                            val = Math.Round(val / (60 * 60)) * (60 * 60);

                        if (val > 60 * 3) // round to minute
                            val = Math.Round(val / 60) * 60;

                        var ts = TimeSpan.FromSeconds(val);

                        var s = new StringBuilder();
                        // inSeparator marks that a part was written, so the next part gets a
                        // separator; sep stays true only when the text has one part whose value is
                        // 1, and picks the singular ending.
                        bool inSeparator = false;
                        bool sep = true;
                        // Adds a line break, the "and" text and another line break, and clears sep
                        // because more than one part will show.
                        Action sepFunc = () => { s.Append("<LineBreak/>"); s.Append(tr.C_("Progress", "and")); s.Append("<LineBreak/>"); sep = false; };

                        if (ts.Days > 0)
                        {
                            s.Append(tr.PC_("Progress", "# Days# D", "# Days# D", ts.Days, ts.Days));
                            sep = ts.Days == 1;
                            inSeparator = true;
                        }
                        if (ts.Hours > 0)
                        {
                            if (inSeparator)
                            {
                                sepFunc();
                                // A part after a separator passes different strings to tr.PC_ than
                                // the same part written first.
                                s.Append(tr.PC_("Progress", "# Hours# H", "# Hours# h", ts.Hours, ts.Hours));
                            }
                            else
                            { 
                                s.Append(tr.PC_("Progress", "# Hours# h", "# Hours# h", ts.Hours, ts.Hours));
                            }
                            sep = sep && ts.Hours == 1;
                            inSeparator = true;
                        }
                        if (ts.Minutes > 0)
                        {
                            if (inSeparator)
                            {
                                sepFunc();
                                s.Append(tr.PC_("Progress", "# Minutes# M", "# Minutes# m", ts.Minutes, ts.Minutes));
                            }
                            else
                            {
                                s.Append(tr.PC_("Progress", "# Minutes# m", "# Minutes# m", ts.Minutes, ts.Minutes));
                            }
                            sep = sep && ts.Minutes == 1;
                            inSeparator = true;
                        }
                        if (ts.Seconds > 0)
                        {
                            if (inSeparator)
                                sepFunc();
                            s.Append(tr.C_("Progress", "# Seconds# s", ts.Seconds));
                            sep = sep && ts.Seconds == 1;
                            inSeparator = true;
                        }

                        // If every part is zero, for example with a last value of 100, the text is
                        // only this break and the singular ending, as sep is still true.
                        s.Append("<LineBreak/>");
                        if (sep)
                            s.AppendLine(tr.C_("Progress", "Time remaining"));
                        else
                            s.AppendLine(tr.C_("Progress", "Times remaining"));

                        // Stamped only after a text is built, so the next estimate waits another 5
                        // seconds.
                        lock (m_speedLock)
                            m_lastTimeCalc = DateTime.Now;
                        TimeCalc = s.ToString();
                    }
                }
            }

            // Without KeepTitle and with a line2, both lines show as given; with KeepTitle or an
            // empty line1, the title becomes Line1 and line1 moves to Line2, dropping line2;
            // otherwise line1 stands alone.
            if (!string.IsNullOrEmpty(m_newLine2) && !m_options.HasFlag(ProgressWindow.Options.KeepTitle))
            {
                // line 1
                Line1 = m_newLine1 ?? string.Empty;

                // line 2
                Line2 = m_newLine2;
            }
            else if (m_options.HasFlag(ProgressWindow.Options.KeepTitle) || string.IsNullOrEmpty(m_newLine1))
            {
                // line 1
                Line1 = m_title;

                // line 2
                Line2 = m_newLine1 ?? string.Empty;
            }
            else
            {
                // line 1
                Line1 = m_newLine1 ?? string.Empty;

                // line 2
                Line2 = string.Empty;
            }
        }


        /// <summary><see cref="IWindow"/> standard function.</summary>
        public void Invoke(Action action) { m_window.Dispatcher.Invoke(action); }

        /// <summary><see cref="IWindow"/> standard function.</summary>
        public T Invoke<T>(Func<T> action) { return m_window.Dispatcher.Invoke(action); }

        /// <summary><see cref="IWindow"/> standard function.</summary>
        public System.Threading.Tasks.Task InvokeAsync(Action action) { return m_window.Dispatcher.InvokeAsync(action).Task; }

        /// <summary><see cref="IWindow"/> standard function.</summary>
        public System.Threading.Tasks.Task<T> InvokeAsync<T>(Func<T> action) { return m_window.Dispatcher.InvokeAsync(action).Task; }
    }
}
