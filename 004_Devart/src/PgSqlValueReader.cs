/*
 * Turns PostgreSQL column values, handed over as a byte array with an offset and a length, into
 * .NET values and the provider's own Pg types. GetOrCreate hands out one reader per column type
 * and set of settings and keeps it in a static table guarded by a lock. Text-format columns get
 * this class and other formats get PgSqlBinaryConverter. Each public Read method switches on the
 * column type: the native type goes to a protected virtual Parse method, text-like columns parse
 * the decoded string, and anything else falls back to the base class or throws
 * InvalidOperationException. A length of -1 marks SQL NULL and yields a Null value, DBNull or
 * null, depending on the method.
 */
using System;
using System.Data;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Net;
using Devart.Common;
using Devart.Data.PostgreSql;
using Encoding = System.Text.Encoding;

/// <summary>
/// Stateless apart from its settings, so one instance serves every row of a column and is reused
/// across result sets through fixedValuesCache.
/// </summary>
internal class PgSqlValueReader : ValueReaderBase
{
    /// <summary>
    /// PgSqlType values with no named enum member, used as case labels in the switches below.
    /// </summary>
    private const PgSqlType VoidType = (PgSqlType)1;
    private const PgSqlType Int2VectorType = (PgSqlType)22;
    private const PgSqlType OidType = (PgSqlType)26;
    private const PgSqlType OidVectorType = (PgSqlType)30;
    private const PgSqlType OidArrayType = (PgSqlType)1028;
    private const PgSqlType Int32ArrayType = (PgSqlType)10001;
    /// <summary>
    /// Compared against columnTypeOid rather than columnType, because these two are told apart by
    /// the oid and not by the enum.
    /// </summary>
    private const int OidArrayOid = 1028;
    private const int RefCursorOid = 1790;

    /// <summary>
    /// Drives every switch in this class; GetValueType and GetValue map each value to a result type
    /// from it.
    /// </summary>
    protected PgSqlType columnType;
    /// <summary>
    /// Used for the cache key, for the row type lookup, for the array element type name and for
    /// telling refcursor columns apart from plain varchar.
    /// </summary>
    protected int columnTypeOid;
    /// <summary>
    /// Set by the caller of GetOrCreate; only ReadInt16Array reads it, to choose between the braced
    /// text form and the raw byte forms.
    /// </summary>
    protected bool isTextFormat;
    /// <summary>
    /// Not part of the cache key, so GetOrCreate may clone a cached reader to give it a different
    /// value.
    /// </summary>
    protected bool isBinaryFormat;

    /// <summary>
    /// Needed for PgSqlCursor values and for the server version check that decides how Line columns
    /// are returned.
    /// </summary>
    protected PgSqlConnection connection;
    /// <summary>
    /// Chooses hex or escape decoding for bytea in ReadBinary and ReadByteArray.
    /// </summary>
    protected bool isHexFormat;
    /// <summary>
    /// Makes timestamptz columns come back as DateTimeOffset instead of DateTime, both in ReadValue
    /// and in GetDbType.
    /// </summary>
    protected bool useDateTimeOffset;
    /// <summary>
    /// Shared by all connections and threads; every access goes through the lock in GetOrCreate.
    /// </summary>
    private static Hashtable fixedValuesCache = new Hashtable();

    /// <summary>
    /// Reads the encoding, the integer-datetimes flag, the bytea hex flag and the DateTimeOffset
    /// option from the inner connection. It passes the inverse of isTextFormat as the binary flag,
    /// so a reader made here is always exactly one of text or binary.
    /// </summary>
    static public PgSqlValueReader CreateFromReaderOptions(PgSqlConnection connection, PgSqlType columnType, int columnTypeOid, bool isTextFormat, PgSqlInnerConnection data)
    {
        return PgSqlValueReader.GetOrCreate(connection, columnType, columnTypeOid, isTextFormat,
            data.Session.GetEncoding(),
            data.IntegerDatetimes,
            data.ByteaOutputHex,
            data.Options.AllowDateTimeOffset,
            !isTextFormat);
    }
    /// <summary>
    /// Finds or builds the reader for one column. categoryIndex puts each combination of format,
    /// UTF-8 and fastDateTime into its own band of 10000. Worked example: a text column read as
    /// UTF-8 gets 50000, and a binary non-UTF-8 column with fastDateTime gets 10000. The key for
    /// oid 25 in text UTF-8 without hex or offset is "50025|25|False|False". Callers must not
    /// change a returned reader's fields, since it may be shared.
    /// </summary>
    static public PgSqlValueReader GetOrCreate(PgSqlConnection connection, PgSqlType columnType, int columnTypeOid, bool isTextFormat, Encoding categoryEncoding, bool fastDateTime, bool isHexFormat, bool useDateTimeOffset, bool isBinaryFormat)
    {
        // A zero type would give a reader whose switches match nothing, so it is rejected here.
        if (columnType == 0)
            throw new PgSqlException("FieldType == 0");

        // Only the choice between UTF-8 and any other encoding reaches the key, not which other
        // encoding.
        bool isUTF8Encoding = categoryEncoding == Encoding.UTF8;
        int categoryIndex = (isTextFormat ?
            (isUTF8Encoding ? 50000 : 40000) :
            (isUTF8Encoding ? (fastDateTime ? 30000 : 20000) : (fastDateTime ? 10000 : 0)));

        // The lock makes the lookup and the Add one step; without it two threads that both miss
        // would both Add, and Hashtable.Add throws on a duplicate key.
        lock (fixedValuesCache)
        {
            PgSqlValueReader variable = null;
            // The key carries every setting a reader is built with, so readers made for other
            // settings (or oids above 10000) never meet.
            string key = (columnTypeOid + categoryIndex) + "|" + columnTypeOid + "|" + isHexFormat + "|" + useDateTimeOffset;
            variable = ((PgSqlValueReader) fixedValuesCache[key]);
            if (variable == null)
            {
                // The binary converter is the only branch that receives fastDateTime; the text
                // reader has no use for it.
                if (isTextFormat)
                    variable = new PgSqlValueReader(connection, columnType, columnTypeOid, isTextFormat, categoryEncoding, isHexFormat, useDateTimeOffset, isBinaryFormat);
                else
                    variable = new PgSqlBinaryConverter(connection, columnType, columnTypeOid, categoryEncoding, fastDateTime, isHexFormat, useDateTimeOffset, isBinaryFormat);
                // Only freshly built readers are stored. The clones made below are never cached,
                // so the table keeps the connection and format of the first caller for each key.
                fixedValuesCache.Add(key, variable);
            }
            else if (variable.connection != connection || variable.isBinaryFormat != isBinaryFormat)
            {
                // A cached reader is shared by every caller with the same key. A caller on another
                // connection or format gets its own copy, so a reader already handed out keeps
                // its connection and format.
                variable = (PgSqlValueReader)variable.MemberwiseClone();
                variable.connection = connection;
                variable.isBinaryFormat = isBinaryFormat;
            }
            return variable;
        }
    }

    /// <summary>
    /// Both DbType arguments passed to base come from the same mapping, so the reader reports one
    /// DbType for both.
    /// </summary>
    public PgSqlValueReader(PgSqlConnection connection, PgSqlType columnType, int columnTypeOid, bool isTextFormat, Encoding categoryEncoding, bool isHexFormat, bool useDateTimeOffset, bool isBinaryFormat) :
        base(GetDbType(columnType, useDateTimeOffset), GetDbType(columnType, useDateTimeOffset), categoryEncoding)
    {
        this.columnType = columnType;
        this.isTextFormat = isTextFormat;
        this.columnTypeOid = columnTypeOid;

        this.connection = connection;
        this.isHexFormat = isHexFormat;
        this.useDateTimeOffset = useDateTimeOffset;
        this.isBinaryFormat = isBinaryFormat;
    }

    /// <summary>
    /// True only when the encoding is the UTF8 instance of Encoding; other UTF-8 encoding objects
    /// compare unequal here.
    /// </summary>
    public bool UsesUtf8Encoding
    {
        get { return _encoding == Encoding.UTF8; }
    }

    public bool IsTextFormat
    {
        get { return isTextFormat; }
    }

    public PgSqlType ColumnType
    {
        get { return columnType; }
        // Internal setter: changing it on a cached reader changes it for every holder of that
        // reader.
        internal set { columnType = value; }
    }

