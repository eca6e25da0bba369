/*
 * Lets XAML opt an element into a shared DevExpress theme through the UseCommonTheme attached
 * property, and exposes the shared theme name, color and brush. When the property turns true, a
 * ThemeApplier holding the element is queued on the element's dispatcher, and its ApplyTheme
 * writes CommonThemeName into DevExpress's ThemeName property on that element. The theme name is
 * taken from a CommonThemeAttribute on the calling assembly, then on the entry assembly, and
 * otherwise from a built-in default. The color and brush are parsed lazily from CommonColorHex and
 * cached per thread.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using DevExpress.Xpf.Core;


namespace MelnoTec.Common.WPF
{

    public class ThemeManager : DependencyObject
    {
        /// <summary>
        /// ThreadStatic gives each thread its own cached instance, so a brush built on one UI
        /// thread is not handed to code running on another.
        /// </summary>
        [ThreadStatic()]
        private static SolidColorBrush s_CommonBrush;
        public static readonly DependencyProperty UseCommonThemeProperty = DependencyProperty.RegisterAttached(StringResolver.GetString(-758236384), typeof(bool), typeof(ThemeManager), new PropertyMetadata(false, new PropertyChangedCallback(OnUseCommonThemeChanged)));
        [ThreadStatic()]
        private static Color? s_CommonColor = default(Color?);
        
        public static bool GetUseCommonTheme(DependencyObject d)
        {
            return (bool)d.GetValue(UseCommonThemeProperty);
        }

        public static void SetUseCommonTheme(DependencyObject d, bool value)
        {
            d.SetValue(UseCommonThemeProperty, value);
        }

        private static void OnUseCommonThemeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ThemeManager.ThemeApplier applier = new ThemeManager.ThemeApplier();
            applier.target = d;
            // Only a change to true does anything; setting the property back to false leaves the
            // already applied theme on the element.
            if ((bool)e.NewValue)
            {
                // Queued with BeginInvoke instead of being run now, so the theme name is written
                // after the dispatcher's current work has finished.
                applier.target.Dispatcher.BeginInvoke(new Action(applier.ApplyTheme));
            }
        }

        public static string CommonThemeName
        {
            get
            {
                string themeName = null;
                try
                {
                    // GetCallingAssembly reports the assembly whose code called this getter; on
                    // the ApplyTheme path that is this library, and the entry assembly is
                    // consulted only when that lookup yields a blank name.
                    Assembly callingAssembly = Assembly.GetCallingAssembly();
                    themeName = callingAssembly?.GetCustomAttribute<CommonThemeAttribute>()?.ThemeName;
                    if (string.IsNullOrWhiteSpace(themeName))
                    {
                        Assembly entryAssembly = Assembly.GetEntryAssembly();
                        themeName = entryAssembly?.GetCustomAttribute<CommonThemeAttribute>()?.ThemeName;
                    }
                }
                catch
                {
                }

                // Reflection failures are swallowed above, so a failure, a missing attribute or a
                // blank ThemeName all end here with the resolved default name.
                if (string.IsNullOrWhiteSpace(themeName))
                {
                    themeName = StringResolver.GetString(-758236403);
                }

                return themeName;
            }
        }

        public static string CommonColorHex
        {
            get
            {
                return StringResolver.GetString(-758236299);
            }
        }

        public static SolidColorBrush CommonBrush
        {
            get
            {
                // Parsed once per thread from CommonColorHex; later calls on the same thread
                // return the same brush instance.
                if (s_CommonBrush == null)
                {
                    s_CommonBrush = (SolidColorBrush)new BrushConverter().ConvertFrom(CommonColorHex);
                }

                return s_CommonBrush;
            }
        }

        public static Color CommonColor
        {
            get
            {
                if (!s_CommonColor.HasValue)
                {
                    s_CommonColor = new Color?((Color)ColorConverter.ConvertFromString(CommonColorHex));
                }

                return s_CommonColor.Value;
            }
        }

        private sealed class ThemeApplier
        {
            public DependencyObject target;
            public ThemeApplier()
            {
            }

            internal void ApplyTheme()
            {
                target.SetValue(DevExpress.Xpf.Core.ThemeManager.ThemeNameProperty, ThemeManager.CommonThemeName);
            }
        }
    }
}
