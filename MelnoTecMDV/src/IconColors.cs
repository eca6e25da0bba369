using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

using MelnoTec.Common;

namespace TorroNix
{
    /// <summary>
    /// Provides properties to access the color and brush representation of all colors from the icon font.
    /// </summary>
    public static class IconColors
    {
        #region member fields

        /// <summary>
        /// These caches are static and unsynchronised, so they must only be used from the UI
        /// thread. A Dictionary does not support concurrent writes.
        /// </summary>
        private static readonly Dictionary<string, System.Windows.Media.SolidColorBrush> m_brushes = new Dictionary<string, System.Windows.Media.SolidColorBrush>();
        private static readonly Dictionary<string, System.Windows.Media.Color> m_colors = new Dictionary<string, System.Windows.Media.Color>();
        /// <summary>
        /// This is the fallback returned by GetColor when a string cannot be converted.
        /// </summary>
        private static readonly Color DefaultColor = Colors.Gray;

        #endregion member fields
        #region properties

        /// <summary>
        /// Gets the brush connection failed.
        /// </summary>
        /// <value>
        /// The brush connection failed.
        /// </value>
        public static SolidColorBrush BrushConnectionFailed { get { return GetBrush("#FFDB511C"); } }
        /// <summary>
        /// Gets the brush connection connected.
        /// </summary>
        /// <value>
        /// The brush connection connected.
        /// </value>
        public static SolidColorBrush BrushConnectionConnected { get { return GetBrush("#FF0DAE48"); } }
        /// <summary>
        /// Gets the brush connection disconnected.
        /// </summary>
        /// <value>
        /// The brush connection disconnected.
        /// </value>
        public static SolidColorBrush BrushConnectionDisconnected { get { return GetBrush("#FF0D69B9"); } }
        /// <summary>
        /// Gets the brush connection no connection.
        /// </summary>
        /// <value>
        /// The brush connection no connection.
        /// </value>
        public static SolidColorBrush BrushConnectionNoConnection { get { return GetBrush("#FF4C83C6"); } }
        /// <summary>
        /// Gets the brush connection no connection level1.
        /// </summary>
        /// <value>
        /// The brush connection no connection level1.
        /// </value>
        public static SolidColorBrush BrushConnectionNoConnectionLevel1 { get { return GetBrush("#FF5083B7"); } }
        /// <summary>
        /// Gets the brush connection no connection level2.
        /// </summary>
        /// <value>
        /// The brush connection no connection level2.
        /// </value>
        public static SolidColorBrush BrushConnectionNoConnectionLevel2 { get { return GetBrush("#FF34509F"); } }
        /// <summary>
        /// Gets the brush string load failed.
        /// </summary>
        /// <value>
        /// The brush string load failed.
        /// </value>
        public static SolidColorBrush BrushStringLoadFailed { get { return GetBrush("#FF4C83C6"); } }

        /// <summary>
        /// Gets the color connection failed.
        /// </summary>
        /// <value>
        /// The color connection failed.
        /// </value>
        public static Color? ColorConnectionFailed { get { return GetColor("#FFDB511C"); } }
        /// <summary>
        /// Gets the color connection connected.
        /// </summary>
        /// <value>
        /// The color connection connected.
        /// </value>
        public static Color? ColorConnectionConnected { get { return GetColor("#FF0DAE48"); } }
        /// <summary>
        /// Gets the color connection disconnected.
        /// </summary>
        /// <value>
        /// The color connection disconnected.
        /// </value>
        public static Color? ColorConnectionDisconnected { get { return GetColor("#FF0D69B9"); } }
        /// <summary>
        /// Gets the color connection no connection.
        /// </summary>
        /// <value>
        /// The color connection no connection.
        /// </value>
        public static Color? ColorConnectionNoConnection { get { return GetColor("#FF4C83C6"); } }
        /// <summary>
        /// Gets the color connection no connection level1.
        /// </summary>
        /// <value>
        /// The color connection no connection level1.
        /// </value>
        public static Color? ColorConnectionNoConnectionLevel1 { get { return GetColor("#FF5083B7"); } }
        /// <summary>
        /// Gets the color connection no connection level2.
        /// </summary>
        /// <value>
        /// The color connection no connection level2.
        /// </value>
        public static Color? ColorConnectionNoConnectionLevel2 { get { return GetColor("#FF34509F"); } }
        /// <summary>
        /// Gets the color load failed.
        /// </summary>
        /// <value>
        /// The color load failed.
        /// </value>
        public static Color? ColorLoadFailed { get { return GetColor("#FF4C83C6"); } }

        #endregion properties
        #region private methods

        private static System.Windows.Media.Color GetColor(string color)
        {
            // TryGetValue resets color2 to default(Color) on a miss, which is transparent black,
            // not DefaultColor. A string that fails to convert therefore returns transparent
            // black. That failure is not cached, so it is retried and logged on every access.
            System.Windows.Media.Color color2 = DefaultColor;

            if (!m_colors.TryGetValue(color, out color2))
            {
                try
                {
                    color2 = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(color);
                    // Only strings that convert successfully are cached. Each valid string is
                    // converted once.
                    m_colors.Add(color, color2);
                }
                catch (System.FormatException)
                {
                    Logging.WriteDebug("Unmapped color! ({0})", color);
                }
                catch (Exception e)
                {
                    Logging.WriteException(e);
                }
            }

            return color2;
        }

        private static System.Windows.Media.SolidColorBrush GetBrush(string color)
        {
            // A failed conversion leaves brush null, and the null is cached below. Later calls
            // with the same string return null without logging again.
            System.Windows.Media.SolidColorBrush brush = null;

            // The cache is keyed by the exact string, so the same colour written differently, such
            // as in lower case, gets its own cache entry.
            if (!m_brushes.TryGetValue(color, out brush))
            {
                try
                {
                    // Brushes in the cache are shared by every caller. They are not frozen, so a
                    // caller that changes one changes it for every user.
                    brush = (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFrom(color);
                }
                catch (NotSupportedException)
                {
                    Logging.WriteDebug("Unmapped color! ({0})", color);
                }
                catch (Exception e)
                {
                    Logging.WriteException(e);
                }

                // Adding after the try block caches both successes and failures. Since a miss on
                // this key was just checked, Add does not throw on the single UI thread.
                m_brushes.Add(color, brush);
            }

            return brush;
        }
        #endregion


    }
}