    /// <summary>
    /// Maps a PostgreSQL type to the DbType reported for the column. Unlisted types, including
    /// arrays, geometric and range types, report AnsiString, and Interval reports Time. Uuid
    /// depends on the global UuidAsString switch and timestamptz on useDateTimeOffset, so both
    /// settings must match the ones used for the values themselves.
    /// </summary>
    internal static DbType GetDbType(PgSqlType type, bool useDateTimeOffset)
    {
        switch (type)
        {
            case PgSqlType.BigInt:
                return DbType.Int64;
            case PgSqlType.Char:
            case PgSqlType.Bit:
                return DbType.AnsiStringFixedLength;
            case PgSqlType.Text:
            case PgSqlType.Json:
            case PgSqlType.Xml:
            case PgSqlType.VarChar:
            case PgSqlType.VarBit:
            case PgSqlType.JsonB:
                return DbType.AnsiString;
            case PgSqlType.Uuid:
                if (PgSqlUtils.UuidAsString)
                    return DbType.AnsiString;
                else
                    return DbType.Guid;
            case PgSqlType.Boolean:
                return DbType.Boolean;
            case PgSqlType.ByteA:
                return DbType.Binary;
            case PgSqlType.Date:
                return DbType.Date;
            case PgSqlType.Double:
                return DbType.Double;
            case PgSqlType.Int:
            case OidType:
                return DbType.Int32;
            case PgSqlType.Time:
            case PgSqlType.Interval:
            case PgSqlType.TimeTZ:
                return DbType.Time;
            case PgSqlType.Money:
                return DbType.Currency;
            case PgSqlType.Numeric:
                return DbType.Decimal;
            case PgSqlType.Real:
                return DbType.Single;
            case PgSqlType.SmallInt:
                return DbType.Int16;
            case PgSqlType.TimeStamp:
                return DbType.DateTime;
            case PgSqlType.TimeStampTZ:
                if (useDateTimeOffset)
                    return DbType.DateTimeOffset;
                else
                    return DbType.DateTime;
            case VoidType:
                return DbType.Object;
            default:
                return DbType.AnsiString;
        }
    }

    #region Converts values to Boolean

    /// <summary>
    /// Money is true for any amount other than zero; the zero here is 0.0 with scale 1, and decimal
    /// equality ignores scale, so 0.00 also counts as false. Bit and varbit take only the first
    /// bit, and text-like types go through ParseBoolean.
    /// </summary>
    public override Boolean ReadBoolean(Byte[] bytes, Int32 index, Int32 length)
    {
        switch (columnType)
        {
            case PgSqlType.Money:
                return ReadMoney(bytes, index, length) != (new Decimal(0, 0, 0, false, 1));
            case PgSqlType.Boolean:
            case PgSqlType.Text:
            case PgSqlType.Char:
            case PgSqlType.VarChar:
                return ParseBoolean(ReadString(bytes, index, length));
            case PgSqlType.Bit:
            case PgSqlType.VarBit:
                return ReadBitString(bytes, index, length)[0];
            default:
                return base.ReadBoolean(bytes, index, length);
        }
    }

    #endregion

    #region Converts values to DateTimeOffset

    /// <summary>
    /// Date and timestamp columns convert through DateTime's implicit DateTimeOffset conversion,
    /// which gives a UTC value offset zero and any other value the local offset. For timestamptz
    /// with no configured time zone the value is moved to local time first. Otherwise the offset is
    /// added to the parsed time and kept as its offset: a parsed 10:00 with an offset of +02:00
    /// gives 12:00+02:00.
    /// </summary>
    public DateTimeOffset ReadDateTimeOffset(Byte[] bytes, Int32 index, Int32 length)
    {
        switch (columnType)
        {
            case PgSqlType.Date:
            case PgSqlType.TimeStamp:
            case PgSqlType.TimeStampTZ:
                TimeSpan ts;
                DateTime dt = ParseDateTimeWithZone(bytes, index, length, true, out ts);
                if (columnType == PgSqlType.TimeStampTZ)
                    if(string.IsNullOrEmpty(PgSqlLocalization.TimeZone))
                        return (DateTimeOffset)(dt.ToLocalTime());
                    else
                    {
                        dt = dt.AddSeconds(ts.TotalSeconds);
                        return new DateTimeOffset(dt, ts);
                    }
                return (DateTimeOffset)dt;

            case PgSqlType.Time:
            case PgSqlType.TimeTZ:
                // Time values have no date, so ParseTimeOffset places them on 2000-01-01.
                return ParseTimeOffset(bytes, index, length);

            case PgSqlType.Text:
            case PgSqlType.Char:
            case PgSqlType.VarChar:
                return DateTimeOffset.Parse(ReadText(bytes, index, length), CultureInfo.InvariantCulture);

            default:
                // Other types take the base DateTime and the configured offset for the current
                // moment, not for the value's own date.
                return new DateTimeOffset(base.ReadDateTime(bytes, index, length), PgSqlLocalization.GetUtcOffset(DateTime.Now));
        }
    }

    #endregion

    #region Converts values to DateTime

    /// <summary>
    /// Text-like columns are parsed with the invariant culture, so the server's text must not
    /// depend on the client's regional settings.
    /// </summary>
    public override DateTime ReadDateTime(Byte[] bytes, Int32 index, Int32 length)
    {
        switch (columnType)
        {
            case PgSqlType.Date:
            case PgSqlType.TimeStamp:
            case PgSqlType.TimeStampTZ:
                return ParseTimeStampValue(bytes, index, length);
            case PgSqlType.Text:
            case PgSqlType.Char:
            case PgSqlType.VarChar:
                return DateTime.Parse(ReadText(bytes, index, length), CultureInfo.InvariantCulture);
            default:
                return base.ReadDateTime(bytes, index, length);
        }
    }

    #endregion

    #region Converts values to TimeSpan

    public override TimeSpan ReadTimeSpan(Byte[] bytes, Int32 index, Int32 length)
    {
        switch (columnType)
        {
            case PgSqlType.Interval:
                // The cast from PgSqlInterval to TimeSpan depends on that type's own conversion.
                return (TimeSpan) ParseInterval(bytes, index, length);
            case PgSqlType.Time:
            case PgSqlType.TimeTZ:
                return ParseTimeSpanValue(bytes, index, length);
            default:
                return base.ReadTimeSpan(bytes, index, length);
        }
    }

    #endregion

    #region Converts values to Decimal

    public override Decimal ReadDecimal(Byte[] bytes, Int32 index, Int32 length)
    {
        return ReadDecimal(bytes, index, length, false);
    }

    /// <summary>
    /// Money keeps exact decimal arithmetic through ParseMoney and numeric goes through
    /// ReadNumericValue in the base class; other types use the base conversion.
    /// </summary>
    public override Decimal ReadNumeric(Byte[] bytes, Int32 index, Int32 length)
    {
        switch (columnType)
        {
            case PgSqlType.Money:
                return ReadMoney(bytes, index, length);
            case PgSqlType.Numeric:
                return ReadNumericValue(bytes, index, length);
            default:
                return base.ReadNumeric(bytes, index, length);
        }
    }
    #endregion

    #region Converts values to Double
    public override Double ReadDouble(Byte[] bytes, Int32 index, Int32 length)
    {
        switch (columnType)
        {
            case PgSqlType.Money:
                return Convert.ToDouble(ReadMoney(bytes, index, length));
            default:
                return base.ReadDouble(bytes, index, length);
        }            
    }
    #endregion

    #region Converts values to Single

    /// <summary>
    /// Numeric goes through ReadNumeric first, so a numeric column reaches the base decimal reader
    /// before narrowing to float.
    /// </summary>
    public override Single ReadSingle(Byte[] bytes, Int32 index, Int32 length)
    {
        switch (columnType)
        {
            case PgSqlType.Money:
                return (float)ReadMoney(bytes, index, length);
            case PgSqlType.Numeric:
                return (float)ReadNumeric(bytes, index, length);
            default:
                return base.ReadSingle(bytes, index, length);
        }
    }

    #endregion

    #region Converts values to Int16

    /// <summary>
    /// Convert.ToInt16 on a decimal rounds to the nearest even integer and throws OverflowException
    /// outside the Int16 range.
    /// </summary>
    public override Int16 ReadInt16(Byte[] bytes, Int32 index, Int32 length)
    {
        switch (columnType)
        {
            case PgSqlType.Money:
                return Convert.ToInt16(ReadMoney(bytes, index, length));
            default:
                return base.ReadInt16(bytes, index, length);
        }
        
    }
    #endregion

    #region Converts values to Int32

    /// <summary>
    /// The casts here truncate toward zero, while Money goes through Convert.ToInt32, which rounds
    /// half to even: a double 2.7 gives 2, and money 2.50 gives 2 while 3.50 gives 4.
    /// </summary>
    public override Int32 ReadInt32(Byte[] bytes, Int32 index, Int32 length)
    {
        switch (columnType)
        {
            case PgSqlType.BigInt:
                return (int)ReadInt64Value(bytes, index, length);
            case PgSqlType.Double:
                return (int)ReadDouble(bytes, index, length);
            case PgSqlType.Numeric:
                return (int)ReadNumeric(bytes, index, length);
            case PgSqlType.Real:
                return (int)ReadSingle(bytes, index, length);
            case PgSqlType.SmallInt:
                // ReadInt16 is called through the override, so a smallint column still passes
                // through this class's own Int16 path.
                return ReadInt16(bytes, index, length);
            case PgSqlType.Money:
                return Convert.ToInt32(ReadMoney(bytes, index, length));
            default:
                return base.ReadInt32(bytes, index, length);
        }
    }

