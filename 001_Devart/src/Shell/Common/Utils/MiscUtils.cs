using System;
using System.Data.SqlTypes;

namespace Devart.Shell.Common.Utils
{
  public static partial class MiscUtils
  {
    /// <summary>
    /// True for null, DBNull and a null SQL value (INullable).
    /// </summary>
    public static bool IsNull(object value)
    {
      if (value == null || value is DBNull)
        return true;
      INullable nullable = value as INullable;
      return nullable != null && nullable.IsNull;
    }
  }
}
