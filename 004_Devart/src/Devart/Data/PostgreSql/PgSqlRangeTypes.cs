using System;
using System.Data.SqlTypes;
using System.Globalization;
using System.Text;

namespace Devart.Data.PostgreSql
{
  /// <summary>
  /// A range value: two bounds, each inclusive or exclusive or unbounded, or the empty range.
  /// Text form as the server sends and accepts it: "[1,5)", "(,10]", "empty",
  /// ["2020-01-01 00:00:00","2020-01-02 00:00:00").
  /// An unbounded side is given as null, or, through the public constructors, as the type's
  /// extreme value with an exclusive flag (the form the binary reader passes).
  /// </summary>
  [Serializable]
  public abstract class PgSqlRange<T> : INullable where T : struct
  {
    private T lower;
    private T upper;
    private bool lowerInclusive;
    private bool upperInclusive;
    private bool lowerInfinite;
    private bool upperInfinite;
    private bool isEmpty;
    private bool isNull;

    protected PgSqlRange(bool isNull, bool isEmpty)
    {
      this.isNull = isNull;
      this.isEmpty = isEmpty;
    }

    /// <summary>minValue and maxValue, when given, stand for an unbounded side if not inclusive.</summary>
    protected PgSqlRange(T? lower, bool lowerInclusive, T? upper, bool upperInclusive, T? minValue, T? maxValue)
    {
      lowerInfinite = !lower.HasValue || (!lowerInclusive && minValue.HasValue && lower.Value.Equals(minValue.Value));
      upperInfinite = !upper.HasValue || (!upperInclusive && maxValue.HasValue && upper.Value.Equals(maxValue.Value));
      if (!lowerInfinite)
      {
        this.lower = lower.Value;
        this.lowerInclusive = lowerInclusive;
      }
      if (!upperInfinite)
      {
        this.upper = upper.Value;
        this.upperInclusive = upperInclusive;
      }
    }

    public bool IsNull { get { return isNull; } }

    public bool IsEmpty { get { return isEmpty; } }

    public T LowerBound { get { return lower; } }

    public T UpperBound { get { return upper; } }

    public bool LowerBoundIsInclusive { get { return lowerInclusive; } }

    public bool UpperBoundIsInclusive { get { return upperInclusive; } }

    public bool LowerBoundIsInfinity { get { return lowerInfinite; } }

    public bool UpperBoundIsInfinity { get { return upperInfinite; } }

    protected abstract T ParseBound(string value);

