// Stand-in for DevExpress (DevExpress.Mvvm.UI and helper namespaces): notification service, converters and the
// window surrogate contract that callers use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Mvvm.UI;

namespace DevExpress.Mvvm
{
    public static class MessageBoxServicePlatformExtensions
    {
        public static MessageBoxResult Show(this IMessageBoxService service, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon) => MessageBoxEnumsConverter.ToMessageBoxResult(service.Show(messageBoxText, caption, MessageBoxEnumsConverter.ToMessageButton(button), MessageBoxEnumsConverter.ToMessageIcon(icon), MessageResult.None));
    }

    public interface INotification
    {
        void Hide();
        System.Threading.Tasks.Task<NotificationResult> ShowAsync();
    }

    /// <summary>
    /// This interface is empty in this stub, unlike the library's, which declares the members that
    /// create notifications.
    /// </summary>
    public interface INotificationService
    {
    }

    public enum NotificationResult { None, Activated, Dropped, TimedOut, ApplicationHidden, UserCanceled }

    public interface ISplashScreenManagerService
    {
        void Close();
    }
}

namespace DevExpress.Mvvm.UI
{
    public static class LayoutTreeHelper
    {
        public static IEnumerable<DependencyObject> GetVisualChildren(DependencyObject root) { if (root == null) yield break; int count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(root); for (int i = 0; i < count; i++) { var child = System.Windows.Media.VisualTreeHelper.GetChild(root, i); yield return child; foreach (var nested in GetVisualChildren(child)) yield return nested; } }
        public static IEnumerable<DependencyObject> GetVisualParents(DependencyObject child, DependencyObject stopNode = null) { for (var parent = child == null ? null : System.Windows.Media.VisualTreeHelper.GetParent(child); parent != null && parent != stopNode; parent = System.Windows.Media.VisualTreeHelper.GetParent(parent)) yield return parent; }
    }

    public class NotificationService : ServiceBase, INotificationService
    {
        public INotification CreateCustomNotification(object viewModel) => new CustomNotification(this, viewModel);
        public TimeSpan CustomNotificationDuration { get; set; } = TimeSpan.FromSeconds(6);
        public NotificationPosition CustomNotificationPosition { get; set; }
        public Style CustomNotificationStyle { get; set; }
        public DataTemplate CustomNotificationTemplate { get; set; }
        public int CustomNotificationVisibleMaxCount { get; set; } = 3;
        public bool UseWin8NotificationsIfAvailable { get; set; } = true;
    }

    public enum NotificationPosition { BottomRight, TopRight }

    public class CustomNotification : INotification
    {
        public CustomNotification(NotificationService service, object viewModel) { Service = service; ViewModel = viewModel; }
        public NotificationService Service { get; }
        public object ViewModel { get; }
        System.Threading.Tasks.TaskCompletionSource<NotificationResult> completion;
        /// <summary>
        /// Nothing is displayed in this stub, unlike the library, which shows the notification.
        /// Only the duration is used, so position, style, template and the visible count have no
        /// effect. The task ends with TimedOut after the duration, or with UserCanceled through
        /// Hide, and never with Activated.
        /// </summary>
        public System.Threading.Tasks.Task<NotificationResult> ShowAsync() { completion = new System.Threading.Tasks.TaskCompletionSource<NotificationResult>(); var duration = Service.CustomNotificationDuration; System.Threading.Tasks.Task.Delay(duration).ContinueWith(_ => completion.TrySetResult(NotificationResult.TimedOut)); return completion.Task; }
        public void Hide() { completion?.TrySetResult(NotificationResult.UserCanceled); }
    }

    public static class MessageBoxEnumsConverter
    {
        public static MessageBoxButton ToMessageBoxButton(MessageButton button) { switch (button) { case MessageButton.OKCancel: return MessageBoxButton.OKCancel; case MessageButton.YesNo: return MessageBoxButton.YesNo; case MessageButton.YesNoCancel: return MessageBoxButton.YesNoCancel; default: return MessageBoxButton.OK; } }
        public static MessageBoxImage ToMessageBoxImage(MessageIcon icon) { switch (icon) { case MessageIcon.Error: return MessageBoxImage.Error; case MessageIcon.Question: return MessageBoxImage.Question; case MessageIcon.Warning: return MessageBoxImage.Warning; case MessageIcon.Information: return MessageBoxImage.Information; default: return MessageBoxImage.None; } }
        public static MessageBoxResult ToMessageBoxResult(MessageResult result) { switch (result) { case MessageResult.OK: return MessageBoxResult.OK; case MessageResult.Cancel: return MessageBoxResult.Cancel; case MessageResult.Yes: return MessageBoxResult.Yes; case MessageResult.No: return MessageBoxResult.No; default: return MessageBoxResult.None; } }
        public static MessageResult ToMessageResult(MessageBoxResult result) { switch (result) { case MessageBoxResult.OK: return MessageResult.OK; case MessageBoxResult.Cancel: return MessageResult.Cancel; case MessageBoxResult.Yes: return MessageResult.Yes; case MessageBoxResult.No: return MessageResult.No; default: return MessageResult.None; } }
        public static MessageButton ToMessageButton(MessageBoxButton button) { switch (button) { case MessageBoxButton.OKCancel: return MessageButton.OKCancel; case MessageBoxButton.YesNo: return MessageButton.YesNo; case MessageBoxButton.YesNoCancel: return MessageButton.YesNoCancel; default: return MessageButton.OK; } }
        public static MessageIcon ToMessageIcon(MessageBoxImage icon) { switch (icon) { case MessageBoxImage.Error: return MessageIcon.Error; case MessageBoxImage.Question: return MessageIcon.Question; case MessageBoxImage.Warning: return MessageIcon.Warning; case MessageBoxImage.Information: return MessageIcon.Information; default: return MessageIcon.None; } }
    }

    public interface IEventArgsConverter
    {
    }
}

namespace DevExpress.Mvvm.UI.Native
{
    public interface IWindowSurrogate
    {
        void Close();
        event CancelEventHandler Closing;
        Window RealWindow { get; }
        void Show();
        bool Activate();
        event EventHandler Activated;
        event EventHandler Deactivated;
        event EventHandler Closed;
    }
}

namespace DevExpress.Mvvm.Native
{
    public static class MayBe
    {
        public static void Do<T>(this T input, Action<T> action) where T : class { if (input != null) action(input); }
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action) { foreach (var item in source) action(item); }
    }
}

namespace DevExpress.Mvvm.POCO
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.Mvvm.LightweightPubSubMessengerExtensions
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.Mvvm.ModuleInjection
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}

namespace DevExpress.Mvvm.ModuleInjection.Native
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
    }
}
