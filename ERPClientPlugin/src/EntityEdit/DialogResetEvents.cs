/*
 * Defines two WPF routed events, ResetScroll and ResetSize, with static helpers that attach and
 * detach handlers. The helpers follow the Add…Handler/Remove…Handler naming that WPF uses for
 * attached events. Both events use the direct strategy, so only handlers on the element that
 * raises the event run.
 */
using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.ERP.EntityEdit
{
    public static class DialogResetEvents
    {
        public static readonly RoutedEvent ResetScrollEvent = EventManager.RegisterRoutedEvent(
            "ResetScroll",
            RoutingStrategy.Direct,
            typeof(RoutedEventHandler),
            typeof(DialogResetEvents));

        /// <summary>
        /// Unlike ResetScroll, this event is registered with FrameworkElement as its owner type;
        /// the helpers below still attach it to any UIElement.
        /// </summary>
        public static readonly RoutedEvent ResetSizeEvent = EventManager.RegisterRoutedEvent(
            "ResetSize",
            RoutingStrategy.Direct,
            typeof(RoutedEventHandler),
            typeof(FrameworkElement));

        /// <summary>
        /// Handlers are attached only when d is a UIElement; any other DependencyObject is ignored
        /// without an error, and the same holds for the other three helpers.
        /// </summary>
        public static void AddResetScrollHandler(DependencyObject d, RoutedEventHandler handler)
        {
            if (d is UIElement ui)
            {
                ui.AddHandler(ResetScrollEvent, handler);
            }
        }

        public static void RemoveResetScrollHandler(DependencyObject d, RoutedEventHandler handler)
        {
            if (d is UIElement ui)
            {
                ui.RemoveHandler(ResetScrollEvent, handler);
            }
        }

        public static void AddResetSizeHandler(DependencyObject d, RoutedEventHandler handler)
        {
            if (d is UIElement ui)
            {
                ui.AddHandler(ResetSizeEvent, handler);
            }
        }

        public static void RemoveResetSizeHandler(DependencyObject d, RoutedEventHandler handler)
        {
            if (d is UIElement ui)
            {
                ui.RemoveHandler(ResetSizeEvent, handler);
            }
        }
    }
}