    protected virtual string FormatBound(T value)
    {
      return Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Splits range text into its bounds; returns false for "empty". A bound that is missing
    /// (not even quoted) is unbounded and comes back as null.
    /// </summary>
    protected static bool Split(string value, out string lowerText, out bool lowerInc, out string upperText, out bool upperInc)
    {
      if (value == null)
        throw new ArgumentNullException("value");
      string s = value.Trim();
      lowerText = upperText = null;
      lowerInc = upperInc = false;
      if (string.Equals(s, "empty", StringComparison.OrdinalIgnoreCase))
        return false;
      if (s.Length < 3 || (s[0] != '[' && s[0] != '(') || (s[s.Length - 1] != ']' && s[s.Length - 1] != ')'))
        throw new FormatException("Invalid range value: " + value);
      lowerInc = s[0] == '[';
      upperInc = s[s.Length - 1] == ']';
      int pos = 1;
      lowerText = ReadBound(s, ref pos, value);
      if (pos >= s.Length || s[pos] != ',')
        throw new FormatException("Invalid range value: " + value);
      pos++;
      upperText = ReadBound(s, ref pos, value);
      if (pos != s.Length - 1)
        throw new FormatException("Invalid range value: " + value);
      return true;
    }

    private static string ReadBound(string s, ref int pos, string value)
    {
      StringBuilder sb = new StringBuilder();
      bool quoted = false;
      bool any = false;
      for (; pos < s.Length - 1 || (quoted && pos < s.Length); pos++)
      {
        char c = s[pos];
        if (c == '\\' && pos + 1 < s.Length)
        {
          sb.Append(s[++pos]);
          any = true;
        }
        else if (c == '"')
        {
          if (quoted && pos + 1 < s.Length && s[pos + 1] == '"')
            sb.Append(s[++pos]);
          else
            quoted = !quoted;
          any = true;
        }
        else if (!quoted && c == ',')
          break;
        else
        {
          sb.Append(c);
          any = true;
        }
      }
      if (quoted)
        throw new FormatException("Invalid range value: " + value);
      return any ? sb.ToString() : null;
    }

    protected T? ParseText(string text)
    {
      return text == null ? (T?)null : ParseBound(text);
    }

    private string Quote(T value)
    {
      string text = FormatBound(value);
      bool quote = text.Length == 0;
      foreach (char c in text)
        if (c == '"' || c == '\\' || c == '(' || c == ')' || c == '[' || c == ']' || c == ',' || char.IsWhiteSpace(c))
          quote = true;
      return quote ? "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"" : text;
    }

    public override string ToString()
    {
      if (isNull)
        return string.Empty;
      if (isEmpty)
        return "empty";
      return (lowerInclusive ? "[" : "(") + (lowerInfinite ? "" : Quote(lower)) + "," +
             (upperInfinite ? "" : Quote(upper)) + (upperInclusive ? "]" : ")");
    }

    public override bool Equals(object obj)
    {
      PgSqlRange<T> other = obj as PgSqlRange<T>;
      if (other == null || other.GetType() != GetType())
        return false;
      return isNull == other.isNull && isEmpty == other.isEmpty &&
             lowerInfinite == other.lowerInfinite && upperInfinite == other.upperInfinite &&
             lowerInclusive == other.lowerInclusive && upperInclusive == other.upperInclusive &&
             lower.Equals(other.lower) && upper.Equals(other.upper);
    }

    public override int GetHashCode()
    {
      return ToString().GetHashCode();
    }
  }

  /// <summary>An int4range value.</summary>
  [Serializable]
  public class PgSqlIntRange : PgSqlRange<int>
  {
    public static readonly PgSqlIntRange Null = new PgSqlIntRange(true, false);
    public static readonly PgSqlIntRange Empty = new PgSqlIntRange(false, true);

    private PgSqlIntRange(bool isNull, bool isEmpty) : base(isNull, isEmpty) { }

    private PgSqlIntRange(int? lower, bool lowerInc, int? upper, bool upperInc, bool exact)
      : base(lower, lowerInc, upper, upperInc, null, null)
    {
    }

    public PgSqlIntRange(int? lowerBound, bool lowerBoundIsInclusive, int? upperBound, bool upperBoundIsInclusive)
      : base(lowerBound, lowerBoundIsInclusive, upperBound, upperBoundIsInclusive, int.MinValue, int.MaxValue)
    {
    }

    protected override int ParseBound(string value)
    {
      return int.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);
    }

    public static PgSqlIntRange Parse(string value)
    {
      string lo, hi;
      bool loInc, hiInc;
      if (!Split(value, out lo, out loInc, out hi, out hiInc))
        return Empty;
      return new PgSqlIntRange(Null.ParseText(lo), loInc, Null.ParseText(hi), hiInc, true);
    }
  }

  /// <summary>An int8range value.</summary>
  [Serializable]
  public class PgSqlBigIntRange : PgSqlRange<long>
  {
    public static readonly PgSqlBigIntRange Null = new PgSqlBigIntRange(true, false);
    public static readonly PgSqlBigIntRange Empty = new PgSqlBigIntRange(false, true);

    private PgSqlBigIntRange(bool isNull, bool isEmpty) : base(isNull, isEmpty) { }

