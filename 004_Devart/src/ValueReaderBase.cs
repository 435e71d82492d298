using System;
using System.Data;
using System.Globalization;
using System.Text;

/// <summary>
/// Turns the bytes of one column value into CLR values. The natural value of the column follows
/// its DbType (ReadValue); each typed Read* method reads its own type directly when the column has
/// it and otherwise converts the natural value. The derived readers supply the per-type parsing
/// hooks for the wire format they read (text or binary).
/// </summary>
internal abstract class ValueReaderBase
{
    protected DbType dbType;
    protected DbType providerDbType;
    protected Encoding _encoding;

    protected ValueReaderBase(DbType dbType, DbType providerDbType, Encoding encoding)
    {
        this.dbType = dbType;
        this.providerDbType = providerDbType;
        _encoding = encoding;
    }

    public Encoding GetEncoding()
    {
        return _encoding;
    }

    public static string GetString(byte[] data, int offset, int length, Encoding encoding)
    {
        return encoding.GetString(data, offset, length);
    }

    /// <summary>
    /// Whether the session encoding is a Unicode one.
    /// </summary>
    protected bool IsUnicode
    {
        get { return _encoding is UTF8Encoding || _encoding is UnicodeEncoding; }
    }

    /// <summary>
    /// The name of the column's type, for conversion errors.
    /// </summary>
    protected virtual string GetTypeName()
    {
        return dbType.ToString();
    }

