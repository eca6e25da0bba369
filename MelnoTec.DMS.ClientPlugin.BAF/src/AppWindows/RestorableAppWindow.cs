/*
 * An app window carries two string dependency properties, a restore id and restore parameters. It
 * raises INotifyPropertyChanged whenever either of them changes. Both properties share one change
 * callback, which reports the dependency property's registered name as the changed property name.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using MelnoTec.DMS.ClientPlugin.API;
using MelnoTec.DMS.ClientPlugin.BAF;

namespace AppWindows
{
    internal class RestorableAppWindow : ConnectionAppWindow, IFavoriteAppWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// The registered name comes from StringResolver when the type is initialized, and
        /// listeners receive that same name as PropertyName.
        /// </summary>
        public static readonly DependencyProperty RestoreIdProperty =
            DependencyProperty.Register(StringResolver.GetString(-1710204875), typeof(string), typeof(RestorableAppWindow), new FrameworkPropertyMetadata(null, OnRestorePropertyChanged));

        public static readonly DependencyProperty RestoreParametersProperty =
            DependencyProperty.Register(StringResolver.GetString(-1710204891), typeof(string), typeof(RestorableAppWindow), new FrameworkPropertyMetadata(null, OnRestorePropertyChanged));

        /// <summary>
        /// This constructor chains to the base class's parameterless constructor rather than the
        /// addon and app-name overload.
        /// </summary>
        public RestorableAppWindow()
        { 
        }

        internal RestorableAppWindow(ConnectionAddon addon, string appname) : base(addon, appname)
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private static void OnRestorePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is registered only on this type's properties, so d is a
            // RestorableAppWindow or a subclass of it.
            var window = d as RestorableAppWindow;
            window.PropertyChanged?.Invoke(window, new PropertyChangedEventArgs(e.Property.Name));
        }

        public string RestoreId
        {
            get => (string)GetValue(RestoreIdProperty);
            set => SetValue(RestoreIdProperty, value);
        }

        public string RestoreParameters
        {
            get => (string)GetValue(RestoreParametersProperty);
            set => SetValue(RestoreParametersProperty, value);
        }
    }
}