    #endregion

    #region Converts values to Int64
    public override Int64 ReadInt64(Byte[] bytes, Int32 index, Int32 length)
    {            
        switch (columnType)
        {
            case PgSqlType.Money:
                return Convert.ToInt64(ReadMoney(bytes, index, length));
            default:
                return base.ReadInt64(bytes, index, length);
        }
    }
    #endregion

    #region Converts values to String

    /// <summary>
    /// A zero-length value returns an empty string before the switch, so no type-specific parsing
    /// ever sees empty input. Interval, time and timestamp columns come back as the ToString of the
    /// provider type, not as the server's own text.
    /// </summary>
    public override String ReadString(Byte[] bytes, Int32 index, Int32 length)
    {
        if (length == 0)
            return "";
        switch (columnType)
        {
            case PgSqlType.Text:
            case PgSqlType.Json:
            case PgSqlType.Xml:
            case PgSqlType.Char:
            case PgSqlType.VarChar:
            case PgSqlType.Bit:
            case PgSqlType.VarBit:
            case PgSqlType.Uuid:
            case PgSqlType.JsonB:
                return ReadText(bytes, index, length);
            case PgSqlType.Interval:
                return ParseInterval(bytes, index, length).ToString();
            case PgSqlType.Time:
            case PgSqlType.TimeTZ:
                return ParseTime(bytes, index, length, columnType).ToString();
            case PgSqlType.Date:
            case PgSqlType.TimeStamp:
            case PgSqlType.TimeStampTZ:
                return ParseTimeStamp(bytes, index, length, columnType).ToString();
            case PgSqlType.Row:
                return ReadRowValue(bytes, index, length).ToString();
            default:
                return base.ReadString(bytes, index, length);
        }
    }

    #endregion

    #region Converts values to ByteArray

    public override Byte[] ReadBinary(Byte[] bytes, Int32 index, Int32 length)
    {
        // A null array and a length of -1 both mean SQL NULL.
        if (bytes == null || length == -1)
            return null;
        switch (columnType)
        {
            case PgSqlType.ByteA:
                {
                    // The hex flag comes from the connection's bytea output setting; decoding the
                    // wrong form would give the escaped text bytes instead of the data.
                    if (isHexFormat)
                        return PgSqlUtils.HexBinaryStringToBytes(bytes, index, length, _encoding);

                    return PgSqlUtils.EscapedBinaryStringToBytes(bytes, index, length, _encoding);
                }
            default:
                return base.ReadBinary(bytes, index, length);
        }
    }

    /// <summary>
    /// Copies count bytes as they are; virtual, so a subclass can copy in a different way.
    /// </summary>
    public virtual void CopyBytes(Byte[] src, Int32 srcOffset, Byte[] dst, Int32 dstOffset, Int32 count)
    {
             Buffer.BlockCopy(src, srcOffset, dst, dstOffset, count);
    }

    #endregion


    #region Converts values to GetValue

    /// <summary>
    /// Returns the boxed value for an untyped read such as GetValue on a data reader. Geometric,
    /// range and plain array columns come back as their raw text here; GetValue below returns the
    /// provider's structured types for them instead.
    /// </summary>
    public override Object ReadValue(Byte[] bytes, Int32 index, Int32 length)
    {
        if (bytes == null || length == -1)
            return DBNull.Value;

        switch (columnType)
        {
            case PgSqlType.TimeStampTZ:
                if(useDateTimeOffset)
                    return this.ReadDateTimeOffset(bytes, index, length);
                else
                    return this.ReadDateTime(bytes, index, length);
            case PgSqlType.Money:
                return ParseMoney(bytes, index, length);
            case PgSqlType.Bit:
            case PgSqlType.VarBit:
                return ReadBitString(bytes, index, length);
            case PgSqlType.Uuid:
                // Follows the same global switch as GetDbType, so the returned type matches the
                // reported DbType.
                if (PgSqlUtils.UuidAsString)
                    return ReadGuid(bytes, index, length).ToString();
                else
                    return ReadGuid(bytes, index, length);
            case PgSqlType.Interval:
                return (TimeSpan)ParseInterval(bytes, index, length);
            case PgSqlType.Array:
            case PgSqlType.Point:
            case PgSqlType.LSeg:
            case PgSqlType.Path:
            case PgSqlType.Box:
            case PgSqlType.Polygon:
            case PgSqlType.Line:
            case PgSqlType.Circle:
            case PgSqlType.IntRange:
            case PgSqlType.NumericRange:
            case PgSqlType.TimeStampRange:
            case PgSqlType.TimeStampTZRange:
            case PgSqlType.DateRange:
            case PgSqlType.BigIntRange:
                return this.ReadText(bytes, index, length);
            // Oid vectors, oid arrays and the internal int array type all decode as int[], while
            // int2vector decodes as short[].
            case Int2VectorType:
                return ReadInt16Array(bytes, index, length);
            case OidVectorType:
            case OidArrayType:
            case Int32ArrayType:
                return ReadInt32Array(bytes, index, length);
            case PgSqlType.Row:
                return ReadRowValue(bytes, index, length);
            case PgSqlType.Numeric:
                // NaN has no decimal value: it is read as its text.
                if (length == 3 && ReadText(bytes, index, length) == "NaN")
                    return "NaN";
                return base.ReadValue(bytes, index, length);
            default:
                return base.ReadValue(bytes, index, length);
        }
    }

    /// <summary>
    /// Removes every brace, not only the outer ones, and splits on commas and spaces, so both
    /// "{1,2,3}" and "1 2 3" give [1, 2, 3]. A null or empty string gives null.
    /// </summary>
    static internal short[] ParseInt16Array(string value)
    {
        if (Utils.IsEmpty(value))
            return null;

        value = value.Replace("}", "");
        value = value.Replace("{", "");
        string[] strValues = value.Split(new char[] { ',', ' ' });
        short[] result = new short[strValues.Length];
        for (int i = 0; i < strValues.Length; i++)
        {
            result[i] = Int16.Parse(strValues[i]);
        }
        return result;
    }

    #endregion

    #region Converts values to PgSqlRow

    /// <summary>
    /// Empty input counts as NULL here, unlike ReadString, which returns "". Text-like columns are
    /// passed to ReadRowValue just as row columns are.
    /// </summary>
    public virtual PgSqlRow ReadRow(Byte[] bytes, Int32 index, Int32 length)
    {
        if(length == -1 || length == 0)
            return null;

        switch (columnType)
        {
            case PgSqlType.Row:
                return ReadRowValue(bytes, index, length);
            case PgSqlType.Text:
            case PgSqlType.Char:
            case PgSqlType.VarChar:
                return ReadRowValue(bytes, index, length);
            default:
                throw new InvalidOperationException(String.Format(PgSqlResources.GetString("ConvertFailed"),
                    GetTypeName(), typeof(PgSqlRow)));
        }
    }
    #endregion

    #region Converts values to PgSqlPath

    /// <summary>
    /// Same pattern as the other structured readers below: NULL or empty gives the type's Null, the
    /// native type goes to the virtual Parse method, text-like columns use the type's static Parse,
    /// and any other type throws InvalidOperationException naming the column type and the requested
    /// type.
    /// </summary>
    public virtual PgSqlPath ReadPath(Byte[] bytes, Int32 index, Int32 length)
    {
        if (length == -1 || length == 0)
            return PgSqlPath.Null;

        switch (columnType)
        {
            case PgSqlType.Path:
                return ParsePath(bytes, index, length);
            case PgSqlType.Text:
            case PgSqlType.Char:
            case PgSqlType.VarChar:
                return PgSqlPath.Parse(ReadText(bytes, index, length));
            default:
                throw new InvalidOperationException(String.Format(PgSqlResources.GetString("ConvertFailed"),
                    GetTypeName(), typeof(PgSqlPath)));
        }
    }
    #endregion


    #region Converts values to PgSqlLSeg

    /// <summary>
    /// Line segments follow the same NULL, native, text and otherwise-throw order as ReadPath.
    /// </summary>
    public virtual PgSqlLSeg ReadLSeg(Byte[] bytes, Int32 index, Int32 length)
    {
        if (length == -1 || length == 0)
            return PgSqlLSeg.Null;

        switch (columnType)
        {
            case PgSqlType.LSeg:
                return ParseLSeg(bytes, index, length);
            case PgSqlType.Text:
            case PgSqlType.Char:
            case PgSqlType.VarChar:
                return PgSqlLSeg.Parse(ReadText(bytes, index, length));
            default:
                throw new InvalidOperationException(String.Format(PgSqlResources.GetString("ConvertFailed"),
                    GetTypeName(), typeof(PgSqlLSeg)));
        }
    }

