/*
 * Lets XAML set and observe keyboard focus through a nullable bool attached property that binds
 * two-way by default. Setting it to true on a focusable element queues a keyboard-focus request.
 * If the element is hidden, it is also focused once it becomes visible. The first change away from
 * null hooks the element's focus-within changes, so the real focus state is written back into the
 * property.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    public static class FocusExtension
    {
        public static readonly DependencyProperty IsKeyFocusedProperty =
            DependencyProperty.RegisterAttached("IsKeyFocused", typeof(bool?),
                typeof(FocusExtension), new FrameworkPropertyMetadata(OnIsKeyFocusedPropertyChanged)
                {
                    BindsTwoWayByDefault = true,
                });

        public static bool? GetIsKeyFocused(DependencyObject element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            return (bool?) element.GetValue(IsKeyFocusedProperty);
        }

        public static void SetIsKeyFocused(DependencyObject element, bool? value)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            element.SetValue(IsKeyFocusedProperty, value);
        }

        /// <summary>
        /// Elements that are not focusable are ignored, so no handlers are attached to them.
        /// </summary>
        private static void OnIsKeyFocusedPropertyChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs e)
        {
            var uiElement = (FrameworkElement) dependencyObject;

            if (uiElement.Focusable)
            {
                // Subscribing only on the change away from null keeps the write-back handler from
                // being attached again on later true/false changes.
                if (e.OldValue == null)
                {
                    uiElement.IsKeyboardFocusWithinChanged += OnIsKeyFocusedPropertyChanged;
                }

                if (!uiElement.IsVisible)
                {
                    uiElement.IsVisibleChanged += RegisterAndWaitElementVisible;
                }

                // Skipped when focus is already inside the element, so the write-back of true
                // after focus arrives does not request focus again.
                if (e.NewValue != null && (bool) e.NewValue && !uiElement.IsKeyboardFocusWithin)
                {
                    uiElement.Dispatcher.BeginInvoke(new Action(() => Keyboard.Focus(uiElement)),
                        DispatcherPriority.Render);
                }
            }
        }

        private static void RegisterAndWaitElementVisible(object sender, DependencyPropertyChangedEventArgs e)
        {
            var uiElement = sender as FrameworkElement;
            if (uiElement != null && uiElement.IsVisible)
            {
                if (((bool?) uiElement.GetValue(IsKeyFocusedProperty)) == true)
                {
                    uiElement.IsVisibleChanged -= RegisterAndWaitElementVisible;
                    uiElement.Focus();
                }
            }
        }

        private static void OnIsKeyFocusedPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement uiElement = (FrameworkElement) sender;
            uiElement?.Dispatcher
                .BeginInvoke(new Action(() =>
                {
                    // A null property value also counts as different; e.g. the value is true and
                    // focus has left, so false is written, and that change's own callback neither
                    // refocuses nor resubscribes.
                    if (Equals(uiElement.GetValue(IsKeyFocusedProperty), uiElement.IsKeyboardFocusWithin) != true)
                    {
                        uiElement.SetValue(IsKeyFocusedProperty, uiElement.IsKeyboardFocusWithin);
                    }
                }));
        }
    }
}
