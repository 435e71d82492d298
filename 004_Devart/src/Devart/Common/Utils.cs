using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Net;

namespace Devart.Common
{
  /// <summary>
  /// Small helpers shared by the driver classes.
  /// </summary>
  internal static class Utils
  {
    public static bool MonoDetected
    {
      get { return Type.GetType("Mono.Runtime") != null; }
    }

    public static bool IsEmpty(string value)
    {
      return value == null || value.Length == 0;
    }

    public static void CheckArgumentNull(object value, string name)
    {
      if (value == null)
        throw new ArgumentNullException(name);
    }

    /// <summary>
    /// Throws unless the connection is open.
    /// </summary>
    public static void CheckConnectionOpen(IDbConnection connection)
    {
      if (connection == null || connection.State != ConnectionState.Open)
        throw new InvalidOperationException(MessageResources.GetString("ConnMustOpen"));
    }

    public static Hashtable CreateHashtable(bool caseInsensitive)
    {
      if (caseInsensitive)
        return new Hashtable(StringComparer.OrdinalIgnoreCase);
      return new Hashtable();
    }

    public static bool TryGetValue(Hashtable table, string key, out object value)
    {
      if (table.ContainsKey(key))
      {
        value = table[key];
        return true;
      }
      value = null;
      return false;
    }

    /// <summary>
    /// Whether the two strings are equal, optionally ignoring case.
    /// </summary>
    public static bool Compare(string a, string b, bool ignoreCase)
    {
      return string.Compare(a, b, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal) == 0;
    }

    public static string ToLowerInvariant(string value)
    {
      return value == null ? null : value.ToLowerInvariant();
    }

    public static object GetWeakTarget(WeakReference reference)
    {
      return reference == null ? null : reference.Target;
    }

    public static void SetWeakTarget(ref WeakReference reference, object value)
    {
      reference = value == null ? null : new WeakReference(value);
    }

    public static bool IsIpAddress(string host)
    {
      IPAddress address;
      return host != null && IPAddress.TryParse(host, out address);
    }

    public static bool IsNumber(string value)
    {
      int result;
      return TryParse(value, out result);
    }

    public static bool TryParse(string value, out int result)
    {
      return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result);
    }
  }
}
