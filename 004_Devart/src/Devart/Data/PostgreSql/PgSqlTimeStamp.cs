using System;
using System.Data.SqlTypes;
using System.Globalization;
using System.Text;

namespace Devart.Data.PostgreSql
{
  /// <summary>
  /// A PostgreSQL date, timestamp or timestamptz value: years beyond the DateTime range (BC years
  /// are negative, with no year zero), microseconds, and the infinities.
  /// </summary>
  [Serializable]
  public struct PgSqlTimeStamp : IComparable, INullable
  {
    private const long MicrosecondsPerDay = 86400000000L;

    private int julianDay;
    private long microseconds;
    private int infinity;
    private bool notNull;
    private bool withTimeZone;
    private bool hasOffset;
    private int offsetSeconds;

    /// <summary>Set by the binary reader for timestamptz: the zone's offset minus the machine's, in seconds.</summary>
    public int daylightSavingTimeDelta;

    public static readonly PgSqlTimeStamp Null = new PgSqlTimeStamp();
    public static readonly PgSqlTimeStamp MinValue = new PgSqlTimeStamp(-4714, 11, 24);
    public static readonly PgSqlTimeStamp MaxValue = FromJulian(Date2J(294276, 12, 31), MicrosecondsPerDay - 1);
    public static readonly PgSqlTimeStamp PositiveInfinity = Infinite(1);
    public static readonly PgSqlTimeStamp NegativeInfinity = Infinite(-1);

    public PgSqlTimeStamp(int year, int month, int day)
      : this()
    {
      if (year == 0 || month < 1 || month > 12 || day < 1 || day > DaysInMonth(year, month))
        throw new ArgumentOutOfRangeException();
      julianDay = Date2J(year < 0 ? year + 1 : year, month, day);
      notNull = true;
    }

    public PgSqlTimeStamp(DateTime value)
      : this(value.Year, value.Month, value.Day)
    {
      microseconds = value.TimeOfDay.Ticks / 10;
    }

    private static PgSqlTimeStamp FromJulian(int julian, long micro)
    {
      PgSqlTimeStamp result = new PgSqlTimeStamp();
      result.julianDay = julian;
      result.microseconds = micro;
      result.notNull = true;
      return result;
    }

    private static PgSqlTimeStamp Infinite(int sign)
    {
      PgSqlTimeStamp result = new PgSqlTimeStamp();
      result.infinity = sign;
      result.notNull = true;
      return result;
    }

    public bool IsNull { get { return !notNull; } }

    /// <summary>Gets or sets whether the value is a timestamp with time zone.</summary>
    public bool WithTimeZone
    {
      get { return withTimeZone; }
      set { withTimeZone = value; }
    }

    /// <summary>The year; 1 BC is -1.</summary>
    public int Year
    {
      get { int y, m, d; GetDate(out y, out m, out d); return y; }
    }

    public TimeSpan TimeOfDay
    {
      get { return new TimeSpan(microseconds * 10); }
    }

    /// <summary>The value as DateTime; infinities and years outside 1..9999 are clamped to the DateTime limits.</summary>
    public DateTime Value
    {
      get
      {
        CheckNull();
        if (infinity > 0 || julianDay > Date2J(9999, 12, 31))
          return DateTime.MaxValue;
        if (infinity < 0 || julianDay < Date2J(1, 1, 1))
          return DateTime.MinValue;
        int y, m, d;
        GetDate(out y, out m, out d);
        return new DateTime(y, m, d).AddTicks(microseconds * 10);
      }
    }

    /// <summary>The zone offset in seconds east of UTC, as parsed, or the local one for a value read with a zone.</summary>
    private int TimeZoneOffset
    {
      get
      {
        if (hasOffset)
          return offsetSeconds;
        return (int)PgSqlLocalization.GetUtcOffset(Value).TotalSeconds;
      }
    }

    public PgSqlTimeStamp AddDays(int days)
    {
      return AddMicroseconds(days * MicrosecondsPerDay);
    }

    public PgSqlTimeStamp AddSeconds(double seconds)
    {
      return AddMicroseconds((long)Math.Round(seconds * 1000000.0));
    }

    public PgSqlTimeStamp AddMicroseconds(long value)
    {
      CheckNull();
      if (infinity != 0)
        return this;
      PgSqlTimeStamp result = this;
      long total = microseconds + value;
      long days = total / MicrosecondsPerDay;
      total %= MicrosecondsPerDay;
      if (total < 0)
      {
        total += MicrosecondsPerDay;
        days--;
      }
      result.julianDay = checked((int)(julianDay + days));
      result.microseconds = total;
      return result;
    }

