/*
 * Formats a FolderInfo for WPF binding as a backslash-wrapped path, one way only. For example,
 * Path "A\B" with Name "C" gives "\A\B\C\", and an empty Path gives "\C\". A folder with Id "0", a
 * null or any other value gives "\".
 */
using System;
using System.Windows.Data;
using MelnoTec.DMS.Connection.Types;

namespace TorroNix.Config
{
  public class FolderDisplayConverter : IValueConverter
  {
    public FolderDisplayConverter()
    {
    }

    #region IValueConverter Members

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value is FolderInfo)
      {
        var folder = value as FolderInfo;

        if (!string.Equals(folder.Id, "0"))
        {
          if (string.IsNullOrEmpty(folder.Path))
            return "\\" + folder.Name + "\\";
          else
            return "\\" + folder.Path + "\\" + folder.Name + "\\";
        }
      }

      return "\\";
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return null;
    }
    #endregion
  }
}