    #endregion


    #region Converts values to PgSqlLine

    /// <summary>
    /// GetValue only calls this for line columns when its server version check does not pick
    /// ReadLSeg instead.
    /// </summary>
    public virtual PgSqlLine ReadLine(Byte[] bytes, Int32 index, Int32 length)
    {
        if (length == -1 || length == 0)
            return PgSqlLine.Null;

        switch (columnType)
        {
            case PgSqlType.Line:
                return ParseLine(bytes, index, length);
            case PgSqlType.Text:
            case PgSqlType.Char:
            case PgSqlType.VarChar:
                return PgSqlLine.Parse(ReadText(bytes, index, length));
            default:
                throw new InvalidOperationException(String.Format(PgSqlResources.GetString("ConvertFailed"),
                    GetTypeName(), typeof(PgSqlLine)));
        }
    }

    #endregion


    #region Converts values to PgSqlInterval
    
    /// <summary>
    /// Empty input gives PgSqlInterval.Null, while ReadTimeSpan on the same value calls
    /// ParseInterval, which also returns Null for it, and then casts that to TimeSpan.
    /// </summary>
    public virtual PgSqlInterval ReadInterval(Byte[] bytes, Int32 index, Int32 length)
    {
        if (length == -1 || length == 0)
            return PgSqlInterval.Null;

        switch (columnType)
        {
            case PgSqlType.Interval:
                return ParseInterval(bytes, index, length);
            case PgSqlType.Text:
            case PgSqlType.Char:
            case PgSqlType.VarChar:
                return PgSqlInterval.Parse(ReadText(bytes, index, length));
            default:
                throw new InvalidOperationException(String.Format(PgSqlResources.GetString("ConvertFailed"),
                    GetTypeName(), typeof(PgSqlInterval)));
        }
    }

    #endregion     

    #region Converts values to PgSqlTimeStamp

    /// <summary>
    /// Text is trimmed before parsing, so surrounding spaces from char columns do not break it.
    /// Types with no case of their own take the base DateTime and convert it, rather than throwing
    /// as the geometric readers do.
    /// </summary>
    public virtual PgSqlTimeStamp ReadTimeStamp(Byte[] bytes, Int32 index, Int32 length)
    {
        if (length == -1 || length == 0)
            return PgSqlTimeStamp.Null;

        switch (columnType)
        {
            case PgSqlType.Date:
            case PgSqlType.TimeStamp:
            case PgSqlType.TimeStampTZ:
                return ParseTimeStamp(bytes, index, length, columnType);
            case PgSqlType.Text:
            case PgSqlType.Char:
            case PgSqlType.VarChar:
                return PgSqlTimeStamp.Parse(ReadText(bytes, index, length).Trim());
            default:
                return (PgSqlTimeStamp)base.ReadDateTime(bytes, index, length);
        }
    }

    #endregion

    #region Converts values to PgSqlTime

    /// <summary>
    /// An interval column is accepted here and cast to PgSqlTime, so intervals longer than a day
    /// depend on that conversion.
    /// </summary>
    public virtual PgSqlTime ReadTime(Byte[] bytes, Int32 index, Int32 length)
    {
        if (length == -1 || length == 0)
            return PgSqlTime.Null;

        switch (columnType)
        {
            case PgSqlType.Interval:
                return (PgSqlTime)ParseInterval(bytes, index, length);
            case PgSqlType.Time:
            case PgSqlType.TimeTZ:
                return ParseTime(bytes, index, length, columnType);
            case PgSqlType.Text:
            case PgSqlType.Char:
            case PgSqlType.VarChar:
                return PgSqlTime.Parse(ReadText(bytes, index, length).Trim());
            default:
                return (PgSqlTime)base.ReadTimeSpan(bytes, index, length);
        }
    }

    #endregion

    #region Converts values to PgSqlCircle

    /// <summary>
    /// Circles follow the same NULL, native, text and otherwise-throw order as the readers above.
    /// </summary>
    public virtual PgSqlCircle ReadCircle(Byte[] bytes, Int32 index, Int32 length)
    {
        if (length == -1 || length == 0)
            return PgSqlCircle.Null;

        switch (columnType)
        {
            case PgSqlType.Circle:
                return ParseCircle(bytes, index, length);
            case PgSqlType.Text:
            case PgSqlType.Char:
            case PgSqlType.VarChar:
                return PgSqlCircle.Parse(ReadText(bytes, index, length));
            default:
                throw new InvalidOperationException(String.Format(PgSqlResources.GetString("ConvertFailed"),
                    GetTypeName(), typeof(PgSqlCircle)));
        }
    }

    #endregion

    #region Converts values to PgSqlBox

    /// <summary>
    /// The throw sits after the switch, with the same effect as a default case: any type not listed
    /// ends there.
    /// </summary>
    public virtual PgSqlBox ReadBox(Byte[] bytes, Int32 index, Int32 length)
    {
        if (length == -1 || length == 0)
            return PgSqlBox.Null;

        switch (columnType)
        {
            case PgSqlType.Text:
            case PgSqlType.Char:
            case PgSqlType.VarChar:
                return PgSqlBox.Parse(ReadText(bytes, index, length));
            case PgSqlType.Box:
                return ParseBox(bytes, index, length);
        }
        throw new InvalidOperationException(String.Format(PgSqlResources.GetString("ConvertFailed"),
                    GetTypeName(), typeof(PgSqlBox)));
    }
    #endregion


    #region Converts values to PgSqlPolygon

    /// <summary>
    /// Polygons follow the same NULL, native, text and otherwise-throw order.
    /// </summary>
    public virtual PgSqlPolygon ReadPolygon(Byte[] bytes, Int32 index, Int32 length)
    {
        if (length == -1 || length == 0)
            return PgSqlPolygon.Null;

        switch (columnType)
        {
            case PgSqlType.Polygon:
                return ParsePolygon(bytes, index, length);
            case PgSqlType.Text:
            case PgSqlType.Char:
            case PgSqlType.VarChar:
                return PgSqlPolygon.Parse(ReadText(bytes, index, length));
            default:
                throw new InvalidOperationException(String.Format(PgSqlResources.GetString("ConvertFailed"),
                    GetTypeName(), typeof(PgSqlPolygon)));
        }
    }

    #endregion

    #region Converts values to PgSqlPoint

    /// <summary>
    /// Points follow the same NULL, native, text and otherwise-throw order.
    /// </summary>
    public virtual PgSqlPoint ReadPoint(Byte[] bytes, Int32 index, Int32 length)
    {
        if (length == -1 || length == 0)
            return PgSqlPoint.Null;

        switch (columnType)
        {
            case PgSqlType.Point:
                return ParsePoint(bytes, index, length);
            case PgSqlType.Text:
            case PgSqlType.Char:
            case PgSqlType.VarChar:
                return PgSqlPoint.Parse(ReadText(bytes, index, length));
            default:
                throw new InvalidOperationException(String.Format(PgSqlResources.GetString("ConvertFailed"),
                    GetTypeName(), typeof(PgSqlPoint)));
        }
    }

    #endregion


    #region Converts values to PgSqlIntRange
    /// <summary>
    /// Range readers put the text-like cases first and the native case second; the order does not
    /// matter, since the cases do not overlap.
    /// </summary>
    public virtual PgSqlIntRange ReadIntRange(Byte[] bytes, Int32 index, Int32 length)
    {
        if (length == -1 || length == 0)
            return PgSqlIntRange.Null;

        switch (columnType)
        {
            case PgSqlType.Char:
            case PgSqlType.VarChar:
            case PgSqlType.Text:
                return PgSqlIntRange.Parse(ReadText(bytes, index, length));
            case PgSqlType.IntRange:
                return ParseIntRange(bytes, index, length);
        }
        throw new InvalidOperationException(String.Format(PgSqlResources.GetString("ConvertFailed"),
                    GetTypeName(), typeof(PgSqlIntRange)));
    }
    #endregion

    #region Converts values to PgSqlBigIntRange
    /// <summary>
    /// Same as ReadIntRange, for bigint ranges.
    /// </summary>
    public virtual PgSqlBigIntRange ReadBigIntRange(Byte[] bytes, Int32 index, Int32 length)
    {
        if (length == -1 || length == 0)
            return PgSqlBigIntRange.Null;

        switch (columnType)
        {
            case PgSqlType.Char:
            case PgSqlType.VarChar:
            case PgSqlType.Text:
                return PgSqlBigIntRange.Parse(ReadText(bytes, index, length));
            case PgSqlType.BigIntRange:
                return ParseBigIntRange(bytes, index, length);
        }
        throw new InvalidOperationException(String.Format(PgSqlResources.GetString("ConvertFailed"),
                    GetTypeName(), typeof(PgSqlBigIntRange)));
    }
    #endregion

