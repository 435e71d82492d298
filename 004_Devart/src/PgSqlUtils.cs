using System;
using System.Collections;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Devart.Data.PostgreSql;

/// <summary>
/// Helpers of the PostgreSQL driver: names and quoting, server versions, the text and binary forms
/// of parameter values, bytea decoding and the CLR types of the server types.
/// </summary>
internal static class PgSqlUtils
{
    private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
    private const PgSqlType OidType = (PgSqlType)26;

    /// <summary>
    /// When on, uuid values read as strings instead of Guid.
    /// </summary>
    public static bool UuidAsString { get; set; }

    // ---- errors ----

    /// <summary>
    /// A FATAL or PANIC error, or one of the connection classes (08, 57P0x), ends the session.
    /// </summary>
    public static bool IsFatalError(PgSqlException exception)
    {
        if (exception == null || exception.Error == null)
            return false;
        Severity severity = exception.Error.Severity;
        if (severity == Severity.Fatal || severity == Severity.Panic)
            return true;
        string code = exception.Error.ErrorCode ?? string.Empty;
        return code.StartsWith("08") || code.StartsWith("57P0");
    }

    public static Severity StringToSeverity(string text)
    {
        switch ((text ?? string.Empty).Trim().ToUpperInvariant())
        {
            case "FATAL": return Severity.Fatal;
            case "PANIC": return Severity.Panic;
            case "ERROR": return Severity.Error;
            case "WARNING": return Severity.Warning;
            case "NOTICE": return Severity.Notice;
            case "DEBUG": return Severity.Debug;
            case "INFO": return Severity.Info;
            case "LOG": return Severity.Log;
            default: return Severity.Unknown;
        }
    }

    // ---- versions and names ----

    /// <summary>
    /// "PostgreSQL 15.3 (Debian ...) on ..." gives "15.03", so versions compare as text.
    /// </summary>
    public static string NormalizeServerVersion(string version)
    {
        if (string.IsNullOrEmpty(version))
            return string.Empty;
        Match match = Regex.Match(version, @"(\d+)(?:\.(\d+))?");
        if (!match.Success)
            return string.Empty;
        int major = int.Parse(match.Groups[1].Value, Invariant);
        int minor = match.Groups[2].Success ? int.Parse(match.Groups[2].Value, Invariant) : 0;
        return major.ToString("00", Invariant) + "." + minor.ToString("00", Invariant);
    }

    public static bool IsQuoted(string name)
    {
        return name != null && name.Length >= 2 && name[0] == '"' && name[name.Length - 1] == '"';
    }

    /// <summary>
    /// Removes the double quotes of a quoted name, undoubling inner quotes.
    /// </summary>
    public static string UnQuoteName(string name)
    {
        if (name == null)
            return null;
        string trimmed = name.Trim();
        if (IsQuoted(trimmed))
            return trimmed.Substring(1, trimmed.Length - 2).Replace("\"\"", "\"");
        return trimmed;
    }

    /// <summary>
    /// Quotes a name unless it is a plain lower-case identifier.
    /// </summary>
    public static string QuoteIfNeed(string name)
    {
        if (string.IsNullOrEmpty(name) || Regex.IsMatch(name, "^[a-z_][a-z0-9_$]*$"))
            return name;
        return "\"" + name.Replace("\"", "\"\"") + "\"";
    }

    /// <summary>
    /// A string literal matching the name exactly in a LIKE (%, _ and \ escaped).
    /// </summary>
    public static string FormatObjectNameLikePattern(string name, PgSqlConnection connection)
    {
        string pattern = (name ?? string.Empty).Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_");
        return "'" + pattern.Replace("'", "''") + "'";
    }

    /// <summary>
    /// The connection itself, or a fresh copy of it while a command is still reading on it.
    /// </summary>
    public static PgSqlConnection GetCloneIfConnectionIsBusy(PgSqlConnection connection)
    {
        PgSqlInnerConnection inner = connection.InnerConnection as PgSqlInnerConnection;
        if (inner != null && inner.Protocol != null && (inner.Protocol.CurrentCommand() != null || inner.Protocol.State() == MessageType.PortalSuspended))
            return (PgSqlConnection)connection.Clone();
        return connection;
    }

    // ---- type families ----

    public static bool IsGeometricTypes(PgSqlType type)
    {
        switch (type)
        {
            case PgSqlType.Point: case PgSqlType.LSeg: case PgSqlType.Path: case PgSqlType.Box:
            case PgSqlType.Polygon: case PgSqlType.Line: case PgSqlType.Circle:
                return true;
        }
        return false;
    }

