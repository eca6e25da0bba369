// Stand-in for DevExpress (DevExpress.Xpf.Core): windows, decorators, tab control, theme, splash screen and layout
// helpers as plain WPF elements and classes; nothing of their own is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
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
    public class IconSetExtension : MarkupExtension
    {
        // The icons of the conditional-format icon sets are not drawn here: the image is an empty drawing that keeps the icon's name.
        public string Name { get; set; }
        static readonly DependencyProperty IconNameProperty = DependencyProperty.RegisterAttached("IconName", typeof(string), typeof(IconSetExtension));
        public override object ProvideValue(IServiceProvider serviceProvider) { var image = new DrawingImage(); image.SetValue(IconNameProperty, Name); return image; }
        public static string GetIconName(DependencyObject obj) => (string)obj?.GetValue(IconNameProperty);
    }

    public class ThemedWindow : Window
    {
        public static bool RoundCorners { get; set; }
    }

    public class DXWindow : Window
    {
        public enum ButtonParts { PART_CloseButton, PART_Minimize, PART_Restore, PART_Maximize }
    }

    public class DXDialogWindow : ThemedWindow
    {
        protected virtual void BeforeShow() { }
        protected virtual void CloseCore(UICommand command) { Close(); }
        public IEnumerable<UICommand> CommandsSource { get; set; } = new ObservableCollection<UICommand>();
        protected const string AdornerElementName = "PART_Adorner";
        protected static IEnumerable<UICommand> GenerateUICommands(MessageBoxButton dialogButtons, MessageBoxResult? defaultButton = null, MessageBoxResult? cancelButton = null) { var results = dialogButtons == MessageBoxButton.OK ? new[] { MessageBoxResult.OK } : dialogButtons == MessageBoxButton.OKCancel ? new[] { MessageBoxResult.OK, MessageBoxResult.Cancel } : dialogButtons == MessageBoxButton.YesNo ? new[] { MessageBoxResult.Yes, MessageBoxResult.No } : new[] { MessageBoxResult.Yes, MessageBoxResult.No, MessageBoxResult.Cancel }; return results.Select(r => new UICommand(r, r.ToString(), null, r == (defaultButton ?? results[0]), r == (cancelButton ?? results[results.Length - 1]))).ToList(); }
        public bool IsDialogMode { get; set; }
        protected virtual void OnClose() { }
    }

    public enum WindowTitleAlignment { Left, Center, Right }

    public class LoadingDecorator : Decorator
    {
        public static readonly DependencyProperty SplashScreenDataContextProperty = DependencyProperty.Register("SplashScreenDataContext", typeof(object), typeof(LoadingDecorator));
        public object SplashScreenDataContext { get => GetValue(SplashScreenDataContextProperty); set => SetValue(SplashScreenDataContextProperty, value); }
        public static readonly DependencyProperty IsSplashScreenShownProperty = DependencyProperty.Register("IsSplashScreenShown", typeof(bool?), typeof(LoadingDecorator));
        public bool? IsSplashScreenShown { get => (bool?)GetValue(IsSplashScreenShownProperty); set => SetValue(IsSplashScreenShownProperty, value); }
    }

    public class DXTabControl : Selector
    {
        public void ForEachTabItem(Action<DXTabItem> action) { foreach (var item in Items) { var tab = item as DXTabItem ?? ItemContainerGenerator.ContainerFromItem(item) as DXTabItem; if (tab != null) action(tab); } }
        protected virtual void OnLoaded(object sender, RoutedEventArgs e) { }
        protected virtual void OnSelectedIndexChanged(int oldValue, int newValue) { }
        protected virtual void OnSelectedItemChanged(object oldValue, object newValue) { }
        public static readonly DependencyProperty ViewProperty = DependencyProperty.Register("View", typeof(TabControlViewBase), typeof(DXTabControl));
        public TabControlViewBase View { get => (TabControlViewBase)GetValue(ViewProperty); set => SetValue(ViewProperty, value); }
        public DXTabItem GetTabItem(object item) => item as DXTabItem ?? ItemContainerGenerator.ContainerFromItem(item) as DXTabItem;
        public void SelectItem(object item) { SelectedItem = item; }
        public static readonly DependencyProperty TabContentCacheModeProperty = DependencyProperty.Register("TabContentCacheMode", typeof(TabContentCacheMode), typeof(DXTabControl));
        public TabContentCacheMode TabContentCacheMode { get => (TabContentCacheMode)GetValue(TabContentCacheModeProperty); set => SetValue(TabContentCacheModeProperty, value); }
    }

    public class DXTabItem : HeaderedContentControl
    {
    }

    public enum HeaderLocation { None, Left, Top, Right, Bottom }

    public class TabControlViewBase : DependencyObject
    {
        public static readonly DependencyProperty HeaderLocationProperty = DependencyProperty.Register("HeaderLocation", typeof(HeaderLocation), typeof(TabControlViewBase));
        public HeaderLocation HeaderLocation { get => (HeaderLocation)GetValue(HeaderLocationProperty); set => SetValue(HeaderLocationProperty, value); }
        public static readonly DependencyProperty ShowHiddenTabItemsInHeaderMenuProperty = DependencyProperty.Register("ShowHiddenTabItemsInHeaderMenu", typeof(bool), typeof(TabControlViewBase));
        public bool ShowHiddenTabItemsInHeaderMenu { get => (bool)GetValue(ShowHiddenTabItemsInHeaderMenuProperty); set => SetValue(ShowHiddenTabItemsInHeaderMenuProperty, value); }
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
        public static readonly DependencyProperty IsPopupOpenProperty = DependencyProperty.Register("IsPopupOpen", typeof(bool), typeof(DropDownButton));
        public bool IsPopupOpen { get => (bool)GetValue(IsPopupOpenProperty); set => SetValue(IsPopupOpenProperty, value); }
    }

    public class AdornerContainer : System.Windows.Documents.Adorner
    {
        public AdornerContainer(UIElement adornedElement, UIElement child) : base(adornedElement) { Child = child; if (child != null) AddVisualChild(child); }
        public UIElement Child { get; }
        protected override int VisualChildrenCount => Child == null ? 0 : 1;
        protected override System.Windows.Media.Visual GetVisualChild(int index) => Child;
    }

    public class SvgImageSourceExtension : MarkupExtension
    {
        /// <summary>
        /// Uri is ignored and null is returned here, unlike DevExpress, which loads the SVG image
        /// at Uri.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider) => null;
        public Uri Uri { get; set; }
    }

    public class ThemeManager : DependencyObject
    {
        public static readonly DependencyProperty ThemeNameProperty = DependencyProperty.RegisterAttached("ThemeName", typeof(string), typeof(ThemeManager));
        public static string GetThemeName(DependencyObject obj) => (string)obj.GetValue(ThemeNameProperty);
        public static void SetThemeName(DependencyObject obj, string value) => obj.SetValue(ThemeNameProperty, value);
        public static string ApplicationThemeName { get; set; }
        public static string ActualApplicationThemeName => ApplicationThemeName;
        static object buildInStylesLock = new object();
    }

    public static class ApplicationThemeHelper
    {
        public static string ApplicationThemeName { get; set; }
        public static void UpdateApplicationThemeName() { ThemeManager.ApplicationThemeName = ApplicationThemeName; }
    }

    public static class DXSplashScreen
    {
        public static bool IsActive { get; private set; }
        /// <summary>
        /// Only IsActive is set here. No splash window is shown and the arguments are ignored,
        /// unlike DevExpress, which shows a splash screen window.
        /// </summary>
        public static void Show(Type splashScreenType, WindowStartupLocation startupLocation, SplashScreenOwner owner) { IsActive = true; }
        public static void Show<T>() { IsActive = true; }
        public static void SetState(object state) { State = state; }
        public static object State { get; set; }
        public static void Close() { IsActive = false; State = null; }
    }

    public static class DXMessageBox
    {
    }

    public static class ThemedMessageBox
    {
        /// <summary>
        /// An unthemed WPF message box is shown here, unlike DevExpress, which shows a themed
        /// dialog. A null owner shows it without an owner.
        /// </summary>
        public static MessageBoxResult Show(Window owner, string title, string text, MessageBoxButton messageBoxButtons, MessageBoxResult defaultButton, MessageBoxImage icon) => owner == null ? MessageBox.Show(text, title, messageBoxButtons, icon, defaultButton) : MessageBox.Show(owner, text, title, messageBoxButtons, icon, defaultButton);
        public static ImageSource GetMessageBoxIcon(MessageBoxImage image, bool large) => null;
    }

    public static class CompatibilitySettings
    {
        public static bool RenderPDFPageContentWithDirectX { get; set; }
    }

    public class DialogService : ServiceBase
    {
        protected virtual Window CreateDialogWindow(object view) => new DXDialogWindow { Content = view };
    }

    public enum SplashScreenClosingMode { Default, OnParentClosed, ManualOnly }

    public class SplashScreenOwner
    {
        public static readonly DependencyProperty PreferVisualTreeForOwnerSearchProperty = DependencyProperty.RegisterAttached("PreferVisualTreeForOwnerSearch", typeof(bool), typeof(SplashScreenOwner));
        public static bool GetPreferVisualTreeForOwnerSearch(DependencyObject obj) => (bool)obj.GetValue(PreferVisualTreeForOwnerSearchProperty);
        public static void SetPreferVisualTreeForOwnerSearch(DependencyObject obj, bool value) => obj.SetValue(PreferVisualTreeForOwnerSearchProperty, value);
        public SplashScreenOwner(DependencyObject owner) { Owner = owner; }
        public DependencyObject Owner { get; }
    }

    public class WindowContentHolder : Window
    {
    }

    public class CancelRoutedEventArgs : RoutedEventArgs
    {
        public bool Cancel { get; set; }
    }
}

