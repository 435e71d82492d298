using System;
using System.Collections.Generic;
using System.Data;
using Devart.Data.PostgreSql;

/// <summary>
/// The server's built-in types by oid: their names, the PgSqlType and DbType they read as, and the
/// element type of the array types. The oids are the fixed ones of pg_type.
/// </summary>
internal static class TypeMapper
{
    private sealed class TypeInfo
    {
        public readonly int Oid;
        public readonly string Name;
        public readonly PgSqlType Type;
        public readonly int ElementOid;

        public TypeInfo(int oid, string name, PgSqlType type, int elementOid)
        {
            Oid = oid;
            Name = name;
            Type = type;
            ElementOid = elementOid;
        }
    }

    private const PgSqlType OidType = (PgSqlType)26;
    private static readonly Dictionary<int, TypeInfo> byOid = new Dictionary<int, TypeInfo>();

    static TypeMapper()
    {
        Add(16, "bool", PgSqlType.Boolean, 1000);
        Add(17, "bytea", PgSqlType.ByteA, 1001);
        Add(18, "char", PgSqlType.Char, 1002);
        Add(19, "name", PgSqlType.VarChar, 1003);
        Add(20, "int8", PgSqlType.BigInt, 1016);
        Add(21, "int2", PgSqlType.SmallInt, 1005);
        Add(22, "int2vector", (PgSqlType)22, 0);
        Add(23, "int4", PgSqlType.Int, 1007);
        Add(24, "regproc", PgSqlType.VarChar, 0);
        Add(25, "text", PgSqlType.Text, 1009);
        Add(26, "oid", OidType, 1028);
        Add(30, "oidvector", (PgSqlType)30, 0);
        Add(114, "json", PgSqlType.Json, 199);
        Add(142, "xml", PgSqlType.Xml, 143);
        Add(600, "point", PgSqlType.Point, 1017);
        Add(601, "lseg", PgSqlType.LSeg, 1018);
        Add(602, "path", PgSqlType.Path, 1019);
        Add(603, "box", PgSqlType.Box, 1020);
        Add(604, "polygon", PgSqlType.Polygon, 1027);
        Add(628, "line", PgSqlType.Line, 629);
        Add(650, "cidr", PgSqlType.CIdr, 651);
        Add(700, "float4", PgSqlType.Real, 1021);
        Add(701, "float8", PgSqlType.Double, 1022);
        Add(718, "circle", PgSqlType.Circle, 719);
        Add(774, "macaddr8", PgSqlType.MacAddr8, 775);
        Add(790, "money", PgSqlType.Money, 791);
        Add(829, "macaddr", PgSqlType.MacAddr, 1040);
        Add(869, "inet", PgSqlType.Inet, 1041);
        Add(1042, "bpchar", PgSqlType.Char, 1014);
        Add(1043, "varchar", PgSqlType.VarChar, 1015);
        Add(1082, "date", PgSqlType.Date, 1182);
        Add(1083, "time", PgSqlType.Time, 1183);
        Add(1114, "timestamp", PgSqlType.TimeStamp, 1115);
        Add(1184, "timestamptz", PgSqlType.TimeStampTZ, 1185);
        Add(1186, "interval", PgSqlType.Interval, 1187);
        Add(1266, "timetz", PgSqlType.TimeTZ, 1270);
        Add(1560, "bit", PgSqlType.Bit, 1561);
        Add(1562, "varbit", PgSqlType.VarBit, 1563);
        Add(1700, "numeric", PgSqlType.Numeric, 1231);
        Add(1790, "refcursor", PgSqlType.VarChar, 2201);
        Add(2249, "record", PgSqlType.Row, 2287);
        Add(2278, "void", (PgSqlType)1, 0);
        Add(2950, "uuid", PgSqlType.Uuid, 2951);
        Add(3802, "jsonb", PgSqlType.JsonB, 3807);
        Add(3904, "int4range", PgSqlType.IntRange, 3905);
        Add(3906, "numrange", PgSqlType.NumericRange, 3907);
        Add(3908, "tsrange", PgSqlType.TimeStampRange, 3909);
        Add(3910, "tstzrange", PgSqlType.TimeStampTZRange, 3911);
        Add(3912, "daterange", PgSqlType.DateRange, 3913);
        Add(3926, "int8range", PgSqlType.BigIntRange, 3927);
        // The reader renumbers oidvector and interval on newer servers (10001, 10000).
        Add(10000, "interval", PgSqlType.Interval, 0);
        Add(10001, "oidvector", (PgSqlType)10001, 0);
    }

