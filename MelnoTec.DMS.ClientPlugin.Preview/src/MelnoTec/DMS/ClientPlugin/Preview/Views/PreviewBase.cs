using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using MelnoTec.DMS.ClientPlugin.Preview.Models;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Interop;
using MelnoTec.DMS.ClientPlugin.API;
using System.Windows.Media.Animation;
using MelnoTec.Common;
using DevExpress.Spreadsheet;
using DevExpress.Xpf.Spreadsheet;
using System.Windows.Data;
using DevExpress.Mvvm;
using DevExpress.XtraSpreadsheet.Layout;
using DevExpress.Xpf.DocumentViewer;
using DevExpress.Xpf.PdfViewer;
using DevExpress.Xpf.Editors;
using System.Windows.Threading;

namespace MelnoTec.DMS.ClientPlugin.Preview.Views
{
    /// <summary>
    /// Grundklasse für Preview-Controls
    /// </summary>
    public class PreviewBase : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Standard-Konstruktor der Klasse PreviewBase
        /// </summary>
        public PreviewBase()
        {
        }

        /// <summary>
        /// Konstruktor der Klasse PreviewBase, mit Übergabe der Zoom-Einstellungen
        /// </summary>
        /// <param name="zs">Zoom-Einstellungen</param>
        public PreviewBase(ZoomSettings zs)
        {
            // Focusable is set only in this constructor, so a control built with the parameterless
            // constructor cannot take keyboard focus and keeps the metadata default ZoomSettings.
            Focusable = true;
            // A null argument falls back to a fresh default instance, so derived views can always
            // dereference ZoomSettings without a null check.
            ZoomSettings = zs ?? new ZoomSettings();

            // These bindings use relative paths with no source, so they bind to the inherited
            // DataContext's CurrentPage, NumPages and Info; CurrentPage and NumPages, being two-way
            // by default, also write back to it.
            SetBinding(CurrentPageProperty, new Binding(nameof(CurrentPage)));
            SetBinding(NumPagesProperty, new Binding(nameof(NumPages)));
            SetBinding(PreviewInfoProperty, new Binding(nameof(PreviewModelBase.Info)));
        }

        /// <summary>
        /// Zoom-Einstellungen
        /// </summary>
        public static readonly DependencyProperty ZoomSettingsProperty =
            DependencyProperty.Register(
                nameof(ZoomSettings),
                typeof(ZoomSettings),
                typeof(PreviewBase),
                new FrameworkPropertyMetadata(new ZoomSettings()));

