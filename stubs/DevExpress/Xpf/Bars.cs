// Stand-in for DevExpress (DevExpress.Xpf.Bars, Ribbon, Docking, Layout, Controls): bar items, menus, ribbon window,
// dock layout and wizard as plain WPF elements holding what callers set; nothing of their own is rendered.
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
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Markup;
using DevExpress.Xpf.Core;

namespace DevExpress.Xpf.Bars
{
    public interface IBarItem
    {
    }

    public abstract class BarItem : FrameworkContentElement, IBarItem
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(BarItem));
        public object Content { get => GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public static readonly DependencyProperty GlyphProperty = DependencyProperty.Register("Glyph", typeof(ImageSource), typeof(BarItem));
        public ImageSource Glyph { get => (ImageSource)GetValue(GlyphProperty); set => SetValue(GlyphProperty, value); }
        public static readonly DependencyProperty LargeGlyphProperty = DependencyProperty.Register("LargeGlyph", typeof(ImageSource), typeof(BarItem));
        public ImageSource LargeGlyph { get => (ImageSource)GetValue(LargeGlyphProperty); set => SetValue(LargeGlyphProperty, value); }
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register("ContentTemplate", typeof(DataTemplate), typeof(BarItem));
        public DataTemplate ContentTemplate { get => (DataTemplate)GetValue(ContentTemplateProperty); set => SetValue(ContentTemplateProperty, value); }
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled", typeof(bool), typeof(BarItem), new PropertyMetadata(true));
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.Register("IsVisible", typeof(bool), typeof(BarItem), new PropertyMetadata(true));
        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        /// <summary>
        /// Nothing here raises ItemClick or runs Command, unlike DevExpress, where clicking the
        /// item does both.
        /// </summary>
        public event ItemClickEventHandler ItemClick;
        public static readonly DependencyProperty GlyphTemplateProperty = DependencyProperty.Register("GlyphTemplate", typeof(DataTemplate), typeof(BarItem));
        public DataTemplate GlyphTemplate { get => (DataTemplate)GetValue(GlyphTemplateProperty); set => SetValue(GlyphTemplateProperty, value); }
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(BarItem));
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(BarItem));
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
    }

    public class BarButtonItem : BarItem
    {
        public static readonly DependencyProperty KeyGestureProperty = DependencyProperty.Register("KeyGesture", typeof(KeyGesture), typeof(BarButtonItem));
        public KeyGesture KeyGesture { get => (KeyGesture)GetValue(KeyGestureProperty); set => SetValue(KeyGestureProperty, value); }
        public static readonly DependencyProperty ShowKeyGestureProperty = DependencyProperty.Register("ShowKeyGesture", typeof(bool), typeof(BarButtonItem));
        public bool ShowKeyGesture { get => (bool)GetValue(ShowKeyGestureProperty); set => SetValue(ShowKeyGestureProperty, value); }
        public static readonly DependencyProperty GlyphSizeProperty = DependencyProperty.Register("GlyphSize", typeof(GlyphSize), typeof(BarButtonItem));
        public GlyphSize GlyphSize { get => (GlyphSize)GetValue(GlyphSizeProperty); set => SetValue(GlyphSizeProperty, value); }
    }

    public class BarCheckItem : BarButtonItem
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(BarCheckItem), new PropertyMetadata(false));
        public bool? IsChecked { get => (bool?)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
    }

    [ContentProperty("Items")]
    public class BarSubItem : BarItem
    {
        public ObservableCollection<IBarItem> Items { get; } = new ObservableCollection<IBarItem>();
        public static readonly DependencyProperty ItemLinksSourceProperty = DependencyProperty.Register("ItemLinksSource", typeof(IEnumerable), typeof(BarSubItem));
        public IEnumerable ItemLinksSource { get => (IEnumerable)GetValue(ItemLinksSourceProperty); set => SetValue(ItemLinksSourceProperty, value); }
    }

    public class BarStaticItem : BarItem
    {
    }

    public class BarItemSeparator : BarItem
    {
    }

    public class BarLinkContainerItem : BarItem
    {
        public Collection<IBarItem> Items { get; } = new ObservableCollection<IBarItem>();
    }

    public abstract class BarItemLinkBase : FrameworkContentElement, IBarItem
    {
        public object Parent { get; set; }
    }

    public class BarItemLink : BarItemLinkBase
    {
        public BarItem Item { get; set; }
    }

    public class BarButtonItemLink : BarItemLink
    {
    }

    public class BarItemLinkSeparator : BarItemLinkBase
    {
    }

    public class BarManager : Control
    {
        public static readonly DependencyProperty DXContextMenuProperty = DependencyProperty.RegisterAttached("DXContextMenu", typeof(PopupMenu), typeof(BarManager));
        public static PopupMenu GetDXContextMenu(DependencyObject obj) => (PopupMenu)obj.GetValue(DXContextMenuProperty);
        public static void SetDXContextMenu(DependencyObject obj, PopupMenu value) => obj.SetValue(DXContextMenuProperty, value);
    }

    public class ToolBarControl : ItemsControl
    {
    }

    public class PopupMenu : Popup
    {
        public static readonly DependencyProperty ItemLinksSourceProperty = DependencyProperty.Register("ItemLinksSource", typeof(IEnumerable), typeof(PopupMenu));
        public IEnumerable ItemLinksSource { get => (IEnumerable)GetValue(ItemLinksSourceProperty); set => SetValue(ItemLinksSourceProperty, value); }
        public ObservableCollection<IBarItem> Items { get; } = new ObservableCollection<IBarItem>();
        /// <summary>
        /// Opening is never raised, not even by ShowPopup, unlike DevExpress, which raises it
        /// before the menu opens and lets a handler cancel the opening.
        /// </summary>
        public event CancelEventHandler Opening;
        public void ShowPopup(UIElement control) { PlacementTarget = control; IsOpen = true; }
        public void ClosePopup() { IsOpen = false; }
        public System.Collections.ObjectModel.ObservableCollection<BarItemLinkBase> ItemLinks { get; } = new System.Collections.ObjectModel.ObservableCollection<BarItemLinkBase>();
    }

    public class PopupMenuInfo
    {
        public IEnumerable ItemLinksSource { get; set; }
        public DataTemplateSelector ItemTemplateSelector { get; set; }
        public System.Windows.Controls.Primitives.PlacementMode Placement { get; set; }
        public void ShowPopup(UIElement placementTarget) { var menu = new PopupMenu { ItemLinksSource = ItemLinksSource, PlacementTarget = placementTarget, Placement = Placement }; menu.IsOpen = true; }
    }

    public class ToggleButton : System.Windows.Controls.Primitives.ToggleButton
    {
    }

    public class ContextMenu : PopupMenu
    {
    }

    public enum GlyphSize { Default, Small, Medium, Large, Custom }

    public enum BarItemDisplayMode { Default, Content, ContentAndGlyph }

    public class ItemClickEventArgs : RoutedEventArgs
    {
        public BarItem Item { get; set; }
        public BarItemLinkBase Link { get; set; }
    }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public abstract class BarManagerControllerActionBase : DependencyObject
    {
    }

    public class InsertBarItemAction : BarManagerControllerActionBase
    {
        public IBarItem Item { get; set; }
        public int ItemIndex { get; set; } = -1;
    }

    public class RemoveAction : BarManagerControllerActionBase
    {
        public string ElementName { get; set; }
    }

    public class RemoveBarItemAndLinkAction : BarManagerControllerActionBase
    {
        public string ItemName { get; set; }
    }

    public static class DefaultColumnMenuItemNames
    {
    }
}

