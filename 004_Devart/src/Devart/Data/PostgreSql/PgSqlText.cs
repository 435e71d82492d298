using System;
using System.Data.SqlTypes;
using System.Text;

namespace Devart.Data.PostgreSql
{
  /// <summary>
  /// A text value together with the encoding it travels in.
  /// </summary>
  [Serializable]
  public class PgSqlText : INullable
  {
    private readonly string value;
    private readonly Encoding encoding;

    public static readonly PgSqlText Null = new PgSqlText(null);

    public PgSqlText(string value)
      : this(value, Encoding.UTF8)
    {
    }

    public PgSqlText(string value, Encoding encoding)
    {
      this.value = value;
      this.encoding = encoding ?? Encoding.UTF8;
    }

    /// <summary>isUnicode selects UTF-8, otherwise the system's default encoding.</summary>
    public PgSqlText(string value, bool isUnicode)
      : this(value, isUnicode ? Encoding.UTF8 : Encoding.Default)
    {
    }

    public bool IsNull { get { return value == null; } }

    public string Value
    {
      get
      {
        if (IsNull)
          throw new SqlNullValueException();
        return value;
      }
    }

    public Encoding Encoding { get { return encoding; } }

    public override string ToString()
    {
      return value ?? string.Empty;
    }

    public override bool Equals(object obj)
    {
      PgSqlText other = obj as PgSqlText;
      return other != null && other.value == value;
    }

    public override int GetHashCode()
    {
      return value == null ? 0 : value.GetHashCode();
    }
  }
}
