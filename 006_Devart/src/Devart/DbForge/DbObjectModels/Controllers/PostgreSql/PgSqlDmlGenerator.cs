/*
 * Turns column values into PostgreSQL literal text for generated DML scripts. FormatValue first
 * handles null, pre-formatted values and arrays, then chooses a literal form from the column's
 * conversion type name. It passes values to writers for quoted, escaped, hex-decoded, JSON, bit,
 * money, timestamp and geometry literals. Stream and byte[] values are read in fixed-size chunks
 * straight into the output. PgSqlDmlGeneratorHelper converts column and table wrappers to their
 * models for the base helper, and tags each DmlColumnInfo with array and composite flags taken
 * from the PostgreSQL type model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Devart.Shell;
using Devart.Shell.Common.Utils;
using Devart.DbForge.DbObjectModels.PostgreSql;
using Devart.Data.PostgreSql;
using Devart.DbForge.Utils;


namespace Devart.DbForge.DbObjectModels.Controllers.PostgreSql
{
    public class PgSqlDmlGenerator : DmlGenerator
    {
        /// <summary>
        /// Returned by GetIntervalString for any span whose Days component is 1.
        /// </summary>
        public const string OneDayTime = "24:00:00";

        /// <summary>
        /// When true, FromFormat writes FROM ONLY, which in PostgreSQL reads the named table
        /// without its inheriting child tables.
        /// </summary>
        private bool useFromOnly;

        public PgSqlDmlGenerator(IIocContainer container) : base(container)
        {
            UseFromOnly = false;
        }

        public bool UseFromOnly
        {
            get { return useFromOnly; }
            set { useFromOnly = value; }
        }

        protected override string FromFormat
        {
            get
            {
                if(UseFromOnly)
                    return " FROM ONLY {0}";
                return base.FromFormat;
            }
        }

        protected override void FormatValue(OutputProvider output, DmlParameters dmlParams, DmlColumnInfo dmlColumn, object value)
        {
            // Checks run in a fixed order: null, then pre-formatted text, then arrays, then the
            // type-name switch, so an array of integers never reaches the integer case.
            if (MiscUtils.IsNull(value))
            {
                output.Write("null");
                return;
            }

            if (dmlColumn.IsAlreadyFormatted)
            {
                // Pre-formatted values must already be strings; they are written as they are, with
                // no quoting.
                output.Write((string) value);
                return;
            }

            if (dmlColumn.IsArray())
            {
                WriteValueArray(output, value, dmlColumn, dmlParams.ServerInformation);
                return;
            }

            switch (dmlColumn.ConvertType)
            {
                case "integer":
                case "bigint":
                case "smallint":
                case "serial":
                case "bigserial":
                    // Integer types are written bare, using the value's own ToString.
                    output.Write(value.ToString());
                    break;

                case "bytea":
                    WriteByteaBlob(output, GetStream(value));
                    break;

                case "boolean":
                    if (value is bool)
                        output.Write((bool) value ? "true" : "false");
                    else
                        WriteQuotedString(output, value.ToString(), true);
                    break;

                case "real":
                case "double precision":
                case "numeric":
                {
                    // NaN and infinities are written quoted and get no cast, because the break
                    // skips the ::REAL suffix below.
                    if (WriteInfinity(output, value))
                        break;

                    string strValue;
                    if (dmlColumn.ConvertType == "double precision" && value is double)
                    {
                        // Uses round-trip formatting so that a double read back from the script
                        // equals the original.
                        strValue = ConvertDoubleToString((double)value);
                    }
                    else if (!(value is IFormattable))
                    {
                        strValue = value.ToString();
                        // A culture-formatted value may use a comma as its decimal mark, so commas
                        // become periods.
                        strValue = strValue.Replace(',', '.');
                    }
                    else
                    {
                        if (dmlColumn.ColumnScale != null && dmlColumn.ColumnScale.Value > 0)
                        {
                            // With precision 10 and scale 2, the integer part is 8 digits, and the
                            // format becomes "#######0.##": 12.5 gives "12.5" and 0.257 gives
                            // "0.26". A null precision makes this null, and the code falls back to
                            // "G".
                            var integerPartLength = dmlColumn.ColumnPrecision - dmlColumn.ColumnScale;
                            if (integerPartLength != null)
                            {
                                var format = new StringBuilder(dmlColumn.ColumnPrecision.Value);
                                format.Append('#', Math.Max(integerPartLength.Value - 1, 0)).Append('0').Append('.').Append('#', dmlColumn.ColumnScale.Value);
                                strValue = ((IFormattable) value).ToString(format.ToString(), CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                strValue = ((IFormattable)value).ToString("G", CultureInfo.InvariantCulture);
                            }
                        }
                        else
                        {
                            strValue = ((IFormattable)value).ToString("G", CultureInfo.InvariantCulture);
                        }
                    }
                    output.Write(strValue);
                    // Only real values get an explicit "::REAL" cast; double precision and numeric
                    // literals stay bare.
                    if (dmlColumn.ConvertType == "real")
                        output.Write(GetCastOperator(dmlColumn.ConvertType));
                }
                break;

                case "character":
                case "character varying":
                case "\"char\"":
                case "text":
                case "name":
                case "xml":
                {
                    // The E prefix makes backslash escapes in the escaped text work; it is left
                    // out for Redshift and also when there is no server information.
                    if (dmlParams.ServerInformation != null && !(bool) dmlParams.ServerInformation.GetProperty("IsAmazonRedshift"))
                        output.Write("E");
                    WriteQuotedString(output, value, true);
                }
                break;
                case "cidr":
                case "inet":
                case "macaddr":
                {
                    // Network address text is quoted without escaping.
                    WriteQuotedString(output, value.ToString());
                }
                break;
                case "point":
                case "line":
                case "lseg":
                case "box":
                case "path":
                case "polygon":
                case "circle":
                    WriteQuotedString(output, value.ToString(),true);
                    break;

                case "money":
                    // Negative conditional money values are wrapped in parentheses and cast; see
                    // ConvertSqlMoneyToString.
                    var moneyValue = ConvertSqlMoneyToString(value.ToString(), dmlColumn.ConvertType, dmlColumn.IsConditional);
                    output.Write(moneyValue);
                    break;

                case "date":
                case "timestamp without time zone":
                case "timestamp with time zone":
                    // The value must be a PgSqlTimeStamp; the cast fails for any other type.
                    WriteQuotedString(output, CreateStrFromPgSqlTimeStamp((PgSqlTimeStamp)value, dmlColumn.ConvertType));
                    break;
                case "time without time zone":
                    // Writes hours, minutes, seconds and microseconds, using PgSqlTime's own
                    // format pattern; the time zone variant below adds the offset.
                    WriteQuotedString(output, ((PgSqlTime)value).ToString("HH24:MI:SS.US"));
                    break;
                case "time with time zone":
                    WriteQuotedString(output, ((PgSqlTime)value).ToString("HH24:MI:SS.USTZ"));
                    break;

                case "interval":
                case "interval year":
                case "interval month":
                case "interval day":
                case "interval hour":
                case "interval minute":
                case "interval second":
                case "interval year to month":
                case "interval day to hour":
                case "interval day to minute":
                case "interval day to second":
                case "interval hour to minute":
                case "interval hour to second":
                case "interval minute to second":
                    WriteQuotedString(output, value.ToString(), true);
                    break;
                case "uuid":
                    WriteQuotedString(output, value.ToString());
                    break;
                case "int4range":
                case "int8range":
                case "numrange":
                case "tsrange":
                case "tstzrange":
                case "daterange":
                    WriteQuotedString(output, value.ToString());
                    break;
                case "tsquery":
                case "tsvector":
                    WriteQuotedString(output, value, true);
                    break;

                case "geometry":
                case "geography":
                    var serverInfo = dmlParams.ServerInformation;
                    // Without server information, or when the PostGIS property is unsupported or
                    // false, the value is passed to the base formatting and gets no geometry cast.
                    if (serverInfo == null || !serverInfo.IsPropertySupported("PostGISInstalled") ||
                        !(bool) serverInfo.GetProperty("PostGISInstalled"))
                    {
                        base.FormatValue(output, dmlParams, dmlColumn, value);
                        break;
                    }

                    WriteGeometryGeographyValue(output, value, dmlColumn.ConvertType);
                    break;

                case "bit":
                case "bit varying":
                    WriteBitValue(output, value);
                    break;

                case "json":
                    WriteJsonValue(output, value.ToString());
                    break;

                case "":
                    // An empty type name also falls back to the base formatting.
                    base.FormatValue(output, dmlParams, dmlColumn, value);
                    break;

                default:
                    // Composite values are quoted unescaped; byte[] values of unknown types become
                    // hex-decoded bytea, and anything else is an escaped string.
                    if (dmlColumn.IsComposite())
                        WriteQuotedString(output, value);
                    else if (value is byte[]) 
                        WriteByteaBlob(output, GetStream(value));
                    else
                    {
                        if (dmlParams.ServerInformation != null && !(bool) dmlParams.ServerInformation.GetProperty("IsAmazonRedshift"))
                            output.Write("E");
                        WriteQuotedString(output, value.ToString(), true);
                    }
                    break;

            }
        }

        /// <summary>
        /// Writes a single-quoted JSON literal; quotes are doubled, NULs escaped, and CR, LF or
        /// CRLF each become one output line break.
        /// </summary>
        static void WriteJsonValue(OutputProvider output, string value)
        {
            output.Write("'");
            for (var i = 0; i < value.Length; ++i)
            {
                var ch = value[i];
                switch (ch)
                {
                    case '\0': output.Write(@"\0"); break;
                    case '\r':
                        // A CR followed by LF is written as one line break, because the index
                        // skips the LF.
                        output.WriteLine();
                        if (i + 1 < value.Length && value[i + 1] == '\n')
                            ++i;
                        break;
                    case '\n': output.WriteLine(); break;
                    case '\'':
                        output.Write("''");
                        break;
                    default:
                        // The literal has no E prefix, so tabs and backslashes stand for themselves.
                        output.Write(ch);
                        break;
                }
            }
            output.Write("'");
        }

        private void WriteBitValue(OutputProvider output, object value)
        {
            // A BitArray is turned into text first; other values, such as strings, are quoted as
            // they are, with escaping.
            if (value is BitArray)
                value = ToStringConverter.ConvertBitArrayToString((BitArray)value);
            WriteQuotedString(output, value, true);
        }

        private string GetIntervalString(TimeSpan value)
        {
            // Only the Days component is checked, so one day plus any hours still gives
            // "24:00:00"; other spans use TimeSpan text with commas turned into periods.
            if (value.Days == 1)
                return OneDayTime;
            return value.ToString().Replace(',', '.');
        }

        private string ConvertSqlMoneyToString(string str, string convertType, bool isConditional)
        {
            // The comma becomes a period first, so "-5,00" turns into "-5.00".
            str = str.Replace(',', '.');
            // Only conditional values get a cast: "-5.00" becomes "(-5.00)::MONEY", and the
            // parentheses make the cast apply to the signed value. Other values are written bare.
            if (isConditional)
            {
                // The length check keeps an empty string from being indexed.
                if (str.Length > 0 && str[0] == '-')
                    str = $"({str})";
                str += GetCastOperator(convertType);
            }
            return str; 
        }
        
        private static string GetCastOperator(string convertType)
        {
            // Upper-cases the type name, so "real" gives "::REAL".
            return string.Format("::{0}", convertType.ToUpper());
        }

        
        private string CreateStrFromPgSqlTimeStamp(PgSqlTimeStamp pgSqlTimestamp, string convertType)
        {
            // A date keeps only the yyyy-MM-dd part. Timestamps add the time of day and, when they
            // carry a zone, the last offset found in the value's text.
            var str = pgSqlTimestamp.ToString("yyyy-MM-dd");
            if (convertType != "date")
            {
                str = $"{str} {pgSqlTimestamp.TimeOfDay.ToString()}";
                if (pgSqlTimestamp.WithTimeZone)
                {
                    str += GetTimeZone(pgSqlTimestamp);
                }
            }
            // A negative year is shown by the " BC" suffix on the text.
            if (pgSqlTimestamp.Year < 0)
            {
                str += " BC";
            }
            return str;
        }

        private string GetTimeZone(PgSqlTimeStamp pgSqlTimestamp)
        {
            var offsetMatches = Regex.Matches(pgSqlTimestamp.ToString(), @"[+-][0-9]{2}(:[0-9]{2}){0,2}");
            // If no offset is found, nothing is appended, and the timestamp is written without a
            // zone.
            if (offsetMatches.Count == 0)
                return String.Empty;

            //postgre supports abbreviated timezone. This means we must use last regex for correct result (-02 for instance)
            return offsetMatches[offsetMatches.Count - 1].Value;
        }

        /// <summary>
        /// Returns true only when it wrote NaN or an infinity as a quoted string, the form
        /// PostgreSQL accepts for these floats and for a numeric NaN; other values return false.
        /// </summary>
        private bool WriteInfinity(OutputProvider output, object value)
        {
            string strValue;
            // Finite floats and doubles return false, so the caller goes on to format them as
            // numbers.
            if (value is float)
            {
                var floatValue = (float)value;
                if (float.IsNaN(floatValue))
                    strValue = "NaN";
                else if (float.IsPositiveInfinity(floatValue))
                    strValue = "Infinity";
                else if (float.IsNegativeInfinity(floatValue))
                    strValue = "-Infinity";
                else
                    return false;

                WriteQuotedString(output, strValue);
                return true;
            }

            if (value is double)
            {
                var doubleValue = (double)value;
                if (Double.IsNaN(doubleValue)) 
                    strValue = "NaN";
                else if (Double.IsPositiveInfinity(doubleValue))
                    strValue = "Infinity";
                else if (Double.IsNegativeInfinity(doubleValue))
                    strValue = "-Infinity";
                else
                    return false;

                WriteQuotedString(output, strValue);
                return true;
            }

            // A numeric NaN is read as its text.
            if ("NaN".Equals(value))
            {
                WriteQuotedString(output, "NaN");
                return true;
            }

            return false;
        }

        private void WriteValueArray(OutputProvider output, object value, DmlColumnInfo dmlColumn, IServerInformation serverInformation)
        {
            // The element type name from ClearDimensions chooses the branch, so every array gets
            // the same quoting whatever its dimensions.
            var type = PgSqlDataTypeHelper.ClearDimensions(dmlColumn.ConvertType);
            switch (type)
            {
                case "bytea":
                    output.Write("'");
                    // The bytea array text is escaped through MiscUtils.EscapeString, with no E
                    // prefix.
                    MiscUtils.EscapeString(value.ToString(), output.TextWriter);
                    output.Write("'");
                    break;
                case "money":
                    output.Write("'");
                    output.Write(value.ToString());
                    output.Write("'");
                    // A money array is written as quoted text with the cast "::NUMERIC[]".
                    output.Write(GetCastOperator("numeric"));
                    output.Write("[]");
                    break;
                case "xml":
                case "character varying":
                case "character":
                case "\"char\"":
                case "text":
                case "name":
                    // Without server information the E prefix is written, as for any server but
                    // Redshift.
                    if(serverInformation == null || !(bool) serverInformation.GetProperty("IsAmazonRedshift"))
                        output.Write("E");
                    WriteQuotedString(output, value, true);
                    break;
                default:
                    WriteQuotedString(output, value, true);
                    break;
            }
        }

        private static void WriteQuotedString(OutputProvider output, string str, bool needEscape = false)
        {
            output.Write("'");
            // With escaping on, MiscUtils.EscapeString writes straight to the output's TextWriter.
            // Without it, the text is copied as it is.
            if (needEscape)
                MiscUtils.EscapeString(str, output.TextWriter);
            else
                output.Write(str);
            output.Write("'");
        }
        
        private static void WriteGeometryGeographyValue(OutputProvider output, object value, string convertType)
        {
            output.Write("'");
            output.Write(value.ToString());
            output.Write("'");
            // Example: a geometry value becomes its quoted text followed by "::GEOMETRY".
            output.Write(GetCastOperator(convertType));
        }

        const int BufferSize = 4096;
        private static void WriteTextBlob(OutputProvider output, Stream stream, bool needEscape = false)
        {
            output.Write("'");
                        
            // Reads from the stream's current position to its end. With 10000 bytes from position
            // 0, the chunks are 4096, 4096 and 1808 bytes.
            int chunkLength = BufferSize;
            byte[] buffer = new byte[chunkLength];

            while (stream.Position < stream.Length)
            {
                if ((stream.Position + BufferSize) > stream.Length)
                {
                    chunkLength = (int)(stream.Length - stream.Position);
                    // The last chunk gets a buffer sized to the remaining bytes, so GetString
                    // decodes no bytes left over from the chunk before.
                    buffer = new byte[chunkLength];
                }

                stream.Read(buffer, 0, chunkLength);
                // The bytes are decoded as UTF-16 little-endian text.
                string line = Encoding.Unicode.GetString(buffer);

                if (needEscape)
                    MiscUtils.EscapeString(line, output.TextWriter);
                else
                    output.Write(line);
            }
            
            output.Write("'");
        }
        
        private static void WriteQuotedString(OutputProvider output, object value, bool needEscape = false)
        {
            var stream = value as Stream;
            // Stream values are written chunk by chunk through WriteTextBlob; any other value uses
            // its ToString text.
            if (stream != null)
            {
                WriteTextBlob(output, stream, needEscape);
                return;
            }
            WriteQuotedString(output, value.ToString(), needEscape);
        }

        private static void WriteByteaBlob(OutputProvider output, Stream stream)
        {
            output.Write(string.Format("{0}({1}", "decode", '\''));
            int chunkLength = BufferSize;
            byte[] buffer = new byte[chunkLength];

            while (stream.Position < stream.Length)
            {
                if ((stream.Position + BufferSize) > stream.Length)
                {
                    chunkLength = (int)(stream.Length - stream.Position);
                    // Same chunking as WriteTextBlob: only the last partial chunk gets a smaller
                    // buffer.
                    buffer = new byte[chunkLength];
                }

                stream.Read(buffer, 0, chunkLength);
                output.Write(MiscUtils.ToHex(buffer, false));
            }
            output.Write(string.Format("{0}, {0}{1}{0})", '\'', "hex"));
        }

        private static Stream GetStream(object obj)
        {
            var stream = obj as Stream;
            if (stream != null)
                return stream;
            // A byte[] is wrapped in a MemoryStream at position 0; a value that is neither a
            // Stream nor a byte[] throws ArgumentException.
            var buf = obj as byte[];
            if (buf != null)
                return new MemoryStream(buf);

            throw new ArgumentException("Invalid blob value type.");
        }

        public static string ConvertDoubleToString(double value)
        {
            // Invariant culture keeps the period as the decimal mark, and "R" keeps full
            // round-trip precision.
            return value.ToString("R", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Adapts IDbColumn and IDbObject wrappers to their models for the base helper, and adds
    /// PostgreSQL array and composite flags to each column info.
    /// </summary>
    public class PgSqlDmlGeneratorHelper : DmlGeneratorHelper, IDmlGeneratorHelper
    {
        /// <summary>
        /// Extended property keys that CreateDmlColumnInfo fills from the PostgreSQL type model.
        /// </summary>
        public const string DmlColumnPropertyIsArray = "IsArray";

        public const string DmlColumnPropertyIsComposite = "IsComposite";

        private IServerInformation serverInformation;

        public PgSqlDmlGeneratorHelper(IIocContainer container) : base(container)
        {
            
        }

        #region IDmlGeneratorHelper members

        /// <summary>
        /// Hides the base property with new, so the value is seen only through this class or the
        /// interface it re-implements.
        /// </summary>
        public new IServerInformation ServerInformation
        {
            get { return serverInformation; }
            set { serverInformation = value; }
        }

		/// <summary>
		/// Like the other new members here, this is reached only through PgSqlDmlGeneratorHelper or
		/// IDmlGeneratorHelper; a call through the base class type runs the base method instead.
		/// </summary>
		public new DmlColumnInfo CreateDmlColumnInfo(bool forSource, string name, IDbColumnType columnType, IDbColumnType convertType, IList values, bool isConditional, bool isOrderable, bool isSelectable, IOptionGroup options)
		{
			return base.CreateDmlColumnInfo(forSource, name, columnType.Model, convertType.Model, values, isConditional, isOrderable, isSelectable, options);
		}

		public new IList<DmlColumnInfo> CreateDmlColumns(bool isSource, IList<IDbColumn> columns, IList<IDbColumn> mappedColumns, IList<object[]> values, bool isConditional, bool isOrderable, bool isSelectable, IOptionGroup options)
		{
			return base.CreateDmlColumns(isSource, GetColumnModels(columns), GetColumnModels(mappedColumns), values, isConditional, isOrderable, isSelectable, options);
		}

		public new DmlParameters CreateDmlParameters(IDbObject table, bool isUseFullName = true)
        {
			// A ServerInformation set on the helper takes priority, and the table's own is used
			// only when it is null.
			return DmlGeneratorHelper.CreateDmlParameters(table.Model, ServerInformation ?? table.ServerInformation, isUseFullName);
		}

		public IDbColumnType FormColumnType(bool forSource, bool forSynchronization,
                                                          IDbColumnType sourceType, IDbColumnType targetType, IOptionGroup options)
        {
            // The target type is returned unchanged; the source type and the options are ignored.
            return targetType;
        }

        public void UpdateValues(bool isSource, IList<IDbColumn> columns, IList<IDbColumn> mappedColumns, IList<DmlColumnInfo> dmlColumns, IList<object[]> values)
        {
			base.UpdateValues(isSource, GetColumnModels(columns), GetColumnModels(mappedColumns), dmlColumns, values);
        }

		private static IList<IColumnModel> GetColumnModels(IList<IDbColumn> columns)
        {
			var models = new List<IColumnModel>(columns.Count);

			for (var index = 0; index < columns.Count; index++)
			{
				// Each column must be an IDbObject whose Model is an IColumnModel; the models keep
				// the columns' order.
				models.Add((IColumnModel)((IDbObject)columns[index]).Model);
			}

		    return models;
		}

		#endregion

		#region DmlGeneratorHelper members

		protected override DmlColumnInfo CreateDmlColumnInfo(bool forSource, bool forSynchronization, string name,
			IDataTypeModel columnType, IDataTypeModel convertType, IList values, bool isConditional, bool isOrderable, bool isSelectable, IOptionGroup options)
		{
            var dmlColumnInfo =  base.CreateDmlColumnInfo(forSource, forSynchronization, name, columnType, convertType, values, isConditional, isOrderable, isSelectable, options);

            // The conversion type must be a PgSqlDataTypeModel, because its IsArray and
            // IsComposite values are stored on the column info.
            var pgSqlModel = (PgSqlDataTypeModel)convertType;
            dmlColumnInfo.ExtendedProperties.Add(DmlColumnPropertyIsArray, pgSqlModel.IsArray);
            dmlColumnInfo.ExtendedProperties.Add(DmlColumnPropertyIsComposite, pgSqlModel.IsComposite);
            
            return dmlColumnInfo;
		}
		#endregion
	}
}