    private static void Add(int oid, string name, PgSqlType type, int arrayOid)
    {
        byOid[oid] = new TypeInfo(oid, name, type, 0);
        if (arrayOid != 0 && !byOid.ContainsKey(arrayOid))
            byOid[arrayOid] = new TypeInfo(arrayOid, "_" + name, PgSqlType.Array, oid);
    }

    public static bool IsSupportedOid(int oid)
    {
        TypeInfo info;
        return byOid.TryGetValue(oid, out info) && info.Type != PgSqlType.Array;
    }

    public static bool IsArrayOid(int oid)
    {
        TypeInfo info;
        return byOid.TryGetValue(oid, out info) && info.Type == PgSqlType.Array;
    }

    public static bool IsArrayType(int oid)
    {
        return IsArrayOid(oid);
    }

    /// <summary>
    /// The element type of an array oid (Array for an unknown element).
    /// </summary>
    public static PgSqlType GetElementType(int oid, bool resolve)
    {
        TypeInfo info;
        if (byOid.TryGetValue(oid, out info) && info.ElementOid != 0)
            return GetPgSQLType(info.ElementOid, null);
        return PgSqlType.VarChar;
    }

    /// <summary>
    /// The PgSqlType a column of this oid reads as. Types the driver does not know (enums,
    /// domains, user types) read as text; the connection's geometry types read as bytea.
    /// </summary>
    public static PgSqlType GetPgSQLType(int oid, PgSqlConnection connection)
    {
        TypeInfo info;
        if (byOid.TryGetValue(oid, out info))
            return info.Type;
        PgSqlInnerConnection inner = connection == null ? null : connection.InnerConnection as PgSqlInnerConnection;
        if (inner != null && oid > 0 && (oid == inner.GeometryOid || oid == inner.GeographyOid))
            return PgSqlType.ByteA;
        if (PgSqlRowType.GetNotAnonymous(oid) != null)
            return PgSqlType.Row;
        return PgSqlType.VarChar;
    }

    public static PgSqlType ToPgSqlType(int oid, PgSqlConnection connection)
    {
        return GetPgSQLType(oid, connection);
    }

    public static PgSqlType GetProviderType(int oid, bool resolve)
    {
        return GetPgSQLType(oid, null);
    }

    /// <summary>
    /// The element type of an array column, for parsing its text.
    /// </summary>
    public static PgSqlType GetTypeName(int oid, bool resolve)
    {
        return GetElementType(oid, resolve);
    }

    /// <summary>
    /// The server's name of the type ("int4", "_text" ...), or "unknown".
    /// </summary>
    public static string GetTypeName(int oid)
    {
        TypeInfo info;
        return byOid.TryGetValue(oid, out info) ? info.Name : "unknown";
    }

    public static string GetDisplayTypeName(int oid)
    {
        return GetTypeName(oid).ToUpperInvariant();
    }

    /// <summary>
    /// The type code a field descriptor keeps for a column of this oid (the PgSqlType).
    /// </summary>
    public static PgSqlType GetDbType(int oid, bool resolve)
    {
        return GetPgSQLType(oid, null);
    }

    public static DbType GetDbType(PgSqlType type)
    {
        switch (type)
        {
            case PgSqlType.Boolean: return DbType.Boolean;
            case PgSqlType.ByteA: return DbType.Binary;
            case PgSqlType.SmallInt: return DbType.Int16;
            case PgSqlType.Int: return DbType.Int32;
            case OidType: return DbType.Int32;
            case PgSqlType.BigInt: return DbType.Int64;
            case PgSqlType.Real: return DbType.Single;
            case PgSqlType.Double: return DbType.Double;
            case PgSqlType.Numeric: return DbType.Decimal;
            case PgSqlType.Money: return DbType.Currency;
            case PgSqlType.Date: return DbType.Date;
            case PgSqlType.TimeStamp: return DbType.DateTime;
            case PgSqlType.TimeStampTZ: return DbType.DateTimeOffset;
            case PgSqlType.Time:
            case PgSqlType.TimeTZ:
            case PgSqlType.Interval: return DbType.Time;
            case PgSqlType.Uuid: return DbType.Guid;
            case PgSqlType.Char: return DbType.StringFixedLength;
            case PgSqlType.Xml: return DbType.Xml;
            case PgSqlType.Row:
            case PgSqlType.Array: return DbType.Object;
            default: return DbType.String;
        }
    }