    private void CheckNull()
    {
      if (IsNull)
        throw new SqlNullValueException();
    }

    private void GetDate(out int year, out int month, out int day)
    {
      CheckNull();
      J2Date(julianDay, out year, out month, out day);
      if (year <= 0)
        year -= 1;
    }

    /// <summary>
    /// Parses the ISO text the server sends for date, timestamp and timestamptz values, such as
    /// "2020-01-31", "2020-01-31 12:34:56.123456+05:30", "0044-03-15 12:00:00 BC" or "infinity".
    /// </summary>
    public static PgSqlTimeStamp Parse(string value)
    {
      if (value == null)
        throw new ArgumentNullException("value");
      string s = value.Trim();
      if (string.Equals(s, "infinity", StringComparison.OrdinalIgnoreCase) || string.Equals(s, "+infinity", StringComparison.OrdinalIgnoreCase))
        return PositiveInfinity;
      if (string.Equals(s, "-infinity", StringComparison.OrdinalIgnoreCase))
        return NegativeInfinity;
      bool bc = false;
      if (s.EndsWith(" BC", StringComparison.OrdinalIgnoreCase))
      {
        bc = true;
        s = s.Substring(0, s.Length - 3).TrimEnd();
      }
      int pos = 0;
      int year = ReadNumber(s, ref pos, value);
      Expect(s, ref pos, '-', value);
      int month = ReadNumber(s, ref pos, value);
      Expect(s, ref pos, '-', value);
      int day = ReadNumber(s, ref pos, value);
      if (bc)
        year = -year;
      PgSqlTimeStamp result = new PgSqlTimeStamp(year, month, day);
      if (pos < s.Length && (s[pos] == ' ' || s[pos] == 'T'))
      {
        pos++;
        int offset;
        bool zoned;
        result.microseconds = PgSqlTime.ParseTimeOfDay(s, ref pos, out offset, out zoned);
        if (zoned)
        {
          result.withTimeZone = true;
          result.hasOffset = true;
          result.offsetSeconds = offset;
        }
      }
      if (pos != s.Length)
        throw new FormatException("Invalid timestamp value: " + value);
      return result;
    }

    internal static int ReadNumber(string s, ref int pos, string value)
    {
      int start = pos;
      int result = 0;
      while (pos < s.Length && char.IsDigit(s[pos]))
        result = checked(result * 10 + (s[pos++] - '0'));
      if (pos == start)
        throw new FormatException("Invalid date/time value: " + value);
      return result;
    }

    internal static void Expect(string s, ref int pos, char c, string value)
    {
      if (pos >= s.Length || s[pos] != c)
        throw new FormatException("Invalid date/time value: " + value);
      pos++;
    }

    /// <summary>
    /// Returns the offset east of UTC in seconds of a zone given as a PostgreSQL offset ("+03",
    /// "-05:30", "UTC") or as a zone name known to the system ("Europe/Berlin").
    /// </summary>
    public static int GetTimeZoneOffset(string timeZone)
    {
      string s = timeZone.Trim();
      if (s.Length > 0 && (s[0] == '+' || s[0] == '-' || char.IsDigit(s[0])))
      {
        int pos = 0;
        int offset = PgSqlTime.ParseOffset(s, ref pos, timeZone);
        if (pos != s.Length)
          throw new FormatException("Invalid time zone: " + timeZone);
        return offset;
      }
      if (string.Equals(s, "UTC", StringComparison.OrdinalIgnoreCase) || string.Equals(s, "GMT", StringComparison.OrdinalIgnoreCase) || s == "Z")
        return 0;
      return (int)TimeZoneInfo.FindSystemTimeZoneById(s).GetUtcOffset(DateTime.UtcNow).TotalSeconds;
    }

    /// <summary>
    /// ISO text as the server sends and accepts it: date, time with the microseconds that are set,
    /// the zone offset for a value with time zone, and " BC" for years before 1.
    /// </summary>
    public override string ToString()
    {
      if (IsNull)
        return string.Empty;
      if (infinity != 0)
        return infinity > 0 ? "infinity" : "-infinity";
      int y, m, d;
      GetDate(out y, out m, out d);
      StringBuilder sb = new StringBuilder();
      sb.Append(Math.Abs(y).ToString("0000", CultureInfo.InvariantCulture)).Append('-');
      sb.Append(m.ToString("00", CultureInfo.InvariantCulture)).Append('-');
      sb.Append(d.ToString("00", CultureInfo.InvariantCulture)).Append(' ');
      PgSqlTime.AppendTimeOfDay(sb, microseconds);
      if (withTimeZone)
        PgSqlTime.AppendOffset(sb, TimeZoneOffset);
      if (y < 0)
        sb.Append(" BC");
      return sb.ToString();
    }

