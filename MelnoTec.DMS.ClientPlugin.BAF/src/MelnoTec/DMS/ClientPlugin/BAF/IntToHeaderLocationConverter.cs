/*
 * Maps an integer count to a DevExpress HeaderLocation for bindings, showing a top header only
 * when the count is above one; converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using DevExpress.Xpf.Core;

namespace MelnoTec.DMS.ClientPlugin.BAF
{
  public class IntToHeaderLocationConverter : IValueConverter
  {
    #region IValueConverter Members

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // Null or any non-int value gives None. 2 or more gives Top, so 0, 1 and negative counts
      // also give None.
      if (!(value is int))
        return HeaderLocation.None;

      if ((int)value > 1)
        return HeaderLocation.Top;

      return HeaderLocation.None;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }

    #endregion
  }
}