namespace DevExpress.Xpf.Core.Native
{
    public static class WpfSvgRenderer
    {
        // SVG is not rendered here: the image is a blank drawing.
        public static ImageSource CreateImageSource(System.IO.Stream stream) => new DrawingImage();
    }

    public static class ImageHelper
    {
        public static ImageSource CreateImageFromCoreEmbeddedResource(string resourceName) => null;
    }

    public static class LayoutHelper
    {
        public static Rect GetScreenRect(FrameworkElement element) { if (element == null || PresentationSource.FromVisual(element) == null) return Rect.Empty; var topLeft = element.PointToScreen(new Point(0, 0)); return new Rect(topLeft, new Size(element.ActualWidth, element.ActualHeight)); }
        public static FrameworkElement FindElementByName(DependencyObject root, string name) => FindElement(root, e => e.Name == name);
        public static FrameworkElement FindElement(DependencyObject root, Predicate<FrameworkElement> predicate) { if (root == null) return null; if (root is FrameworkElement fe && predicate(fe)) return fe; int count = root is System.Windows.Media.Visual || root is System.Windows.Media.Media3D.Visual3D ? System.Windows.Media.VisualTreeHelper.GetChildrenCount(root) : 0; for (int i = 0; i < count; i++) { var found = FindElement(System.Windows.Media.VisualTreeHelper.GetChild(root, i), predicate); if (found != null) return found; } return null; }
        public static T FindParentObject<T>(DependencyObject child) where T : class { for (var d = child; d != null; d = System.Windows.Media.VisualTreeHelper.GetParent(d) ?? LogicalTreeHelper.GetParent(d)) if (d is T found) return found; return null; }
        public static bool IsChildElementEx(DependencyObject root, DependencyObject element, bool useLogicalTree) { for (var d = element; d != null; d = useLogicalTree ? LogicalTreeHelper.GetParent(d) : (d is System.Windows.Media.Visual || d is System.Windows.Media.Media3D.Visual3D ? System.Windows.Media.VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d))) if (d == root) return true; return false; }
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