    public static PgSqlType GetPgSqlType(DbType dbType)
    {
        switch (dbType)
        {
            case DbType.Boolean: return PgSqlType.Boolean;
            case DbType.Binary: return PgSqlType.ByteA;
            case DbType.Byte:
            case DbType.SByte:
            case DbType.Int16: return PgSqlType.SmallInt;
            case DbType.UInt16:
            case DbType.Int32: return PgSqlType.Int;
            case DbType.UInt32:
            case DbType.Int64: return PgSqlType.BigInt;
            case DbType.UInt64:
            case DbType.Decimal:
            case DbType.VarNumeric: return PgSqlType.Numeric;
            case DbType.Currency: return PgSqlType.Money;
            case DbType.Single: return PgSqlType.Real;
            case DbType.Double: return PgSqlType.Double;
            case DbType.Date: return PgSqlType.Date;
            case DbType.DateTime:
            case DbType.DateTime2: return PgSqlType.TimeStamp;
            case DbType.DateTimeOffset: return PgSqlType.TimeStampTZ;
            case DbType.Time: return PgSqlType.Interval;
            case DbType.Guid: return PgSqlType.Uuid;
            case DbType.AnsiStringFixedLength:
            case DbType.StringFixedLength: return PgSqlType.Char;
            case DbType.Xml: return PgSqlType.Xml;
            default: return PgSqlType.VarChar;
        }
    }

    /// <summary>
    /// The type a parameter takes from its value when none was set.
    /// </summary>
    public static PgSqlType GetPgSqlTypeOfValue(object value)
    {
        if (value == null || value is DBNull)
            return PgSqlType.VarChar;
        if (value is PgSqlTimeStamp) return ((PgSqlTimeStamp)value).WithTimeZone ? PgSqlType.TimeStampTZ : PgSqlType.TimeStamp;
        if (value is PgSqlTime) return PgSqlType.Time;
        if (value is PgSqlInterval) return PgSqlType.Interval;
        if (value is PgSqlArray) return PgSqlType.Array;
        if (value is PgSqlRow) return PgSqlType.Row;
        if (value is PgSqlInet) return PgSqlType.Inet;
        if (value is PgSqlMacAddr) return PgSqlType.MacAddr;
        if (value is PgSqlPoint) return PgSqlType.Point;
        if (value is PgSqlBox) return PgSqlType.Box;
        if (value is PgSqlCircle) return PgSqlType.Circle;
        if (value is PgSqlLine) return PgSqlType.Line;
        if (value is PgSqlLSeg) return PgSqlType.LSeg;
        if (value is PgSqlPath) return PgSqlType.Path;
        if (value is PgSqlPolygon) return PgSqlType.Polygon;
        if (value is System.Collections.BitArray) return PgSqlType.VarBit;
        if (value is DateTimeOffset) return PgSqlType.TimeStampTZ;
        if (value is TimeSpan) return PgSqlType.Interval;
        if (value is char[]) return PgSqlType.Text;
        if (value is Array && !(value is byte[])) return PgSqlType.Array;
        switch (Type.GetTypeCode(value.GetType()))
        {
            case TypeCode.Boolean: return PgSqlType.Boolean;
            case TypeCode.Byte:
            case TypeCode.SByte:
            case TypeCode.Int16: return PgSqlType.SmallInt;
            case TypeCode.UInt16:
            case TypeCode.Int32: return PgSqlType.Int;
            case TypeCode.UInt32:
            case TypeCode.Int64: return PgSqlType.BigInt;
            case TypeCode.UInt64:
            case TypeCode.Decimal: return PgSqlType.Numeric;
            case TypeCode.Single: return PgSqlType.Real;
            case TypeCode.Double: return PgSqlType.Double;
            case TypeCode.DateTime: return PgSqlType.TimeStamp;
            case TypeCode.Char:
            case TypeCode.String: return PgSqlType.VarChar;
        }
        if (value is byte[]) return PgSqlType.ByteA;
        if (value is Guid) return PgSqlType.Uuid;
        return PgSqlType.VarChar;
    }

    /// <summary>
    /// Whether values of this type code travel as text. Only the fixed-size scalars and bytea are
    /// exchanged in binary form.
    /// </summary>
    public static bool IsTextType(int type)
    {
        switch ((PgSqlType)type)
        {
            case PgSqlType.Boolean:
            case PgSqlType.SmallInt:
            case PgSqlType.Int:
            case PgSqlType.BigInt:
            case PgSqlType.Real:
            case PgSqlType.Double:
            case PgSqlType.ByteA:
            case OidType:
                return false;
            default:
                return true;
        }
    }
}
