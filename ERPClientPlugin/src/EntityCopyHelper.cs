/*
 * Turns entity field values into display text for copying, as one cell or as a delimiter-joined
 * row. The public GetCellValue and GetRowValue overloads pick columns, and the GetColumnValue
 * overloads read the raw value: by reflection for ERPViewEntity, by key lookup for ExpandoObject.
 * The central GetValue then formats that value by the column's data type, and expression columns
 * are formatted by their storage type instead. In row mode, any text containing a newline, a
 * carriage return or the delimiter is wrapped in double quotes, while a single cell is never
 * quoted.
 */
using MelnoTec.Common;
using MelnoTec.DMS.ClientPlugin.Base;
using MelnoTec.DMS.ClientPlugin.ERP.Models;
using MelnoTec.ERP.Connection;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
  internal static class EntityCopyHelper
  {
    public static string GetCellValue(this ERPViewEntity entity, string fieldName, IEnumerable<ERPViewColumn> columns, ConnectionAddon addon)
    {
      // Takes the first column whose FieldName matches exactly; an unknown field yields an empty
      // string instead of an error.
      var column = columns.FirstOrDefault(a => a.FieldName == fieldName);
      if (column == null) return string.Empty;

      // The empty special-character array means a single copied cell is never wrapped in quotes.
      return GetColumnValue(entity, column, addon, new string[0]);
    }
    public static string GetCellValue(this ERPViewEntity entity, string fieldName, IEnumerable<IColumnInfo> columns, ConnectionAddon addon)
    {
      var column = columns.FirstOrDefault(a => a.FieldName == fieldName);
      if (column == null) return string.Empty;

      return GetColumnValue(entity, column, addon, new string[0]);
    }
    public static string GetCellValue(this ExpandoObject entity, string fieldName, IEnumerable<IColumnInfo> columns, ConnectionAddon addon)
    {
      var column = columns.FirstOrDefault(a => a.FieldName == fieldName);
      if (column == null) return string.Empty;

      return GetColumnValue(entity, column, addon, new string[0]);
    }
    public static string GetRowValue(this ExpandoObject entity, string delimiter, IEnumerable<IColumnInfo> columns, ConnectionAddon addon)
    {
      // Only visible columns contribute, in the order of the sequence, so hidden columns leave no
      // empty field; for example, "a" and "b\nc" with delimiter "\t" give a\t"b\nc".
      var data = new List<string>();

      foreach (var column in columns.Where(a => a.VisibleColumn))
        data.Add(GetColumnValue(entity, column, addon, new[] { "\n", "\r", delimiter }));

      return string.Join(delimiter, data);
    }
    public static string GetRowValue(this ERPViewEntity entity, string delimiter, IEnumerable<IColumnInfo> columns, ConnectionAddon addon)
    {
      var data = new List<string>();

      foreach (var column in columns.Where(a => a.VisibleColumn))
        data.Add(GetColumnValue(entity, column, addon, new[] { "\n", "\r", delimiter }));

      return string.Join(delimiter, data);
    }
    public static string GetRowValue(this ERPViewEntity entity, string delimiter, IEnumerable<ERPViewColumn> columns, ConnectionAddon addon)
    {
      var data = new List<string>();

      // This overload decides visibility by column State rather than by a VisibleColumn flag.
      foreach (var column in columns.Where(a => a.State == ColumnState.Visible))
        data.Add(GetColumnValue(entity, column, addon, new[] { "\n", "\r", delimiter }));

      return string.Join(delimiter, data);
    }

    // COLUMN
    private static string GetColumnValue(ERPViewEntity ent, ERPViewColumn column, ConnectionAddon addon, string[] kSpecialChars)
    {
      var value = GetValue(ent, column.FieldName);
      // A missing property or a null value gives an empty cell, so the formatting GetValue below
      // never receives null.
      if (value == null) return string.Empty;
      return GetValue(value, column.DataType, column.StorageType, addon, column.Configuration, kSpecialChars);
    }
    private static string GetColumnValue(ERPViewEntity ent, IColumnInfo column, ConnectionAddon addon, string[] kSpecialChars)
    {
      var value = GetValue(ent, column.FieldName);
      if (value == null) return string.Empty;
      return GetValue(value, column.DataType, column.StorageType, addon, column.Config, kSpecialChars);
    }
    private static string GetColumnValue(ExpandoObject ent, IColumnInfo column, ConnectionAddon addon, string[] kSpecialChars)
    {
      var value = GetValue(ent, column.FieldName);
      if (value == null) return string.Empty;
      return GetValue(value, column.DataType, column.StorageType, addon, column.Config, kSpecialChars);
    }

    // VALUE
    private static string GetValue(object value, ERPDataType type, ERPStorageType storage, ConnectionAddon addon, Dictionary<string, string> config, string[] kSpecialChars)
    {
      var retVal = string.Empty;

      // Date and time patterns come from CurrentCulture, so the copied text follows the user's
      // locale: DateTime uses the short date, Time the long time and Date the long date.
      switch (type)
      {
        case ERPDataType.Boolean:
          retVal = GetBooleanValue(value);
          break;

        case ERPDataType.DateTime:
          retVal = GetDateTimeValue(value, CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
          break;
        case ERPDataType.Time:
          retVal = GetDateTimeValue(value, CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern);
          break;
        case ERPDataType.Date:
          retVal = GetDateTimeValue(value, CultureInfo.CurrentCulture.DateTimeFormat.LongDatePattern);
          break;

        case ERPDataType.DMSFile:
        case ERPDataType.DMSDocument:
        case ERPDataType.DMSFolder:
          // Link columns dereference addon.Connection, so addon must be non-null whenever such a
          // column is copied.
          retVal = GetLinkValue(value, addon.Connection);
          break;

        case ERPDataType.Decimal:
          retVal = GetDecimalValue(value, config);
          break;
        case ERPDataType.Integer:
          retVal = GetIntegerValue(value, config);
          break;
        case ERPDataType.ERPExpression:
          retVal = GetExpressionValue(value, storage, config);
          break;

        default:
          retVal = value.ToString();
          break;
      }

      // The check stops at the first special string found; without quoting, an embedded delimiter
      // or line break would split the pasted row into extra fields or lines.
      var containsSpecial = false;
      foreach (var specialChar in kSpecialChars)
        if (retVal.Contains(specialChar))
        {
          containsSpecial = true;
          break;
        }

      if (containsSpecial)
        retVal = "\"" + retVal + "\"";

      return retVal;
    }
    private static string GetExpressionValue(object value, ERPStorageType storage, Dictionary<string, string> config)
    {
      switch (storage)
      {
        case ERPStorageType.Boolean:
          return GetBooleanValue(value);

        case ERPStorageType.DateTime:
          // The configured DateType selects the pattern, and any value other than Time or DateTime
          // falls through to the short date.
          var dateFormat = Helper.ConvertDateType(config.GetStringValue(ERPConfigKeys.DateType));
          switch (dateFormat)
          {
            case ERPExpressionDateType.Time:
              return GetDateTimeValue(value, CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern);
            case ERPExpressionDateType.DateTime:
              return GetDateTimeValue(value, CultureInfo.CurrentCulture.DateTimeFormat.LongDatePattern);
            default:
              return GetDateTimeValue(value, CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
          }

        case ERPStorageType.Decimal:
          return GetDecimalValue(value, config);

        case ERPStorageType.Integer:
          return GetIntegerValue(value, config);

        default:
          return value.ToString();
      }
    }

    private static string GetIntegerValue(object value, Dictionary<string, string> config)
    {
      // Integers read the same DecimalFormat key as decimals, and the format applies only to a
      // boxed int, so a long falls back to plain ToString.
      var format = config.GetStringValue(ERPConfigKeys.DecimalFormat);
      if (!string.IsNullOrEmpty(format) && value is int intVal)
        return intVal.ToString(format);

      return value.ToString();
    }

    private static string GetDecimalValue(object value, Dictionary<string, string> config)
    {
      var format = config.GetStringValue(ERPConfigKeys.DecimalFormat);
      // The format is applied with the current culture and only to a boxed decimal; a double or
      // float falls back to ToString.
      if (!string.IsNullOrEmpty(format) && value is decimal decVal)
        return decVal.ToString(format);

      return value.ToString();
    }

    private static string GetBooleanValue(object value)
    {
      // A true value becomes "X" and false becomes "-"; any non-bool value, including a string,
      // gives an empty cell.
      if (value is bool boolVal)
        return boolVal ? "X" : "-";

      return string.Empty;
    }

    private static string GetDateTimeValue(object value, string format)
    {
      // Only a boxed DateTime is formatted; strings or other date types give an empty cell.
      if (value is System.DateTime dateVal)
        return dateVal.ToString(format);

      return string.Empty;
    }

    private static string GetLinkValue(object value, MelveVoConnection cnn)
    {
      // Lookup failures are logged and produce an empty cell, so one bad link does not abort
      // copying a whole row.
      if (value is string strVal && !string.IsNullOrEmpty(strVal))
      {
        try { return cnn.GetLinkLink(strVal); }
        catch (System.Exception ex) { Logging.WriteException(ex); }
      }

      return string.Empty;
    }

    // DYNAMIC
    public static object GetValue(this ERPViewEntity entity, string field)
    {
      // GetProperty(string) matches a public property name case-sensitively; a name that is not a
      // property yields null, and the caller treats that as an empty cell.
      var propInfo = entity.GetType().GetProperty(field);
      if (propInfo == null) return null;

      return propInfo.GetValue(entity);
    }
    public static object GetValue(this ExpandoObject entity, string field)
    {
      // ExpandoObject implements IDictionary<string, object>, so its members are read as
      // case-sensitive keys.
      IDictionary<string, object> data = entity;
      if (data != null && data.ContainsKey(field)) return data[field];
      return null;
    }
    public static bool HasProperty(this ERPViewEntity entity, string field)
    {
      return entity.GetType().GetProperty(field) != null;
    }
  }
}
