using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Input;
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.API;
using DevExpress.Xpf.Core;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using static MelnoTec.Common.Logging;

namespace TorroNix.Views;
/// <summary>
/// Interaktionslogik für CheckoutSelectionDlg.xaml
/// </summary>
public partial class CheckoutSelectionDlg
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="CheckoutSelectionDlg"/> class.
    /// </summary>
    public CheckoutSelectionDlg()
    {
        // InitializeComponent runs under a lock shared by all instances, so two dialogs built on
        // different threads never load their XAML at the same time.
        lock (_initLock)
        {
            InitializeComponent();
        }

        _parent = new WpfParentWindow(this);

        DataContext = this;
        // Checkouts is replaced again in AddCheckouts; the empty collection only keeps the binding
        // non-null until then.
        Checkouts = new ObservableCollection<CheckoutInfoEntry>();

        // The window handle exists only from SourceInitialized on, so the native style changes
        // cannot run earlier.
        SourceInitialized += Window_SourceInitialized;
        Initialized += (_, _) =>
                       {
                           WriteDebug("CheckoutSelectionDlg.Initialized.");
                       };
        this.Loaded += (_, _) =>
                       {
                           WriteDebug("CheckoutSelectionDlg.Loaded.");
                       };
    }

    #endregion

    #region private window styling

    private static object _initLock = new object();

    /// <summary>
    /// Takes the minimize and maximize boxes off the title bar, gives the frame a dialog-modal
    /// border and removes both window icons. Needs a window whose handle already exists.
    /// </summary>
    internal static
    void HideMinimizeAndMaximizeButtons(Window window)
    {
        IntPtr hwnd = new WindowInteropHelper(window).Handle;
        int value = GetWindowLong(hwnd, GWL_STYLE);
        // Both box bits are cleared and every other style bit is kept.
        SetWindowLong(hwnd, GWL_STYLE, (value & ~WS_MAXIMIZEBOX & ~WS_MINIMIZEBOX));

        int exvalue = GetWindowLong(hwnd, GWL_EXSTYLE);
        SetWindowLong(hwnd, GWL_EXSTYLE, exvalue | WS_EX_DLGMODALFRAME);
        SendMessage(hwnd, WM_SETICON, (IntPtr)ICON_SMALL, IntPtr.Zero);
        SendMessage(hwnd, WM_SETICON, (IntPtr)ICON_BIG, IntPtr.Zero);
        // Style changes take effect only after SWP_FRAMECHANGED; the move, size and z-order flags
        // keep position, size and stacking as they are.
        SetWindowPos(hwnd, IntPtr.Zero, 0, 0, 0, 0, SWP_FRAMECHANGED | SWP_NOMOVE | SWP_NOSIZE | SWP_NOZORDER);
    }

    [DllImport("user32.dll")]
    private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

    [DllImport("user32.dll")]
    private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int newStyle);

    [DllImport("user32.dll")]
    private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

    [DllImport("User32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern IntPtr SendMessage(
        IntPtr hWnd,
        int Msg,
        IntPtr wParam,
        IntPtr lParam);

    // SetWindowPos/SetWindowLong flags
    private const int GWL_STYLE = (-16);
    private const int GWL_EXSTYLE = (-20);
    private const int WS_MINIMIZEBOX = 0x00020000;
    private const int WS_MAXIMIZEBOX = 0x00010000;
    private const int WS_EX_DLGMODALFRAME = 0x00000001;
    private const int ICON_SMALL = 0;
    private const int ICON_BIG = 1;
    private const int WM_SETICON = 0x0080;

    public const int SWP_NOSIZE = 0x0001;
    public const int SWP_NOMOVE = 0x0002;
    public const int SWP_NOZORDER = 0x0004;
    public const int SWP_FRAMECHANGED = 0x0020;

    #endregion

    #region private fields

    private readonly IParentWindow _parent;
    private ObservableCollection<CheckoutInfoEntry> _checkouts;

    #endregion

    #region private methods

    private IParentWindow GetParent()
    {
        return _parent;
    }

    /// <summary>
    /// Called when [source initialized].
    /// </summary>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    protected override void OnSourceInitialized(EventArgs e)
    {
        WriteDebug("CheckoutSelectionDlg.OnSourceInitialized()");
        if (PresentationSource.FromVisual(this) is HwndSource hwndSource)
        {
            // Software rendering is set on this window's own composition target only, before the
            // base handler runs.
            hwndSource.CompositionTarget.RenderMode = RenderMode.SoftwareOnly;
        }

        base.OnSourceInitialized(e);
    }

    #endregion

    #region public properties

    /// <summary>
    /// Gets or sets the checkouts.
    /// </summary>
    /// <value>The checkouts.</value>
    public ObservableCollection<CheckoutInfoEntry> Checkouts
    {
        get { return _checkouts; }
        private set { _checkouts = value; }
    }

    #endregion

    #region private callbacks

    /// <summary>
    /// Behandelt das Event PreviewMouseLeftButtonDown des ListBoxItems. löst den Toggle-Event für Eintrag Checked/Uncheked.
    /// manuelle Auswahl in ListBox ist nicht möglich
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnMouseItemAccepted(object sender, MouseButtonEventArgs e)
    {
        if (sender is ListBoxItem item)
        {
            // A click toggles the entry only when the item is already selected; e.Handled then
            // stops the ListBox from acting on the click.
            if (e.LeftButton == MouseButtonState.Pressed && item.IsSelected)
            {
                if (item.DataContext is CheckoutInfoEntry checkout)
                {
                    checkout.Checked = !checkout.Checked;
                }

                e.Handled = true;
            }
        }
    }

    /// <summary>
    /// Behandelt das Event PreviewKeyDown des ListBoxItems. löst den Toggle-Event für Eintrag Checked/Uncheked.
    /// manuelle Auswahl in ListBox ist nicht möglich
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnKeyItemAccepted(object sender, KeyEventArgs e)
    {
        // Space toggles the entry, but the key is not marked handled, so the ListBox still sees
        // it.
        if (sender is ListBoxItem item && e.Key == Key.Space)
        {
            if (item.DataContext is CheckoutInfoEntry checkout)
            {
                checkout.Checked = !checkout.Checked;
            }
        }
    }

    private void OnSelectAll(object sender, RoutedEventArgs e)
    {
        foreach (var entry in Checkouts)
        {
            entry.Checked = true;
        }
    }

    private void OnDeselectAll(object sender, RoutedEventArgs e)
    {
        foreach (var entry in Checkouts)
        {
            entry.Checked = false;
        }
    }

    /// <summary>
    /// Bestätigt die Auswahl. Sind ausgewählte Einträge im Warnzustand, wird vorher nachgefragt.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnOk(object sender, RoutedEventArgs e)
    {
        // Only checked entries in warning state count; the count also picks the singular or plural
        // question.
        int warnings = Checkouts.Count(x => x.Checked && x.InWarningState);
        // With no warnings, or a Yes answer, the dialog closes with true; any other answer keeps
        // it open.
        if (warnings > 0 &&
            Message.Question(GetParent(), tr.P_("Ein ausgewählter Eintrag ist im Warnzustand. Trotzdem fortfahren?",
                                                "Mehrere ausgewählte Einträge sind im Warnzustand. Trotzdem fortfahren?",
                                                warnings)) != MessageBoxResult.Yes)
        {
            return;
        }

        DialogResult = true;
    }

    #endregion

    // # DND Child Session beendete den Checkout.. => sollten wir auch aus der Liste nehmen
    private void OnCheckoutStopped(Object sender, EventArgs e)
    {
        //# Das Event könnte evtl asynchron über einen BackgroundThread aufgerufen werden
        // dann ist der Dispatcher nicht wirklich gültig..
        // => sync aufrufen !
        if (this.Dispatcher.CheckAccess())
        {
            // das uns zugeordnete Checkoutobjekt der links stehenden Liste löschen
            // checkoutsessions sind 1:1 zugeordnet
            foreach (var item in Checkouts.Where(x => x.Checkouts[0] == sender).ToArray())
            {
                Checkouts.Remove(item);
            }

            // wenn wir dann Leer sind, können wir uns selbst zumachen
            if ((Checkouts.Count == 0) && (this.IsLoaded))
            {
                if (this.DialogResult == null)
                {
                    this.DialogResult = true;
                }
            }
        }
        else
        {
            this.Dispatcher.BeginInvoke(new Action(() => OnCheckoutStopped(sender, e)));
        }
    }

    #region Public Methods

    /// <summary>
    /// Entries are checked by default only when their first checkout belongs to this session and is
    /// not in warning state.
    /// </summary>
    public void AddCheckouts(IEnumerable<CheckoutInfoEntry> checkouts)
    {
        foreach (var item in checkouts)
        {
            item.Checked = (item.Checkouts[0].FromThisSession) && (!item.InWarningState);
            // Each first checkout is subscribed here and unsubscribed in OnDlgClosed; adding the
            // same entries twice subscribes twice.
            item.Checkouts[0].CheckoutStopped += OnCheckoutStopped;
        }

        // A new collection replaces the old one, so entries added earlier are dropped without
        // being unsubscribed.
        Checkouts = new ObservableCollection<CheckoutInfoEntry>(checkouts);
    }

    #endregion

    private void OnDlgClosed(object sender, EventArgs e)
    {
        // unregister us..
        foreach (var item in Checkouts)
        {
            item.Checkouts[0].CheckoutStopped -= OnCheckoutStopped;
        }
    }

    private void Window_SourceInitialized(object sender, EventArgs e)
    {
        HideMinimizeAndMaximizeButtons(this);
    }
}