    /// <summary>
    /// Formats with a DateTime format string. A BC year is written as its number before Christ
    /// (callers add the " BC" suffix).
    /// </summary>
    public string ToString(string format)
    {
      if (IsNull || infinity != 0)
        return ToString();
      int y, m, d;
      GetDate(out y, out m, out d);
      y = Math.Abs(y);
      // Years DateTime can't hold (and BC leap days) are written through a leap year with the
      // year number put in as a literal.
      if (y > 9999 || d > DateTime.DaysInMonth(y, m))
      {
        format = format.Replace("yyyy", "'" + y.ToString("0000", CultureInfo.InvariantCulture) + "'");
        y = 2000;
      }
      return new DateTime(y, m, d).AddTicks(microseconds * 10).ToString(format, CultureInfo.InvariantCulture);
    }

    public override bool Equals(object obj)
    {
      if (!(obj is PgSqlTimeStamp))
        return false;
      return CompareTo((PgSqlTimeStamp)obj) == 0;
    }

    public override int GetHashCode()
    {
      return IsNull ? 0 : (julianDay * 397) ^ microseconds.GetHashCode() ^ infinity;
    }

    public int CompareTo(object obj)
    {
      if (obj == null || obj is DBNull)
        return IsNull ? 0 : 1;
      if (!(obj is PgSqlTimeStamp))
        throw new ArgumentException("Object must be of type PgSqlTimeStamp.");
      return CompareTo((PgSqlTimeStamp)obj);
    }

    /// <summary>Nulls sort first, then -infinity, the dates and times, and infinity.</summary>
    public int CompareTo(PgSqlTimeStamp other)
    {
      if (IsNull || other.IsNull)
        return IsNull == other.IsNull ? 0 : (IsNull ? -1 : 1);
      if (infinity != other.infinity || infinity != 0)
        return infinity.CompareTo(other.infinity);
      int result = julianDay.CompareTo(other.julianDay);
      return result != 0 ? result : microseconds.CompareTo(other.microseconds);
    }

    public static bool operator ==(PgSqlTimeStamp left, PgSqlTimeStamp right)
    {
      return left.Equals(right);
    }

    public static bool operator !=(PgSqlTimeStamp left, PgSqlTimeStamp right)
    {
      return !left.Equals(right);
    }

    public static explicit operator PgSqlTimeStamp(DateTime value)
    {
      return new PgSqlTimeStamp(value);
    }

    public static explicit operator DateTime(PgSqlTimeStamp value)
    {
      return value.Value;
    }

    private static int DaysInMonth(int year, int month)
    {
      // A BC year y is astronomical year y + 1, so 1 BC is a leap year.
      int astronomical = year < 0 ? year + 1 : year;
      if (month == 2)
        return (astronomical % 4 == 0 && (astronomical % 100 != 0 || astronomical % 400 == 0)) ? 29 : 28;
      return (month == 4 || month == 6 || month == 9 || month == 11) ? 30 : 31;
    }

    // The server's own Julian day arithmetic on the proleptic Gregorian calendar, with
    // astronomical years (0 is 1 BC).
    private static int Date2J(int y, int m, int d)
    {
      if (m > 2)
      {
        m += 1;
        y += 4800;
      }
      else
      {
        m += 13;
        y += 4799;
      }
      int century = y / 100;
      int julian = y * 365 - 32167;
      julian += y / 4 - century + century / 4;
      julian += 7834 * m / 256 + d;
      return julian;
    }

    private static void J2Date(int jd, out int year, out int month, out int day)
    {
      uint julian = (uint)jd;
      julian += 32044;
      uint quad = julian / 146097;
      uint extra = (julian - quad * 146097) * 4 + 3;
      julian += 60 + quad * 3 + extra / 146097;
      quad = julian / 1461;
      julian -= quad * 1461;
      int y = (int)(julian * 4 / 1461);
      julian = ((y != 0) ? ((julian + 305) % 365) : ((julian + 306) % 366)) + 123;
      y += (int)(quad * 4);
      year = y - 4800;
      quad = julian * 2141 / 65536;
      day = (int)(julian - 7834 * quad / 256);
      month = (int)((quad + 10) % 12 + 1);
    }
  }
}
