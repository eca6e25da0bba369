// Stand-in for DevExpress (DevExpress.Mvvm.UI and helper namespaces): notification service, converters and the
// window surrogate contract that callers use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using DevExpress.Mvvm.UI.Interactivity;

namespace DevExpress.Mvvm
{
    public static class MessageBoxServicePlatformExtensions
    {
    }

    public interface INotification
    {
    }

    public interface INotificationService
    {
    }

    public enum NotificationResult { None, Activated, Dropped, TimedOut, ApplicationHidden, UserCanceled }

    public interface IDocument
    {
    }

    public interface ISplashScreenManagerService
    {
    }
}

namespace DevExpress.Mvvm.UI
{
    public static class LayoutTreeHelper
    {
    }

    public class NotificationService : ServiceBase, INotificationService
    {
    }

    public enum NotificationPosition { BottomRight, TopRight }

    public static class MessageBoxEnumsConverter
    {
    }

    public interface IEventArgsConverter
    {
    }
}

namespace DevExpress.Mvvm.UI.Native
{
    public interface IWindowSurrogate
    {
    }
}

namespace DevExpress.Mvvm.Native
{
    // Imported by callers; none of its types is used.
    internal static class NamespaceMarker
    {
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
