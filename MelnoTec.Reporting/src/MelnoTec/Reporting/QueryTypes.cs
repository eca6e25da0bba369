/*
 * Two report data sources that supply display names through DevExpress IDisplayNameProvider.
 * NamedDataSet is a DataSet whose field captions come from its FieldNames rules: Complete and End
 * rules are indexed by the last two characters of their pattern in a lazily built 255 by 255
 * table, and Beginn and Regex rules are tried afterwards in list order. ReportDataSource<T> is a
 * list of T that walks a field path through T's properties, stepping into collection element
 * types, and reads DisplayNameAttribute and FieldImageAttribute from the last property.
 */
using DevExpress.Data;
using DevExpress.Xpf.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Media;

namespace MelnoTec.Reporting;

public class NamedDataSet : System.Data.DataSet, IDisplayNameProvider
{
    private string _name;
    /// <summary>
    /// Built on the first lookup and never rebuilt, as is _defaultNames, so FieldNames must be
    /// complete before the first GetFieldDisplayName call.
    /// </summary>
    private List<FieldName>[][] _dict = null;
    private IEnumerable<FieldName> _defaultNames = null;

    private readonly List<FieldName> _FieldNames = new();
    public List<FieldName> FieldNames
    {
        get
        {
            return _FieldNames;
        }
    }

    public NamedDataSet(string name)
    {
        _name = name;
    }

    public string GetDataSourceDisplayName()
    {
        return _name;
    }

    private List<FieldName>[][] GetDict()
    {
        if (_dict == null)
        {
            _dict = new List<FieldName>[255][];
            for (int i = 0; i < 255; i++)
            {
                _dict[i] = new List<FieldName>[255];
                for (int j = 0; j < 255; j++)
                {
                    _dict[i][j] = new List<FieldName>();
                }
            }

            foreach (var fn in FieldNames.Where(c => c.Matching == MatchingType.Complete || c.Matching == MatchingType.End))
            {
                var p = GeneratePadding(fn.Pattern);
                _dict[p[0]][p[1]].Add(fn);
            }
        }
        return _dict;
    }

    /// <summary>
    /// Takes the last two characters in reverse order as bytes, left-padding shorter text with NUL.
    /// Examples: Order.Total ends in "al" and gives {108, 97}; "x" gives {120, 0}; an empty string
    /// gives {0, 0}.
    /// </summary>
    private byte[] GeneratePadding(string text)
    {
        if (text.Length < 2)
        {
            text = text.PadLeft(2, '\0');
        }

        var data = text.Substring(text.Length - 2).Reverse().ToArray();
        return System.Text.Encoding.UTF8.GetBytes(data);
    }

    private IEnumerable<FieldName> GetDefaultNames()
    {
        if (_defaultNames == null)
        {
            _defaultNames = FieldNames.Where(c => c.Matching == MatchingType.Beginn || c.Matching == MatchingType.Regex).ToArray();
        }
        return _defaultNames;
    }

    /// <summary>
    /// Joins the accessors with dots and tries only the Complete and End rules whose pattern ends
    /// in the same two characters, then the Beginn and Regex rules in FieldNames order; the first
    /// IsMatch wins. With no match the last accessor is returned, e.g. Total for Order.Total.
    /// </summary>
    public string GetFieldDisplayName(string[] fieldAccessors)
    {
        var fields = string.Join(".", fieldAccessors);
        var padding = GeneratePadding(fields);

        var fieldNames = GetDict();
        var names = fieldNames[padding[0]][padding[1]];
        foreach (var name in names)
        {
            if (name.IsMatch(fields))
                return name.Name;
        }

        foreach (var name in GetDefaultNames())
        {
            if (name.IsMatch(fields))
                return name.Name;
        }
        return fieldAccessors[fieldAccessors.Length - 1];
    }


}

public class ReportDataSource<T> : List<T>, IDisplayNameProvider, IFieldIconProvider
{
    string m_dataSourceName;
    public ReportDataSource(string name)
    {
        m_dataSourceName = name;
    }
    public string GetDataSourceDisplayName()
    {
        return m_dataSourceName;
    }
    /// <summary>
    /// Walks the path one property at a time from T: a collection property moves to its element
    /// type, any other reference type to the property type. It returns string.Empty for an unknown
    /// property or a value type before the end, and null for an empty path. Example: {Lines, Price}
    /// on an Order with List&lt;Line&gt; Lines reads Price's DisplayName on Line, or returns Price.
    /// </summary>
    public string GetFieldDisplayName(string[] fieldAccessors)
    {
        var type = typeof(T);
        for (int i = 0; i < fieldAccessors.Length; i++)
        {
            var prop = type.GetProperty(fieldAccessors[i]);
            if (prop == null)
            {
                return string.Empty;
            }
            else
            {
                if (i == fieldAccessors.Length - 1)
                {
                    return prop.GetCustomAttributes<DisplayNameAttribute>(false).FirstOrDefault()?.DisplayName ?? fieldAccessors.Last();
                }

                if (prop.PropertyType.IsGenericType &&
                    prop.PropertyType.GetInterfaces().Any(c => c.IsGenericType && c.GetGenericTypeDefinition() == typeof(IEnumerable<>) && c.GetGenericArguments()[0] == prop.PropertyType.GetGenericArguments()[0]))
                {
                    type = prop.PropertyType.GetGenericArguments()[0];
                }
                else if (prop.PropertyType.IsValueType)
                    return string.Empty;
                else type = prop.PropertyType;
            }
        }
        return null;
    }

    /// <summary>
    /// Same path walk as GetFieldDisplayName; the last property's FieldImageAttribute picks one of
    /// the bundled images, while a broken path, a missing attribute or Default yields null. A new
    /// BitmapImage is created on each call.
    /// </summary>
    public virtual ImageSource GetFieldIcon(string[] fieldAccessors)
    {
        var type = typeof(T);
        for (int i = 0; i < fieldAccessors.Length; i++)
        {
            var prop = type.GetProperty(fieldAccessors[i]);
            if (prop == null)
            {
                return null;
            }
            else
            {
                if (i == fieldAccessors.Length - 1)
                {
                    var imageAttribute = prop.GetCustomAttributes<FieldImageAttribute>(false).FirstOrDefault();
                    if (imageAttribute == null)
                        return null;

                    switch (imageAttribute.Type)
                    {
                        case FieldImageType.Default:
                            return null;
                        case FieldImageType.SystemFields:
                            return new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/MelnoTec.Reporting;component/Images/Sys.png"));
                        case FieldImageType.Folder:
                            return new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/MelnoTec.Reporting;component/Images/Folder.png"));
                        case FieldImageType.File:
                            return new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/MelnoTec.Reporting;component/Images/DocSubdataset.png"));
                        default:
                            return null;
                    }

                }

                if (prop.PropertyType.IsGenericType &&
                    prop.PropertyType.GetInterfaces().Any(c => c.IsGenericType && c.GetGenericTypeDefinition() == typeof(IEnumerable<>) && c.GetGenericArguments()[0] == prop.PropertyType.GetGenericArguments()[0]))
                {
                    type = prop.PropertyType.GetGenericArguments()[0];
                }
                else if (prop.PropertyType.IsValueType)
                    return null;
                else type = prop.PropertyType;
            }
        }
        return null;
    }
}