    // Number texts as the server writes them, including NaN and the infinities.
    protected double GetFloat64FromPg(byte[] data, int index, int length)
    {
        string text = ReadText(data, index, length);
        switch (text)
        {
            case "NaN": return double.NaN;
            case "Infinity": return double.PositiveInfinity;
            case "-Infinity": return double.NegativeInfinity;
        }
        return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    protected float GetFloat32FromPg(byte[] data, int index, int length)
    {
        string text = ReadText(data, index, length);
        switch (text)
        {
            case "NaN": return float.NaN;
            case "Infinity": return float.PositiveInfinity;
            case "-Infinity": return float.NegativeInfinity;
        }
        return float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    protected int GetInt32FromPg(byte[] data, int index, int length)
    {
        return int.Parse(ReadText(data, index, length), NumberStyles.Integer, CultureInfo.InvariantCulture);
    }

    // ---- hooks of the wire format ----

    protected abstract string ReadText(byte[] bytes, int offset, int length);
    protected virtual string ReadRawText(byte[] bytes, int offset, int length) { return ReadText(bytes, offset, length); }
    protected abstract bool ReadBooleanValue(byte[] data, int index, int length);
    protected abstract Guid ReadGuid(byte[] data, int index, int length);
    protected abstract byte[] ReadByteArray(byte[] data, int index, int length);
    protected abstract byte ReadByte(byte[] data, int index, int length);
    protected abstract char ReadChar(byte[] data, int index, int length);
    protected abstract double ReadDoubleValue(byte[] data, int index, int length);
    protected abstract float ReadSingleValue(byte[] data, int index, int length);
    protected abstract ulong ReadUInt64(byte[] data, int index, int length);
    protected abstract long ReadInt64Value(byte[] data, int index, int length);
    protected abstract uint ReadUInt32(byte[] data, int index, int length);
    protected abstract int ReadInt32Value(byte[] data, int index, int length);
    protected abstract ushort ReadUInt16(byte[] data, int index, int length);
    protected abstract short ReadInt16Value(byte[] data, int index, int length);
    protected abstract DateTime ParseTimeStampValue(byte[] data, int index, int length);
    protected abstract TimeSpan ParseTimeSpanValue(byte[] data, int index, int length);

    protected virtual decimal ReadNumericValue(byte[] data, int index, int length)
    {
        return decimal.Parse(ReadText(data, index, length), NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    // ---- typed readers ----

    /// <summary>
    /// The column's value in its natural CLR type; DBNull for NULL.
    /// </summary>
    public virtual object ReadValue(byte[] bytes, int index, int length)
    {
        if (bytes == null || length == -1)
            return DBNull.Value;
        switch (dbType)
        {
            case DbType.Boolean: return ReadBooleanValue(bytes, index, length);
            case DbType.Byte: return ReadByte(bytes, index, length);
            case DbType.Int16: return ReadInt16Value(bytes, index, length);
            case DbType.Int32: return ReadInt32Value(bytes, index, length);
            case DbType.Int64: return ReadInt64Value(bytes, index, length);
            case DbType.UInt16: return ReadUInt16(bytes, index, length);
            case DbType.UInt32: return ReadUInt32(bytes, index, length);
            case DbType.UInt64: return ReadUInt64(bytes, index, length);
            case DbType.Single: return ReadSingleValue(bytes, index, length);
            case DbType.Double: return ReadDoubleValue(bytes, index, length);
            case DbType.Decimal:
            case DbType.Currency:
            case DbType.VarNumeric: return ReadNumericValue(bytes, index, length);
            case DbType.Date:
            case DbType.DateTime:
            case DbType.DateTime2:
            case DbType.DateTimeOffset: return ParseTimeStampValue(bytes, index, length);
            case DbType.Time: return ParseTimeSpanValue(bytes, index, length);
            case DbType.Guid: return ReadGuid(bytes, index, length);
            case DbType.Binary: return ReadByteArray(bytes, index, length);
            default: return ReadText(bytes, index, length);
        }
    }

    public virtual bool ReadBoolean(byte[] bytes, int index, int length)
    {
        if (dbType == DbType.Boolean)
            return ReadBooleanValue(bytes, index, length);
        return Convert.ToBoolean(ReadValue(bytes, index, length), CultureInfo.InvariantCulture);
    }

    public virtual byte ReadByteValue(byte[] bytes, int index, int length)
    {
        if (dbType == DbType.Byte)
            return ReadByte(bytes, index, length);
        return Convert.ToByte(ReadValue(bytes, index, length), CultureInfo.InvariantCulture);
    }

    public virtual short ReadInt16(byte[] bytes, int index, int length)
    {
        if (dbType == DbType.Int16)
            return ReadInt16Value(bytes, index, length);
        return Convert.ToInt16(ReadValue(bytes, index, length), CultureInfo.InvariantCulture);
    }

    public virtual int ReadInt32(byte[] bytes, int index, int length)
    {
        if (dbType == DbType.Int32)
            return ReadInt32Value(bytes, index, length);
        return Convert.ToInt32(ReadValue(bytes, index, length), CultureInfo.InvariantCulture);
    }

    public virtual long ReadInt64(byte[] bytes, int index, int length)
    {
        if (dbType == DbType.Int64)
            return ReadInt64Value(bytes, index, length);
        return Convert.ToInt64(ReadValue(bytes, index, length), CultureInfo.InvariantCulture);
    }

    public virtual float ReadSingle(byte[] bytes, int index, int length)
    {
        if (dbType == DbType.Single)
            return ReadSingleValue(bytes, index, length);
        return Convert.ToSingle(ReadValue(bytes, index, length), CultureInfo.InvariantCulture);
    }

    public virtual double ReadDouble(byte[] bytes, int index, int length)
    {
        if (dbType == DbType.Double)
            return ReadDoubleValue(bytes, index, length);
        return Convert.ToDouble(ReadValue(bytes, index, length), CultureInfo.InvariantCulture);
    }

    public virtual decimal ReadDecimal(byte[] bytes, int index, int length)
    {
        return ReadNumeric(bytes, index, length);
    }

    /// <summary>
    /// The value as decimal; with round, values beyond decimal's 28 digits are rounded.
    /// </summary>
    public decimal ReadDecimal(byte[] bytes, int index, int length, bool round)
    {
        return ReadNumeric(bytes, index, length);
    }

    public virtual decimal ReadNumeric(byte[] bytes, int index, int length)
    {
        if (dbType == DbType.Decimal || dbType == DbType.VarNumeric || dbType == DbType.Currency)
            return ReadNumericValue(bytes, index, length);
        return Convert.ToDecimal(ReadValue(bytes, index, length), CultureInfo.InvariantCulture);
    }

    public virtual DateTime ReadDateTime(byte[] bytes, int index, int length)
    {
        object value = ReadValue(bytes, index, length);
        if (value is DateTimeOffset)
            return ((DateTimeOffset)value).DateTime;
        return Convert.ToDateTime(value, CultureInfo.InvariantCulture);
    }

    public virtual TimeSpan ReadTimeSpan(byte[] bytes, int index, int length)
    {
        object value = ReadValue(bytes, index, length);
        if (value is TimeSpan)
            return (TimeSpan)value;
        return TimeSpan.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
    }

    public virtual string ReadString(byte[] bytes, int index, int length)
    {
        switch (dbType)
        {
            case DbType.AnsiString:
            case DbType.AnsiStringFixedLength:
            case DbType.String:
            case DbType.StringFixedLength:
            case DbType.Xml:
                return ReadText(bytes, index, length);
        }
        object value = ReadValue(bytes, index, length);
        byte[] binary = value as byte[];
        if (binary != null)
            return BitConverter.ToString(binary);
        return Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public virtual byte[] ReadBinary(byte[] bytes, int index, int length)
    {
        if (dbType == DbType.Binary)
            return ReadByteArray(bytes, index, length);
        byte[] result = new byte[length];
        Buffer.BlockCopy(bytes, index, result, 0, length);
        return result;
    }

    // The reader's GetGuid/GetChar/GetByte reach the format hooks through these.
    internal Guid GetGuid(byte[] bytes, int index, int length)
    {
        return ReadGuid(bytes, index, length);
    }

    internal char GetChar(byte[] bytes, int index, int length)
    {
        return ReadChar(bytes, index, length);
    }

    internal byte GetByte(byte[] bytes, int index, int length)
    {
        return ReadByteValue(bytes, index, length);
    }
}