namespace DevExpress.Xpf.Bars.Native
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.Xpf.Ribbon
{
    public class DXRibbonWindow : DXWindow
    {
    }
}

namespace DevExpress.Xpf.Docking
{
    public class DockLayoutManager : Control
    {
        /// <summary>
        /// Always null here, so passing its result to DockController.Hide returns false and hides
        /// nothing, while DevExpress returns the layout item of that name.
        /// </summary>
        public BaseLayoutItem GetItem(string name) => null;
        public DockController DockController { get; } = new DockController();
        public static readonly DependencyProperty LayoutRootProperty = DependencyProperty.Register("LayoutRoot", typeof(LayoutGroup), typeof(DockLayoutManager));
        public LayoutGroup LayoutRoot { get => (LayoutGroup)GetValue(LayoutRootProperty); set => SetValue(LayoutRootProperty, value); }
    }

    public class DockController
    {
        public bool Hide(BaseLayoutItem item) { if (item == null) return false; item.Visibility = Visibility.Collapsed; return true; }
    }

    public abstract class BaseLayoutItem : Control
    {
        public static readonly DependencyProperty ShowCaptionProperty = DependencyProperty.Register("ShowCaption", typeof(bool), typeof(BaseLayoutItem), new PropertyMetadata(true));
        public bool ShowCaption { get => (bool)GetValue(ShowCaptionProperty); set => SetValue(ShowCaptionProperty, value); }
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register("Caption", typeof(object), typeof(BaseLayoutItem));
        public object Caption { get => GetValue(CaptionProperty); set => SetValue(CaptionProperty, value); }
    }

