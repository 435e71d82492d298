using System;
using System.Data.SqlTypes;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
using System.Text;
using Devart.Common;

namespace Devart.Data.PostgreSql
{
  /// <summary>
  /// Structure for keeping interval data type.
  /// </summary>
  [Serializable]
#pragma warning disable 618
  public struct PgSqlInterval : IComparable, INullable, IXmlSerializable, IConvertible
#pragma warning restore 618
  {
    /// <summary>
    /// Storage keeps three canonical parts (months, days, seconds); the usr* fields hold the same
    /// value split into display components for the public properties.
    /// </summary>
    private int months;
    private int days;
    private double seconds;
    private int usrYears;
    private int usrMonths;
    private int usrDays;
    private int usrHours;
    private int usrMinutes;
    private int usrSeconds;
    private int usrMilliseconds;
    private bool isNull;

    internal PgSqlInterval(bool isnull)
    {
      usrYears = 0;
      usrMonths = 0;
      usrDays = 0;
      usrHours = 0;
      usrMinutes = 0;
      usrSeconds = 0;
      usrMilliseconds = 0;

      months = 0;
      days = 0;
      seconds = 0;

      this.isNull = isnull;
    }

    /// <summary>
    /// The greatest possible value for an PgSqlInterval structure.
    /// </summary>
    public static readonly PgSqlInterval MaxValue = new PgSqlInterval(178000000, 11, 30, 23, 59, 59, 999);

    /// <summary>
    /// The smallest possible value for an PgSqlInterval structure.
    /// </summary>
    public static readonly PgSqlInterval MinValue = new PgSqlInterval(-178000000, -11, -30, -23, -59, -59, -999);

    /// <summary>
    /// The default integer number (Zero: 0).
    /// </summary>    
    public static readonly PgSqlInterval Zero = new PgSqlInterval(0, 0, 0);

    /// <summary>
    /// Represents a null value that is stored in PgSqlInterval.
    /// </summary>
    public static readonly PgSqlInterval Null = new PgSqlInterval(true);

    /// <summary>
    /// Initializes a new instance of the <see cref="PgSqlInterval"/> structure.
    /// </summary>
    /// <param name="ts">TimeSpan to be converted into PgSqlInterval.</param>
    public PgSqlInterval(TimeSpan ts)
    {
      usrYears = 0;
      usrMonths = 0;
      usrDays = ts.Days;
      usrHours = ts.Hours;
      usrMinutes = ts.Minutes;
      usrSeconds = ts.Seconds;
      usrMilliseconds = ts.Milliseconds;

      months = 0;
      // Whole days are truncated toward zero. For example, 90000 seconds gives 1 day and 3600
      // remaining seconds.
      days = (int)(ts.TotalSeconds / 24 / 60 / 60);
      // Seconds keep only the part below one day, including any fraction, and carry the sign of
      // the original span.
      seconds = ts.TotalSeconds - days * 24 * 60 * 60;

      isNull = false;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PgSqlInterval"/> structure.
    /// </summary>
    /// <param name="months">The number of months.</param>
    /// <param name="seconds">The number of seconds.</param>
    public PgSqlInterval(int months, double seconds)
      : this(false)
    {
      this.months = months;
      // The day count must fit in an int before the cast on the next line; without this check the
      // cast would give an undefined result rather than an exception.
      if ((seconds / 24 / 60 / 60) > int.MaxValue || (seconds / 24 / 60 / 60) < int.MinValue)
        throw new OverflowException("Value was either too large or too small for an PgSqlInterval.");
      // Whole days are split off the seconds. For example, 100000 seconds gives 1 day and 13600
      // seconds, and -100000 seconds gives -1 day and -13600 seconds.
      days = (int)(seconds / 24 / 60 / 60);
      this.seconds = seconds - days * 24 * 60 * 60;
      // The range check runs after the split because CheckValue compares months, days and seconds
      // in that order against MinValue and MaxValue.
      if (!CheckValue(this.months, days, this.seconds))
        throw new OverflowException("Value was either too large or too small for an PgSqlInterval.");
      Init();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PgSqlInterval"/> structure.
    /// </summary>
    /// <param name="months">The number of months.</param>
    /// <param name="days">The number of days.</param>
    /// <param name="seconds">The number of seconds.</param>
    public PgSqlInterval(int months, int days, double seconds)
      : this(false)
    {
      this.months = months;
      this.days = days;
      this.seconds = seconds;

      if (!CheckValue(this.months, this.days, this.seconds))
        throw new OverflowException("Value was either too large or too small for an PgSqlInterval.");
      Init();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PgSqlInterval"/> structure.
    /// </summary>
    /// <param name="years">The number of years.</param>
    /// <param name="months">The number of months.</param>
    /// <param name="days">The number of days.</param>
    /// <param name="hours">The number of hours.</param>
    /// <param name="minutes">The number of minutes.</param>
    /// <param name="seconds">The number of seconds.</param>
    /// <param name="milliseconds">The number of milliseconds.</param>
    public PgSqlInterval(int years, int months, int days, int hours, int minutes, int seconds, double milliseconds)
    {
      // Days are not range-checked here, and this constructor skips CheckValue and Init, so the
      // display fields are set directly from the arguments.
      if (years < -178000000 || years > 178000000)
        throw new ArgumentOutOfRangeException("year");
      if (months < -11 || months > 11)
        throw new ArgumentOutOfRangeException("month");
      if (hours < -23 || hours > 23)
        throw new ArgumentOutOfRangeException(nameof(hours));
      if (minutes < -59 || minutes > 59)
        throw new ArgumentOutOfRangeException(nameof(minutes));
      if (seconds < -59 || seconds > 59)
        throw new ArgumentOutOfRangeException(nameof(seconds));
      if (milliseconds < -999 || milliseconds > 999)
        throw new ArgumentOutOfRangeException(nameof(milliseconds));

      // For example, 2 years and 3 months are stored as 27 months. Hours, minutes and milliseconds
      // are folded into seconds, so 1 h 2 min 3 s 500 ms gives 3723.5.
      this.months = years * 12 + months;
      this.days = days;
      this.seconds = seconds + minutes * 60 + hours * 60 * 60 + milliseconds / 1000;
      // The TimeSpan is used only to normalise the time components. The milliseconds fraction is
      // cut off by the int cast, so usrMilliseconds is a whole number.
      var ts = new TimeSpan(0, hours, minutes, seconds, (int)milliseconds);
      usrYears = years;
      usrMonths = months;
      usrDays = days;
      usrHours = ts.Hours;
      usrMinutes = ts.Minutes;
      usrSeconds = ts.Seconds;
      usrMilliseconds = ts.Milliseconds;

      isNull = false;
    }

    /// <summary>
    /// Gets whether the PgSqlInterval structure contains null value.
    /// </summary>    
    public bool IsNull
    {
      get
      {
        return isNull;
      }
    }

    /// <summary>
    /// Serves as a hash function for the <see cref="PgSqlInterval"/> type.
    /// </summary>
    /// <returns>A hash code for the current <see cref="PgSqlInterval"/> type.</returns>
    public override int GetHashCode()
    {
      // Each half-hash is divided by 2 before adding, so the sum cannot overflow int.
      return (seconds.GetHashCode()) / 2 + ((months + days).GetHashCode()) / 2;
    }

    /// <summary>
    /// Gets the years of interval.
    /// </summary>
    public int Years
    {
      get { return usrYears; }
    }

    /// <summary>
    /// Gets the months of interval.
    /// </summary>
    public int Months
    {
      get { return usrMonths; }
    }

    /// <summary>
    /// Gets the days of interval.
    /// </summary>
    public int Days
    {
      get { return usrDays; }
    }

    /// <summary>
    /// Gets the hours of interval.
    /// </summary>
    public int Hours
    {
      get { return usrHours; }
    }

    /// <summary>
    /// Gets the minutes of interval.
    /// </summary>
    public int Minutes
    {
      get { return usrMinutes; }
    }

    /// <summary>
    /// Gets the seconds of the interval.
    /// </summary>
    public int Seconds
    {
      get { return usrSeconds; }
    }

    /// <summary>
    /// Gets the milliseconds of interval.
    /// </summary>
    public int Milliseconds
    {
      get { return usrMilliseconds; }
    }

    /// <summary>
    /// Gets the total months number of the interval.
    /// </summary>
    public int TotalMonths
    {
      get { return months; }
    }

    /// <summary>
    /// Gets the total days number of the interval.
    /// </summary>
    public int TotalDays
    {
      get { return days; }
    }

    /// <summary>
    /// Gets the total seconds number of the interval.
    /// </summary>
    public double TotalSeconds
    {
      get { return seconds; }
    }

    private void Init()
    {
      // Integer division truncates toward zero, so negative months give negative years and
      // negative leftover months. For example, -14 months gives -1 year and -2 months.
      usrYears = months / 12;
      usrMonths = months - usrYears * 12;

      usrDays = days;

      // Seconds are converted through decimal into 100-nanosecond ticks. Whole days inside the
      // seconds value are moved into usrDays, so Days can differ from TotalDays.
      TimeSpan ts = new TimeSpan((long)(Convert.ToDecimal(seconds) * 10 * 1000 * 1000));
      usrDays += ts.Days;

      usrHours = ts.Hours;
      usrMinutes = ts.Minutes;
      usrSeconds = ts.Seconds;
      usrMilliseconds = ts.Milliseconds;
    }

    /// <summary>
    /// Compares the instance with another interval and returns an integer that indicates whether the instance precedes, follows, or appears in the same position of the sort order as the value.
    /// </summary>
    /// <param name="value">The object to compare.</param>
    /// <returns>
    /// <para>Less than 0: this instance precedes value in the sort order</para>
    /// <para>0: this instance and value occur in the same position in the sort order</para>
    /// <para>Greater than zero: this instance follows value in the sort order.</para>
    /// </returns>
    public int CompareTo(object value)
    {
      if (value is PgSqlInterval)
        return CompareTo((PgSqlInterval)value);
      throw new InvalidOperationException("Wrong value type.");
    }

    /// <summary>
    /// Compares the instance with another interval and returns an integer that indicates whether the instance precedes, follows, or appears in the same position of the sort order as the value.
    /// </summary>
    /// <param name="value">The object to compare.</param>
    /// <returns>
    /// <para>Less than 0: this instance precedes value in the sort order</para>
    /// <para>0: this instance and value occur in the same position in the sort order</para>
    /// <para>Greater than zero: this instance follows value in the sort order.</para>
    /// </returns>
    public int CompareTo(PgSqlInterval value)
    {
      // A null interval sorts before every non-null interval, and two nulls compare as equal.
      if (IsNull && value.IsNull)
        return 0;
      if (IsNull && !value.IsNull)
        return -1;
      if (!IsNull && value.IsNull)
        return 1;
      // Years, months and days are compared one after another, then total seconds. Days are never
      // converted into seconds, so 1 day and 86400 seconds are not equal.
      if (Years > value.Years)
        return 1;
      if (Years < value.Years)
        return -1;
      if (Months > value.Months)
        return 1;
      if (Months < value.Months)
        return -1;
      if (Days > value.Days)
        return 1;
      if (Days < value.Days)
        return -1;
      if (TotalSeconds > value.TotalSeconds)
        return 1;
      if (TotalSeconds < value.TotalSeconds)
        return -1;
      return 0;
    }

    /// <summary>
    /// Returns a value indicating whether the value is equal to another value.
    /// </summary>
    /// <param name="value">The object to compare with value.</param>
    /// <returns>true if the value equals string2; otherwise, false.</returns>
    public override bool Equals(object value)
    {
      // Equality with a null reference or DBNull is true only when this instance is null.
      if (value == null || value is DBNull)
        return IsNull;
      if (!(value is PgSqlInterval))
        return false;
      return Equals(this, (PgSqlInterval)value);
    }

    /// <summary>
    /// Returns a value indicating whether the two values are equal.
    /// </summary>
    /// <param name="value1">An object to compare with value2.</param>
    /// <param name="value2">An object to compare with value1.</param>
    /// <returns>true if value1 equals value2; otherwise, false.</returns>
    public static bool Equals(PgSqlInterval value1, PgSqlInterval value2)
    {
      return (value1.CompareTo(value2) == 0);
    }

    /// <summary>
    /// Returns a value indicating whether the two values are not equal.
    /// </summary>
    /// <param name="value1">An object to compare with value2.</param>
    /// <param name="value2">An object to compare with value1.</param>
    /// <returns>false if value1 equals value2; otherwise, true.</returns>
    public static bool NotEquals(PgSqlInterval value1, PgSqlInterval value2)
    {
      return (value1.CompareTo(value2) != 0);
    }

    /// <summary>
    /// Returns a <see cref="string"/> that represents the current <see cref="PgSqlInterval"/> object.
    /// </summary>
    /// <returns>
    /// A <see cref="string"/> that represents the current <see cref="PgSqlInterval"/> object.
    /// </returns>
    public override string ToString()
    {
      if (IsNull)
        return String.Empty;

      StringBuilder result = new StringBuilder();
      if (Years != 0)
      {
        result.Append(Years);
        result.Append(" Years ");
      }
      if (Months != 0)
      {
        result.Append(Months);
        result.Append(" Month ");
      }
      // Days and hours are written as stored, so 100 hours stay 100 hours and don't become 4 days.
      if (days != 0)
      {
        result.Append(days);
        result.Append(" Days ");
      }

      // A single minus sign is written if any time part is negative, and the parts are then
      // written as absolute values.
      if (Hours < 0 || Minutes < 0 || Seconds < 0 || Milliseconds < 0 || seconds < 0)
        result.Append("-");
      string oneTime = ((long)Math.Abs(seconds) / 3600).ToString();
      if (oneTime.Length == 1)
        result.Append("0");
      result.Append(oneTime);
      result.Append(":");

      oneTime = Math.Abs(Minutes).ToString();
      if (oneTime.Length == 1)
        result.Append("0");
      result.Append(oneTime);
      result.Append(":");

      oneTime = Math.Abs(Seconds).ToString();
      if (oneTime.Length == 1)
        result.Append("0");
      result.Append(oneTime);
      long microseconds = (long)Math.Round(Math.Abs(seconds) * 1000000) % 1000000;
      if (microseconds != 0)
        result.Append("." + microseconds.ToString("000000").TrimEnd('0'));

      return result.ToString();
    }

    /// <summary>
    /// Converts the string representation of a time interval to its <see cref="PgSqlInterval"/> equivalent.
    /// </summary>
    /// <param name="value">A string that represents a time interval in standard form.</param>
    /// <returns>
    /// A structure that represents the value of the time interval.
    /// </returns>
    public static PgSqlInterval Parse(string value)
    {
      double interval;
      // A plain number is read as a count of seconds. Anything else goes to the interval text
      // parser. The number is read with the current culture.
      if (!string.IsNullOrEmpty(value) && double.TryParse(value, out interval))
        return new PgSqlInterval(0, interval);
      
      byte[] buf = EncodingHelper.DefaultEncoding().GetBytes(value);
      int years, months, daysExt, daysMB, days;
      double seconds;
      sbyte[] time = null;

      PgSqlUtils.ParseInterval(
          buf,
          0, buf.Length,
          out years, out months,
          out daysExt, out daysMB,
          ref time, out seconds, out days);

      // Weeks count as 7 days each. The time array holds hours, minutes and seconds, which are
      // folded into seconds together with the fractional part.
      return new PgSqlInterval(12 * years + months, daysMB + daysExt * 7, 60 * 60 * time[0] + 60 * time[1] + time[2] + seconds);
    }

    /// <summary>
    /// Adds the two specified intervals.
    /// </summary>
    /// <param name="value1">An interval.</param>
    /// <param name="value2">An interval.</param>
    /// <returns>An interval whose value is the sum of the values of value1 and value2.</returns>
    public static PgSqlInterval Add(PgSqlInterval value1, PgSqlInterval value2)
    {
      if (value1.IsNull || value2.IsNull)
        return Null;
      // Overflow is caught by a sign flip after adding two values with the same sign; the seconds
      // part is checked later by the constructor's range test.
      if ((value1.months > 0 && value2.months > 0 && (value1.months + value2.months) < 0) ||
          (value1.months < 0 && value2.months < 0 && (value1.months + value2.months) > 0))
        throw new OverflowException("Value was either too large or too small for an PgSqlInterval.");
      if ((value1.days > 0 && value2.days > 0 && (value1.days + value2.days) < 0) ||
          (value1.days < 0 && value2.days < 0 && (value1.days + value2.days) > 0))
        throw new OverflowException("Value was either too large or too small for an PgSqlInterval.");
      return new PgSqlInterval(
          value1.months + value2.months,
          value1.days + value2.days,
          value1.seconds + value2.seconds);
    }

    /// <summary>
    /// Divides a specified interval value by specified double value.
    /// </summary>
    /// <param name="value">An interval to divide.</param>
    /// <param name="divisor">The number which represents the divisor.</param>
    /// <returns>The number of times value is divisible by divisor.</returns>
    public static PgSqlInterval Divide(PgSqlInterval value, double divisor)
    {
      if (value.IsNull)
        return Null;
      // Months and days are cut toward zero after division, and the remainder is not carried into
      // the smaller unit. For example, 3 months divided by 2 gives 1 month.
      return new PgSqlInterval((int)(value.months / divisor),
                                (int)(value.days / divisor),
                                value.seconds / divisor);
    }

    /// <summary>
    /// Multiply two specified interval values.
    /// </summary>
    /// <param name="value">An interval.</param>
    /// <param name="multiplier">The number which mean multiplicity.</param>
    /// <returns>The number which is result of multiply two specified interval values.</returns>
    public static PgSqlInterval Multiply(PgSqlInterval value, double multiplier)
    {
      if (value.IsNull)
        return Null;
      // Fractional months or days from the multiplier are dropped, not carried. For example, 1
      // month times 1.5 gives 1 month.
      return new PgSqlInterval((int)(value.months * multiplier),
                                (int)(value.days * multiplier),
                                value.seconds * multiplier);
    }

    /// <summary>
    /// Subtracts the value2 of specified interval from value1 of specified interval.
    /// </summary>
    /// <param name="value1">An interval.</param>
    /// <param name="value2">An interval.</param>
    /// <returns>An interval whose value is the result of the operation which substracts interval2 value from interval1 value.</returns>
    public static PgSqlInterval Subtract(PgSqlInterval value1, PgSqlInterval value2)
    {
      if (value1.IsNull || value2.IsNull)
        return Null;
      // A negative value is subtracted from a positive one, or the reverse; a sign flip in the
      // result means int overflow.
      if ((value1.months > 0 && value2.months < 0 && (value1.months - value2.months) < 0) ||
          (value1.months < 0 && value2.months > 0 && (value1.months - value2.months) > 0))
        throw new OverflowException("Value was either too large or too small for an PgSqlInterval.");
      if ((value1.days > 0 && value2.days < 0 && (value1.days - value2.days) < 0) ||
          (value1.days < 0 && value2.days > 0 && (value1.days - value2.days) > 0))
        throw new OverflowException("Value was either too large or too small for an PgSqlInterval.");
      return new PgSqlInterval(
          value1.months - value2.months,
          value1.days - value2.days,
          value1.seconds - value2.seconds);
    }


    /// <summary>
    /// Returns whether the two values are equal.
    /// </summary>
    /// <param name="value1">An interval to compare with value2.</param>
    /// <param name="value2">An interval to compare with value1.</param>
    /// <returns>true if value1 equals value2; otherwise, false.</returns>
    public static bool operator ==(PgSqlInterval value1, PgSqlInterval value2)
    {
      return Equals(value1, value2);
    }

    /// <summary>
    /// Returns whether the two values are not equal.
    /// </summary>
    /// <param name="value1">An interval to compare with value2.</param>
    /// <param name="value2">An interval to compare with value1.</param>
    /// <returns>true if value1 does not equal value2; otherwise, false.</returns>
    public static bool operator !=(PgSqlInterval value1, PgSqlInterval value2)
    {
      return NotEquals(value1, value2);
    }

    /// <summary>
    /// Adds the two specified intervals.
    /// </summary>
    /// <param name="value1">An interval.</param>
    /// <param name="value2">An interval.</param>
    /// <returns>An interval whose value is the sum of the values of value1 and value2.</returns>
    public static PgSqlInterval operator +(PgSqlInterval value1, PgSqlInterval value2)
    {
      return Add(value1, value2);
    }

    /// <summary>
    /// Subtracts the value2 of specified interval from value1 of specified interval.
    /// </summary>
    /// <param name="value1">An interval.</param>
    /// <param name="value2">An interval.</param>
    /// <returns>An interval whose value is the result of the operation which substracts interval2 value from interval1 value.</returns>
    public static PgSqlInterval operator -(PgSqlInterval value1, PgSqlInterval value2)
    {
      return Subtract(value1, value2);
    }

    /// <summary>
    /// Multiplies a specified interval value by a specified number.
    /// </summary>
    /// <param name="value1">An interval.</param>
    /// <param name="multiplier">The number of times value is multiplied.</param>
    /// <returns>An interval whose value is the product of the values of value multiplied by multiplier.</returns>
    public static PgSqlInterval operator *(PgSqlInterval value1, double multiplier)
    {
      return Multiply(value1, multiplier);
    }

    /// <summary>
    /// Divides the specified interval value by a specified number.
    /// </summary>
    /// <param name="value1">An interval to divide.</param>
    /// <param name="divisor">The number of divides of value1 interval.</param>
    /// <returns>An interval whose value is the result of the operation which divides an interval value by a number.</returns>
    public static PgSqlInterval operator /(PgSqlInterval value1, double divisor)
    {
      return Divide(value1, divisor);
    }

    /// <summary>
    /// Cast the specified interval value to a <see cref="TimeSpan"/> value.
    /// </summary>
    /// <param name="value">The specified interval value to be casted.</param>
    /// <returns>The .NET <see cref="TimeSpan"/> value of the specified interval value.</returns>
    public static explicit operator TimeSpan(PgSqlInterval value)
    {
      // 29986 years is above the roughly 29227 years a TimeSpan can hold, so these values are
      // clamped straight to the TimeSpan limits.
      if (value.months / 12 > 29986)
        return TimeSpan.MaxValue;
      if (value.months / 12 < -29986)
        return TimeSpan.MinValue;

      long tempDays = value.days;

      const int AverageDaysInYear = 365;
      // Each year counts as 365 days and each leftover month as 30. For example, 26 months and 1
      // day becomes 791 days plus the seconds.
      tempDays += (value.months / 12) * AverageDaysInYear + (value.months % 12) * 30;

      // The range check is done in double before the cast to long, so a value outside the TimeSpan
      // range clamps to the limit instead of wrapping around.
      if (((tempDays * 24 * 3600 + value.seconds) * 10 * 1000 * 1000) > TimeSpan.MaxValue.Ticks)
        return TimeSpan.MaxValue;
      if (((tempDays * 24 * 3600 + value.seconds) * 10 * 1000 * 1000) < TimeSpan.MinValue.Ticks)
        return TimeSpan.MinValue;

      return new TimeSpan((long)Math.Round((tempDays * 24 * 3600 + value.seconds) * 10 * 1000 * 1000));
    }

    /// <summary>
    /// Cast the specified <see cref="TimeSpan"/> value to a <see cref="PgSqlInterval"/> value.
    /// </summary>
    /// <param name="value">The specified interval value to be casted.</param>
    /// <returns>The <see cref="PgSqlInterval"/> value of the specified <see cref="TimeSpan"/> value.</returns>
    public static implicit operator PgSqlInterval(TimeSpan value)
    {
      return new PgSqlInterval(value);
    }

    private static bool CheckValue(int months, int days, double seconds)
    {
      // The bounds are ordered by months, then days, then seconds. A value at the maximum month
      // count is checked on its days and seconds as well.
      return (months > PgSqlInterval.MinValue.months ||
              months == PgSqlInterval.MinValue.months && (days > PgSqlInterval.MinValue.days ||
                                                          days == PgSqlInterval.MinValue.days && seconds >= PgSqlInterval.MinValue.seconds))
                                             &&
             (months < PgSqlInterval.MaxValue.months ||
              months == PgSqlInterval.MaxValue.months && (days < PgSqlInterval.MaxValue.days ||
                                                          days == PgSqlInterval.MaxValue.days && seconds <= PgSqlInterval.MaxValue.seconds));
    }

    #region IXmlSerializable interface implementation

    XmlSchema IXmlSerializable.GetSchema()
    {
      return null;
    }

    void IXmlSerializable.ReadXml(XmlReader reader)
    {
      // A null marker in the XML makes the instance null and leaves its other fields unchanged.
      if (PgSqlUtils.ReadNullValueFromXml(reader))
      {
        isNull = true;
        return;
      }
      // Every field is copied because a struct cannot assign to this inside an explicit interface
      // method in a way that keeps all fields consistent.
      PgSqlInterval temp = Parse(reader.ReadElementString());
      months = temp.months;
      days = temp.days;
      seconds = temp.seconds;
      usrYears = temp.usrYears;
      usrMonths = temp.usrMonths;
      usrDays = temp.usrDays;
      usrHours = temp.usrHours;
      usrMinutes = temp.usrMinutes;
      usrSeconds = temp.usrSeconds;
      usrMilliseconds = temp.usrMilliseconds;

      isNull = temp.isNull;
    }

    void IXmlSerializable.WriteXml(XmlWriter writer)
    {
      if (IsNull)
      {
        PgSqlUtils.WriteNullValueToXml(writer);
        return;
      }
      writer.WriteString(ToString());
    }

    #endregion

    #region IConvertible interface implementation

    /// <summary>
    /// Returns the <see cref="TypeCode"/> for value type <see cref="PgSqlInterval"/>.
    /// </summary>
    /// <returns>
    /// The <see cref="TypeCode"/> enumerated constant.
    /// </returns>
    public TypeCode GetTypeCode()
    {
      // A non-null interval reports DateTime, because the only numeric-like conversion it supports
      // is ToDateTime.
      return (IsNull) ? TypeCode.DBNull : TypeCode.DateTime;
    }

    bool IConvertible.ToBoolean(IFormatProvider provider)
    {
      string message = string.Format(provider, MessageResources.GetString("InvalidCast_FromTo"), "PgSqlInterval", "Boolean");
      throw new InvalidCastException(message);
    }

    char IConvertible.ToChar(IFormatProvider provider)
    {
      string message = string.Format(provider, MessageResources.GetString("InvalidCast_FromTo"), "PgSqlInterval", "Char");
      throw new InvalidCastException(message);
    }

    sbyte IConvertible.ToSByte(IFormatProvider provider)
    {
      string message = string.Format(provider, MessageResources.GetString("InvalidCast_FromTo"), "PgSqlInterval", "SByte");
      throw new InvalidCastException(message);
    }

    byte IConvertible.ToByte(IFormatProvider provider)
    {
      string message = string.Format(provider, MessageResources.GetString("InvalidCast_FromTo"), "PgSqlInterval", "Byte");
      throw new InvalidCastException(message);
    }

    short IConvertible.ToInt16(IFormatProvider provider)
    {
      string message = string.Format(provider, MessageResources.GetString("InvalidCast_FromTo"), "PgSqlInterval", "Int16");
      throw new InvalidCastException(message);
    }

    ushort IConvertible.ToUInt16(IFormatProvider provider)
    {
      string message = string.Format(provider, MessageResources.GetString("InvalidCast_FromTo"), "PgSqlInterval", "UInt16");
      throw new InvalidCastException(message);
    }

    int IConvertible.ToInt32(IFormatProvider provider)
    {
      string message = string.Format(provider, MessageResources.GetString("InvalidCast_FromTo"), "PgSqlInterval", "Int32");
      throw new InvalidCastException(message);
    }

    uint IConvertible.ToUInt32(IFormatProvider provider)
    {
      string message = string.Format(provider, MessageResources.GetString("InvalidCast_FromTo"), "PgSqlInterval", "UInt32");
      throw new InvalidCastException(message);
    }

    long IConvertible.ToInt64(IFormatProvider provider)
    {
      string message = string.Format(provider, MessageResources.GetString("InvalidCast_FromTo"), "PgSqlInterval", "Int64");
      throw new InvalidCastException(message);
    }

    ulong IConvertible.ToUInt64(IFormatProvider provider)
    {
      string message = string.Format(provider, MessageResources.GetString("InvalidCast_FromTo"), "PgSqlInterval", "UInt64");
      throw new InvalidCastException(message);
    }

    float IConvertible.ToSingle(IFormatProvider provider)
    {
      string message = string.Format(provider, MessageResources.GetString("InvalidCast_FromTo"), "PgSqlInterval", "Single");
      throw new InvalidCastException(message);
    }

    double IConvertible.ToDouble(IFormatProvider provider)
    {
      string message = string.Format(provider, MessageResources.GetString("InvalidCast_FromTo"), "PgSqlInterval", "Double");
      throw new InvalidCastException(message);
    }

    decimal IConvertible.ToDecimal(IFormatProvider provider)
    {
      string message = string.Format(provider, MessageResources.GetString("InvalidCast_FromTo"), "PgSqlInterval", "Decimal");
      throw new InvalidCastException(message);
    }

    DateTime IConvertible.ToDateTime(IFormatProvider provider)
    {
      // The interval is added to DateTime's default value. A negative interval throws, because the
      // result would fall before the earliest DateTime.
      return default(DateTime) + (TimeSpan)this;
    }

    string IConvertible.ToString(IFormatProvider provider)
    {
      return ToString();
    }

    object IConvertible.ToType(Type conversionType, IFormatProvider provider)
    {
      if (conversionType == (Type)null)
        throw new ArgumentNullException(nameof(conversionType));
      if (conversionType == typeof(PgSqlInterval))
        return this;
      if (conversionType == typeof(System.DateTime))
        return ((IConvertible)this).ToDateTime(provider);
      if (conversionType == typeof(string))
        return ToString();
      string message = string.Format(provider, MessageResources.GetString("InvalidCast_FromTo"), "PgSqlInterval", conversionType.FullName);
      throw new InvalidCastException(message);
    }

    #endregion
  }
}
