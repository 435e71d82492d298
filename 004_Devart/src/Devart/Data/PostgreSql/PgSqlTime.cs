using System;
using System.Data.SqlTypes;
using System.Globalization;
using System.Text;

namespace Devart.Data.PostgreSql
{
  /// <summary>
  /// A PostgreSQL time or timetz value: microseconds since midnight (up to 24:00:00) and, for
  /// timetz, the zone offset.
  /// </summary>
  [Serializable]
  public struct PgSqlTime : IComparable, INullable
  {
    private const long MicrosecondsPerDay = 86400000000L;

    private long microseconds;
    private bool notNull;
    private bool hasTimeZone;
    private int offsetSeconds;

    public static readonly PgSqlTime Null = new PgSqlTime();
    public static readonly PgSqlTime MinValue = new PgSqlTime(0, TimeSpan.MinValue);
    public static readonly PgSqlTime MaxValue = new PgSqlTime(MicrosecondsPerDay, TimeSpan.MinValue);

    /// <summary>Creates a time; TimeSpan.MinValue as the zone means a time without time zone.</summary>
    public PgSqlTime(long microseconds, TimeSpan timeZone)
    {
      this.microseconds = microseconds;
      notNull = true;
      hasTimeZone = timeZone != TimeSpan.MinValue;
      offsetSeconds = hasTimeZone ? (int)timeZone.TotalSeconds : 0;
    }

    public bool IsNull { get { return !notNull; } }

    /// <summary>The zone offset east of UTC, or TimeSpan.MinValue for a time without time zone.</summary>
    public TimeSpan TimeZone
    {
      get { return hasTimeZone ? TimeSpan.FromSeconds(offsetSeconds) : TimeSpan.MinValue; }
    }

    public TimeSpan Value
    {
      get
      {
        if (IsNull)
          throw new SqlNullValueException();
        return new TimeSpan(microseconds * 10);
      }
    }

    /// <summary>Parses the text the server sends: "12:34:56", "12:34:56.5", "12:34:56.123456+05:30".</summary>
    public static PgSqlTime Parse(string value)
    {
      if (value == null)
        throw new ArgumentNullException("value");
      string s = value.Trim();
      int pos = 0;
      int offset;
      bool zoned;
      long micro = ParseTimeOfDay(s, ref pos, out offset, out zoned);
      if (pos != s.Length)
        throw new FormatException("Invalid time value: " + value);
      return new PgSqlTime(micro, zoned ? TimeSpan.FromSeconds(offset) : TimeSpan.MinValue);
    }

    /// <summary>Reads hh:mm[:ss[.ffffff]] and an optional offset; returns microseconds since midnight.</summary>
    internal static long ParseTimeOfDay(string s, ref int pos, out int offset, out bool zoned)
    {
      int hour = PgSqlTimeStamp.ReadNumber(s, ref pos, s);
      PgSqlTimeStamp.Expect(s, ref pos, ':', s);
      int minute = PgSqlTimeStamp.ReadNumber(s, ref pos, s);
      int second = 0;
      long fraction = 0;
      if (pos < s.Length && s[pos] == ':')
      {
        pos++;
        second = PgSqlTimeStamp.ReadNumber(s, ref pos, s);
        if (pos < s.Length && s[pos] == '.')
        {
          pos++;
          long scale = 100000;
          int start = pos;
          while (pos < s.Length && char.IsDigit(s[pos]))
          {
            fraction += (s[pos] - '0') * scale;
            scale /= 10;
            pos++;
          }
          if (pos == start)
            throw new FormatException("Invalid time value: " + s);
        }
      }
      if (minute > 59 || second > 60 || hour * 3600L + minute * 60 + second > 86400)
        throw new FormatException("Invalid time value: " + s);
      zoned = false;
      offset = 0;
      if (pos < s.Length && (s[pos] == '+' || s[pos] == '-'))
      {
        zoned = true;
        offset = ParseOffset(s, ref pos, s);
      }
      return (hour * 3600L + minute * 60 + second) * 1000000L + fraction;
    }

    /// <summary>Reads a zone offset: +hh, -hh:mm, +hh:mm:ss or +hhmm; returns seconds east of UTC.</summary>
    internal static int ParseOffset(string s, ref int pos, string value)
    {
      int sign = 1;
      if (pos < s.Length && (s[pos] == '+' || s[pos] == '-'))
        sign = s[pos++] == '-' ? -1 : 1;
      int start = pos;
      int hours = PgSqlTimeStamp.ReadNumber(s, ref pos, value);
      int minutes = 0, seconds = 0;
      if (pos - start == 4)
      {
        minutes = hours % 100;
        hours /= 100;
      }
      else if (pos < s.Length && s[pos] == ':')
      {
        pos++;
        minutes = PgSqlTimeStamp.ReadNumber(s, ref pos, value);
        if (pos < s.Length && s[pos] == ':')
        {
          pos++;
          seconds = PgSqlTimeStamp.ReadNumber(s, ref pos, value);
        }
      }
      return sign * (hours * 3600 + minutes * 60 + seconds);
    }