    #region Converts values to PgSqlNumericRange
    /// <summary>
    /// Same as ReadIntRange, for numeric ranges.
    /// </summary>
    public virtual PgSqlNumericRange ReadNumericRange(Byte[] bytes, Int32 index, Int32 length)
    {
        if (length == -1 || length == 0)
            return PgSqlNumericRange.Null;

        switch (columnType)
        {
            case PgSqlType.Char:
            case PgSqlType.VarChar:
            case PgSqlType.Text:
                return PgSqlNumericRange.Parse(ReadText(bytes, index, length));
            case PgSqlType.NumericRange:
                return ParseNumericRange(bytes, index, length);
        }
        throw new InvalidOperationException(String.Format(PgSqlResources.GetString("ConvertFailed"),
                    GetTypeName(), typeof(PgSqlNumericRange)));
    }
    #endregion

    #region Converts values to PgSqlTimeStampRange
    /// <summary>
    /// Same as ReadIntRange, for timestamp ranges without a time zone.
    /// </summary>
    public virtual PgSqlTimeStampRange ReadTimeStampRange(Byte[] bytes, Int32 index, Int32 length)
    {
        if (length == -1 || length == 0)
            return PgSqlTimeStampRange.Null;

        switch (columnType)
        {
            case PgSqlType.Char:
            case PgSqlType.VarChar:
            case PgSqlType.Text:
                return PgSqlTimeStampRange.Parse(ReadText(bytes, index, length));
            case PgSqlType.TimeStampRange:
                return ParseTimeStampRange(bytes, index, length);
        }
        throw new InvalidOperationException(String.Format(PgSqlResources.GetString("ConvertFailed"),
                    GetTypeName(), typeof(PgSqlTimeStampRange)));
    }
    #endregion

    #region Converts values to PgSqlTimeStampTZRange
    /// <summary>
    /// Same as ReadIntRange, for timestamp ranges with a time zone.
    /// </summary>
    public virtual PgSqlTimeStampTZRange ReadTimeStampTzRange(Byte[] bytes, Int32 index, Int32 length)
    {
        if (length == -1 || length == 0)
            return PgSqlTimeStampTZRange.Null;

        switch (columnType)
        {
            case PgSqlType.Char:
            case PgSqlType.VarChar:
            case PgSqlType.Text:
                return PgSqlTimeStampTZRange.Parse(ReadText(bytes, index, length));
            case PgSqlType.TimeStampTZRange:
                return ParseTimeStampTzRange(bytes, index, length);
        }
        throw new InvalidOperationException(String.Format(PgSqlResources.GetString("ConvertFailed"),
                    GetTypeName(), typeof(PgSqlTimeStampTZRange)));
    }
    #endregion

    #region Converts values to PgSqlDateRange
    /// <summary>
    /// Same as ReadIntRange, for date ranges.
    /// </summary>
    public virtual PgSqlDateRange ReadDateRange(Byte[] bytes, Int32 index, Int32 length)
    {
        if (length == -1 || length == 0)
            return PgSqlDateRange.Null;

        switch (columnType)
        {
            case PgSqlType.Char:
            case PgSqlType.VarChar:
            case PgSqlType.Text:
                return PgSqlDateRange.Parse(ReadText(bytes, index, length));
            case PgSqlType.DateRange:
                return ParseDateRange(bytes, index, length);
        }
        throw new InvalidOperationException(String.Format(PgSqlResources.GetString("ConvertFailed"),
                    GetTypeName(), typeof(PgSqlDateRange)));
    }
    #endregion

    #region Converts values to PgSqlMacAddr 

    /// <summary>
    /// Both macaddr and macaddr8 come back as PgSqlMacAddr; each native type has its own virtual
    /// parser, so a subclass can decode them differently.
    /// </summary>
    public virtual PgSqlMacAddr ReadMacAddr(Byte[] bytes, Int32 index, Int32 length)
    {
        if (length == -1 || length == 0)
            return PgSqlMacAddr.Null;

        switch (columnType)
        {
            case PgSqlType.MacAddr: 
                return ParseMacAddr(bytes, index, length);
            case PgSqlType.MacAddr8: 
                return ParseMacAddr8(bytes, index, length);
            case PgSqlType.Text:
            case PgSqlType.Char:
            case PgSqlType.VarChar:
                return PgSqlMacAddr.Parse(ReadText(bytes, index, length));
        }
        throw new InvalidOperationException(String.Format(PgSqlResources.GetString("ConvertFailed"),
            GetTypeName(), typeof(PgSqlMacAddr)));
    }

    /// <summary>
    /// Repeats the NULL check, so it can be called directly without one of the public readers
    /// before it.
    /// </summary>
    protected virtual PgSqlMacAddr ParseMacAddr(byte[] bytes, int index, int length)
    {
        if (length == -1 || length == 0)
            return PgSqlMacAddr.Null;
        return PgSqlMacAddr.Parse(ReadText(bytes, index, length));
    }

    /// <summary>
    /// In this class the eight-byte form parses as text the same way as the six-byte form.
    /// </summary>
    protected virtual PgSqlMacAddr ParseMacAddr8(byte[] bytes, int index, int length)
    {
        return ParseMacAddr(bytes, index, length);
    }

    #endregion

    #region Converts values to PgSqlInet 

    /// <summary>
    /// cidr and inet share one parser and one result type.
    /// </summary>
    public virtual PgSqlInet ReadInet(Byte[] bytes, Int32 index, Int32 length)
    {
        if (length == -1 || length == 0)
            return PgSqlInet.Null;

        switch (columnType)
        {
            case PgSqlType.CIdr:
            case PgSqlType.Inet: 
                return ParseInet(bytes, index, length);
            case PgSqlType.Text:
            case PgSqlType.Char:
            case PgSqlType.VarChar:
                return PgSqlInet.Parse(ReadText(bytes, index, length));
        }
        throw new InvalidOperationException(String.Format(PgSqlResources.GetString("ConvertFailed"),
            GetTypeName(), typeof(PgSqlInet)));
    }

    /// <summary>
    /// Repeats the NULL check, for callers that reach it without ReadInet.
    /// </summary>
    protected virtual PgSqlInet ParseInet(byte[] bytes, int index, int length)
    {
        if (length == -1 || length == 0)
            return PgSqlInet.Null;
        return PgSqlInet.Parse(ReadText(bytes, index, length));
    }
    #endregion

    #region virtual Value Parses

    /// <summary>
    /// Decodes an int2vector in one of three layouts. Text: the braced or space-separated list goes
    /// to ParseInt16Array. Binary flag set: the bytes are big-endian 16-bit values, and reading
    /// stops at the first zero and returns only the values before it. Neither flag: after a fixed
    /// 20-byte header, each element takes 6 bytes and its value is the big-endian pair at offsets 4
    /// and 5.
    /// </summary>
    public virtual short[] ReadInt16Array(byte[] bytes, int index, int length)
    {
        short[] bytesA = null;
        if (isTextFormat)
        {
            bytesA = ParseInt16Array(ReadText(bytes, index, length));
        }
        else
        {
            if(isBinaryFormat)
            {
                // Two bytes per element; an odd trailing byte is dropped by the integer division.
                length /= 2;
                bytesA = new short[length];
                for (int j = 0; j< length; j++)
                {
                    // BitConverter reads in host order, and NetworkToHostOrder then swaps it, so
                    // the result is the big-endian value on any host.
                    bytesA[j] = IPAddress.NetworkToHostOrder(BitConverter.ToInt16(bytes, index + j * 2));
                    if(bytesA[j] == 0)
                    {
                        short[] a = new short[j];
                        // BlockCopy counts bytes, hence j * 2. Worked example: bytes 00 01 00 02
                        // 00 00 give length 3, the zero at j = 2 stops the loop and [1, 2] is
                        // returned.
                        Buffer.BlockCopy(bytesA, 0, a, 0, j * 2);
                        return a;
                    }
                }
                return bytesA;
            }

            int ofs = 20 /*header length */;

            //Handle null array 
            if (bytes == null || length <= ofs)
            {
                // Returns null, since bytesA has not been allocated yet on this path.
                return bytesA;
            }

            // Worked example: a length of 32 leaves 12 bytes after the header, which is 2
            // elements.
            bytesA = new short[(length - ofs) / 6];
            int retidx = ofs + index;
            int byteIdx = 0;
            while (retidx < index + length)
            {
                bytesA[byteIdx] = (short)(bytes[retidx + 4] * 256 + bytes[retidx + 5]);
                retidx += 6;
                byteIdx++;
            }
        }

        return bytesA;
    }
    /// <summary>
    /// Only the vector and array types listed are accepted. The value is decoded as a string
    /// through ReadString, whose switch has no case for these types and so hands them to the base
    /// class, then split by ParseInt32Array.
    /// </summary>
    public virtual int[] ReadInt32Array(byte[] bytes, int index, int length)
    {
        switch(columnType)
        {
            case OidVectorType:
            case OidArrayType:
            case Int32ArrayType:
                break;
            default:
                throw new InvalidOperationException(String.Format(PgSqlResources.GetString("ConvertFailed"),
			GetTypeName(), typeof(int[])));
        }

        if (bytes == null) return null;

        return ParseInt32Array(ReadString(bytes, index, length));
    }

