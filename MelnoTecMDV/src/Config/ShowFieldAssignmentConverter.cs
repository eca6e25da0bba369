/*
 * Decides in a multi-binding whether field assignments are shown. The result is Visible only when
 * values[0] is a non-empty FieldMapping array and either values[1] is false or values[2] is true.
 * Missing or mistyped entries keep the defaults. Any exception, and every other case, gives
 * Collapsed, and ConvertBack returns null.
 */
using MelnoTec.DMS;
using System;
using System.Globalization;
using System.Windows.Data;

namespace TorroNix.Config
{
    /// <summary>
    /// Konvertiert den ShowObjectFields-Wert und die Liste der Zuordnungen in eine Sichtbarkeit
    /// </summary>
    public class ShowFieldAssignmentConverter : IMultiValueConverter
    {
        #region Methods

        /// <see cref="IMultiValueConverter.Convert"/>
        public Object Convert(Object[] values, Type targetType, Object parameter, CultureInfo culture)
        {
            try
            {
                FieldMapping[] fa = null;
                // Defaults used when the entry is absent or not a Boolean: show is true and
                // showIfAssignments is false.
                Boolean show = true;
                Boolean showIfAssignments = false;

                if ((values != null) && (values.Length >= 1))
                {
                    if (values[0] is FieldMapping[])
                    {
                        fa = values[0] as FieldMapping[];
                    }

                    if ((values.Length > 1) && (values[1] is Boolean))
                    {
                        show = (Boolean)values[1];
                    }

                    if ((values.Length > 2) && (values[2] is Boolean))
                    {
                        showIfAssignments = (Boolean)values[2];
                    }
                }

                // Worked example: two mappings with show true give Collapsed. Two mappings with
                // show false give Visible. An empty array always gives Collapsed.
                if ((!show || showIfAssignments) && (fa != null) && (fa.Length != 0))
                {
                    return System.Windows.Visibility.Visible;
                }
            }
            catch { }

            return System.Windows.Visibility.Collapsed;
        }

        /// <see cref="IMultiValueConverter.ConvertBack"/>
        public Object[] ConvertBack(Object value, Type[] targetTypes, Object parameter, CultureInfo culture)
        {
            return null;
        }
        #endregion

        #region Constructors

        /// <see cref="ShowFieldAssignmentConverter"/>
        public ShowFieldAssignmentConverter()
        { }
        #endregion
    }
}