    public static bool IsRangeTypes(PgSqlType type)
    {
        switch (type)
        {
            case PgSqlType.IntRange: case PgSqlType.BigIntRange: case PgSqlType.NumericRange:
            case PgSqlType.TimeStampRange: case PgSqlType.TimeStampTZRange: case PgSqlType.DateRange:
                return true;
        }
        return false;
    }

    public static bool IsTextTypes(PgSqlType type)
    {
        switch (type)
        {
            case PgSqlType.Text: case PgSqlType.VarChar: case PgSqlType.Char: case PgSqlType.Json:
            case PgSqlType.JsonB: case PgSqlType.Xml:
                return true;
        }
        return false;
    }

    /// <summary>
    /// The CLR type a column of this oid reads as through GetValue.
    /// </summary>
    public static Type PgSqlTypeToType(int oid, bool useDateTimeOffset)
    {
        switch (TypeMapper.GetPgSQLType(oid, null))
        {
            case PgSqlType.Boolean: return typeof(bool);
            case PgSqlType.ByteA: return typeof(byte[]);
            case PgSqlType.SmallInt: return typeof(short);
            case PgSqlType.Int: return typeof(int);
            case OidType: return typeof(int);
            case PgSqlType.BigInt: return typeof(long);
            case PgSqlType.Real: return typeof(float);
            case PgSqlType.Double: return typeof(double);
            case PgSqlType.Numeric:
            case PgSqlType.Money: return typeof(decimal);
            case PgSqlType.Date:
            case PgSqlType.TimeStamp: return typeof(DateTime);
            case PgSqlType.TimeStampTZ: return useDateTimeOffset ? typeof(DateTimeOffset) : typeof(DateTime);
            case PgSqlType.Time:
            case PgSqlType.TimeTZ:
            case PgSqlType.Interval: return typeof(TimeSpan);
            case PgSqlType.Uuid: return UuidAsString ? typeof(string) : typeof(Guid);
            case PgSqlType.Bit:
            case PgSqlType.VarBit: return typeof(BitArray);
            case PgSqlType.Row: return PgSqlRowType.GetNotAnonymous(oid) != null ? typeof(PgSqlRow) : typeof(string);
            case (PgSqlType)22: return typeof(short[]);
            case (PgSqlType)30:
            case (PgSqlType)10001: return typeof(int[]);
            default: return typeof(string);
        }
    }

    /// <summary>
    /// The provider-specific type of a column of this oid (GetProviderSpecificValue).
    /// </summary>
    public static Type PgSqlTypeToPgSqlType(int oid, string serverVersion)
    {
        switch (TypeMapper.GetPgSQLType(oid, null))
        {
            case PgSqlType.Date:
            case PgSqlType.TimeStamp:
            case PgSqlType.TimeStampTZ: return typeof(PgSqlTimeStamp);
            case PgSqlType.Time:
            case PgSqlType.TimeTZ: return typeof(PgSqlTime);
            case PgSqlType.Interval: return typeof(PgSqlInterval);
            case PgSqlType.Array: return typeof(PgSqlArray);
            case PgSqlType.Row: return typeof(PgSqlRow);
            case PgSqlType.Point: return typeof(PgSqlPoint);
            case PgSqlType.LSeg: return typeof(PgSqlLSeg);
            case PgSqlType.Path: return typeof(PgSqlPath);
            case PgSqlType.Box: return typeof(PgSqlBox);
            case PgSqlType.Polygon: return typeof(PgSqlPolygon);
            case PgSqlType.Line: return typeof(PgSqlLine);
            case PgSqlType.Circle: return typeof(PgSqlCircle);
            case PgSqlType.Inet:
            case PgSqlType.CIdr: return typeof(PgSqlInet);
            case PgSqlType.MacAddr:
            case PgSqlType.MacAddr8: return typeof(PgSqlMacAddr);
            case PgSqlType.IntRange: return typeof(PgSqlIntRange);
            case PgSqlType.BigIntRange: return typeof(PgSqlBigIntRange);
            case PgSqlType.NumericRange: return typeof(PgSqlNumericRange);
            case PgSqlType.TimeStampRange: return typeof(PgSqlTimeStampRange);
            case PgSqlType.TimeStampTZRange: return typeof(PgSqlTimeStampTZRange);
            case PgSqlType.DateRange: return typeof(PgSqlDateRange);
            default: return PgSqlTypeToType(oid, false);
        }
    }