    /// <summary>
    /// A bytea column is first decoded from hex or escape text by ReadByteArray; the BitArray
    /// constructor then takes the lowest bit of each byte first.
    /// </summary>
    public virtual BitArray ReadBitArray(byte[] bytes, int index, int length)
    {
        switch(columnType)
        {
            case PgSqlType.Bit:
            case PgSqlType.VarBit:
                return ReadBitString(bytes, index, length);
            case PgSqlType.ByteA:
                return new BitArray(ReadByteArray(bytes, index, length));
            case PgSqlType.Text:
            case PgSqlType.Char:
            case PgSqlType.VarChar:
                return ParseBitString(ReadText(bytes, index, length));
            default:
                throw new InvalidOperationException(String.Format(PgSqlResources.GetString("ConvertFailed"),
                    GetTypeName(), typeof(BitArray)));
        }
    }

    /// <summary>
    /// Integer and floating types are widened to decimal, so callers can treat any numeric column
    /// as money. Other types throw rather than fall back to the base class.
    /// </summary>
    public virtual Decimal ReadMoney(byte[] bytes, int index, int length)
    {
        switch(columnType)
        {
            case PgSqlType.Money:
                return ParseMoney(bytes, index, length);
            case PgSqlType.Int:
                return Convert.ToDecimal(ReadInt32Value(bytes, index, length));
            case PgSqlType.BigInt:
                return Convert.ToDecimal(ReadInt64Value(bytes, index, length));
            case PgSqlType.SmallInt:
                return Convert.ToDecimal(ReadInt16Value(bytes, index, length));
            case PgSqlType.Real:
                return Convert.ToDecimal(ReadSingleValue(bytes, index, length));
            case PgSqlType.Double:
                return Convert.ToDecimal(ReadDoubleValue(bytes, index, length));
            default:
                throw new InvalidOperationException(String.Format(PgSqlResources.GetString("ConvertFailed"),
	GetTypeName(), typeof(Decimal)));
        }               
    }

    /// <summary>
    /// Text-like columns and native array columns both become a PgSqlArray built with the element
    /// type name looked up from the column oid; the native path goes through the virtual
    /// ParseArray, so a subclass can decode its own layout.
    /// </summary>
    public virtual PgSqlArray ReadArray(byte[] bytes, int index, int length)
    {
        if (length == -1 || length == 0)
            return PgSqlArray.Null;

        switch(columnType)
        {
            case PgSqlType.Text:
            case PgSqlType.VarChar:
            case PgSqlType.Char:
                return PgSqlArray.Parse(ReadText(bytes, index, length), TypeMapper.GetTypeName(columnTypeOid, false));
            default:
                return ParseArray(bytes, index, length);
        }
    }

/// <summary>
/// Reports the provider type that GetValue returns for each column type; the two switches have to
/// be changed together or callers get values of a type other than the one announced.
/// </summary>
public System.Type GetValueType()
{
   switch(columnType)
    {
    case PgSqlType.Box:
	return typeof(PgSqlBox);
    case PgSqlType.Circle:
	return typeof(PgSqlCircle);
    case PgSqlType.Interval:
	return typeof(PgSqlInterval);
    case PgSqlType.Date:
    case PgSqlType.TimeStamp:
    case PgSqlType.TimeStampTZ:
	return typeof(PgSqlTimeStamp);
    case PgSqlType.LSeg:
	return typeof(PgSqlLSeg);
    case PgSqlType.Line:
	// For a non-native inner connection, line columns are treated as line segments when the
	// normalized server version sorts below "09.04". Both sides are zero-padded, so "09.03" sorts
	// lower and "10.00" sorts higher.
	if(connection.InnerConnection != null && !(connection.InnerConnection is PgSqlNativeConnection) && String.Compare(connection.InnerConnection.ServerVersionNormalized, "09.04") < 0)
	    return typeof(PgSqlLSeg);
	else
	    return typeof(PgSqlLine);
    case PgSqlType.Path:
	return typeof(PgSqlPath);
    case PgSqlType.Point:
	return typeof(PgSqlPoint);
    case PgSqlType.Polygon:
	return typeof(PgSqlPolygon);
    case PgSqlType.MacAddr8:
    case PgSqlType.MacAddr:
	return typeof(PgSqlMacAddr);
    case PgSqlType.CIdr:
    case PgSqlType.Inet:
    return typeof(PgSqlInet);
    case PgSqlType.Row:
	return typeof(PgSqlRow);
    case PgSqlType.Text:
	return typeof(PgSqlText);
    case PgSqlType.ByteA:
	return typeof(PgSqlBlob);
    case PgSqlType.Array:
	return typeof(PgSqlArray);
    case PgSqlType.IntRange:
	return typeof(PgSqlIntRange);
    case PgSqlType.BigIntRange:
	return typeof(PgSqlBigIntRange);
    case PgSqlType.NumericRange:
	return typeof(PgSqlNumericRange);
    case PgSqlType.TimeStampRange:
	return typeof(PgSqlTimeStampRange);
    case PgSqlType.TimeStampTZRange:
	return typeof(PgSqlTimeStampTZRange);
    case PgSqlType.DateRange:
	return typeof(PgSqlDateRange);
    case PgSqlType.Time:
    case PgSqlType.TimeTZ:
	return typeof(PgSqlTime);
    case PgSqlType.VarChar:
	// A refcursor shares the varchar type, so only its oid tells it apart.
	if(columnTypeOid == RefCursorOid)
	    return typeof(PgSqlCursor);
	return PgSqlUtils.PgSqlTypeToType(columnTypeOid, useDateTimeOffset);
    default:
	// An oid array whose columnType is not Array is still reported as PgSqlArray, matching the
	// same check in GetValue.
	if(columnTypeOid == OidArrayOid)
	    return typeof(PgSqlArray);
	return PgSqlUtils.PgSqlTypeToType(columnTypeOid, useDateTimeOffset);
    }
}

/// <summary>
/// Builds the provider-specific value for a column, using the same cases as GetValueType. The
/// refcursor check comes before the switch, so a cursor column becomes a PgSqlCursor, named by the
/// text value and bound to this reader's connection, whatever its columnType.
/// </summary>
public object GetValue(byte[] value, int index, int length)
{
    if(columnTypeOid == RefCursorOid)
	return new PgSqlCursor(ReadString(value, index, length), connection);