    [System.Windows.Markup.ContentProperty("Content")]
    public class LayoutPanel : BaseLayoutItem
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register("Content", typeof(object), typeof(LayoutPanel));
        public object Content { get => GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
    }

    [System.Windows.Markup.ContentProperty("Items")]
    public class LayoutGroup : BaseLayoutItem
    {
        public ObservableCollection<BaseLayoutItem> Items { get; } = new ObservableCollection<BaseLayoutItem>();
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(LayoutGroup));
        public Orientation Orientation { get => (Orientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
    }
}

namespace DevExpress.Xpf.Docking.Base
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.Xpf.Layout.Core
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.Xpf.Layout.Core.Platform
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.Xpf.Layout.Native
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.Xpf.LayoutControl
{
    public class LayoutControl : Panel
    {
    }
}

namespace DevExpress.Xpf.Controls
{
    public class Wizard : ItemsControl
    {
        public static readonly DependencyProperty CurrentPageProperty = DependencyProperty.Register("CurrentPage", typeof(WizardPage), typeof(Wizard));
        public WizardPage CurrentPage { get => (WizardPage)GetValue(CurrentPageProperty); set => SetValue(CurrentPageProperty, value); }
        /// <summary>
        /// None of these events is raised and no navigation buttons are shown, unlike the
        /// DevExpress wizard, which raises them as the user pages through, finishes or cancels.
        /// </summary>
        public event CancelEventHandler Next;
        public event CancelEventHandler Finish;
        public event CancelEventHandler Back;
        public event CancelEventHandler Cancel;
    }

    public class WizardPage : ContentControl
    {
        public static readonly DependencyProperty AllowBackProperty = DependencyProperty.Register("AllowBack", typeof(bool), typeof(WizardPage), new PropertyMetadata(true));
        public bool AllowBack { get => (bool)GetValue(AllowBackProperty); set => SetValue(AllowBackProperty, value); }
        public static readonly DependencyProperty AllowNextProperty = DependencyProperty.Register("AllowNext", typeof(bool), typeof(WizardPage), new PropertyMetadata(true));
        public bool AllowNext { get => (bool)GetValue(AllowNextProperty); set => SetValue(AllowNextProperty, value); }
        public static readonly DependencyProperty AllowFinishProperty = DependencyProperty.Register("AllowFinish", typeof(bool), typeof(WizardPage));
        public bool AllowFinish { get => (bool)GetValue(AllowFinishProperty); set => SetValue(AllowFinishProperty, value); }
        public static readonly DependencyProperty AllowCancelProperty = DependencyProperty.Register("AllowCancel", typeof(bool), typeof(WizardPage), new PropertyMetadata(true));
        public bool AllowCancel { get => (bool)GetValue(AllowCancelProperty); set => SetValue(AllowCancelProperty, value); }
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(WizardPage));
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(WizardPage));
        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public static readonly DependencyProperty ShowBackProperty = DependencyProperty.Register("ShowBack", typeof(bool), typeof(WizardPage), new PropertyMetadata(true));
        public bool ShowBack { get => (bool)GetValue(ShowBackProperty); set => SetValue(ShowBackProperty, value); }
        public static readonly DependencyProperty ShowNextProperty = DependencyProperty.Register("ShowNext", typeof(bool), typeof(WizardPage), new PropertyMetadata(true));
        public bool ShowNext { get => (bool)GetValue(ShowNextProperty); set => SetValue(ShowNextProperty, value); }
        public static readonly DependencyProperty ShowFinishProperty = DependencyProperty.Register("ShowFinish", typeof(bool), typeof(WizardPage));
        public bool ShowFinish { get => (bool)GetValue(ShowFinishProperty); set => SetValue(ShowFinishProperty, value); }
        public static readonly DependencyProperty ShowCancelProperty = DependencyProperty.Register("ShowCancel", typeof(bool), typeof(WizardPage), new PropertyMetadata(true));
        public bool ShowCancel { get => (bool)GetValue(ShowCancelProperty); set => SetValue(ShowCancelProperty, value); }
    }

    public class WelcomeWizardPage : WizardPage
    {
    }
}

namespace DevExpress.Xpf.Wizard
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}