    /// <summary>
    /// The SQL name of the type, for casts ("int4", "timestamptz" ...).
    /// </summary>
    public static string PgSqlTypeToString(PgSqlType type)
    {
        switch (type)
        {
            case PgSqlType.Array: return "anyarray";
            case PgSqlType.Row: return "record";
            case PgSqlType.LargeObject: return "oid";
            default: return TypeMapper.GetTypeName((int)type);
        }
    }

    // ---- values from text ----

    public static PgSqlTimeStamp PgSqlTimeStampConvert(string text, PgSqlType type)
    {
        return PgSqlTimeStamp.Parse(text);
    }

    public static PgSqlTime PgSqlTimeConvert(string text, PgSqlType type)
    {
        return PgSqlTime.Parse(text);
    }

    /// <summary>
    /// The element text of an array or composite value as a typed value.
    /// </summary>
    public static object ObjectToPgSqlValue(string value, PgSqlType type)
    {
        if (value == null)
            return DBNull.Value;
        switch (type)
        {
            case PgSqlType.Boolean: return value == "t" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
            case PgSqlType.SmallInt: return short.Parse(value, Invariant);
            case PgSqlType.Int:
            case OidType: return int.Parse(value, Invariant);
            case PgSqlType.BigInt: return long.Parse(value, Invariant);
            case PgSqlType.Real: return float.Parse(value, NumberStyles.Float, Invariant);
            case PgSqlType.Double: return double.Parse(value, NumberStyles.Float, Invariant);
            case PgSqlType.Numeric: return decimal.Parse(value, NumberStyles.Float, Invariant);
            case PgSqlType.Date:
            case PgSqlType.TimeStamp:
            case PgSqlType.TimeStampTZ: return PgSqlTimeStamp.Parse(value);
            case PgSqlType.Time:
            case PgSqlType.TimeTZ: return PgSqlTime.Parse(value);
            case PgSqlType.Interval: return PgSqlInterval.Parse(value);
            case PgSqlType.Uuid: return UuidAsString ? (object)value : new Guid(value);
            case PgSqlType.ByteA: return HexOrEscapedToBytes(value);
            case PgSqlType.Point: return PgSqlPoint.Parse(value);
            case PgSqlType.LSeg: return PgSqlLSeg.Parse(value);
            case PgSqlType.Path: return PgSqlPath.Parse(value);
            case PgSqlType.Box: return PgSqlBox.Parse(value);
            case PgSqlType.Polygon: return PgSqlPolygon.Parse(value);
            case PgSqlType.Line: return PgSqlLine.Parse(value);
            case PgSqlType.Circle: return PgSqlCircle.Parse(value);
            case PgSqlType.IntRange: return PgSqlIntRange.Parse(value);
            case PgSqlType.BigIntRange: return PgSqlBigIntRange.Parse(value);
            case PgSqlType.NumericRange: return PgSqlNumericRange.Parse(value);
            case PgSqlType.TimeStampRange: return PgSqlTimeStampRange.Parse(value);
            case PgSqlType.TimeStampTZRange: return PgSqlTimeStampTZRange.Parse(value);
            case PgSqlType.DateRange: return PgSqlDateRange.Parse(value);
            default: return value;
        }
    }

    /// <summary>
    /// A value given for an element of this type, in the provider's type where one exists.
    /// </summary>
    public static object ObjectToPgSqlValue(object value, PgSqlType type)
    {
        string text = value as string;
        if (text != null)
            return ObjectToPgSqlValue(text, type);
        if (value is DateTime && (type == PgSqlType.Date || type == PgSqlType.TimeStamp || type == PgSqlType.TimeStampTZ))
            return new PgSqlTimeStamp((DateTime)value);
        return value;
    }

    /// <summary>
    /// Numbers separated by blanks ("1 3 4", as in int2vector) as an array of the element type.
    /// </summary>
    public static Array ParseArrayType(string text, Type elementType)
    {
        string[] parts = (text ?? string.Empty).Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        Array result = Array.CreateInstance(elementType, parts.Length);
        for (int i = 0; i < parts.Length; i++)
            result.SetValue(Convert.ChangeType(parts[i], elementType, Invariant), i);
        return result;
    }