    private PgSqlBigIntRange(long? lower, bool lowerInc, long? upper, bool upperInc, bool exact)
      : base(lower, lowerInc, upper, upperInc, null, null)
    {
    }

    public PgSqlBigIntRange(long? lowerBound, bool lowerBoundIsInclusive, long? upperBound, bool upperBoundIsInclusive)
      : base(lowerBound, lowerBoundIsInclusive, upperBound, upperBoundIsInclusive, long.MinValue, long.MaxValue)
    {
    }

    protected override long ParseBound(string value)
    {
      return long.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);
    }

    public static PgSqlBigIntRange Parse(string value)
    {
      string lo, hi;
      bool loInc, hiInc;
      if (!Split(value, out lo, out loInc, out hi, out hiInc))
        return Empty;
      return new PgSqlBigIntRange(Null.ParseText(lo), loInc, Null.ParseText(hi), hiInc, true);
    }
  }

  /// <summary>A numrange value.</summary>
  [Serializable]
  public class PgSqlNumericRange : PgSqlRange<decimal>
  {
    public static readonly PgSqlNumericRange Null = new PgSqlNumericRange(true, false);
    public static readonly PgSqlNumericRange Empty = new PgSqlNumericRange(false, true);

    private PgSqlNumericRange(bool isNull, bool isEmpty) : base(isNull, isEmpty) { }

    private PgSqlNumericRange(decimal? lower, bool lowerInc, decimal? upper, bool upperInc, bool exact)
      : base(lower, lowerInc, upper, upperInc, null, null)
    {
    }

    public PgSqlNumericRange(decimal? lowerBound, bool lowerBoundIsInclusive, decimal? upperBound, bool upperBoundIsInclusive)
      : base(lowerBound, lowerBoundIsInclusive, upperBound, upperBoundIsInclusive, decimal.MinValue, decimal.MaxValue)
    {
    }

    protected override decimal ParseBound(string value)
    {
      return decimal.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    public static PgSqlNumericRange Parse(string value)
    {
      string lo, hi;
      bool loInc, hiInc;
      if (!Split(value, out lo, out loInc, out hi, out hiInc))
        return Empty;
      return new PgSqlNumericRange(Null.ParseText(lo), loInc, Null.ParseText(hi), hiInc, true);
    }
  }

  /// <summary>A tsrange value.</summary>
  [Serializable]
  public class PgSqlTimeStampRange : PgSqlRange<PgSqlTimeStamp>
  {
    public static readonly PgSqlTimeStampRange Null = new PgSqlTimeStampRange(true, false);
    public static readonly PgSqlTimeStampRange Empty = new PgSqlTimeStampRange(false, true);

    private PgSqlTimeStampRange(bool isNull, bool isEmpty) : base(isNull, isEmpty) { }

    private PgSqlTimeStampRange(PgSqlTimeStamp? lower, bool lowerInc, PgSqlTimeStamp? upper, bool upperInc, bool exact)
      : base(lower, lowerInc, upper, upperInc, null, null)
    {
    }

    public PgSqlTimeStampRange(PgSqlTimeStamp lowerBound, bool lowerBoundIsInclusive, PgSqlTimeStamp upperBound, bool upperBoundIsInclusive)
      : base(Bound(lowerBound), lowerBoundIsInclusive, Bound(upperBound), upperBoundIsInclusive, PgSqlTimeStamp.MinValue, PgSqlTimeStamp.MaxValue)
    {
    }

    internal static PgSqlTimeStamp? Bound(PgSqlTimeStamp value)
    {
      return value.IsNull ? (PgSqlTimeStamp?)null : value;
    }

    protected override PgSqlTimeStamp ParseBound(string value)
    {
      return PgSqlTimeStamp.Parse(value);
    }

    public static PgSqlTimeStampRange Parse(string value)
    {
      string lo, hi;
      bool loInc, hiInc;
      if (!Split(value, out lo, out loInc, out hi, out hiInc))
        return Empty;
      return new PgSqlTimeStampRange(Null.ParseText(lo), loInc, Null.ParseText(hi), hiInc, true);
    }
  }

  /// <summary>A tstzrange value.</summary>
  [Serializable]
  public class PgSqlTimeStampTZRange : PgSqlRange<PgSqlTimeStamp>
  {
    public static readonly PgSqlTimeStampTZRange Null = new PgSqlTimeStampTZRange(true, false);
    public static readonly PgSqlTimeStampTZRange Empty = new PgSqlTimeStampTZRange(false, true);

    private PgSqlTimeStampTZRange(bool isNull, bool isEmpty) : base(isNull, isEmpty) { }

    private PgSqlTimeStampTZRange(PgSqlTimeStamp? lower, bool lowerInc, PgSqlTimeStamp? upper, bool upperInc, bool exact)
      : base(lower, lowerInc, upper, upperInc, null, null)
    {
    }

    public PgSqlTimeStampTZRange(PgSqlTimeStamp lowerBound, bool lowerBoundIsInclusive, PgSqlTimeStamp upperBound, bool upperBoundIsInclusive)
      : base(PgSqlTimeStampRange.Bound(lowerBound), lowerBoundIsInclusive, PgSqlTimeStampRange.Bound(upperBound), upperBoundIsInclusive, PgSqlTimeStamp.MinValue, PgSqlTimeStamp.MaxValue)
    {
    }

    protected override PgSqlTimeStamp ParseBound(string value)
    {
      PgSqlTimeStamp result = PgSqlTimeStamp.Parse(value);
      result.WithTimeZone = true;
      return result;
    }

    public static PgSqlTimeStampTZRange Parse(string value)
    {
      string lo, hi;
      bool loInc, hiInc;
      if (!Split(value, out lo, out loInc, out hi, out hiInc))
        return Empty;
      return new PgSqlTimeStampTZRange(Null.ParseText(lo), loInc, Null.ParseText(hi), hiInc, true);
    }
  }

  /// <summary>A daterange value; the bounds are PgSqlTimeStamp values at midnight.</summary>
  [Serializable]
  public class PgSqlDateRange : PgSqlRange<PgSqlTimeStamp>
  {
    public static readonly PgSqlDateRange Null = new PgSqlDateRange(true, false);
    public static readonly PgSqlDateRange Empty = new PgSqlDateRange(false, true);

    private PgSqlDateRange(bool isNull, bool isEmpty) : base(isNull, isEmpty) { }

    private PgSqlDateRange(PgSqlTimeStamp? lower, bool lowerInc, PgSqlTimeStamp? upper, bool upperInc, bool exact)
      : base(lower, lowerInc, upper, upperInc, null, null)
    {
    }

    public PgSqlDateRange(PgSqlTimeStamp lowerBound, bool lowerBoundIsInclusive, PgSqlTimeStamp upperBound, bool upperBoundIsInclusive)
      : base(PgSqlTimeStampRange.Bound(lowerBound), lowerBoundIsInclusive, PgSqlTimeStampRange.Bound(upperBound), upperBoundIsInclusive, PgSqlTimeStamp.MinValue, PgSqlTimeStamp.MaxValue)
    {
    }

    protected override PgSqlTimeStamp ParseBound(string value)
    {
      return PgSqlTimeStamp.Parse(value);
    }

    /// <summary>Dates are written without the time of day, as the server sends them.</summary>
    protected override string FormatBound(PgSqlTimeStamp value)
    {
      string text = value.ToString();
      return text.Replace(" 00:00:00", "");
    }

    public static PgSqlDateRange Parse(string value)
    {
      string lo, hi;
      bool loInc, hiInc;
      if (!Split(value, out lo, out loInc, out hi, out hiInc))
        return Empty;
      return new PgSqlDateRange(Null.ParseText(lo), loInc, Null.ParseText(hi), hiInc, true);
    }
  }
}
