// Stand-in for DevExpress (DevExpress.Xpf.Core): windows, decorators, tab control, theme, splash screen and layout
// helpers as plain WPF elements and classes; nothing of their own is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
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

    public class DXTabControl : Selector
    {
    }

    public class DXTabItem : HeaderedContentControl
    {
    }

    public enum HeaderLocation { None, Left, Top, Right, Bottom }

    public class TabControlViewBase : DependencyObject
    {
    }

    public class TabControlMultiLineView : TabControlViewBase
    {
    }

    public enum TabContentCacheMode { None, CacheAllTabs, CacheTabsOnSelecting }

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

    public static class ThemedMessageBox
    {
    }

    public static class CompatibilitySettings
    {
    }

    public class DialogService : ServiceBase
    {
    }

    public enum SplashScreenClosingMode { Default, OnParentClosed, ManualOnly }

    public class SplashScreenOwner
    {
    }

    public class WindowContentHolder : ContentControl
    {
    }

    public class CancelRoutedEventArgs : RoutedEventArgs
    {
    }
}

namespace DevExpress.Xpf.Core.Native
{
    public static class ImageHelper
    {
    }

    public static class LayoutHelper
    {
    }
}

namespace DevExpress.Xpf.Core.Commands
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.Xpf.Core.FilteringUI
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.Xpf.Core.DataProcessing
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.Xpf.DataView.Native
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}