    /// <summary>
    /// Splits interval text (postgres style: "1 year 2 mons 3 days -04:05:06.5") into its parts.
    /// time receives hours, minutes and whole seconds; seconds the fraction of a second.
    /// </summary>
    public static void ParseInterval(byte[] data, int index, int length, out int years, out int months, out int weeks, out int days, ref sbyte[] time, out double seconds, out int timeZone)
    {
        string text = Encoding.ASCII.GetString(data, index, length).Trim();
        years = months = weeks = days = 0;
        seconds = 0;
        timeZone = int.MaxValue;
        if (time == null)
            time = new sbyte[3];
        string[] parts = text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < parts.Length; i++)
        {
            string part = parts[i];
            if (part.IndexOf(':') >= 0)
            {
                int sign = 1;
                string body = part;
                if (body[0] == '-' || body[0] == '+')
                {
                    sign = body[0] == '-' ? -1 : 1;
                    body = body.Substring(1);
                }
                string[] hms = body.Split(':');
                time[0] = checked((sbyte)(sign * int.Parse(hms[0], Invariant)));
                time[1] = (sbyte)(sign * int.Parse(hms[1], Invariant));
                if (hms.Length > 2)
                {
                    double sec = double.Parse(hms[2], NumberStyles.Float, Invariant);
                    time[2] = (sbyte)(sign * (int)Math.Floor(sec));
                    seconds = sign * (sec - Math.Floor(sec));
                }
                continue;
            }
            if (part.Equals("ago", StringComparison.OrdinalIgnoreCase))
                continue;
            int n = int.Parse(part, NumberStyles.Integer, Invariant);
            string unit = i + 1 < parts.Length ? parts[++i].ToLowerInvariant() : string.Empty;
            if (unit.StartsWith("y")) years = n;
            else if (unit.StartsWith("mon")) months = n;
            else if (unit.StartsWith("w")) weeks = n;
            else if (unit.StartsWith("d")) days = n;
            else if (unit.StartsWith("h")) time[0] = checked((sbyte)n);
            else if (unit.StartsWith("min")) time[1] = (sbyte)n;
            else if (unit.StartsWith("s")) time[2] = (sbyte)n;
            else throw new FormatException("Invalid interval value: " + text);
        }
    }

    // ---- bytea ----

    private static int HexValue(char c)
    {
        if (c >= '0' && c <= '9') return c - '0';
        if (c >= 'a' && c <= 'f') return c - 'a' + 10;
        if (c >= 'A' && c <= 'F') return c - 'A' + 10;
        throw new FormatException("Invalid hex digit in bytea value.");
    }

    /// <summary>
    /// Decodes the hex form "\x0a1b..." of a bytea value.
    /// </summary>
    public static byte[] HexBinaryStringToBytes(byte[] data, int index, int length, Encoding encoding)
    {
        int start = index;
        int end = index + length;
        if (length >= 2 && data[start] == '\\' && (data[start + 1] == 'x' || data[start + 1] == 'X'))
            start += 2;
        byte[] result = new byte[(end - start) / 2];
        for (int i = 0; i < result.Length; i++)
            result[i] = (byte)((HexValue((char)data[start + 2 * i]) << 4) | HexValue((char)data[start + 2 * i + 1]));
        return result;
    }

    /// <summary>
    /// Decodes the escape form of a bytea value: "\\" is a backslash, "\ooo" an octal byte.
    /// </summary>
    public static byte[] EscapedBinaryStringToBytes(byte[] data, int index, int length, Encoding encoding)
    {
        if (length >= 2 && data[index] == '\\' && (data[index + 1] == 'x' || data[index + 1] == 'X'))
            return HexBinaryStringToBytes(data, index, length, encoding);
        byte[] result = new byte[length];
        int count = 0;
        int end = index + length;
        for (int i = index; i < end; i++)
        {
            if (data[i] == '\\' && i + 1 < end)
            {
                if (data[i + 1] == '\\')
                {
                    result[count++] = (byte)'\\';
                    i++;
                    continue;
                }
                if (i + 3 < end && IsOctal(data[i + 1]) && IsOctal(data[i + 2]) && IsOctal(data[i + 3]))
                {
                    result[count++] = (byte)(((data[i + 1] - '0') << 6) | ((data[i + 2] - '0') << 3) | (data[i + 3] - '0'));
                    i += 3;
                    continue;
                }
            }
            result[count++] = data[i];
        }
        Array.Resize(ref result, count);
        return result;
    }

    private static bool IsOctal(byte b)
    {
        return b >= '0' && b <= '7';
    }

    private static byte[] HexOrEscapedToBytes(string text)
    {
        byte[] raw = Encoding.ASCII.GetBytes(text);
        return EscapedBinaryStringToBytes(raw, 0, raw.Length, Encoding.ASCII);
    }

    /// <summary>
    /// Streams the hex form out of the buffer window into destination (count bytes at most) and
    /// consumes what it decoded; returns the number of bytes produced.
    /// </summary>
    public static int HexBinaryStringToBytes(ProtocolBuffer source, byte[] destination, int index, int count)
    {
        byte[] data = source.GetBuffer();
        int pos = source.Start;
        int end = source.End;
        if (end - pos >= 2 && data[pos] == '\\' && data[pos + 1] == 'x')
            pos += 2;
        int produced = 0;
        while (produced < count && pos + 1 < end)
        {
            byte value = (byte)((HexValue((char)data[pos]) << 4) | HexValue((char)data[pos + 1]));
            if (destination != null)
                destination[index + produced] = value;
            produced++;
            pos += 2;
        }
        source.Consume(pos - source.Start);
        return produced;
    }

    /// <summary>
    /// Streams the escape form out of the buffer window, like the hex variant.
    /// </summary>
    public static int EscapedBinaryStringToBytes(ProtocolBuffer source, byte[] destination, int index, int count)
    {
        byte[] data = source.GetBuffer();
        int pos = source.Start;
        int end = source.End;
        int produced = 0;
        while (produced < count && pos < end)
        {
            byte value;
            if (data[pos] == '\\')
            {
                if (pos + 1 >= end)
                    break;
                if (data[pos + 1] == '\\')
                {
                    value = (byte)'\\';
                    pos += 2;
                }
                else
                {
                    if (pos + 3 >= end)
                        break;
                    value = (byte)(((data[pos + 1] - '0') << 6) | ((data[pos + 2] - '0') << 3) | (data[pos + 3] - '0'));
                    pos += 4;
                }
            }
            else
                value = data[pos++];
            if (destination != null)
                destination[index + produced] = value;
            produced++;
        }
        source.Consume(pos - source.Start);
        return produced;
    }

    /// <summary>
    /// Network-order bytes in host order: a reversed copy (copy = true) or the buffer reversed in
    /// place. On a big-endian host nothing is reversed.
    /// </summary>
    public static byte[] GetReversedBytes(byte[] buffer, int offset, int count, bool copy)
    {
        byte[] result = buffer;
        if (copy)
        {
            result = new byte[count];
            Buffer.BlockCopy(buffer, offset, result, 0, count);
            offset = 0;
        }
        if (BitConverter.IsLittleEndian)
            Array.Reverse(result, offset, count);
        return result;
    }

    public static string BitArrayToString(BitArray bits, bool reverse)
    {
        if (bits == null)
            return null;
        StringBuilder sb = new StringBuilder(bits.Length);
        for (int i = 0; i < bits.Length; i++)
            sb.Append(bits[reverse ? bits.Length - 1 - i : i] ? '1' : '0');
        return sb.ToString();
    }

    // ---- parameters ----

    private static string FormatDateTime(DateTime value, PgSqlType type)
    {
        if (type == PgSqlType.Date)
            return value.ToString("yyyy-MM-dd", Invariant);
        return value.ToString("yyyy-MM-dd HH:mm:ss.ffffff", Invariant);
    }

    /// <summary>
    /// The text form of a parameter value as the server reads it (null for NULL). quote gives an
    /// SQL literal ('...' with quotes doubled, NULL for null); hexBytea writes bytea in hex form.
    /// </summary>
    public static string ParamValueToStr(Encoding encoding, PgSqlType type, object value, bool quote, bool hexBytea)
    {
        if (value == null || value is DBNull)
            return quote ? "NULL" : null;
        if (value is PgSqlBlob)
            value = ((PgSqlBlob)value).Value;
        string text;
        bool numeric = false;
        if (value is bool)
            text = (bool)value ? "true" : "false";
        else if (value is DateTime)
            text = FormatDateTime((DateTime)value, type);
        else if (value is DateTimeOffset)
            text = ((DateTimeOffset)value).ToString("yyyy-MM-dd HH:mm:ss.ffffffzzz", Invariant);
        else if (value is TimeSpan)
        {
            TimeSpan ts = (TimeSpan)value;
            text = type == PgSqlType.Time || type == PgSqlType.TimeTZ ? ts.ToString("c", Invariant) : new PgSqlInterval(ts).ToString();
        }
        else if (value is byte[])
        {
            byte[] bytes = (byte[])value;
            StringBuilder sb = new StringBuilder(2 + bytes.Length * 2);
            sb.Append("\\x");
            foreach (byte b in bytes)
                sb.Append(b.ToString("x2", Invariant));
            text = sb.ToString();
        }
        else if (value is Guid)
            text = ((Guid)value).ToString("D");
        else if (value is BitArray)
            text = BitArrayToString((BitArray)value, false);
        else if (value is float)
        {
            text = ((float)value).ToString("R", Invariant);
            // Infinity, -Infinity and NaN are written as quoted text.
            numeric = !float.IsInfinity((float)value) && !float.IsNaN((float)value);
        }
        else if (value is double)
        {
            text = ((double)value).ToString("R", Invariant);
            numeric = !double.IsInfinity((double)value) && !double.IsNaN((double)value);
        }
        else if (value is IConvertible && !(value is string) && !(value is char))
        {
            text = ((IConvertible)value).ToString(Invariant);
            numeric = value is decimal || value is int || value is long || value is short || value is byte || value is sbyte || value is uint || value is ulong || value is ushort;
        }
        else
            text = value.ToString();
        if (!quote)
            return text;
        if (numeric && (type == PgSqlType.Int || type == PgSqlType.SmallInt || type == PgSqlType.BigInt || type == PgSqlType.Numeric || type == PgSqlType.Real || type == PgSqlType.Double || type == OidType))
            return text;
        return "'" + text.Replace("'", "''") + "'";
    }

    /// <summary>
    /// The bytes of a parameter value for Bind: binary for the types the server takes in binary
    /// form (see TypeMapper.IsTextType, by the server's type oid), text in the session encoding
    /// otherwise; null for NULL.
    /// </summary>
    public static byte[] ParamValueToBytes(string serverVersion, Encoding encoding, PgSqlType type, object value, int typeOid, bool positional)
    {
        if (value == null || value is DBNull)
            return null;
        PgSqlType wireType = typeOid != 0 ? TypeMapper.GetDbType(typeOid, true) : type;
        if (!TypeMapper.IsTextType((int)wireType))
        {
            switch (wireType)
            {
                case PgSqlType.Boolean:
                    return new byte[] { Convert.ToBoolean(value is string ? (object)ParseBool((string)value) : value, Invariant) ? (byte)1 : (byte)0 };
                case PgSqlType.SmallInt:
                    return BigEndian(BitConverter.GetBytes(Convert.ToInt16(value, Invariant)));
                case PgSqlType.Int:
                    return BigEndian(BitConverter.GetBytes(Convert.ToInt32(value, Invariant)));
                case OidType:
                    return BigEndian(BitConverter.GetBytes(unchecked((int)Convert.ToUInt32(value, Invariant))));
                case PgSqlType.BigInt:
                    return BigEndian(BitConverter.GetBytes(Convert.ToInt64(value, Invariant)));
                case PgSqlType.Real:
                    return BigEndian(BitConverter.GetBytes(Convert.ToSingle(value, Invariant)));
                case PgSqlType.Double:
                    return BigEndian(BitConverter.GetBytes(Convert.ToDouble(value, Invariant)));
                case PgSqlType.ByteA:
                    byte[] bytes = value is PgSqlBlob ? ((PgSqlBlob)value).Value : value as byte[];
                    if (bytes != null)
                        return bytes;
                    return encoding.GetBytes(Convert.ToString(value, Invariant));
            }
        }
        return encoding.GetBytes(ParamValueToStr(encoding, type, value, false, true));
    }

    private static bool ParseBool(string text)
    {
        switch (text.Trim().ToLowerInvariant())
        {
            case "t": case "true": case "y": case "yes": case "on": case "1":
                return true;
            default:
                return false;
        }
    }

    private static byte[] BigEndian(byte[] bytes)
    {
        if (BitConverter.IsLittleEndian)
            Array.Reverse(bytes);
        return bytes;
    }

    // ---- xml ----

    private const string XsiNamespace = "http://www.w3.org/2001/XMLSchema-instance";

    /// <summary>
    /// Whether the element being read is marked xsi:nil (then it is skipped).
    /// </summary>
    public static bool ReadNullValueFromXml(XmlReader reader)
    {
        string nil = reader.GetAttribute("nil", XsiNamespace);
        if (nil != null && XmlConvert.ToBoolean(nil))
        {
            reader.Skip();
            return true;
        }
        return false;
    }

    public static void WriteNullValueToXml(XmlWriter writer)
    {
        writer.WriteAttributeString("xsi", "nil", XsiNamespace, "true");
    }
}