        /// <summary>
        /// Zoom-Einstellungen
        /// </summary>
        public ZoomSettings ZoomSettings
        {
            // The metadata default is a single ZoomSettings instance shared by every PreviewBase
            // that never sets its own, so mutating it through one control changes it for all of
            // them.
            get { return (ZoomSettings)GetValue(ZoomSettingsProperty); }
            set { SetValue(ZoomSettingsProperty, value); }
        }
        /// <summary>
        /// Aktuelle anzuzeigende Seite
        /// </summary>
        public static readonly DependencyProperty CurrentPageProperty =
            DependencyProperty.Register(nameof(CurrentPage), typeof(int), typeof(PreviewBase),
                new FrameworkPropertyMetadata(1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        
        /// <summary>
        /// Anzahl der Seiten im Preview
        /// </summary>
        public static readonly DependencyProperty NumPagesProperty =
            DependencyProperty.Register(nameof(NumPages), typeof(int), typeof(PreviewBase),
                new FrameworkPropertyMetadata(1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Aktuelle anzuzeigende Seite
        /// </summary>
        public int CurrentPage
        {
            get { return (int)GetValue(CurrentPageProperty); }
            set { SetValue(CurrentPageProperty, value); }
        }

        /// <summary>
        /// Anzahl der Seiten im Preview
        /// </summary>
        public int NumPages
        {
            get { return (int)GetValue(NumPagesProperty); }
            set { SetValue(NumPagesProperty, value); }
        }

        /// <summary>
        /// PreviewInfo
        /// </summary>
        public static readonly DependencyProperty PreviewInfoProperty =
            DependencyProperty.Register(
                nameof(PreviewInfo),
                typeof(IPreviewInfo),
                typeof(PreviewBase),
                new FrameworkPropertyMetadata(null, PreviewInfoChanged));
        /// <summary>
        /// Forwards the static DependencyProperty callback to the instance virtual; a value that is
        /// not an IPreviewInfo arrives as null.
        /// </summary>
        private static void PreviewInfoChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var preview = d as PreviewBase;
            preview?.OnPreviewInfoChanged(e.OldValue as IPreviewInfo, e.NewValue as IPreviewInfo);
        }
        /// <summary>
        /// Wird ausgeführt, wenn sich die Preview-Info im Control ändert. 
        /// Bei abgeleiteten Klassen überschreiben, um darauf zu reagieren und den Preview an neue Info anzupassen.
        /// </summary>
        /// <param name="oldValue">vorherige PreviewInfo</param>
        /// <param name="newValue">neue PreviewInfo</param>
        protected virtual void OnPreviewInfoChanged(IPreviewInfo oldValue, IPreviewInfo newValue)
        {

        }
        /// <summary>
        /// Preview-Info
        /// </summary>
        public IPreviewInfo PreviewInfo
        {
            get
            {
                return (IPreviewInfo)GetValue(PreviewInfoProperty);
            }
            set { SetValue(PreviewInfoProperty, value); }
        }

        /// <summary>
        /// IsFaulted
        /// </summary>
        public static readonly DependencyProperty IsFaultedProperty = DependencyProperty.Register(
            nameof(IsFaulted),
            typeof(bool),
            typeof(PreviewBase),
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// IsFaulted
        /// </summary>
        public bool IsFaulted
        {
            get => (bool)GetValue(IsFaultedProperty);
            set => SetValue(IsFaultedProperty, value);
        }

        /// <summary>
        /// ErrorDisplay
        /// </summary>
        public static readonly DependencyProperty ErrorDisplayProperty = DependencyProperty.Register(
            nameof(ErrorDisplay),
            typeof(string),
            typeof(PreviewBase), new FrameworkPropertyMetadata(string.Empty));

        /// <summary>
        /// ErrorDisplay
        /// </summary>
        public string ErrorDisplay
        {
            get => (string)GetValue(ErrorDisplayProperty);
            set => SetValue(ErrorDisplayProperty, value);
        }

        /// <summary>
        /// ZoomIn Command
        /// </summary>
        public virtual ICommand ZoomInCommand { get; set; }

        /// <summary>
        /// ZoomOut Command
        /// </summary>
        public virtual ICommand ZoomOutCommand { get; set; }

        /// <summary>
        /// ZoomCommand
        /// </summary>
        public virtual ICommand ZoomCommand { get; set; }

        /// <summary>
        /// ZoomPageWidth Command
        /// </summary>
        public virtual ICommand ZoomPageWidthCommand { get; set; }

        /// <summary>
        /// ZoomPage Command
        /// </summary>
        public virtual ICommand ZoomPageCommand { get; set; }

        /// <summary>
        /// NextPage Command
        /// </summary>
        public virtual ICommand NextPageCommand { get; set; }

        /// <summary>
        /// PrevPage Command
        /// </summary>
        public virtual ICommand PrevPageCommand { get; set; }

        /// <summary>
        /// NextHighlight Command
        /// </summary>
        public virtual ICommand NextHighlightCommand { get; set; }

        /// <summary>
        /// PrevHighlight Command
        /// </summary>
        public virtual ICommand PrevHighlightCommand { get; set; }

        /// <summary>
        /// PropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// ClockwiseRotate Command
        /// </summary>
        public virtual ICommand ClockwiseRotateCommand { get; set; }

        /// <summary>
        /// CounterClockwiseRotate Command
        /// </summary>
        public virtual ICommand CounterClockwiseRotateCommand { get; set; }
      
        /// <summary>
        /// PropertyChanged auslösen
        /// </summary>
        protected void OnPropertyChanged(string property)
        {
            // Raised only for plain CLR properties; changes to dependency properties are reported
            // by WPF itself.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
