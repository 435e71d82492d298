using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Net;
using System.Text;
using Devart.Data.PostgreSql;

internal class PgSqlBinaryConverter : PgSqlValueReader
{
  /// <summary>
  /// Set at construction. When true, every date/time parser reads an 8-byte microsecond count;
  /// otherwise it reads an 8-byte double of seconds.
  /// </summary>
  private bool integerDateTimes;
  /// <summary>
  /// Epoch with local kind, used by ParseDateTimeWithZone and ParseTimeOffset when the result
  /// should carry local kind; Epoch below has unspecified kind.
  /// </summary>
  private static DateTime LocalEpoch = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Local);
  private static DateTime Epoch = new DateTime(2000, 1, 1, 0, 0, 0);
  /// <summary>
  /// Weights of base-10000 digit groups for the arithmetic path of ReadNumericValue. Entry i
  /// multiplies the i-th group counted from the least significant end, so the readable entries grow
  /// by a factor of 10^4 each. Its length of eight is also the group count at which
  /// ReadNumericValue switches to its text path.
  /// </summary>
  private static decimal[] DigitGroupPowers = new decimal[8]
  {
    decimal.One,
    new decimal(10000),
    new decimal(100000000),
    new decimal(1000000000000),
    new decimal(10000000000000000),
    new decimal(1661992960, 1808227885, 5, false, (byte) 0),
    new decimal(-1593835520, 466537709, 54210, false, (byte) 0),
    new decimal(268435456 /*0x10000000*/, 1042612833, 542101086, false, (byte) 0)
  };
  /// <summary>
  /// Scaling table for ReadNumericValue, indexed by a decimal shift. The readable entries are
  /// consecutive powers of ten starting at one. A shift that reaches the table length is rejected
  /// with an OverflowException before any lookup.
  /// </summary>
  internal static decimal[] PowersOfTen = new decimal[28]
  {
    decimal.One,
    new decimal(10),
    new decimal(100),
    new decimal(1000),
    new decimal(10000),
    new decimal(100000),
    new decimal(1000000),
    new decimal(10000000),
    new decimal(100000000),
    new decimal(1000000000),
    new decimal(10000000000),
    new decimal(100000000000),
    new decimal(1000000000000),
    new decimal(10000000000000),
    new decimal(100000000000000),
    new decimal(1000000000000000),
    new decimal(10000000000000000),
    new decimal(100000000000000000),
    new decimal(1000000000000000000),
    new decimal(10000000000000000000),
    new decimal(1661992960, 1808227885, 5, false, (byte) 0),
    new decimal(-559939584, 902409669, 54, false, (byte) 0),
    new decimal(-1304428544, 434162106, 542, false, (byte) 0),
    new decimal(-159383552, 46653770, 5421, false, (byte) 0),
    new decimal(-1593835520, 466537709, 54210, false, (byte) 0),
    new decimal(1241513984, 370409800, 542101, false, (byte) 0),
    new decimal(-469762048, -590869294, 5421010, false, (byte) 0),
    new decimal(-402653184, -1613725636, 54210108, false, (byte) 0)
  };

  /// <summary>
  /// Only integerDateTimes is kept here; every other setting goes to the base reader, which also
  /// receives false as its fourth argument.
  /// </summary>
  public PgSqlBinaryConverter(
    PgSqlConnection connection,
    PgSqlType type,
    int typeOid,
    Encoding encoding,
    bool integerDateTimes,
    bool isHexFormat,
    bool useDateTimeOffset,
    bool isBinaryFormat)
    : base(connection, type, typeOid, false, encoding, isHexFormat, useDateTimeOffset, isBinaryFormat)
  {
    this.integerDateTimes = integerDateTimes;
  }

  /// <summary>
  /// Returns null for a null buffer or a negative length such as -1; a zero length yields an empty
  /// array. Otherwise the bytes are copied, so the result does not share the caller's buffer.
  /// </summary>
  public override byte[] ReadBinary(byte[] buffer, int offset, int length)
  {
    if (length < 0 || buffer == null)
      return (byte[]) null;
    byte[] result = new byte[length];
    Buffer.BlockCopy((Array) buffer, offset, (Array) result, 0, length);
    return result;
  }

  public override void CopyBytes(byte[] source, int sourceOffset, byte[] destination, int destinationOffset, int count)
  {
    // No bounds are checked here; Buffer.BlockCopy throws if either range runs past its array.
    Buffer.BlockCopy((Array) source, sourceOffset, (Array) destination, destinationOffset, count);
  }

  public override int ReadInt32(byte[] buffer, int offset, int length)
  {
    PgSqlType type = this.columnType;
    // Int and type 26 are decoded as 4-byte big-endian integers; every other column type goes
    // through the base conversion.
    return type != PgSqlType.Int && type != (PgSqlType) 26 ? base.ReadInt32(buffer, offset, length) : this.ReadInt32Value(buffer, offset, length);
  }

  public override byte ReadByteValue(byte[] buffer, int offset, int length)
  {
    // Reads the integer at the width of the column type and then narrows it. Convert.ToByte throws
    // OverflowException for values outside 0 to 255, for example an Int holding 300.
    switch (this.columnType)
    {
      case PgSqlType.Int:
      case (PgSqlType) 26:
        return Convert.ToByte(this.ReadInt32Value(buffer, offset, length));
      case PgSqlType.SmallInt:
        return Convert.ToByte(this.ReadInt16Value(buffer, offset, length));
      case PgSqlType.BigInt:
        return Convert.ToByte(this.ReadInt64Value(buffer, offset, length));
      default:
        return base.ReadByteValue(buffer, offset, length);
    }
  }

  public override int[] ReadInt32Array(byte[] buffer, int offset, int length)
  {
    // end bounds the element loop of the array case, so a buffer shorter than the element count
    // stops the walk.
    int end = offset + length;
    int[] values = (int[]) null;
    switch (this.columnType)
    {
      // A run of 4-byte big-endian integers that ends at the first zero. For a 12-byte value
      // holding 7, 0, 9 the result is {7}; a value with no zero returns all length/4 integers.
      case (PgSqlType) 30:
        length /= 4;
        values = new int[length];
        for (int index = 0; index < length; ++index)
        {
          values[index] = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(buffer, offset + index * 4));
          if (values[index] == 0)
          {
            int[] trimmed = new int[index];
            Buffer.BlockCopy((Array) values, 0, (Array) trimmed, 0, index * 4);
            return trimmed;
          }
        }
        return values;
      // A one-dimensional binary array. The 12 header bytes (dimension count, flags, element type,
      // as ParseArray reads them) are skipped, the first dimension's length gives the element
      // count, and 8 more bytes skip that length and its lower bound. A value of 12 bytes or fewer
      // has no dimension data and yields an empty array.
      case (PgSqlType) 1028:
      case (PgSqlType) 10001:
        if (length <= 12)
          return new int[0];
        int position = offset + 12;
        int count = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(buffer, position));
        int[] oids = new int[count];
        position += 8;
        // Each element is a 4-byte length followed by its value. A NULL or empty element (length
        // <= 0) becomes 0, and any width other than 4 throws. If the buffer ends before count
        // elements are read, the remaining slots stay 0.
        for (int index = 0; index < count && position < end; ++index)
        {
          int elementLength = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(buffer, position));
          position += 4;
          if (elementLength <= 0)
            oids[index] = 0;
          else if (elementLength == 4)
          {
            oids[index] = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(buffer, position));
            position += 4;
          }
          else
            throw new Exception("Element of oid vector has unexpected type.");
        }
        return oids;
      default:
        return base.ReadInt32Array(buffer, offset, length);
    }
  }

  protected override PgSqlTime ParseTime(byte[] buffer, int offset, int length, PgSqlType type)
  {
    // Interval columns are decoded by ParseInterval and converted to PgSqlTime.
    if (this.columnType == PgSqlType.Interval)
      return (PgSqlTime) this.ParseInterval(buffer, offset, length);
    // The first 8 bytes hold the time of day. They are copied so their order can be reversed
    // without touching the caller's buffer.
    byte[] bytes = new byte[8];
    Buffer.BlockCopy((Array) buffer, offset, (Array) bytes, 0, 8);
    // GetReversedBytes with false is called for its effect on bytes; its return value is not used.
    PgSqlUtils.GetReversedBytes(bytes, 0, 8, false);
    double seconds = 0.0;
    // With integer date/times the value is microseconds, so 3,600,000,000 becomes 3600.0 seconds;
    // otherwise it is already seconds as a double.
    seconds = !this.integerDateTimes ? BitConverter.ToDouble(bytes, 0) : (double) BitConverter.ToInt64(bytes, 0) / 1000000.0;
    if (double.IsPositiveInfinity(seconds))
      return PgSqlTime.MaxValue;
    if (double.IsNegativeInfinity(seconds))
      return PgSqlTime.MinValue;
    // TimeSpan.MinValue stays as the zone when the value carries none.
    TimeSpan timeZone = TimeSpan.MinValue;
    // A 12-byte value has a 4-byte big-endian zone after the time. Its sign is flipped, so a
    // stored -3600 yields +01:00.
    if (length == 12)
    {
      int zoneSeconds = IPAddress.HostToNetworkOrder(BitConverter.ToInt32(buffer, 8 + offset));
      timeZone = new TimeSpan(0, 0, -1 * zoneSeconds);
    }
    // Seconds are turned back into whole microseconds with rounding, so 3599.9999999 becomes
    // 3,600,000,000 rather than one less.
    return new PgSqlTime((long) Math.Round(seconds * 1000000.0), timeZone);
  }

  protected override PgSqlTimeStamp ParseTimeStamp(byte[] buffer, int offset, int length, PgSqlType type)
  {
    // A length of -1 or 0 means no value. A Date column must otherwise be exactly 4 bytes.
    if (length == -1 || length == 0)
      return PgSqlTimeStamp.Null;
    if (type == PgSqlType.Date)
    {
      if (length != 4)
        throw new PgSqlException("Wrong format value");
      // Days since 2000-01-01, big-endian; HostToNetworkOrder swaps bytes the same way
      // NetworkToHostOrder does. The extreme int values mark the infinities. For example, 366
      // gives 2001-01-01, since 2000 is a leap year.
      int days = IPAddress.HostToNetworkOrder(BitConverter.ToInt32(buffer, offset));
      if (days == int.MinValue)
        return PgSqlTimeStamp.NegativeInfinity;
      if (days == int.MaxValue)
        return PgSqlTimeStamp.PositiveInfinity;
      PgSqlTimeStamp date = new PgSqlTimeStamp(2000, 1, 1);
      return date.AddDays(days);
    }
    // Timestamps are 8 bytes counted from the same epoch; only the first 8 bytes are read,
    // whatever the length.
    byte[] bytes = new byte[8];
    Buffer.BlockCopy((Array) buffer, offset, (Array) bytes, 0, 8);
    PgSqlUtils.GetReversedBytes(bytes, 0, bytes.Length, false);
    PgSqlTimeStamp timeStamp = new PgSqlTimeStamp(2000, 1, 1);
    if (this.integerDateTimes)
    {
      long microseconds = BitConverter.ToInt64(bytes, 0);
      // The extreme long values are the infinity markers and are checked before any microseconds
      // are added.
      if (microseconds == long.MaxValue)
        return PgSqlTimeStamp.PositiveInfinity;
      if (microseconds == long.MinValue)
        return PgSqlTimeStamp.NegativeInfinity;
      timeStamp = timeStamp.AddMicroseconds(microseconds);
    }
    else
    {
      double seconds = BitConverter.ToDouble(bytes, 0);
      if (double.IsPositiveInfinity(seconds))
        return PgSqlTimeStamp.PositiveInfinity;
      if (double.IsNegativeInfinity(seconds))
        return PgSqlTimeStamp.NegativeInfinity;
      timeStamp = timeStamp.AddSeconds(seconds);
    }
    // The wire value is taken as UTC; it is moved into the configured or local zone and flagged
    // WithTimeZone.
    if (type == PgSqlType.TimeStampTZ)
    {
      // With no configured zone, the offset is taken for the moment converted to local time. The
      // difference between that offset and the one PgSqlLocalization gives for the same ticks as
      // local kind is kept in seconds; a one-hour difference stores (1*60+0)*60 = 3600.
      if (string.IsNullOrEmpty(PgSqlLocalization.TimeZone))
      {
        DateTime localTime = DateTime.SpecifyKind(timeStamp.Value, DateTimeKind.Utc).ToLocalTime();
        TimeSpan utcOffset = PgSqlLocalization.GetUtcOffset(localTime);
        TimeSpan localOffset = PgSqlLocalization.GetUtcOffset(new DateTime(localTime.Ticks, DateTimeKind.Local));
        TimeSpan delta = utcOffset - localOffset;
        timeStamp = timeStamp.AddSeconds(utcOffset.TotalSeconds);
        timeStamp.daylightSavingTimeDelta = (delta.Hours * 60 /*0x3C*/ + delta.Minutes) * 60;
      }
      else
        timeStamp = timeStamp.AddSeconds(PgSqlLocalization.GetUtcOffset(timeStamp.Value).TotalSeconds);
      timeStamp.WithTimeZone = true;
    }
    return timeStamp;
  }

  protected override PgSqlInterval ParseInterval(byte[] buffer, int offset, int length)
  {
    if (length == -1 || length == 0)
      return PgSqlInterval.Null;
    // All length bytes are reversed as one block, so the last field on the wire lands at index 0.
    // In the 16-byte form, wire order time(8), days(4), months(4) becomes months at 0, days at 4
    // and time at 8.
    byte[] reversedBytes = PgSqlUtils.GetReversedBytes(buffer, offset, length, true);
    int days = 0;
    double seconds = 0.0;
    int months = BitConverter.ToInt32(reversedBytes, 0);
    // When isBinaryFormat is set, a 12-byte form with no day field is read instead. There the time
    // sits at index 4, and whole days are split off the seconds, so 90,000 seconds becomes 1 day
    // and 3600 seconds.
    if (!this.isBinaryFormat)
    {
      days = BitConverter.ToInt32(reversedBytes, 4);
      seconds = !this.integerDateTimes ? BitConverter.ToDouble(reversedBytes, 8) : (double) BitConverter.ToInt64(reversedBytes, 8) / 1000000.0;
    }
    else
    {
      seconds = !this.integerDateTimes ? BitConverter.ToDouble(reversedBytes, 4) : (double) BitConverter.ToInt64(reversedBytes, 4) / 1000000.0;
      days = (int) (seconds / 86400.0);
      seconds -= (double) (days * 86400 /*0x015180*/);
    }
    // Infinity is tested after the split. An infinite time maps to the interval extremes, and the
    // months and days are dropped.
    if (double.IsPositiveInfinity(seconds))
      return PgSqlInterval.MaxValue;
    return double.IsNegativeInfinity(seconds) ? PgSqlInterval.MinValue : new PgSqlInterval(months, days, seconds);
  }

  public override PgSqlRow ReadRow(byte[] buffer, int offset, int length)
  {
    // Lengths of -1 and 0 return null. Only Row columns are decoded here; other types go through
    // the base reader.
    return length == -1 || length == 0 ? (PgSqlRow) null : (this.columnType == PgSqlType.Row ? this.ReadRowValue(buffer, offset, length) : base.ReadRow(buffer, offset, length));
  }

  protected override PgSqlPath ParsePath(byte[] buffer, int offset, int length)
  {
    if (length == -1 || length == 0)
      return PgSqlPath.Null;
    // The first byte flags a closed path. The rest is reversed as one block, so the point count,
    // which comes first after the flag, ends at length - 5, the last four bytes of the reversed
    // block.
    bool isClosed = buffer[offset] != (byte) 0;
    int countIndex = length - 5;
    byte[] reversedBytes = PgSqlUtils.GetReversedBytes(buffer, offset + 1, length - 1, true);
    PgSqlPoint[] points = new PgSqlPoint[BitConverter.ToInt32(reversedBytes, countIndex)];
    // Points are read backward from the count: point i's y sits 16*(i+1) bytes before countIndex
    // and its x 8 bytes after that. So point 0 has y at countIndex - 16 and x at countIndex - 8.
    for (int index = 0; index < points.Length; ++index)
    {
      int pointOffset = (index + 1) * 16 /*0x10*/;
      double y = BitConverter.ToDouble(reversedBytes, countIndex - pointOffset);
      double x = BitConverter.ToDouble(reversedBytes, countIndex - (pointOffset - 8));
      points[index] = new PgSqlPoint(x, y);
    }
    return new PgSqlPath(isClosed, points);
  }

  protected override PgSqlLSeg ParseLSeg(byte[] buffer, int offset, int length)
  {
    if (length == -1 || length == 0)
      return PgSqlLSeg.Null;
    // After the 32 bytes are reversed, the first double on the wire is at offset 24 and the last
    // at 0. Reading 24, 16, 8, 0 therefore passes the constructor the values in wire order.
    byte[] reversedBytes = PgSqlUtils.GetReversedBytes(buffer, offset, length, true);
    return new PgSqlLSeg(BitConverter.ToDouble(reversedBytes, 24), BitConverter.ToDouble(reversedBytes, 16 /*0x10*/), BitConverter.ToDouble(reversedBytes, 8), BitConverter.ToDouble(reversedBytes, 0));
  }

  protected override PgSqlLine ParseLine(byte[] buffer, int offset, int length)
  {
    if (length == -1 || length == 0)
      return PgSqlLine.Null;
    // Same reversal with three doubles: the first on the wire is at 16 and the last at 0.
    byte[] reversedBytes = PgSqlUtils.GetReversedBytes(buffer, offset, length, true);
    return new PgSqlLine(BitConverter.ToDouble(reversedBytes, 16 /*0x10*/), BitConverter.ToDouble(reversedBytes, 8), BitConverter.ToDouble(reversedBytes, 0));
  }

  protected override PgSqlCircle ParseCircle(byte[] buffer, int offset, int length)
  {
    // Unlike most parsers here, NULL is detected by a null buffer, not by the length.
    if (buffer == null)
      return PgSqlCircle.Null;
    byte[] reversedBytes = PgSqlUtils.GetReversedBytes(buffer, offset, length, true);
    // Three doubles, reversed so the first on the wire is read from offset 16.
    return new PgSqlCircle(BitConverter.ToDouble(reversedBytes, 16 /*0x10*/), BitConverter.ToDouble(reversedBytes, 8), BitConverter.ToDouble(reversedBytes, 0));
  }

  protected override PgSqlBox ParseBox(byte[] buffer, int offset, int length)
  {
    if (buffer == null)
      return PgSqlBox.Null;
    byte[] reversedBytes = PgSqlUtils.GetReversedBytes(buffer, offset, length, true);
    // Four doubles, reversed so the first on the wire is read from offset 24.
    return new PgSqlBox(BitConverter.ToDouble(reversedBytes, 24), BitConverter.ToDouble(reversedBytes, 16 /*0x10*/), BitConverter.ToDouble(reversedBytes, 8), BitConverter.ToDouble(reversedBytes, 0));
  }

  protected override PgSqlMacAddr ParseMacAddr(byte[] buffer, int offset, int length)
  {
    // Copies a fixed 6 bytes whatever the length; a null buffer or a non-positive length gives
    // Null.
    if (buffer == null || length <= 0)
      return PgSqlMacAddr.Null;
    byte[] address = new byte[6];
    Buffer.BlockCopy((Array) buffer, offset, (Array) address, 0, 6);
    return new PgSqlMacAddr(address);
  }

  protected override PgSqlMacAddr ParseMacAddr8(byte[] buffer, int offset, int length)
  {
    // Same as ParseMacAddr but copies a fixed 8 bytes.
    if (buffer == null || length <= 0)
      return PgSqlMacAddr.Null;
    byte[] address = new byte[8];
    Buffer.BlockCopy((Array) buffer, offset, (Array) address, 0, 8);
    return new PgSqlMacAddr(address);
  }

  protected override PgSqlInet ParseInet(byte[] buffer, int offset, int length)
  {
    if (buffer == null || length <= 0)
      return PgSqlInet.Null;
    // The byte at offset is not read. The mask bits are at +1, the byte at +2 is read as a Boolean
    // and discarded, and +3 holds the address length, which sizes the copy of the address bytes
    // that follow.
    byte maskBits = buffer[offset + 1];
    this.ReadBooleanValue(buffer, offset + 2, 1);
    byte addressLength = buffer[offset + 3];
    byte[] address = new byte[(int) addressLength];
    Buffer.BlockCopy((Array) buffer, offset + 4, (Array) address, 0, (int) addressLength);
    return new PgSqlInet(address, maskBits);
  }

  protected override PgSqlPolygon ParsePolygon(byte[] buffer, int offset, int length)
  {
    if (length == -1 || length == 0)
      return PgSqlPolygon.Null;
    // Same backward point layout as ParsePath but without the leading flag byte, so the count sits
    // at length - 4 of the reversed block.
    int countIndex = length - 4;
    byte[] reversedBytes = PgSqlUtils.GetReversedBytes(buffer, offset, length, true);
    PgSqlPoint[] points = new PgSqlPoint[BitConverter.ToInt32(reversedBytes, countIndex)];
    for (int index = 0; index < points.Length; ++index)
    {
      int pointOffset = (index + 1) * 16 /*0x10*/;
      double y = BitConverter.ToDouble(reversedBytes, countIndex - pointOffset);
      double x = BitConverter.ToDouble(reversedBytes, countIndex - (pointOffset - 8));
      points[index] = new PgSqlPoint(x, y);
    }
    return new PgSqlPolygon(points);
  }

  protected override PgSqlPoint ParsePoint(byte[] buffer, int offset, int length)
  {
    if (length == -1 || length == 0)
      return PgSqlPoint.Null;
    // In the 16 reversed bytes, x is at 8 and y at 0.
    byte[] reversedBytes = PgSqlUtils.GetReversedBytes(buffer, offset, length, true);
    return new PgSqlPoint(BitConverter.ToDouble(reversedBytes, 8), BitConverter.ToDouble(reversedBytes, 0));
  }

  protected override PgSqlIntRange ParseIntRange(byte[] buffer, int offset, int length)
  {
    // The first byte holds flags. Bit 1 marks an empty range, bits 2 and 4 become the lower and
    // upper inclusivity arguments, and bits 8 and 16 select which single bound is present. Absent
    // bounds stay int.MinValue and int.MaxValue.
    if (length < 1)
      return PgSqlIntRange.Null;
    byte flags = buffer[offset];
    if (((int) flags & 1) == 1)
      return PgSqlIntRange.Empty;
    int lower = int.MinValue;
    int upper = int.MaxValue;
    if (length != 1)
    {
      // The bytes after the flags are reversed as one block, and each bound is a 4-byte length
      // followed by a 4-byte value. With both bounds (16 bytes), the upper value lands at 0 and
      // the lower at 8; with one bound, its value lands at 0.
      byte[] reversedBytes = PgSqlUtils.GetReversedBytes(buffer, offset + 1, length - 1, true);
      // With bit 8 set only the upper bound is read and the lower keeps its default; with bit 16
      // only the lower is read. If both bits are set, bit 8 wins.
      if (((int) flags & 8) == 8 || ((int) flags & 16 /*0x10*/) == 16)
      {
        if (((int) flags & 8) == 8)
          upper = BitConverter.ToInt32(reversedBytes, 0);
        else if (((int) flags & 16 /*0x10*/) == 16)
          lower = BitConverter.ToInt32(reversedBytes, 0);
      }
      else
      {
        upper = BitConverter.ToInt32(reversedBytes, 0);
        lower = BitConverter.ToInt32(reversedBytes, 8);
      }
    }
    return new PgSqlIntRange(new int?(lower), ((int) flags & 2) == 2, new int?(upper), ((int) flags & 4) == 4);
  }

  protected override PgSqlBigIntRange ParseBigIntRange(byte[] buffer, int offset, int length)
  {
    if (length < 1)
      return PgSqlBigIntRange.Null;
    byte flags = buffer[offset];
    if (((int) flags & 1) == 1)
      return PgSqlBigIntRange.Empty;
    // Missing bounds default to long.MinValue and long.MaxValue.
    long lower = long.MinValue;
    long upper = long.MaxValue;
    if (length != 1)
    {
      // Each bound is a 4-byte length plus an 8-byte value. Reversed over 24 bytes, the upper
      // value is at 0 and the lower at 12.
      byte[] reversedBytes = PgSqlUtils.GetReversedBytes(buffer, offset + 1, length - 1, true);
      if (((int) flags & 8) == 8 || ((int) flags & 16 /*0x10*/) == 16)
      {
        if (((int) flags & 8) == 8)
          upper = BitConverter.ToInt64(reversedBytes, 0);
        else if (((int) flags & 16 /*0x10*/) == 16)
          lower = BitConverter.ToInt64(reversedBytes, 0);
      }
      else
      {
        upper = BitConverter.ToInt64(reversedBytes, 0);
        lower = BitConverter.ToInt64(reversedBytes, 12);
      }
    }
    return new PgSqlBigIntRange(new long?(lower), ((int) flags & 2) == 2, new long?(upper), ((int) flags & 4) == 4);
  }

  protected override PgSqlNumericRange ParseNumericRange(byte[] buffer, int offset, int length)
  {
    if (length < 1)
      return PgSqlNumericRange.Null;
    byte flags = buffer[offset];
    if (((int) flags & 1) == 1)
      return PgSqlNumericRange.Empty;
    // Defaults are decimal.MinValue and decimal.MaxValue, written as all-ones 96-bit mantissas.
    decimal lower = new decimal(-1, -1, -1, true, (byte) 0);
    decimal upper = new decimal(-1, -1, -1, false, (byte) 0);
    if (length != 1)
    {
      // Numeric bounds have variable width, so these bytes are not reversed. Each bound is a
      // big-endian 4-byte length followed by a numeric value decoded by ReadNumericValue, read
      // front to back from offset + 1.
      int firstLength = this.ReadInt32Value(buffer, offset + 1, 4);
      if (((int) flags & 8) == 8 || ((int) flags & 16 /*0x10*/) == 16)
      {
        if (((int) flags & 8) == 8)
          upper = this.ReadNumericValue(buffer, offset + 5, firstLength);
        else if (((int) flags & 16 /*0x10*/) == 16)
          lower = this.ReadNumericValue(buffer, offset + 5, firstLength);
      }
      else
      {
        // With both bounds, the second length follows the first value. For a first length of 10 it
        // is at offset + 15, and the second value starts at offset + 19.
        int secondLength = this.ReadInt32Value(buffer, offset + 5 + firstLength, 4);
        lower = this.ReadNumericValue(buffer, offset + 5, firstLength);
        upper = this.ReadNumericValue(buffer, offset + 5 + firstLength + 4, secondLength);
      }
    }
    return new PgSqlNumericRange(lower, ((int) flags & 2) == 2, upper, ((int) flags & 4) == 4);
  }

  protected override PgSqlTimeStampRange ParseTimeStampRange(byte[] buffer, int offset, int length)
  {
    if (length < 1)
      return PgSqlTimeStampRange.Null;
    byte flags = buffer[offset];
    if (((int) flags & 1) == 1)
      return PgSqlTimeStampRange.Empty;
    // Same flag and length layout as ParseNumericRange. Each bound is decoded by ParseTimeStamp as
    // TimeStamp, and missing bounds become PgSqlTimeStamp.MinValue and MaxValue.
    PgSqlTimeStamp lower = PgSqlTimeStamp.MinValue;
    PgSqlTimeStamp upper = PgSqlTimeStamp.MaxValue;
    if (length != 1)
    {
      int firstLength = this.ReadInt32Value(buffer, offset + 1, 4);
      if (((int) flags & 8) == 8 || ((int) flags & 16 /*0x10*/) == 16)
      {
        if (((int) flags & 8) == 8)
          upper = this.ParseTimeStamp(buffer, offset + 5, firstLength, PgSqlType.TimeStamp);
        else if (((int) flags & 16 /*0x10*/) == 16)
          lower = this.ParseTimeStamp(buffer, offset + 5, firstLength, PgSqlType.TimeStamp);
      }
      else
      {
        int secondLength = this.ReadInt32Value(buffer, offset + 5 + firstLength, 4);
        lower = this.ParseTimeStamp(buffer, offset + 5, firstLength, PgSqlType.TimeStamp);
        upper = this.ParseTimeStamp(buffer, offset + 5 + firstLength + 4, secondLength, PgSqlType.TimeStamp);
      }
    }
    return new PgSqlTimeStampRange(lower, ((int) flags & 2) == 2, upper, ((int) flags & 4) == 4);
  }

  protected override PgSqlTimeStampTZRange ParseTimeStampTzRange(byte[] buffer, int offset, int length)
  {
    if (length < 1)
      return PgSqlTimeStampTZRange.Null;
    byte flags = buffer[offset];
    if (((int) flags & 1) == 1)
      return PgSqlTimeStampTZRange.Empty;
    // Like ParseTimeStampRange, but bounds are decoded as TimeStampTZ, so each one is shifted into
    // the configured or local zone.
    PgSqlTimeStamp lower = PgSqlTimeStamp.MinValue;
    PgSqlTimeStamp upper = PgSqlTimeStamp.MaxValue;
    if (length != 1)
    {
      int firstLength = this.ReadInt32Value(buffer, offset + 1, 4);
      if (((int) flags & 8) == 8 || ((int) flags & 16 /*0x10*/) == 16)
      {
        if (((int) flags & 8) == 8)
          upper = this.ParseTimeStamp(buffer, offset + 5, firstLength, PgSqlType.TimeStampTZ);
        else if (((int) flags & 16 /*0x10*/) == 16)
          lower = this.ParseTimeStamp(buffer, offset + 5, firstLength, PgSqlType.TimeStampTZ);
      }
      else
      {
        int secondLength = this.ReadInt32Value(buffer, offset + 5 + firstLength, 4);
        lower = this.ParseTimeStamp(buffer, offset + 5, firstLength, PgSqlType.TimeStampTZ);
        upper = this.ParseTimeStamp(buffer, offset + 5 + firstLength + 4, secondLength, PgSqlType.TimeStampTZ);
      }
    }
    return new PgSqlTimeStampTZRange(lower, ((int) flags & 2) == 2, upper, ((int) flags & 4) == 4);
  }

  protected override PgSqlDateRange ParseDateRange(byte[] buffer, int offset, int length)
  {
    if (length < 1)
      return PgSqlDateRange.Null;
    byte flags = buffer[offset];
    if (((int) flags & 1) == 1)
      return PgSqlDateRange.Empty;
    // Bounds are 4-byte day counts decoded by ParseTimeStamp's Date branch, which throws for any
    // other nonzero length.
    PgSqlTimeStamp lower = PgSqlTimeStamp.MinValue;
    PgSqlTimeStamp upper = PgSqlTimeStamp.MaxValue;
    if (length != 1)
    {
      int firstLength = this.ReadInt32Value(buffer, offset + 1, 4);
      if (((int) flags & 8) == 8 || ((int) flags & 16 /*0x10*/) == 16)
      {
        if (((int) flags & 8) == 8)
          upper = this.ParseTimeStamp(buffer, offset + 5, firstLength, PgSqlType.Date);
        else if (((int) flags & 16 /*0x10*/) == 16)
          lower = this.ParseTimeStamp(buffer, offset + 5, firstLength, PgSqlType.Date);
      }
      else
      {
        int secondLength = this.ReadInt32Value(buffer, offset + 5 + firstLength, 4);
        lower = this.ParseTimeStamp(buffer, offset + 5, firstLength, PgSqlType.Date);
        upper = this.ParseTimeStamp(buffer, offset + 5 + firstLength + 4, secondLength, PgSqlType.Date);
      }
    }
    return new PgSqlDateRange(lower, ((int) flags & 2) == 2, upper, ((int) flags & 4) == 4);
  }

  protected override PgSqlArray ParseArray(byte[] buffer, int offset, int length)
  {
    if (length == -1 || length == 0)
      return PgSqlArray.Null;
    // Header: dimension count, a 4-byte field that is read and ignored, the element type, then a
    // length and a lower bound for each dimension.
    int dimensionCount = this.ReadInt32Value(buffer, offset, 4);
    int position = offset + 4;
    this.ReadInt32Value(buffer, position, 4);
    position += 4;
    PgSqlType elementType = (PgSqlType) this.ReadInt32Value(buffer, position, 4);
    position += 4;
    int[] lengths = new int[dimensionCount];
    int[] lowerBounds = new int[dimensionCount];
    for (int index = 0; index < dimensionCount; ++index)
    {
      lengths[index] = this.ReadInt32Value(buffer, position, 4);
      position += 4;
      lowerBounds[index] = this.ReadInt32Value(buffer, position, 4);
      position += 4;
    }
    // The element count is the product of all dimension lengths, so 2 and 3 give 6; zero
    // dimensions give no elements. The product is cast to int.
    long totalCount = 1;
    if (dimensionCount > 0)
    {
      for (int index = 0; index < dimensionCount; ++index)
        totalCount *= (long) lengths[index];
    }
    else
      totalCount = 0L;
    int elementCount = (int) totalCount;
    object[] elements = new object[elementCount];
    for (int index = 0; index < elementCount; ++index)
    {
      // Each element is a 4-byte length followed by its bytes. A length of -1 leaves a null slot
      // and consumes no value bytes.
      int elementLength = this.ReadInt32Value(buffer, position, 4);
      position += 4;
      if (elementLength != -1)
      {
        elements[index] = this.ReadArrayElement(elementType, buffer, position, elementLength);
        position += elementLength;
      }
    }
    // Elements are stored flat in wire order; the lengths and lower bounds handed to PgSqlArray
    // describe their shape.
    return new PgSqlArray(elements, lengths, lowerBounds, elementType);
  }

  private object ReadArrayElement(PgSqlType elementType, byte[] buffer, int offset, int length)
  {
    PgSqlBinaryConverter converter = new PgSqlBinaryConverter(this.connection, elementType, this.columnTypeOid, this._encoding, this.integerDateTimes, this.isHexFormat, this.useDateTimeOffset, this.isBinaryFormat);
    // Cases are numeric type codes, each mapped to the helper named for that kind of value; codes
    // not listed go through ReadValue.
    switch ((int) elementType)
    {
      case 21:
        return (object) converter.ReadInt16Value(buffer, offset, length);
      case 23:
      case 26:
        return (object) converter.ReadInt32Value(buffer, offset, length);
      case 1042:
        return (object) converter.ReadRawText(buffer, offset, length);
      case 25:
      case 114:
      case 142:
      case 1043:
      case 3802:
        return (object) converter.ReadText(buffer, offset, length);
      case 16:
        return (object) converter.ReadBooleanValue(buffer, offset, length);
      case 17:
        return (object) converter.ReadByteArray(buffer, offset, length);
      case 20:
        return (object) converter.ReadInt64Value(buffer, offset, length);
      case 600:
        return (object) converter.ParsePoint(buffer, offset, length);
      case 601:
        return (object) converter.ParseLSeg(buffer, offset, length);
      case 602:
        return (object) converter.ParsePath(buffer, offset, length);
      case 603:
        return (object) converter.ParseBox(buffer, offset, length);
      case 604:
        return (object) converter.ParsePolygon(buffer, offset, length);
      case 628:
        // For a non-native inner connection whose normalized server version compares below "09.04"
        // as a string, this code is read as a line segment; otherwise it is read as a line.
        // Zero-padded versions keep string order in step with numeric order, for example "09.03" <
        // "09.04". A null InnerConnection also gives a line.
        return this.connection.InnerConnection != null && !(this.connection.InnerConnection is PgSqlNativeConnection) && string.Compare(this.connection.InnerConnection.ServerVersionNormalized, "09.04") < 0 ? (object) converter.ParseLSeg(buffer, offset, length) : (object) converter.ParseLine(buffer, offset, length);
      case 650:
      case 869:
        return (object) converter.ParseInet(buffer, offset, length);
      case 700:
        return (object) converter.ReadSingleValue(buffer, offset, length);
      case 701:
        return (object) converter.ReadDoubleValue(buffer, offset, length);
      case 718:
        return (object) converter.ParseCircle(buffer, offset, length);
      case 774:
        return (object) converter.ParseMacAddr8(buffer, offset, length);
      case 790:
        return (object) converter.ParseMoney(buffer, offset, length);
      case 829:
        return (object) converter.ParseMacAddr(buffer, offset, length);
      case 1082:
      case 1114:
      case 1184:
        return (object) converter.ParseTimeStamp(buffer, offset, length, elementType);
      case 1083:
      case 1266:
        return (object) converter.ParseTime(buffer, offset, length, elementType);
      case 1186:
        return (object) converter.ParseInterval(buffer, offset, length);
      case 1560:
      case 1562:
        return (object) converter.ReadBitString(buffer, offset, length);
      case 1700:
        return (object) converter.ReadNumericValue(buffer, offset, length);
      case 1790:
        // The element is read as text, and that text is passed with the connection to PgSqlCursor.
        return (object) new PgSqlCursor(converter.ReadText(buffer, offset, length), this.connection);
      case 2950:
        // Returns the Guid itself or its ToString form, as PgSqlUtils.UuidAsString selects.
        return PgSqlUtils.UuidAsString ? (object) converter.ReadGuid(buffer, offset, length).ToString() : (object) converter.ReadGuid(buffer, offset, length);
      case 3904:
        return (object) converter.ParseIntRange(buffer, offset, length);
      case 3906:
        return (object) converter.ParseNumericRange(buffer, offset, length);
      case 3908:
        return (object) converter.ParseTimeStampRange(buffer, offset, length);
      case 3910:
        return (object) converter.ParseTimeStampTzRange(buffer, offset, length);
      case 3912:
        return (object) converter.ParseDateRange(buffer, offset, length);
      case 3926:
        return (object) converter.ParseBigIntRange(buffer, offset, length);
      default:
        return (object) converter.ReadValue(buffer, offset, length);
    }
  }

  protected override decimal ParseMoney(byte[] buffer, int offset, int length)
  {
    // Money is a scaled integer divided by 100.0 (1000 with scale 1), so 12345 becomes 123.45.
    // Under the same connection check as the line type but against "08.03", a 4-byte value is
    // read; otherwise an 8-byte one.
    return this.connection.InnerConnection != null && !(this.connection.InnerConnection is PgSqlNativeConnection) && string.Compare(this.connection.InnerConnection.ServerVersionNormalized, "08.03") < 0 ? (decimal) this.ReadInt32Value(buffer, offset, length) / new decimal(1000, 0, 0, false, (byte) 1) : (decimal) this.ReadInt64Value(buffer, offset, length) / new decimal(1000, 0, 0, false, (byte) 1);
  }

  public override string ReadString(byte[] buffer, int offset, int length)
  {
    // Types with structured binary layouts are parsed here and rendered with ToString. Bit strings
    // go through PgSqlUtils.BitArrayToString, and anything else goes to the base reader.
    switch ((int) this.columnType)
    {
      case 2:
        return this.ParseArray(buffer, offset, length).ToString();
      case 600:
        return this.ParsePoint(buffer, offset, length).ToString();
      case 601:
        return this.ParseLSeg(buffer, offset, length).ToString();
      case 602:
        return this.ParsePath(buffer, offset, length).ToString();
      case 603:
        return this.ParseBox(buffer, offset, length).ToString();
      case 604:
        return this.ParsePolygon(buffer, offset, length).ToString();
      case 628:
        return this.connection.InnerConnection != null && !(this.connection.InnerConnection is PgSqlNativeConnection) && string.Compare(this.connection.InnerConnection.ServerVersionNormalized, "09.04") < 0 ? this.ParseLSeg(buffer, offset, length).ToString() : this.ParseLine(buffer, offset, length).ToString();
      case 650:
      case 869:
        return this.ParseInet(buffer, offset, length).ToString();
      case 718:
        return this.ParseCircle(buffer, offset, length).ToString();
      case 774:
        return this.ParseMacAddr8(buffer, offset, length).ToString();
      case 829:
        return this.ParseMacAddr(buffer, offset, length).ToString();
      case 1083:
      case 1266:
        return this.ParseTime(buffer, offset, length, this.columnType).ToString();
      case 1082:
      case 1114:
      case 1184:
        return this.ParseTimeStamp(buffer, offset, length, this.columnType).ToString();
      case 1186:
        return this.ParseInterval(buffer, offset, length).ToString();
      case 1560:
      case 1562:
        return PgSqlUtils.BitArrayToString(this.ReadBitString(buffer, offset, length), false);
      case 3904:
        return this.ParseIntRange(buffer, offset, length).ToString();
      case 3906:
        return this.ParseNumericRange(buffer, offset, length).ToString();
      case 3908:
        return this.ParseTimeStampRange(buffer, offset, length).ToString();
      case 3910:
        return this.ParseTimeStampTzRange(buffer, offset, length).ToString();
      case 3912:
        return this.ParseDateRange(buffer, offset, length).ToString();
      case 3926:
        return this.ParseBigIntRange(buffer, offset, length).ToString();
      default:
        return base.ReadString(buffer, offset, length);
    }
  }

  public override object ReadValue(byte[] buffer, int offset, int length)
  {
    // Same dispatch as ReadString but limited to the row, array, geometric, network and range
    // codes, which are returned as strings. Date/time and bit-string codes are left to the base
    // reader.
    switch ((int) this.columnType)
    {
      case 1:
        return (object) this.ReadRowValue(buffer, offset, length).ToString();
      case 2:
        return (object) this.ParseArray(buffer, offset, length).ToString();
      case 600:
        return (object) this.ParsePoint(buffer, offset, length).ToString();
      case 601:
        return (object) this.ParseLSeg(buffer, offset, length).ToString();
      case 602:
        return (object) this.ParsePath(buffer, offset, length).ToString();
      case 603:
        return (object) this.ParseBox(buffer, offset, length).ToString();
      case 604:
        return (object) this.ParsePolygon(buffer, offset, length).ToString();
      case 628:
        return this.connection.InnerConnection != null && !(this.connection.InnerConnection is PgSqlNativeConnection) && string.Compare(this.connection.InnerConnection.ServerVersionNormalized, "09.04") < 0 ? (object) this.ParseLSeg(buffer, offset, length).ToString() : (object) this.ParseLine(buffer, offset, length).ToString();
      case 650:
      case 869:
        return (object) this.ParseInet(buffer, offset, length).ToString();
      case 718:
        return (object) this.ParseCircle(buffer, offset, length).ToString();
      case 774:
        return (object) this.ParseMacAddr8(buffer, offset, length).ToString();
      case 829:
        return (object) this.ParseMacAddr(buffer, offset, length).ToString();
      case 3904:
        return (object) this.ParseIntRange(buffer, offset, length).ToString();
      case 3906:
        return (object) this.ParseNumericRange(buffer, offset, length).ToString();
      case 3908:
        return (object) this.ParseTimeStampRange(buffer, offset, length).ToString();
      case 3910:
        return (object) this.ParseTimeStampTzRange(buffer, offset, length).ToString();
      case 3912:
        return (object) this.ParseDateRange(buffer, offset, length).ToString();
      case 3926:
        return (object) this.ParseBigIntRange(buffer, offset, length).ToString();
      default:
        return base.ReadValue(buffer, offset, length);
    }
  }

  protected override decimal ReadNumericValue(byte[] buffer, int offset, int length)
  {
    // The binary numeric header is four big-endian shorts (group count, weight, sign, display
    // scale), followed by that many base-10000 groups. Zero groups means zero.
    short digitCount = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(buffer, offset));
    if (digitCount == (short) 0)
      return decimal.Zero;
    // Weight counts groups before the point minus one. Multiplying by 4 turns it into decimal
    // digits, so weight 0 means the first group holds the units.
    short weight = (short) (IPAddress.NetworkToHostOrder(BitConverter.ToInt16(buffer, offset + 2)) * 4);
    // Any nonzero sign is treated as negative.
    short sign = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(buffer, offset + 4));
    short scale = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(buffer, offset + 6));
    // Reversing the group bytes as one block leaves each group little-endian and puts the least
    // significant group at index 0.
    byte[] digits = PgSqlUtils.GetReversedBytes(buffer, offset + 8, (int) digitCount * 2, true);
    decimal result = new decimal();
    // With eight or more groups, DigitGroupPowers runs out of entries, so the value is built as
    // text and parsed instead.
    if ((int) digitCount >= PgSqlBinaryConverter.DigitGroupPowers.Length)
    {
      string text = "";
      int index = 0;
      ushort digit = 0;
      for (; index < (int) digitCount; ++index)
      {
        digit = BitConverter.ToUInt16(digits, index * 2);
        // Each group is prepended as four digits, so a group below 1000 inside the number keeps
        // its leading zeros in this path.
        text = digit.ToString("D4", (IFormatProvider) CultureInfo.InvariantCulture) + text;
      }
      // The text is cut or zero-padded so that it holds exactly scale digits after the point,
      // whose position is given by weight.
      int integerLength = (int) weight + 4;
      // integerLength = 4*(weight+1) digits sit before the point, so wire weight 1 gives 8. A
      // negative count (wire weight -2 gives -4) means leading fractional zeros, which are
      // prepended.
      if (integerLength < 0)
      {
        text = new string('0', -integerLength) + text;
        integerLength = 0;
      }
      text = text.Length > integerLength + (int) scale ? text.Substring(0, integerLength + (int) scale) : text.PadRight(integerLength + (int) scale, '0');
      // If the scale covers the whole text, "0." is prefixed: scale 4 with text "1234" gives
      // "0.1234".
      if ((int) scale >= text.Length)
        text = "0." + text;
      else
        text = text.Insert(text.Length - (int) scale, ".");
      result = decimal.Parse(text, (IFormatProvider) CultureInfo.InvariantCulture);
      if ((int) sign != 0)
        result = decimal.Negate(result);
    }
    else
    {
      // With up to seven groups, the groups are summed as one integer, group i times 10000^i, and
      // then scaled by a power of ten to put the point in place.
      decimal term = new decimal();
      ushort digit = 0;
      int index = 0;
      for (; index < (int) digitCount; ++index)
      {
        digit = BitConverter.ToUInt16(digits, index * 2);
        term = PgSqlBinaryConverter.DigitGroupPowers[index];
        term = decimal.Multiply(term, (decimal) digit);
        result = decimal.Add(result, term);
      }
      // digitLength is the decimal digit count of that integer: four for each lower group plus the
      // digits of the top group, which is the last one read.
      int digitLength = (index - 1) * 4;
      if (digit >= (ushort) 1000)
        digitLength += 4;
      else if (digit >= (ushort) 100)
        digitLength += 3;
      else if (digit >= (ushort) 10)
        digitLength += 2;
      else
        ++digitLength;
      int shift = 0;
      // groupedLength is the digit position of the top group, and comparing it with weight gives
      // the shift. For 12.34 (groups 12 and 3400, weight 0), the sum is 123400, digitLength is 6
      // and groupedLength is 4, so the sum is divided by 10^4 to give 12.34.
      int groupedLength = (digitLength - 1) / 4 * 4;
      // When the top group sits below its weight position, multiplying appends zeros. A single
      // group 5 with wire weight 1 (4 here) has groupedLength 0 and becomes 5 * 10^4 = 50000.
      if (groupedLength < (int) weight)
      {
        shift = (int) weight - groupedLength;
        if (shift >= PgSqlBinaryConverter.PowersOfTen.Length)
          throw new OverflowException("Value was either too large or too small for a Decimal.");
        result = decimal.Multiply(result, PgSqlBinaryConverter.PowersOfTen[shift]);
      }
      else if (groupedLength > (int) weight)
      {
        shift = groupedLength - (int) weight;
        if (shift >= PgSqlBinaryConverter.PowersOfTen.Length)
          throw new OverflowException("Decimal's scale value must be between 0 and 28, inclusive.");
        result = decimal.Divide(result, PgSqlBinaryConverter.PowersOfTen[shift]);
      }
      if ((int) sign != 0)
        result = decimal.Negate(result);
      // Byte 2 of the decimal's flags word holds the scale the value ended with after the
      // arithmetic.
      int currentScale = (int) BitConverter.GetBytes(decimal.GetBits(result)[3])[2];
      // Trailing zeros required by the display scale are added through text: 5 with scale 2
      // becomes "5." plus "00" and parses to 5.00, which keeps that scale.
      if ((int) scale > currentScale)
      {
        string text = result.ToString((IFormatProvider) CultureInfo.InvariantCulture);
        if (currentScale == 0)
          text += ".";
        for (int zeroIndex = 0; zeroIndex < (int) scale - currentScale; ++zeroIndex)
          text += "0";
        return decimal.Parse(text, (IFormatProvider) CultureInfo.InvariantCulture);
      }
    }
    return result;
  }

  protected override BitArray ReadBitString(byte[] buffer, int offset, int length)
  {
    // A 4-byte big-endian bit count comes first, then bits packed most significant first. A new
    // byte is fetched every eight bits, so 10 bits read two bytes.
    int bitCount = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(buffer, offset));
    BitArray bits = new BitArray(bitCount, false);
    byte current = 0;
    int position = 4 + offset;
    int bitIndex = 0;
    for (int index = 0; index < bitCount; ++index)
    {
      if (bitIndex % 8 == 0)
        current = buffer[position++];
      if (((int) current & 128 /*0x80*/) > 0)
        bits.Set(index, true);
      current = (byte) ((uint) current << 1);
      ++bitIndex;
    }
    return bits;
  }

  protected override Guid ReadGuid(byte[] buffer, int offset, int length)
  {
    // The first 4, 2 and 2 bytes are big-endian and are converted for Guid's integer fields; the
    // last eight are taken in order. Values shorter than 16 bytes give Guid.Empty after the copy.
    byte[] bytes = this.ReadByteArray(buffer, offset, length);
    return length < 16 /*0x10*/ ? Guid.Empty : new Guid(this.ReadInt32Value(bytes, 0, 4), this.ReadInt16Value(bytes, 4, 2), this.ReadInt16Value(bytes, 6, 2), bytes[8], bytes[9], bytes[10], bytes[11], bytes[12], bytes[13], bytes[14], bytes[15]);
  }

  protected override TimeSpan ParseTimeSpanValue(byte[] buffer, int offset, int length)
  {
    // Intervals convert directly, timestamp columns yield their time of day, and every other type
    // is read by ParseTime.
    if (this.columnType == PgSqlType.Interval)
      return (TimeSpan) this.ParseInterval(buffer, offset, length);
    return this.columnType == PgSqlType.TimeStamp || this.columnType == PgSqlType.TimeStampTZ ? this.ParseTimeStamp(buffer, offset, length, this.columnType).TimeOfDay : (TimeSpan) this.ParseTime(buffer, offset, length, this.columnType);
  }

  protected override DateTime ParseTimeStampValue(byte[] buffer, int offset, int length)
  {
    TimeSpan utcOffset;
    // Server time is not kept, so TimeStampTZ values are converted to the configured or local
    // zone; the returned offset is discarded.
    return this.ParseDateTimeWithZone(buffer, offset, length, false, out utcOffset);
  }

  protected override DateTime ParseDateTimeWithZone(byte[] buffer, int offset, int length, bool keepServerTime, out TimeSpan utcOffset)
  {
    // utcOffset defaults to the current offset and is recomputed only on the TimeStampTZ
    // conversion path.
    utcOffset = PgSqlLocalization.GetUtcOffset(DateTime.Now);
    if (this.columnType == PgSqlType.Date)
    {
      if (length == 0)
        return DateTime.MinValue;
      if (length != 4)
        throw new PgSqlException("Wrong format value");
      // Days since Epoch. AddDays throws for results outside DateTime's range, and the catch turns
      // that into MinValue or MaxValue by the sign of the day count.
      int days = IPAddress.HostToNetworkOrder(BitConverter.ToInt32(buffer, offset));
      BitConverter.GetBytes(days);
      try
      {
        return PgSqlBinaryConverter.Epoch.AddDays((double) days);
      }
      catch
      {
        return days < 0 ? DateTime.MinValue : DateTime.MaxValue;
      }
    }
    else
    {
      // LocalEpoch is used only when a TimeStampTZ is converted with no configured zone and server
      // time not kept, so the result has local kind. Every other case uses the unspecified-kind
      // Epoch.
      DateTime epoch = this.columnType == PgSqlType.TimeStampTZ && string.IsNullOrEmpty(PgSqlLocalization.TimeZone) && !keepServerTime ? PgSqlBinaryConverter.LocalEpoch : PgSqlBinaryConverter.Epoch;
      byte[] bytes = new byte[8];
      Buffer.BlockCopy((Array) buffer, offset, (Array) bytes, 0, 8);
      PgSqlUtils.GetReversedBytes(bytes, 0, bytes.Length, false);
      // The extreme long values become infinities and map to DateTime.MaxValue and MinValue; other
      // counts are converted from microseconds to seconds.
      double seconds = !this.integerDateTimes ? BitConverter.ToDouble(bytes, 0) : (BitConverter.ToInt64(bytes, 0) != long.MaxValue ? (BitConverter.ToInt64(bytes, 0) != long.MinValue ? (double) BitConverter.ToInt64(bytes, 0) / 1000000.0 : double.NegativeInfinity) : double.PositiveInfinity);
      if (double.IsPositiveInfinity(seconds))
        return DateTime.MaxValue;
      if (double.IsNegativeInfinity(seconds))
        return DateTime.MinValue;
      try
      {
        // Seconds are turned into ticks by multiplying as decimals: 1.5 seconds gives 15,000,000
        // ticks. An out-of-range result throws and is caught below.
        DateTime value = epoch.AddTicks((long) (Convert.ToDecimal(seconds) * Convert.ToDecimal(10000000.0)));
        // The offset is applied in two steps: first the offset at the UTC value, then a correction
        // by the offset at the shifted time, so a value next to a daylight-saving change takes the
        // offset in force at its local time. With +1:00 and then +2:00, the value moves two hours
        // and utcOffset becomes +2:00.
        if (this.columnType == PgSqlType.TimeStampTZ && !keepServerTime)
        {
          TimeSpan initialOffset = PgSqlLocalization.GetUtcOffset(value);
          DateTime shifted = value.AddSeconds(initialOffset.TotalSeconds);
          utcOffset = PgSqlLocalization.GetUtcOffset(shifted);
          value = shifted.AddSeconds(utcOffset.TotalSeconds - initialOffset.TotalSeconds);
        }
        return value;
      }
      catch
      {
        return seconds < 0.0 ? DateTime.MinValue : DateTime.MaxValue;
      }
    }
  }

  protected override DateTimeOffset ParseTimeOffset(byte[] buffer, int offset, int length)
  {
    // A 12-byte value carries a zone after the 8-byte time; it counts from LocalEpoch and is later
    // given that zone explicitly.
    DateTime epoch = length == 12 ? PgSqlBinaryConverter.LocalEpoch : PgSqlBinaryConverter.Epoch;
    byte[] bytes = new byte[8];
    Buffer.BlockCopy((Array) buffer, offset, (Array) bytes, 0, 8);
    PgSqlUtils.GetReversedBytes(bytes, 0, bytes.Length, false);
    double seconds = 0.0;
    DateTime value;
    if (this.integerDateTimes)
    {
      long microseconds = BitConverter.ToInt64(bytes, 0);
      if (microseconds == long.MaxValue)
        seconds = double.PositiveInfinity;
      else if (microseconds == long.MinValue)
        seconds = double.NegativeInfinity;
      else
        seconds = (double) microseconds / 1000000.0;
    }
    else
      seconds = BitConverter.ToDouble(bytes, 0);
    if (double.IsPositiveInfinity(seconds))
      return DateTimeOffset.MaxValue;
    if (double.IsNegativeInfinity(seconds))
      return DateTimeOffset.MinValue;
    try
    {
      // Same tick conversion as ParseDateTimeWithZone; an overflow maps to the extremes of
      // DateTimeOffset.
      value = epoch.AddTicks((long) (Convert.ToDecimal(seconds) * Convert.ToDecimal(10000000.0)));
    }
    catch
    {
      return seconds < 0.0 ? DateTimeOffset.MinValue : DateTimeOffset.MaxValue;
    }
    // Without a zone, the DateTimeOffset constructor takes the offset from the value's kind; Epoch
    // has unspecified kind, which is treated as local.
    if (length != 12)
      return new DateTimeOffset(value);
    int zoneSeconds = IPAddress.HostToNetworkOrder(BitConverter.ToInt32(buffer, 8 + offset));
    // The kind is reset to Unspecified because the DateTimeOffset constructor rejects a Local
    // value whose offset differs from the local one. The zone's sign is flipped as in ParseTime.
    return new DateTimeOffset(DateTime.SpecifyKind(value, DateTimeKind.Unspecified), new TimeSpan(0, 0, -1 * zoneSeconds));
  }

  protected override double ReadDoubleValue(byte[] buffer, int offset, int length)
  {
    // The 8 bytes are reversed before BitConverter reads them; length is ignored and only the
    // fixed width is used.
    return BitConverter.ToDouble(PgSqlUtils.GetReversedBytes(buffer, offset, 8, true), 0);
  }

  protected override float ReadSingleValue(byte[] buffer, int offset, int length)
  {
    // Same as ReadDoubleValue with a 4-byte width.
    return BitConverter.ToSingle(PgSqlUtils.GetReversedBytes(buffer, offset, 4, true), 0);
  }

  protected override ulong ReadUInt64(byte[] buffer, int offset, int length)
  {
    return BitConverter.ToUInt64(PgSqlUtils.GetReversedBytes(buffer, offset, 8, true), 0);
  }

  protected override long ReadInt64Value(byte[] buffer, int offset, int length)
  {
    // NetworkToHostOrder turns the big-endian value into host order; length is ignored.
    return IPAddress.NetworkToHostOrder(BitConverter.ToInt64(buffer, offset));
  }

  protected override uint ReadUInt32(byte[] buffer, int offset, int length)
  {
    // This reads big-endian, like the other multi-byte readers.
    return BitConverter.ToUInt32(PgSqlUtils.GetReversedBytes(buffer, offset, 4, true), 0);
  }

  /// <summary>
  /// Ignores length and reads four bytes at offset.
  /// </summary>
  protected override int ReadInt32Value(byte[] buffer, int offset, int length) => PgSqlBinaryConverter.ReadBigEndianInt32(buffer, offset);

  protected override ushort ReadUInt16(byte[] buffer, int offset, int length)
  {
    return BitConverter.ToUInt16(PgSqlUtils.GetReversedBytes(buffer, offset, 2, true), 0);
  }

  protected override short ReadInt16Value(byte[] buffer, int offset, int length)
  {
    // Big-endian 2-byte read; length is ignored.
    return IPAddress.NetworkToHostOrder(BitConverter.ToInt16(buffer, offset));
  }

  protected override bool ReadBooleanValue(byte[] buffer, int offset, int length)
  {
    // Any nonzero byte is true.
    return BitConverter.ToBoolean(buffer, offset);
  }

  protected override byte[] ReadByteArray(byte[] buffer, int offset, int length)
  {
    // Copies exactly length bytes; a negative length makes the array allocation throw.
    byte[] result = new byte[length];
    Buffer.BlockCopy((Array) buffer, offset, (Array) result, 0, length);
    return result;
  }

  protected override PgSqlRow ReadRowValue(byte[] buffer, int offset, int length)
  {
    if (this.columnType != PgSqlType.Row)
      throw new PgSqlException(PgSqlResources.GetString("CannotConvert"));
    // The row layout comes from the row type registered for this column's type code; without one,
    // the value cannot be mapped.
    PgSqlRowType rowType = PgSqlRowType.GetNotAnonymous(this.columnTypeOid);
    if (rowType == null)
      throw new PgSqlException(PgSqlResources.GetString("CannotConvert"));
    // Binary composite layout: the attribute count, then for each attribute a 4-byte type code
    // (read and skipped; the registered attribute's type is used instead), a 4-byte length and the
    // value.
    int attributeCount = this.ReadInt32Value(buffer, offset, 4);
    int position = offset + 4;
    PgSqlRow row = new PgSqlRow(rowType);
    for (int index = 0; index < attributeCount; ++index)
    {
      // Attributes are matched by position, so the row type must list at least attributeCount
      // attributes.
      PgSqlAttribute attribute = rowType.Attributes[index];
      this.ReadInt32Value(buffer, position, 4);
      position += 4;
      int valueLength = this.ReadInt32Value(buffer, position, 4);
      position += 4;
      // Lengths of zero or below, including -1, store null. A positive length is decoded by a
      // reader that GetOrCreate returns for the attribute's type, and then skipped.
      if (valueLength > 0)
      {
        row[attribute] = PgSqlValueReader.GetOrCreate(this.connection, TypeMapper.ToPgSqlType(attribute.TypeOid, this.connection), attribute.TypeOid, this.isTextFormat, this._encoding, this.integerDateTimes, this.isHexFormat, this.useDateTimeOffset, this.isBinaryFormat).ReadValue(buffer, position, valueLength);
        position += valueLength;
      }
      else
        row[attribute] = (object) null;
    }
    return row;
  }

  public static int ReadBigEndianInt32(byte[] buffer, int offset)
  {
    // Assembles four bytes most significant first, whatever the host byte order: 00 00 01 02 gives
    // 258.
    return (int) buffer[offset + 3] + ((int) buffer[offset + 2] << 8) + ((int) buffer[offset + 1] << 16 /*0x10*/) + ((int) buffer[offset] << 24);
  }
}