    internal static void AppendTimeOfDay(StringBuilder sb, long micro)
    {
      long seconds = micro / 1000000;
      sb.Append((seconds / 3600).ToString("00", CultureInfo.InvariantCulture)).Append(':');
      sb.Append((seconds / 60 % 60).ToString("00", CultureInfo.InvariantCulture)).Append(':');
      sb.Append((seconds % 60).ToString("00", CultureInfo.InvariantCulture));
      long fraction = micro % 1000000;
      if (fraction != 0)
        sb.Append('.').Append(fraction.ToString("000000", CultureInfo.InvariantCulture).TrimEnd('0'));
    }

    internal static void AppendOffset(StringBuilder sb, int offset)
    {
      sb.Append(offset < 0 ? '-' : '+');
      offset = Math.Abs(offset);
      sb.Append((offset / 3600).ToString("00", CultureInfo.InvariantCulture));
      if (offset % 3600 != 0)
        sb.Append(':').Append((offset / 60 % 60).ToString("00", CultureInfo.InvariantCulture));
      if (offset % 60 != 0)
        sb.Append(':').Append((offset % 60).ToString("00", CultureInfo.InvariantCulture));
    }

    /// <summary>The text the server sends and accepts, e.g. "12:34:56.5" or "12:34:56+05:30".</summary>
    public override string ToString()
    {
      if (IsNull)
        return string.Empty;
      StringBuilder sb = new StringBuilder();
      AppendTimeOfDay(sb, microseconds);
      if (hasTimeZone)
        AppendOffset(sb, offsetSeconds);
      return sb.ToString();
    }

    /// <summary>
    /// Formats with the server's to_char patterns HH24, HH12, HH, MI, SS, MS (milliseconds),
    /// US (microseconds) and TZ (the offset); other characters are copied.
    /// </summary>
    public string ToString(string format)
    {
      if (IsNull)
        return string.Empty;
      long seconds = microseconds / 1000000;
      StringBuilder sb = new StringBuilder();
      for (int i = 0; i < format.Length; )
      {
        string rest = format.Substring(i);
        if (rest.StartsWith("HH24", StringComparison.OrdinalIgnoreCase))
        {
          sb.Append((seconds / 3600).ToString("00", CultureInfo.InvariantCulture));
          i += 4;
        }
        else if (rest.StartsWith("HH12", StringComparison.OrdinalIgnoreCase) || rest.StartsWith("HH", StringComparison.OrdinalIgnoreCase))
        {
          long hour12 = seconds / 3600 % 12;
          sb.Append((hour12 == 0 ? 12 : hour12).ToString("00", CultureInfo.InvariantCulture));
          i += rest.StartsWith("HH12", StringComparison.OrdinalIgnoreCase) ? 4 : 2;
        }
        else if (rest.StartsWith("MI", StringComparison.OrdinalIgnoreCase))
        {
          sb.Append((seconds / 60 % 60).ToString("00", CultureInfo.InvariantCulture));
          i += 2;
        }
        else if (rest.StartsWith("SS", StringComparison.OrdinalIgnoreCase))
        {
          sb.Append((seconds % 60).ToString("00", CultureInfo.InvariantCulture));
          i += 2;
        }
        else if (rest.StartsWith("MS", StringComparison.OrdinalIgnoreCase))
        {
          sb.Append((microseconds % 1000000 / 1000).ToString("000", CultureInfo.InvariantCulture));
          i += 2;
        }
        else if (rest.StartsWith("US", StringComparison.OrdinalIgnoreCase))
        {
          sb.Append((microseconds % 1000000).ToString("000000", CultureInfo.InvariantCulture));
          i += 2;
        }
        else if (rest.StartsWith("TZ", StringComparison.OrdinalIgnoreCase))
        {
          if (hasTimeZone)
            AppendOffset(sb, offsetSeconds);
          i += 2;
        }
        else
          sb.Append(format[i++]);
      }
      return sb.ToString();
    }

    public override bool Equals(object obj)
    {
      return obj is PgSqlTime && CompareTo((PgSqlTime)obj) == 0;
    }

    public override int GetHashCode()
    {
      return microseconds.GetHashCode() ^ offsetSeconds;
    }

    public int CompareTo(object obj)
    {
      if (obj == null || obj is DBNull)
        return IsNull ? 0 : 1;
      if (!(obj is PgSqlTime))
        throw new ArgumentException("Object must be of type PgSqlTime.");
      return CompareTo((PgSqlTime)obj);
    }

    /// <summary>Like timetz on the server: times are compared in UTC, then by offset.</summary>
    public int CompareTo(PgSqlTime other)
    {
      if (IsNull || other.IsNull)
        return IsNull == other.IsNull ? 0 : (IsNull ? -1 : 1);
      int result = (microseconds - offsetSeconds * 1000000L).CompareTo(other.microseconds - other.offsetSeconds * 1000000L);
      if (result != 0)
        return result;
      result = hasTimeZone.CompareTo(other.hasTimeZone);
      return result != 0 ? result : other.offsetSeconds.CompareTo(offsetSeconds);
    }

    public static explicit operator TimeSpan(PgSqlTime value)
    {
      return value.Value;
    }

    public static explicit operator PgSqlTime(TimeSpan value)
    {
      return new PgSqlTime(value.Ticks / 10, TimeSpan.MinValue);
    }

    public static explicit operator PgSqlTime(PgSqlInterval value)
    {
      if (value.IsNull)
        return Null;
      return new PgSqlTime((long)Math.Round((value.TotalDays * 86400.0 + value.TotalSeconds) * 1000000.0), TimeSpan.MinValue);
    }
  }
}
