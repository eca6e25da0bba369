// Stand-in for DevExpress (DevExpress.Xpf.Core): windows, decorators, tab control, theme and splash screen
// helpers as plain WPF elements; nothing of their own is rendered.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using DevExpress.Mvvm;
using DevExpress.Mvvm.UI;

namespace DevExpress.Xpf.Core
{
    public class ThemedWindow : Window
    {
    }

    public class DXWindow : Window
    {
    }

    public class DXDialogWindow : ThemedWindow
    {
    }

    public class ThemedMessageBoxWindow : ThemedWindow
    {
    }

    public enum WindowTitleAlignment { Left, Center, Right }

    public class LoadingDecorator : Decorator
    {
    }

    public class DXTabControl : System.Windows.Controls.Primitives.Selector
    {
    }

    public class DXTabItem : HeaderedContentControl
    {
    }

    public class BackgroundPanel : ContentControl
    {
    }

    public class SimpleButton : Button
    {
    }

    public class DropDownButton : SimpleButton
    {
    }

    public class AdornerContainer : Decorator
    {
    }

    public class SvgImageSourceExtension : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider) => null;
    }

    public class ThemeManager : DependencyObject
    {
        // Read through reflection by the desktop client at start.
        static object buildInStylesLock = new object();
    }

    public static class ApplicationThemeHelper
    {
    }

    public static class DXSplashScreen
    {
    }

    public static class DXMessageBox
    {
    }

    public static class CompatibilitySettings
    {
    }

    public class DialogService : ServiceBase
    {
    }
}
