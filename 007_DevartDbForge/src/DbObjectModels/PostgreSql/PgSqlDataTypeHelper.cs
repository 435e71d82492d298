/*
 * Translates PostgreSQL type information into the name strings and data type models the rest of
 * the object model works with. The constants give each type's SQL spelling and carry DataType
 * attributes that group them into categories. The two GetTypeName overloads turn the provider's
 * enum codes into those names and fall back to InternalTypes and then to the enum's own text.
 * CreateDataType builds a model from server type info, fills its size, precision and range through
 * SetTypeParameters (which reads raw parameter strings via GetValue), and records system type
 * names it does not already know in a shared bag. IsSystemType checks both the inherited typesMap
 * and that bag, so server-only system types are recognized only after CreateDataType has seen
 * them.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using Devart.Data.PostgreSql;
using Devart.DbForge;
using Devart.DbForge.DbObjectModels.PostgreSql.Describe;
using Devart.Shell;

namespace Devart.DbForge.DbObjectModels.PostgreSql
{
    /// <summary>
    /// Overrides the base helper's hooks for quote handling, system-type lookup, bare model
    /// creation, parameter parsing and parameter assignment; type names it has no case for are
    /// passed on to the base class.
    /// </summary>
    public sealed class PgSqlDataTypeHelper : DataTypeHelper
    {
        /// <summary>
        /// Extra type codes that GetTypeName reaches by casting a PgSqlType value to this enum
        /// after its first switch finds no match, so each value must equal the numeric code the
        /// provider reports.
        /// </summary>
        public enum InternalTypes
        {
            Oid = 26,
            Cid = 29,
            OidVector = 30,
            Int2Vector = 22,
            Name = 19,
            TimeStampTZ = 702,
            Float4 = 188,
            Character = 18,
            Interval12 = 10000,
            /// <summary>
            /// Differs from OidVector only in letter case and value; GetTypeName maps it, OidVector
            /// and OidVector801 all to "oidvector".
            /// </summary>
            oidVector = 1028,
            OidVector801 = 10001,
            Cursor = 1790,
            JsonB = 3802,
            Unknown = 705,
        }

        /// <summary>
        /// The maximum length for a String value.
        /// </summary>
        public const int MaxLength = 8000;

        /// <summary>
        /// Integer types share one attribute pattern: the first argument is "0" and the second is
        /// null, unlike the text-like types further down, which pass "'{0}'", a pattern that wraps
        /// a value in single quotes when used with String.Format.
        /// </summary>
        [DataType("0", null, "IntegerCategory")]
        public const string SmallInt = "smallint";

        [DataType("0", null, "IntegerCategory")]
        public const string Int = "integer";

        [DataType("0", null, "IntegerCategory")]
        public const string BigInt = "bigint";

        [DataType("0", null, "IntegerCategory")]
        public const string SmallSerial = "smallserial";

        [DataType("0", null, "IntegerCategory")]
        public const string Serial = "serial";

        [DataType("0", null, "IntegerCategory")]
        public const string BigSerial = "bigserial";

        [DataType("0", null, "FloatCategory")]
        public const string Numeric = "numeric";

        [DataType("0.0", null, "FloatCategory")]
        public const string Real = "real";

        [DataType("0.0", null, "FloatCategory")]
        public const string Double = "double precision";

        [DataType("0", null, "MoneyCategory")]
        public const string Money = "money";

        /// <summary>
        /// The character types pass "''" or "NULL" as the first argument and "'{0}'" as the second,
        /// and list several categories each, so one name can belong to the string, sizable and
        /// text-assigned groups at once.
        /// </summary>
        [DataType("''", "'{0}'", "BlobCategory", "CharacterTypes", "StringCategory", "SizableCategory", "TextAssignedCategory")]
        public const string VarChar = "character varying";

        [DataType("''", "'{0}'", "BlobCategory", "CharacterTypes", "StringCategory", "SizableCategory", "TextAssignedCategory")]
        public const string Character = "character";

        [DataType("NULL", "'{0}'", "BlobCategory", "CharacterTypes", "TextCategory", "BlobCategory", "TextAssignedCategory")]
        public const string Text = "text";

        [DataType("''", "'{0}'", "SpecialCharacterTypes", "CharacterTypes", "StringCategory", "TextAssignedCategory")]
        public const string Name = "name";

        [DataType("''", "'{0}'", "SpecialCharacterTypes", "StringCategory", "TextAssignedCategory")]
        public const string QuotedChar = "\"char\"";

        /// <summary>
        /// Bytea and Array pass null instead of the quoting pattern and are tagged
        /// HexAssignableCategory instead of TextAssignedCategory.
        /// </summary>
        [DataType("NULL", null, "BlobCategory", "BinaryCategory", "SizableCategory", "HexAssignableCategory")]
        public const string Bytea = "bytea";

        [DataType("NULL", null, "OtherCategory", "SizableCategory", "HexAssignableCategory")]
        public const string Array = "array";

        [DataType("''", "'{0}'", "DateTimeCategory", "TextAssignedCategory")]
        public const string Timestamp = "timestamp without time zone";

        [DataType("''", "'{0}'", "DateTimeCategory", "TextAssignedCategory")]
        public const string TimestampWithTimeZone = "timestamp with time zone";

        [DataType("''", "'{0}'", "DateTimeCategory", "TextAssignedCategory")]
        public const string Date = "date";

        [DataType("''", "'{0}'", "DateTimeCategory", "TextAssignedCategory")]
        public const string Time = "time without time zone";

        [DataType("''", "'{0}'", "DateTimeCategory", "TextAssignedCategory")]
        public const string TimeWithTimeZone = "time with time zone";

        [DataType("''", "'{0}'", "DateTimeCategory", "TextAssignedCategory")]
        public const string Interval = "interval";
        /// <summary>
        /// GetTypeName never returns these qualified interval names; they matter only in
        /// SetTypeParameters, where an exact match gives each the same settings as plain interval.
        /// </summary>
        [DataType("''", "'{0}'", "DateTimeCategory", "TextAssignedCategory")]
        public const string IntervalYear = "interval year";
        [DataType("''", "'{0}'", "DateTimeCategory", "TextAssignedCategory")]
        public const string IntervalMonth = "interval month";
        [DataType("''", "'{0}'", "DateTimeCategory", "TextAssignedCategory")]
        public const string IntervalDay = "interval day";
        [DataType("''", "'{0}'", "DateTimeCategory", "TextAssignedCategory")]
        public const string IntervalHour = "interval hour";
        [DataType("''", "'{0}'", "DateTimeCategory", "TextAssignedCategory")]
        public const string IntervalMinute = "interval minute";
        [DataType("''", "'{0}'", "DateTimeCategory", "TextAssignedCategory")]
        public const string IntervalSecond = "interval second";
        [DataType("''", "'{0}'", "DateTimeCategory", "TextAssignedCategory")]
        public const string IntervalYearToMonth = "interval year to month";
        [DataType("''", "'{0}'", "DateTimeCategory", "TextAssignedCategory")]
        public const string IntervalDayToHour = "interval day to hour";
        [DataType("''", "'{0}'", "DateTimeCategory", "TextAssignedCategory")]
        public const string IntervalDayToMinute = "interval day to minute";
        [DataType("''", "'{0}'", "DateTimeCategory", "TextAssignedCategory")]
        public const string IntervalDayToSecond = "interval day to second";
        [DataType("''", "'{0}'", "DateTimeCategory", "TextAssignedCategory")]
        public const string IntervalHourToMinute = "interval hour to minute";
        [DataType("''", "'{0}'", "DateTimeCategory", "TextAssignedCategory")]
        public const string IntervalHourToSecond = "interval hour to second";
        [DataType("''", "'{0}'", "DateTimeCategory", "TextAssignedCategory")]
        public const string IntervalMinuteToSecond = "interval minute to second";

        /// <summary>
        /// Boolean and the geometric types share the "NULL", null, OtherCategory pattern.
        /// </summary>
        [DataType("NULL", null, "OtherCategory")]
        public const string Boolean = "boolean";
        [DataType("NULL", null, "OtherCategory")]
        public const string Point = "point";
        [DataType("NULL", null, "OtherCategory")]
        public const string Line = "line";
        [DataType("NULL", null, "OtherCategory")]
        public const string LineSegment = "lseg";
        [DataType("NULL", null, "OtherCategory")]
        public const string Box = "box";
        [DataType("NULL", null, "OtherCategory")]
        public const string Path = "path";
        [DataType("NULL", null, "OtherCategory")]
        public const string Polygon = "polygon";
        [DataType("NULL", null, "OtherCategory")]
        public const string Circle = "circle";
        
        [DataType("''", "'{0}'", "BlobCategory", "BitString", "StringCategory", "TextAssignedCategory")]
        public const string BitString = "bit";
        [DataType("''", "'{0}'", "BlobCategory", "BitString", "StringCategory", "TextAssignedCategory")]
        public const string VarBitString = "bit varying";

        [DataType("NULL", "'{0}'", "BlobCategory", "StringCategory", "TextAssignedCategory")]
        public const string Xml = "xml";
        [DataType("NULL", "'{0}'", "StringCategory", "TextAssignedCategory")]
        public const string Network = "cidr";
        [DataType("NULL", "'{0}'", "StringCategory", "TextAssignedCategory")]
        public const string HostAndNetwork = "inet";
        [DataType("NULL", "'{0}'", "StringCategory", "TextAssignedCategory")]
        public const string MacAddress = "macaddr";
        [DataType("NULL", "'{0}'", "StringCategory", "TextAssignedCategory")]
        public const string Uuid = "uuid";

        [DataType("NULL", "'{0}'", "StringCategory", "TextAssignedCategory")]
        public const string Json = "json";
        [DataType("NULL", "'{0}'", "StringCategory", "TextAssignedCategory")]
        public const string Jsonb = "jsonb";

        /// <summary>
        /// Geometry and geography have no case in SetTypeParameters, so their parameters are
        /// handled by the base class.
        /// </summary>
        [DataType("NULL", null, "PostGIS")]
        public const string Geometry = "geometry";
        [DataType("NULL", null, "PostGIS")]
        public const string Geography = "geography";

        /// <summary>
        /// The range names are returned by GetTypeName, but SetTypeParameters has no case for them
        /// and passes them to the base class.
        /// </summary>
        [DataType("NULL", null, "OtherCategory")]
        public const string IntRange = "int4range";
        [DataType("NULL", null, "OtherCategory")]
        public const string BigIntRange = "int8range";
        [DataType("NULL", null, "OtherCategory")]
        public const string NumericRange = "numrange";
        [DataType("NULL", null, "OtherCategory")]
        public const string TimeStampRange = "tsrange";
        [DataType("NULL", null, "OtherCategory")]
        public const string TimeStampTZRange = "tstzrange";
        [DataType("NULL", null, "OtherCategory")]
        public const string DateRange = "daterange";

        [DataType("''", "'{0}'", "StringCategory", "SizableCategory", "TextAssignedCategory")]
        public const string TextSearchVector = "tsvector";
        [DataType("''", "'{0}'", "StringCategory", "SizableCategory", "TextAssignedCategory")]
        public const string TextSearchQuery = "tsquery";
        [DataType("''", "'{0}'", "StringCategory", "SizableCategory", "TextAssignedCategory")]
        public const string LogSequenceNumber = "pg_lsn"; 

        /// <summary>
        /// Oid is the only one of the system identifier types tagged as an integer; xid, cid and
        /// tid are treated as quoted text.
        /// </summary>
        [DataType("0", null, "IntegerCategory")]
        public const string Oid = "oid";
        [DataType("''", "'{0}'", "StringCategory", "TextAssignedCategory")]
        public const string Xid = "xid";
        [DataType("''", "'{0}'", "StringCategory", "TextAssignedCategory")]
        public const string Cid = "cid";
        [DataType("''", "'{0}'", "StringCategory", "TextAssignedCategory")]
        public const string Tid = "tid";
        /// <summary>
        /// Carries no DataType attribute; in this file it is used only as the element name returned
        /// for aclitem arrays.
        /// </summary>
        public const string Aclitem = "aclitem";

        /// <summary>
        /// Server type names learned by CreateDataType that typesMap lacks; it is read
        /// case-insensitively through LINQ Contains, and nothing in this file removes names from
        /// it.
        /// </summary>
        private ConcurrentBag<string> systemNames;

        public PgSqlDataTypeHelper(IIocContainer container) : base(container)
        {
            // The bag starts empty, so IsSystemType relies on typesMap alone until CreateDataType
            // has run for system types.
            systemNames = new ConcurrentBag<string>();
        }

        /// <summary>
        /// Tries the provider's public PgSqlType members first, then reinterprets the same number
        /// as InternalTypes, and lastly returns the enum's text, so a code neither switch knows
        /// still yields a non-null name.
        /// </summary>
        public static string GetTypeName(PgSqlType type)
        {
            switch (type)
            {
                case PgSqlType.Int:
                    return Int;
                case PgSqlType.VarChar:
                    return VarChar;
                case PgSqlType.Char:
                    return Character;
                case PgSqlType.Boolean:
                    return Boolean;
                case PgSqlType.Money:
                    return Money;
                case PgSqlType.Numeric:
                    return Numeric;
                case PgSqlType.Real:
                    return Real;
                case PgSqlType.Double:
                    return Double;
                case PgSqlType.SmallInt:
                    return SmallInt;
                case PgSqlType.TimeStamp:
                    return Timestamp;
                case PgSqlType.Date:
                    return Date;
                case PgSqlType.Time:
                    return Time;
                case PgSqlType.Interval:
                    return Interval;
                case PgSqlType.Text:
                    return Text;
                case PgSqlType.Xml:
                    return Xml;
                case PgSqlType.BigInt:
                    return BigInt;
                case PgSqlType.TimeStampTZ:
                    return TimestampWithTimeZone;
                case PgSqlType.TimeTZ:
                    return TimeWithTimeZone;

                case PgSqlType.ByteA:
                    return Bytea;

                case PgSqlType.VarBit:
                    return VarBitString;

                case PgSqlType.Bit:
                    return BitString;

                case PgSqlType.Inet:
                    return HostAndNetwork;
                case PgSqlType.CIdr:
                    return Network;

                case PgSqlType.MacAddr:
                    return MacAddress;
                case PgSqlType.MacAddr8:
                    // No constant exists for macaddr8, so SetTypeParameters has no case for this
                    // name and hands it to the base class.
                    return "macaddr8";

                case PgSqlType.Point:
                    return Point;
                case PgSqlType.Line:
                    return Line;
                case PgSqlType.LSeg:
                    return LineSegment;
                case PgSqlType.Path:
                    return Path;
                case PgSqlType.Polygon:
                    return Polygon;
                case PgSqlType.Circle:
                    return Circle;
                case PgSqlType.Box:
                    return Box;
                // Returns the generic name "array", not the element type; element names come from
                // the PgSqlArrayType overload.
                case PgSqlType.Array:
                    return Array;

                case PgSqlType.Uuid:
                    return Uuid;
                case PgSqlType.Json:
                    return Json;
                // A row (record) has no SQL type name and throws. Note that
                // InternalTypes.Unknown (705) is a separate code that does return "unknown".
                case PgSqlType.Row:
                    throw new NotSupportedException(String.Format("The '{0}' data type is not supported.", type));

                case PgSqlType.IntRange:
                    return IntRange;
                case PgSqlType.BigIntRange:
                    return BigIntRange;
                case PgSqlType.NumericRange:
                    return NumericRange;
                case PgSqlType.TimeStampRange:
                    return TimeStampRange;
                case PgSqlType.TimeStampTZRange:
                    return TimeStampTZRange;
                case PgSqlType.DateRange:
                    return DateRange;
            }
            // Reached only when the first switch returned nothing; the cast keeps the number and
            // lets the provider's codes be matched against InternalTypes values.
            switch ((InternalTypes)type)
            {
                case InternalTypes.Oid:
                    return Oid;
                case InternalTypes.Cid:
                    return Cid;
                case InternalTypes.OidVector:
                case InternalTypes.oidVector:
                case InternalTypes.OidVector801:
                    return "oidvector";
                case InternalTypes.Int2Vector:
                    return "int2vector";
                case InternalTypes.Name:
                    return Name;
                // Returns the short spelling "timestamptz", which differs from the
                // TimestampWithTimeZone constant, so SetTypeParameters will not match it and the
                // base class handles it.
                case InternalTypes.TimeStampTZ:
                    return "timestamptz";
                // "float4" likewise differs from the Real constant and falls to the base class in
                // SetTypeParameters.
                case InternalTypes.Float4:
                    return "float4";
                // Maps to the quoted "char" spelling, whereas PgSqlType.Char maps to "character".
                case InternalTypes.Character:
                    return QuotedChar;
                case InternalTypes.Interval12:
                    return Interval;
                case InternalTypes.Cursor:
                    return "cursor";
                case InternalTypes.JsonB:
                    return Jsonb;
                case InternalTypes.Unknown:
                    return "unknown";
                default:
                    // Enum.ToString gives the PgSqlType member name when the value is defined and
                    // its digits otherwise; for example an undefined code 9999 yields "9999".
                    return type.ToString();
            }
        }

        /// <summary>
        /// Returns the element type's name without any "[]" suffix; callers that need the array
        /// spelling must add it.
        /// </summary>
        public static string GetTypeName(PgSqlArrayType type)
        {
            switch (type)
            {
                case PgSqlArrayType.Xml:
                    return Xml;
                case PgSqlArrayType.Line:
                    return Line;
                case PgSqlArrayType.Network:
                    return Network;
                case PgSqlArrayType.Circle:
                    return Circle;
                case PgSqlArrayType.Money:
                    return Money;
                case PgSqlArrayType.Boolean:
                    return Boolean;
                case PgSqlArrayType.ByteA:
                    return Bytea;
                // The single-byte "char" element maps to the quoted name, while Character maps to
                // plain "character"; the two are distinct types.
                case PgSqlArrayType.Char:
                    return QuotedChar;
                case PgSqlArrayType.Name:
                    return Name;
                case PgSqlArrayType.BigInt:
                    return BigInt;
                case PgSqlArrayType.SmallInt:
                    return SmallInt;
                case PgSqlArrayType.Int:
                    return Int;
                case PgSqlArrayType.Text:
                    return Text;
                case PgSqlArrayType.Character:
                    return Character;
                case PgSqlArrayType.CharacterVarying:
                    return VarChar;
                case PgSqlArrayType.Point:
                    return Point;
                case PgSqlArrayType.LineSegment:
                    return LineSegment;
                case PgSqlArrayType.Path:
                    return Path;
                case PgSqlArrayType.Box:
                    return Box;
                case PgSqlArrayType.Real:
                    return Real;
                case PgSqlArrayType.Double:
                    return Double;
                case PgSqlArrayType.Polygon:
                    return Polygon;
                case PgSqlArrayType.Aclitem:
                    return Aclitem;
                case PgSqlArrayType.MacAddress:
                    return MacAddress;
                case PgSqlArrayType.Inet:
                    return HostAndNetwork;
                case PgSqlArrayType.Date:
                    return Date;
                case PgSqlArrayType.Time:
                    return Time;
                case PgSqlArrayType.Timestamp:
                    return Timestamp;
                case PgSqlArrayType.TimestampWithTimeZone:
                    return TimestampWithTimeZone;
                case PgSqlArrayType.Interval:
                    return Interval;
                case PgSqlArrayType.TimeWithTimeZone:
                    return TimeWithTimeZone;
                case PgSqlArrayType.Bit:
                    return BitString;
                case PgSqlArrayType.BitVarying:
                    return VarBitString;
                case PgSqlArrayType.Numeric:
                    return Numeric;
                case PgSqlArrayType.Uuid:
                    return Uuid;
            }
            // Element types without a case, such as ranges or json, fall back to the enum member
            // name or number.
            return type.ToString();
        }

        protected override bool ShouldClearQuotesForType
        {
            // Returns false for every PostgreSQL type name this helper handles.
            get { return false; }
        }

        /// <summary>
        /// Repeatedly strips a trailing "[]", so "integer[][]" becomes "integer[]" and then
        /// "integer"; a null value throws.
        /// </summary>
        public static string ClearDimensions(string value)
        {
            // The length must exceed two before a pair is removed, so the string "[]" itself is
            // returned unchanged and "[][]" ends as "[]".
            while (value.Length > "[]".Length && value.Substring(value.Length - "[]".Length) == "[]")
            {
                value = value.Remove(value.Length - "[]".Length);
            }
            return value;
        }

        /// <summary>
        /// A plain suffix test: "integer[]" is an array, while a name with no brackets or with
        /// brackets elsewhere is not; a null name throws.
        /// </summary>
        public static bool TypeIsArray(string typeName)
        {
            return typeName.EndsWith("[]");
        }

        /// <summary>
        /// The reference's Data must be a ServerDataTypeInfo, or the cast throws
        /// InvalidCastException before any model is built.
        /// </summary>
        public IDbObjectModel CreateDataType(IDbObjectReference reference)
        {
            var data = (ServerDataTypeInfo)reference.Data;

            // Database and Schema come from the referenced object's model name, while only the
            // type's own name comes from the server info.
            var model = new PgSqlDataTypeModel(new ObjectModelName(NameConverter)
            {
                Parts =
                {
                    { "Database", reference.Object.ModelName.Parts["Database"] },
                    { "Schema", reference.Object.ModelName.Parts["Schema"] },
                    { "Name", data.GetName() }
                }
            }, reference.Type, reference.Location)
            {
                IsArray = data.IsArray,
                Dimension = data.Dimensions,
                IsSerial = data.IsSerial,
                IsSystem = data.IsSystem
            };

            // Runs after the flags are copied, so the parameter step sees a fully named model.
            this.SetTypeParameters(model, data.ToParameters());

            // Only system types that typesMap lacks are stored, and an existing entry in any
            // letter case blocks a second copy, so IsSystemType can later recognize names the
            // server reported.
            if (reference.Type == DbObjectType.SystemDataType && !typesMap.ContainsKey(reference.Name) && !systemNames.Contains(reference.Name, StringComparer.OrdinalIgnoreCase))
            {
                systemNames.Add(reference.Name);
            }
            return model;
        }


        /// <summary>
        /// Null or empty names are never system types; array names are checked by their element
        /// type.
        /// </summary>
        public override bool IsSystemType(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                return false;
            }

            // "int4[]" is reduced to "int4" here so the lookup finds the element type.
            if (TypeIsArray(typeName))
            {
                typeName = ClearDimensions(typeName);
            }

            // The typesMap lookup uses that dictionary's own comparer; the bag lookup ignores
            // letter case.
            return typesMap.ContainsKey(typeName) || systemNames.Contains(typeName, StringComparer.OrdinalIgnoreCase);
        }
        
		/// <summary>
		/// Keeps only the last part of the qualified name, so schema or database parts are dropped;
		/// LINQ Last throws InvalidOperationException on an empty list.
		/// </summary>
		protected override DataTypeModel CreateTypeInternal(IList<string> fullName, DbObjectType type)
		{
            return new PgSqlDataTypeModel(type, null)
            {
                Name = fullName.Last()
            };
        }

		/// <summary>
		/// Parses one raw parameter string into TResult, returning defaultValue when the base check
		/// rejects the list or index, when conversion yields null, or when an int parameter is -1.
		/// </summary>
		protected override TResult GetValue<TResult>(TResult defaultValue, IList<string> parameters, int index)
		{
			if (IsParametersInvalid(parameters, index))
			{
				return defaultValue;
			}
			var t = typeof (TResult);
			TResult result;
			// Convert.ChangeType cannot target Nullable<T> directly, so the underlying type is
			// converted first and then wrapped by the cast; a non-numeric string throws
			// FormatException.
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof (Nullable<>))
			{
				result = (TResult) Convert.ChangeType(parameters[index], Nullable.GetUnderlyingType(t));
			}
			else
			{
				result = (TResult) Convert.ChangeType(parameters[index], t);
			}
			// Equals(-1) compares boxed ints, so it only matches when TResult is int or int?. A 0 is a
			// real parameter (timestamp(0), numeric(10,0)) and is kept.
			if (result == null || result.Equals(-1))
			{
				return defaultValue;
			}
			return result;
		}

        /// <summary>
        /// Fills size, precision, scale and value range by exact type name; each case sets only the
        /// fields that apply and leaves the rest as they were.
        /// </summary>
        protected override void SetTypeParameters(DataTypeModel dataType, IList<string> parameters)
        {
            var name = dataType.Name;

            // C# string switches compare case-sensitively and exactly, so "INTEGER" or "int4"
            // matches no case and goes to the base class.
            switch (name)
            {
                case SmallInt:
                    // Precision is the digit count of the maximum value: 32767 has 5 digits,
                    // 2147483647 has 10, and 9223372036854775807 has 19.
                    dataType.MinValue = short.MinValue;
                    dataType.MaxValue = short.MaxValue;
                    dataType.Precision = 5;
                    dataType.Scale = 0;
                    dataType.Length = 2;
                    break;
                case Int:
                    dataType.MinValue = int.MinValue;
                    dataType.MaxValue = int.MaxValue;
                    dataType.Precision = 10;
                    dataType.Scale = 0;
                    dataType.Length = 4;
                    break;
                case BigInt:
                    dataType.MinValue = long.MinValue;
                    dataType.MaxValue = long.MaxValue;
                    dataType.Precision = 19;
                    dataType.Scale = 0;
                    dataType.Length = 8;
                    break;
                case Numeric:
                    // 0x23FFF marks "numeric" with no declared precision. When the server sends
                    // -1 or nothing, GetValue returns this sentinel instead of a real precision.
                    dataType.Precision = GetValue<int?>(0x23FFF, parameters, 0);
                    // With parameters "10" and "2" the precision is 10 and the scale is 2; with
                    // "10" alone the scale default is null; with no usable precision both become
                    // the sentinel pair 0x23FFF and 0x3FFF unless a scale is given.
                    dataType.Scale = GetValue(dataType.Precision != 0x23FFF ? null : (int?) 0x3FFF, parameters, 1);
                    break;
                case Real:
                    dataType.Length = 4;
                    dataType.Precision = 6;
                    break;
                case Double:
                    dataType.Length = 8;
                    dataType.Precision = 15;
                    break;
                case Money:
                    dataType.Length = 8;
                    dataType.Precision = 19;
                    dataType.Scale = 2;
                    // The bounds equal long.MinValue and long.MaxValue scaled by the two-digit
                    // scale, matching the 19 precision and 2 scale set above.
                    dataType.MinValue = -92233720368547758.08m;
                    dataType.MaxValue = 92233720368547758.07m;
                    break;
                case Character:
                    // A bare "character" defaults to a length of 1, while varchar and text get
                    // null when no length is given.
                    dataType.Length = GetValue(1, parameters, 0);
                    break;
                case VarChar:
                    dataType.Length = GetValue<int?>(null, parameters, 0);
                    break;
                case Text:
                    dataType.Length = GetValue<int?>(null, parameters, 0);
                    break;
                case QuotedChar:
                    dataType.Length = 1;
                    break;
                case Name:
                    dataType.Length = 64;
                    break;
                case Timestamp:
                case TimestampWithTimeZone:
                    // Bounds are expressed in DateTime ticks, from 0 to DateTime.MaxValue.Ticks;
                    // precision is the optional fractional-seconds parameter.
                    dataType.MinValue = 0;
                    dataType.MaxValue = DateTime.MaxValue.Ticks;
                    dataType.Precision = GetValue<int?>(null, parameters, 0);
                    dataType.Length = 8;
                    break;
                case Date:
                    dataType.MinValue = 0;
                    dataType.MaxValue = DateTime.MaxValue.Ticks;
                    dataType.Length = 4;
                    break;
                case Time:
                    dataType.MinValue = decimal.Zero;
                    // 10*24 is computed as int, and the L suffixes make the rest long, giving
                    // 10*24*60*60*1000000 = 864000000000, which exceeds the int range.
                    dataType.MaxValue = 10*24*60L*60L* 1000000L; //10 days
                    dataType.Precision = GetValue<int?>(null, parameters, 0);
                    dataType.Length = 8;
                    break;
                case TimeWithTimeZone:
                    dataType.MinValue = decimal.Zero;
                    dataType.MaxValue = 10*24*60L*60L* 1000000L; //10 days
                    dataType.Precision = GetValue<int?>(null, parameters, 0);
                    dataType.Length = 12;
                    break;
                case Interval:
                case IntervalYear:
                case IntervalMonth:
                case IntervalDay:
                case IntervalHour:
                case IntervalMinute:
                case IntervalSecond:
                case IntervalYearToMonth:
                case IntervalDayToHour:
                case IntervalDayToMinute:
                case IntervalDayToSecond:
                case IntervalHourToMinute:
                case IntervalHourToSecond:
                case IntervalMinuteToSecond:
                    // Every interval spelling shares int bounds, an optional precision and length
                    // 12.
                    dataType.MinValue = int.MinValue;
                    dataType.MaxValue = int.MaxValue;
                    dataType.Precision = GetValue<int?>(null, parameters, 0);
                    dataType.Length = 12;
                    break;
                case Point:
                    dataType.Length = 16;
                    break;
                // Line and LineSegment have no body, so they fall into Box and also get length 32.
                case Line:

                case LineSegment:

                case Box:
                    dataType.Length = 32;
                    break;
                case Path:
                    // Path and Polygon take their length from the first parameter, defaulting to
                    // 16 and 40.
                    dataType.Length = GetValue<int?>(16, parameters, 0);
                    break;
                case Polygon:
                    dataType.Length = GetValue<int?>(40, parameters, 0);
                    break;
                case Circle:
                    dataType.Length = 24;
                    break;
                case Boolean:
                    dataType.Length = 1;
                    break;
                case Bytea:
                    dataType.Length = 4;
                    break;
                case BitString:
                    dataType.Length = GetValue(1, parameters, 0);
                    break;
                case VarBitString:
                    dataType.Length = GetValue<int?>(null, parameters, 0);
                    break;

                // Network falls into HostAndNetwork, so both default to length 7.
                case Network:

                case HostAndNetwork:
                    dataType.Length = GetValue(7, parameters, 0);
                    break;
                case MacAddress:
                    dataType.Length = GetValue(6, parameters, 0);
                    break;

                // Xml matches explicitly so it skips the base class and keeps whatever size fields
                // it already had.
                case Xml:
                    break;

                case Uuid:
                    dataType.Length = GetValue(32, parameters, 0);
                    break;


                default:
                    // Any name without a case here, such as json, uuid arrays or the range types,
                    // gets the base class's handling.
                    base.SetTypeParameters(dataType, parameters);
                    return;

            }
        }
    }
}