    switch(columnType)
    {
    case PgSqlType.ByteA:
	// ReadBinary gives null for NULL, so a NULL bytea still yields a PgSqlBlob wrapping null.
	return new PgSqlBlob(ReadBinary(value, index, length));
    case PgSqlType.Box:
	return ReadBox(value, index, length);
    case PgSqlType.Circle:
	return ReadCircle(value, index, length);
    case PgSqlType.Interval:
	return ReadInterval(value, index, length);
    case PgSqlType.Date:
    case PgSqlType.TimeStamp:
    case PgSqlType.TimeStampTZ:
	return ReadTimeStamp(value, index, length);
    case PgSqlType.Time:
    case PgSqlType.TimeTZ:
	return ReadTime(value, index, length);
    case PgSqlType.LSeg:
	return ReadLSeg(value, index, length);
    case PgSqlType.Line:
	// Must match the check in GetValueType, so that the returned value has the type that was
	// reported.
	if(connection.InnerConnection != null && !(connection.InnerConnection is PgSqlNativeConnection) && String.Compare(connection.InnerConnection.ServerVersionNormalized, "09.04") < 0)
	    return ReadLSeg(value, index, length);
	else
	    return ReadLine(value, index, length);
    case PgSqlType.Path:
	return ReadPath(value, index, length);
    case PgSqlType.Point:
	return ReadPoint(value, index, length);
    case PgSqlType.Polygon:
	return ReadPolygon(value, index, length);
    case PgSqlType.MacAddr8:
    case PgSqlType.MacAddr:
        return ReadMacAddr(value, index, length);
    case PgSqlType.CIdr:
    case PgSqlType.Inet:
        return ReadInet(value, index, length);
    case PgSqlType.IntRange:
	return ReadIntRange(value, index, length);
    case PgSqlType.BigIntRange:
	return ReadBigIntRange(value, index, length);
    case PgSqlType.NumericRange:
	return ReadNumericRange(value, index, length);
    case PgSqlType.TimeStampRange:
	return ReadTimeStampRange(value, index, length);
    case PgSqlType.TimeStampTZRange:
	return ReadTimeStampTzRange(value, index, length);
    case PgSqlType.DateRange:
	return ReadDateRange(value, index, length);
    case PgSqlType.Array:
        return ReadArray(value, index, length);
    case PgSqlType.Row:
	return ReadRow(value, index, length);
    case PgSqlType.Text:
	// Text columns are the only case here that checks for NULL before calling a reader; the value
	// is wrapped with the base class's IsUnicode flag.
	if(length == -1 || value == null)
	    return PgSqlText.Null;
	return new PgSqlText(this.ReadString(value, index, length), IsUnicode);
    default:
	// Any type with no provider-specific class falls through to ReadValue, which returns DBNull
	// for NULL.
	if(columnTypeOid == OidArrayOid)
	    return ReadArray(value, index, length);
	return ReadValue(value, index, length);
    }
}

/// <summary>
/// These protected Parse methods are the text-format decoders that the public readers call for each
/// native type; each checks for NULL again and then hands the decoded string to the type's static
/// Parse. They are virtual, so the binary converter can decode its own layout.
/// </summary>
protected virtual PgSqlPath ParsePath(byte[] bytes, int index, int length)
{
    if (length == -1 || length == 0)
	return PgSqlPath.Null;
    return PgSqlPath.Parse(ReadText(bytes, index, length));
}

/// <summary>
/// Box values are parsed from text like the other geometric types.
/// </summary>
protected virtual PgSqlBox ParseBox(byte[] bytes, int index, int length)
{
    if (length == -1 || length == 0)
	return PgSqlBox.Null;
    return PgSqlBox.Parse(ReadText(bytes, index, length));
}

/// <summary>
/// Also checks for a null array, unlike the parsers around it.
/// </summary>
protected virtual PgSqlLSeg ParseLSeg(byte[] bytes, int index, int length)
{
    if (bytes == null || length == -1 || length == 0)
	return PgSqlLSeg.Null;
    return PgSqlLSeg.Parse(ReadText(bytes, index, length));
}

/// <summary>
/// Also checks for a null array, like ParseLSeg.
/// </summary>
protected virtual PgSqlLine ParseLine(byte[] bytes, int index, int length)
{
    if (bytes == null || length == -1 || length == 0)
	return PgSqlLine.Null;
    return PgSqlLine.Parse(ReadText(bytes, index, length));
}

/// <summary>
/// Circle values are parsed from text.
/// </summary>
protected virtual PgSqlCircle ParseCircle(byte[] bytes, int index, int length)
{
    if (length == -1 || length == 0)
	return PgSqlCircle.Null;
    return PgSqlCircle.Parse(ReadText(bytes, index, length));
}

/// <summary>
/// Point values are parsed from text.
/// </summary>
protected virtual PgSqlPoint ParsePoint(byte[] bytes, int index, int length)
{
    if (length == -1 || length == 0)
	return PgSqlPoint.Null;
    return PgSqlPoint.Parse(ReadText(bytes, index, length));
}

/// <summary>
/// Polygon values are parsed from text.
/// </summary>
protected virtual PgSqlPolygon ParsePolygon(byte[] bytes, int index, int length)
{
    if (length == -1 || length == 0)
	return PgSqlPolygon.Null;
    return PgSqlPolygon.Parse(ReadText(bytes, index, length));
}

/// <summary>
/// The element type name comes from the column oid, so the same text is read as a different element
/// type for a different oid.
/// </summary>
protected virtual PgSqlArray ParseArray(byte[] bytes, int index, int length)
{
    if (length == -1 || length == 0)
	return PgSqlArray.Null;
    return PgSqlArray.Parse(ReadText(bytes, index, length), TypeMapper.GetTypeName(columnTypeOid, false));
}

/// <summary>
/// Range parsers: each takes the range's text form, bounds included, and passes it to the matching
/// range type.
/// </summary>
protected virtual PgSqlIntRange ParseIntRange(byte[] bytes, int index, int length)
{
    if (length == -1 || length == 0)
	return PgSqlIntRange.Null;
    return PgSqlIntRange.Parse(ReadText(bytes, index, length));
}

protected virtual PgSqlBigIntRange ParseBigIntRange(byte[] bytes, int index, int length)
{
    if (length == -1 || length == 0)
	return PgSqlBigIntRange.Null;
    return PgSqlBigIntRange.Parse(ReadText(bytes, index, length));
}

protected virtual PgSqlNumericRange ParseNumericRange(byte[] bytes, int index, int length)
{
    if (length == -1 || length == 0)
	return PgSqlNumericRange.Null;
    return PgSqlNumericRange.Parse(ReadText(bytes, index, length));
}

protected virtual PgSqlTimeStampRange ParseTimeStampRange(byte[] bytes, int index, int length)
{
    if (length == -1 || length == 0)
	return PgSqlTimeStampRange.Null;
    return PgSqlTimeStampRange.Parse(ReadText(bytes, index, length));
}

protected virtual PgSqlTimeStampTZRange ParseTimeStampTzRange(byte[] bytes, int index, int length)
{
    if (length == -1 || length == 0)
	return PgSqlTimeStampTZRange.Null;
    return PgSqlTimeStampTZRange.Parse(ReadText(bytes, index, length));
}

protected virtual PgSqlDateRange ParseDateRange(byte[] bytes, int index, int length)
{
    if (length == -1 || length == 0)
	return PgSqlDateRange.Null;
    return PgSqlDateRange.Parse(ReadText(bytes, index, length));
}

/// <summary>
/// Takes the DateTime out of the converted PgSqlTimeStamp; a Null result would fail at .Value, so
/// callers are expected to have handled NULL first.
/// </summary>
protected override DateTime ParseTimeStampValue(Byte[] data, Int32 index, Int32 length)
{
	return PgSqlUtils.PgSqlTimeStampConvert(ReadText(data, index, length), columnType).Value;
}

/// <summary>
/// The offset starts as the configured offset for the current moment. Only when the text carries a
/// time zone is it taken again for the parsed moment itself, so a value in another daylight-saving
/// period gets that period's offset.
/// </summary>
protected virtual DateTime ParseDateTimeWithZone(Byte[] data, Int32 index, Int32 length, bool isAll, out TimeSpan ts)
{
	ts = PgSqlLocalization.GetUtcOffset(DateTime.Now);
	PgSqlTimeStamp timeStamp = PgSqlUtils.PgSqlTimeStampConvert(ReadText(data, index, length), columnType);
	DateTime result = timeStamp.Value;
	if(timeStamp.WithTimeZone)
	    ts = PgSqlLocalization.GetUtcOffset(result);
	return result;
}

protected override TimeSpan ParseTimeSpanValue(Byte[] appdata, Int32 index, Int32 length)
{
	return (TimeSpan)PgSqlUtils.PgSqlTimeConvert(ReadText(appdata, index, length), columnType);
}

/// <summary>
/// PgSqlUtils.ParseInterval fills time by reference with hour, minute and second, which are used
/// here as the time of day. int.MaxValue stays in timeZoneOffsetSeconds when no zone was found.
/// </summary>
protected virtual DateTimeOffset ParseTimeOffset(Byte[] appdata, Int32 index, Int32 length)
{
	int year, month, weeks, day;
	double seconds;
	int timeZoneOffsetSeconds = int.MaxValue;
	SByte[] time = null;

	PgSqlUtils.ParseInterval(appdata, index, length, out year, out month, out weeks, out day, ref time, out seconds, out timeZoneOffsetSeconds);

	int d = 1;
	// An hour of 24 or more moves to the next day: "24:00:00" becomes 2000-01-02 00:00.
	if(time[0] >= 24)
	{
	    time[0] = Convert.ToSByte(time[0] - 24);
	    d++;
	}

	// The offset is built from the negated parsed seconds, so a parsed value of -7200 gives
	// +02:00. Without a zone the DateTime converts implicitly, with the local offset.
	if(timeZoneOffsetSeconds != int.MaxValue)
	    return new DateTimeOffset(2000 , 1 , d , time[0] , time[1] , time[2] , (int)seconds , new TimeSpan(0, 0, -1 * timeZoneOffsetSeconds));
	else
	    return new DateTime(2000, 1, d, time[0], time[1], time[2], (int)seconds);
}

/// <summary>
/// Years become months, 1 year 2 months giving 14 months, while hours, minutes and seconds are
/// summed into one count of seconds.
/// </summary>
protected virtual PgSqlInterval ParseInterval(Byte[] appdata, Int32 index, Int32 length)
{
    if(length == -1 || length == 0)
	return PgSqlInterval.Null;
    
    int year, month, weeks, day, timeZoneOffsetSeconds;
    double seconds;
    SByte[] time = null;

    PgSqlUtils.ParseInterval(appdata, index, length, out year, out month, out weeks, out day, ref time, out seconds, out timeZoneOffsetSeconds);

    // Weeks are folded into days, so 2 weeks 3 days gives 17 days. The time keeps its
    // microseconds and may pass 23 hours.
    return new PgSqlInterval(12 * year + month, day + weeks * 7, 3600 * time[0] + 60 * time[1] + time[2] + seconds);
}

/// <summary>
/// The column type is passed on, so PgSqlTimeStampConvert can tell date, timestamp and timestamptz
/// text apart.
/// </summary>
protected virtual PgSqlTimeStamp ParseTimeStamp(Byte[] bytes, Int32 index, Int32 length, PgSqlType aPgInternalType)
{
    if(length == -1 || length == 0)
	return PgSqlTimeStamp.Null;

    return PgSqlUtils.PgSqlTimeStampConvert(ReadText(bytes, index, length), aPgInternalType);
}

/// <summary>
/// Time and timetz text go to PgSqlTimeConvert with their column type.
/// </summary>
protected virtual PgSqlTime ParseTime(Byte[] bytes, Int32 index, Int32 length, PgSqlType aPgInternalType)
{
    if(length == -1 || length == 0)
	return PgSqlTime.Null;

    return PgSqlUtils.PgSqlTimeConvert(ReadText(bytes, index, length), aPgInternalType);
}
#endregion

#region ParseStatics
/// <summary>
/// Only braces at the ends are removed. "{}" gives an empty array, an empty or null string gives
/// null, and "{1,2}" or "1 2" gives [1, 2].
/// </summary>
static internal int[] ParseInt32Array(string value)
{
    if (Utils.IsEmpty(value))
	return null;

    value = value.TrimStart(new char[] { '{' }).TrimEnd(new char[] { '}' });

    if (Utils.IsEmpty(value))
	return new int[] { };
    
    string[] strValues = value.Split(new char[] { ',', ' ' });

    int[] result = new int[strValues.Length];
    for (int i = 0; i < strValues.Length; i++)
    {
	result[i] = Int32.Parse(strValues[i]);
    }
    return result;
}

/// <summary>
/// Collects every digit into one integer and divides by 100, ignoring '$', ',' and '.': "$1,234.56"
/// gives 123456 and then 1234.56. A '-' anywhere makes the result negative. The text must carry
/// exactly two digits after the point, since the scale is never read from it.
/// </summary>
protected virtual decimal ParseMoney(byte[] bytes, int index, int length)
{
    string value = ReadText(bytes, index, length);

    long i = 0;
    var negative = false;
    foreach(char c in value.ToCharArray())
    {
	if(c == '-')
	    negative = true;
	else
	{
	    switch(c)
	    {
	    case '$':
	    case ',':
	    case '.':
		continue;
	    }
	    if(char.IsNumber(c))
			i = i * 10 + byte.Parse(c.ToString());
	}
    }

    if(negative)
    	return (decimal)(-i) / new decimal(1000, 0, 0, false, 1);
    else
    	return (decimal)i / new decimal(1000, 0, 0, false, 1);
}

/// <summary>
/// Decodes with the reader's encoding; the base class decides when raw text is asked for.
/// </summary>
protected override string ReadRawText(Byte[] bytes, Int32 offset, Int32 length)
{
    return new string(_encoding.GetChars(bytes, offset, length));
}

/// <summary>
/// One bit per byte of the text: '1' sets the bit and any other byte leaves it false, so "101"
/// gives true, false, true.
/// </summary>
protected virtual BitArray ReadBitString(byte[] bytes, int index, int length)
{
    BitArray result = new BitArray(length);

    for(int i = index + length - 1, j = index; j <= i; j++)
	if(bytes[j] == '1')
	    result.Set(j - index, true);
    return result;
}

/// <summary>
/// Spaces are removed first; any character other than '0' or '1' throws PgSqlException instead of
/// being skipped.
/// </summary>
internal static BitArray ParseBitString(String value)
{
    value = value.Replace(" ", "");
    BitArray result = new BitArray(value.Length);

    for (int i = value.Length - 1, j = 0; j <= i; j++)
    {
	if (value[j] == '1')
	    result.Set(j, true);
	else if (value[j] == '0')
	    result.Set(j, false);
	else
	    throw new PgSqlException(PgSqlResources.GetString("CannotConvert"));
    }
    return result;
}

/// <summary>
/// Skips leading characters that are neither letters nor digits, then decides on the first one
/// found: " true", "yes" and "1" give true, "false", "no" and "0" give false, and other letters
/// throw. If no letter or digit is found, the index runs past the end and the string indexer throws
/// IndexOutOfRangeException.
/// </summary>
internal static bool ParseBoolean(String value)
{
    int firstLetter = 0;
    while (firstLetter < value.Length)
    {
	if (Char.IsLetter(value[firstLetter]) || Char.IsDigit(value[firstLetter]))
	    break;
	firstLetter++;
    }

    switch (value[firstLetter])
    {
    case '1':
    case 'T':
    case 't':
    case 'Y':
    case 'y':
	return true;
    case '0':
    case 'F':
    case 'f':
    case 'N':
    case 'n':
	return false;
    default:
	throw new PgSqlException(PgSqlResources.GetString("Can_Not_Convert_To_Bool"));
    }
}

protected override bool ReadBooleanValue(Byte[] data, Int32 index, Int32 length)
{
    return ParseBoolean(ReadText(data, index, length));
}

/// <summary>
/// The Guid string constructor accepts the usual hyphenated form and throws FormatException on
/// anything it cannot read.
/// </summary>
protected override Guid ReadGuid(Byte[] data, Int32 index, Int32 length)
{
    return new Guid(ReadText(data, index, length));
}

/// <summary>
/// Hex decoding applies only to bytea with the hex flag; every other type, and bytea without it,
/// goes through escape decoding.
/// </summary>
protected override Byte[] ReadByteArray(Byte[] data, Int32 index, Int32 length)
{
    if (columnType == PgSqlType.ByteA && isHexFormat)
	return PgSqlUtils.HexBinaryStringToBytes(data, index, length, _encoding);
    else
	return PgSqlUtils.EscapedBinaryStringToBytes(data, index, length, _encoding);
}

/// <summary>
/// Only row columns are accepted, and only when a non-anonymous row type is registered for the
/// column oid; otherwise PgSqlException is thrown. The fields are then parsed from the text in the
/// reader's encoding.
/// </summary>
protected virtual PgSqlRow ReadRowValue(Byte[] data, Int32 index, Int32 length)
{
    if (columnType != PgSqlType.Row)
	throw new PgSqlException(PgSqlResources.GetString("CannotConvert"));

    PgSqlRowType rowType = PgSqlRowType.GetNotAnonymous(columnTypeOid);

    if (rowType == null)
	throw new PgSqlException(PgSqlResources.GetString("CannotConvert"));

    return PgSqlRow.CreatePgSqlRow(rowType, data, index, length, _encoding, 0);
}

/// <summary>
/// The integer readers here parse the decoded text with the current culture's Parse, so non-numeric
/// text throws FormatException and out-of-range text throws OverflowException.
/// </summary>
protected override Byte ReadByte(Byte[] data, Int32 index, Int32 length)
{
    return Byte.Parse(ReadText(data, index, length));
}

protected override Double ReadDoubleValue(Byte[] data, Int32 index, Int32 length)
{
    return GetFloat64FromPg(data, index, length);
}

protected override Single ReadSingleValue(Byte[] data, Int32 index, Int32 length)
{
    return GetFloat32FromPg(data, index, length);
}

protected override UInt64 ReadUInt64(Byte[] data, Int32 index, Int32 length)
{
    return UInt64.Parse(ReadText(data, index, length));
}

protected override Int64 ReadInt64Value(Byte[] data, Int32 index, Int32 length)
{
    return Int64.Parse(ReadText(data, index, length));
}

protected override UInt32 ReadUInt32(Byte[] data, Int32 index, Int32 length)
{
    return UInt32.Parse(ReadText(data, index, length));
}

protected override Int32 ReadInt32Value(Byte[] data, Int32 index, Int32 length)
{
    return GetInt32FromPg(data, index, length);
}

protected override UInt16 ReadUInt16(Byte[] data, Int32 index, Int32 length)
{
    return UInt16.Parse(ReadText(data, index, length));
}

protected override Int16 ReadInt16Value(Byte[] data, Int32 index, Int32 length)
{
    return Int16.Parse(ReadText(data, index, length));
}

/// <summary>
/// Returns only the first decoded character; an empty value has none and the indexer throws.
/// </summary>
protected override Char ReadChar(Byte[] data, Int32 index, Int32 length)
{
    return _encoding.GetChars(data, index, length)[0];
}

/// <summary>
/// Returns null for a null array, so callers that go on to trim or parse the string need a non-null
/// input.
/// </summary>
protected override String ReadText(Byte[] bytes, Int32 offset, Int32 length)
{
    if (bytes == null)
	return null;
    return _encoding.GetString(bytes, offset, length);
}
#endregion
}
