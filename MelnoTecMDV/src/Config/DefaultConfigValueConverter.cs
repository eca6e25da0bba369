/*
 * Supplies the fallback conversion for config values: equality that tolerates nulls, string
 * conversion through the type's TypeDescriptor converter, and copying. Conversion failures are
 * logged and replaced by a default instead of being thrown.
 */
using System;
using System.ComponentModel;
using MelnoTec.Common;
using TorroNix;
using MelnoTec.Common.Expression;

namespace TorroNix.Config
{
  class DefaultConfigValueConverter<T> : Singleton<DefaultConfigValueConverter<T>>, IConfigValueConverter<T>
  {
    public bool Equal(T a, T b)
    {
      // When both are null, ReferenceEquals gives true. When only a is null, b.Equals(null) is
      // asked, so no method is called on a null reference.
      return object.ReferenceEquals(a, b)
        ? true
        : a == null
          ? b.Equals(a)
          : a.Equals(b);
    }

    public T FromString(string value, T defaultValue)
    {
      try
      {
        return value == null
          ? defaultValue
          : (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(value);
      }
      catch (Exception e)
      {
        Logging.WriteException(e);
      }
      return defaultValue;
    }

    public string ToString(T value)
    {
      try
      {
        return value == null ? null : TypeDescriptor.GetConverter(typeof(T)).ConvertToString(value);
      }
      catch (Exception e)
      {
        Logging.WriteException(e);
      }
      return null;
    }

    public T Clone(T value)
    {
      if (typeof(T).IsValueType || typeof(T) == typeof(string))
        return value;
      if (value is ICloneable)
        return (T)(value as ICloneable).Clone();
      // Any other type is copied by writing it to a string and parsing it back. If either step
      // fails, the result is default(T).
      return value == null
        ? value
        : FromString(ToString(value), default(T));
    }
  }
}
