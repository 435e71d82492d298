/*
 * Translates type information from CLR types, OLE DB and ODBC type codes, and data-reader schema
 * rows into PostgreSQL column types held in PgSqlColumnType. OLE DB and ODBC codes are first
 * turned into a PostgreSQL type name by MapOleDb or MapOdbc and then passed to the private
 * SetType. That overload clears length, precision and scale and keeps only those that fit the
 * resulting type. CLR types go through the public SetType(PgSqlColumnType, Type), which writes a
 * name and default sizes for each supported type. Schema rows are read through GetColumnTypeName,
 * and the resulting name is cast to PgSqlColumnType to choose display formats and decide
 * updatability. Anything not matched falls back to the ProviderTypesMap base.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.OleDb;
using Devart.Data.PostgreSql;
using Devart.DbForge.DbObjectModels.PostgreSql;
using Devart.DbForge.DbObjects;
using Devart.DbForge.DbObjects.PostgreSql;
using Devart.DbForge.UI;
using Devart.Shell;

namespace Devart.DbForge.PostgreSql
{
    public class PgSqlTypesMap : ProviderTypesMap
    {
        [Obsolete]
        public PgSqlTypesMap()
        { }

        public PgSqlTypesMap(IServerInformation serverInformation) : base(serverInformation)
        { }

        public override string GetColumnTypeName(DataRow schemaTableDescription, Type alternativeDataType = null)
        {
            // The provider-type cell of the schema row is expected to hold a PgSqlType value; the
            // type name comes from PgSqlDataTypeHelper rather than from the row's CLR data type.
            var type = (PgSqlType)schemaTableDescription[SchemaTableColumn.ProviderType];

            return PgSqlDataTypeHelper.GetTypeName(type);
        }

        public override string MapType(Type type, DataRow schemaTableDescription)
        {
            if (schemaTableDescription != null)
            {
                // The type name read from the schema row is cast to a PgSqlColumnType so the
                // name-based overload below can decide; without a schema row the base mapping by
                // CLR type is used.
                var columnType = (PgSqlColumnType)this.GetColumnTypeName(schemaTableDescription);

                return this.MapType(columnType);
            }

            return base.MapType(type, schemaTableDescription);
        }

        public override string MapType(IDbColumnType type)
        {
            // Four PostgreSQL type names get a dedicated display format; every other name goes to
            // the base mapping.
            if (type.Name == "time without time zone")
            {
                return "FormatTime";
            }
            if (type.Name == "date")
            {
                return "FormatDate";
            }
            if (type.Name == "money")
                return "FormatCurrency";
            if (type.Name == "boolean")
                return "FormatBool";
            return base.MapType(type);
        }

        public override bool IsTypeUpdatable(IDbColumnType type)
        {
            // Serial and bigserial columns are reported as not updatable; other names are decided
            // by the base class.
            if (type.Name == "bigserial" || type.Name == "serial")
                return false;

            return base.IsTypeUpdatable(type);
        }

        public override bool IsTypeUpdatable(Type type, DataRow schemaTableDescription)
        {
            if (schemaTableDescription != null)
            {
                // As in MapType, the schema row's type name is turned into a PgSqlColumnType so
                // the name-based check above applies.
                var columnType = (PgSqlColumnType)this.GetColumnTypeName(schemaTableDescription);
                return this.IsTypeUpdatable(columnType);
            }
            return base.IsTypeUpdatable(type, schemaTableDescription);
        }

        public override void SetType(IDbColumnType destination, OdbcType odbcType, int length, int precision, int scale)
        {
            // The ODBC code becomes a PostgreSQL name through MapOdbc. The private overload takes
            // scale before precision, so the two arguments are passed in that order.
            this.SetType((PgSqlColumnType)destination, this.MapOdbc(odbcType), length, scale, precision);
        }

        public override void SetType(IDbColumnType destination, Type type, int length, int precision, int scale)
        {
            // Defaults come from the CLR-type overload, and then only positive sizes override
            // them. For example, typeof(string) with length 100 gives character varying(100).
            // typeof(decimal) with precision 18 and scale 0 gives numeric with Precision 18, while
            // Scale keeps its default of 3.
            PgSqlColumnType pgSqlType = (PgSqlColumnType)destination;

            // SetType can't initialize very long string and byte[]
            this.SetType(pgSqlType, type);
            if (length > 0)
            {
                pgSqlType.Length = length;
            }
            if (precision > 0)
            {
                pgSqlType.Precision = precision;
            }
            if (scale > 0)
            {
                pgSqlType.Scale = scale;
            }
        }

        public override void SetType(IDbColumnType destination, OleDbType oleDbtype, int length, int precision, int scale)
        {
            // Guid codes always get size 36 whatever length was given. The private overload keeps
            // that size only if the mapped type reports itself as string or binary.
            int size = oleDbtype == OleDbType.Guid ? 36 : length;
            this.SetType((PgSqlColumnType)destination, this.MapOleDb(oleDbtype), size, scale, precision);
        }

        private void SetType(PgSqlColumnType columnType, string type, int length, int scale, int precision)
        {
            // All three sizes are cleared first so values from the column's previous type cannot
            // survive the change of name.
            columnType.Length = 0;
            columnType.Precision = 0;
            columnType.Scale = 0;

            // The name is parsed through the PgSqlColumnType cast, and only its Name is copied, so
            // the IsNumeric, IsString and IsBinary checks below reflect the new type.
            PgSqlColumnType parsedType = (PgSqlColumnType)type;
            columnType.Name = parsedType.Name;

            // Numeric types take precision and scale together when either is positive, and then
            // stop. For example, OLE DB Decimal with precision 18 and scale 2 gives numeric(18,2).
            if (columnType.IsNumeric)
            {
                if (scale > 0 || precision > 0)
                {
                    columnType.Precision = precision;
                    columnType.Scale = scale;
                    return;
                }
            }

            // Length is kept only for string or binary types, and only when positive; otherwise it
            // stays at the 0 set above.
            if (columnType.IsString || columnType.IsBinary)
            {
                if (length > 0)
                {
                    columnType.Length = length;
                }
            }
        }

        /// <summary>
        /// Writes a PostgreSQL name and default sizes for each supported CLR type. It returns true
        /// only when the name differs from the one the column had before. A CLR type that matches
        /// no branch leaves the column untouched and returns false. A match that keeps the same
        /// name also returns false, even though sizes may have been reset.
        /// </summary>
        public bool SetType(PgSqlColumnType columnType, Type type)
        {
            var currentType = columnType.Name;

            // All 8-, 16- and 32-bit integer types, signed or not, become integer with precision
            // 11.
            if ((type == typeof(short)) || (type == typeof(ushort)) || (type == typeof(byte)) || (type == typeof(int)) || (type == typeof(uint)))
            {
                columnType.Name = "integer";
                columnType.Length = 0;
                columnType.Scale = 0;
                columnType.Precision = 11;
            }
            else if ((type == typeof(long)) || (type == typeof(ulong)))
            {
                columnType.Name = "bigint";
                columnType.Length = 0;
                columnType.Scale = 0;
                columnType.Precision = 20;
            }
            else if (type == typeof(decimal))
            {
                columnType.Name = "numeric";
                columnType.Length = 0;
                columnType.Scale = 3;
                columnType.Precision = 10;
            }
            else if ((type == typeof(double)) || (type == typeof(float)))
            {
                columnType.Name = "double precision";
                columnType.Length = 0;
                columnType.Scale = 3;
                columnType.Precision = 10;
            }
            else if (type == typeof(string[]))
            {
                columnType.Name = "array";
                columnType.Length = 0;
                columnType.Scale = 0;
                columnType.Precision = 0;
            }
            else if (type == typeof(string))
            {
                columnType.Name = "character varying";
                columnType.Length = 4000;
                columnType.Scale = 0;
                columnType.Precision = 0;
            }
            else if (type == typeof(DateTime))
            {
                columnType.Scale = 0;
                columnType.Precision = 0;
                columnType.Length = 0;
                columnType.Name = "timestamp without time zone";
            }
            else if (type == typeof(TimeSpan))
            {
                columnType.Scale = 0;
                columnType.Precision = 0;
                columnType.Length = 0;
                columnType.Name = "time without time zone";
            }
            else if (type == typeof(DateTimeOffset))
            {
                columnType.Scale = 0;
                columnType.Precision = 0;
                columnType.Length = 0;
                columnType.Name = "timestamp with time zone";
            }
            else if (type == typeof(PgSqlTimeStamp))
            {
                columnType.Scale = 0;
                columnType.Precision = 0;
                columnType.Length = 0;
                columnType.Name = "timestamp with time zone";
            }
            else if (type == typeof(PgSqlInterval))
            {
                columnType.Scale = 0;
                columnType.Precision = 0;
                columnType.Length = 0;
                columnType.Name = "interval";
            }
            else if (type == typeof(byte[]))
            {
                columnType.Name = "bytea";
                columnType.Length = 0;
                columnType.Scale = 0;
                columnType.Precision = 0;
            }
            else if (type == typeof(bool))
            {
                columnType.Scale = 0;
                columnType.Precision = 0;
                columnType.Length = 0;
                columnType.Name = "boolean";
            }
            else if (type == typeof(PgSqlBlob))
            {
                columnType.Scale = 0;
                columnType.Precision = 0;
                columnType.Length = 0;
                columnType.Name = "bytea";
            }
            else if (type == typeof(System.Collections.BitArray))
            {
                columnType.Scale = 0;
                columnType.Precision = 0;
                columnType.Length = 0;
                columnType.Name = "bit";
            }
            else if (type == typeof(PgSqlInet))
            {
                columnType.Scale = 0;
                columnType.Precision = 0;
                columnType.Length = 0;
                columnType.Name = "cidr";
            }
            else if (type == typeof(PgSqlMacAddr))
            {
                columnType.Scale = 0;
                columnType.Precision = 0;
                columnType.Length = 0;
                columnType.Name = "macaddr";
            }
            else if (type == typeof(PgSqlBox))
            {
                columnType.Scale = 0;
                columnType.Precision = 0;
                columnType.Length = 0;
                columnType.Name = "box";
            }
            else if (type == typeof(PgSqlCircle))
            {
                columnType.Scale = 0;
                columnType.Precision = 0;
                columnType.Length = 0;
                columnType.Name = "circle";
            }
            else if (type == typeof(PgSqlPath))
            {
                columnType.Scale = 0;
                columnType.Precision = 0;
                columnType.Length = 0;
                columnType.Name = "path";
            }
            else if (type == typeof(PgSqlLSeg))
            {
                columnType.Scale = 0;
                columnType.Precision = 0;
                columnType.Length = 0;
                columnType.Name = "lseg";
            }
            else if (type == typeof(PgSqlPolygon))
            {
                columnType.Scale = 0;
                columnType.Precision = 0;
                columnType.Length = 0;
                columnType.Name = "polygon";
            }
            else if (type == typeof(PgSqlPoint))
            {
                columnType.Scale = 0;
                columnType.Precision = 0;
                columnType.Length = 0;
                columnType.Name = "point";
            }

            // The result is a comparison of names only, taken before and after the branches above.
            return currentType != columnType.Name;
        }

        /// <summary>
        /// Adds nothing to the base behaviour.
        /// </summary>
        public override ReaderReturnType GetFetchType(DataRow schemaTableDescription)
        {
            return base.GetFetchType(schemaTableDescription);
        }

        public override IDbColumnType TypeToColumnType(DataRow row)
        {
            PgSqlColumnType nativeType = new PgSqlColumnType();

            nativeType.Name = this.GetColumnTypeName(row);
            // Missing precision and scale stay null, while a missing column size becomes 0. The
            // name comes from GetColumnTypeName, not from the row's data type.
            nativeType.Precision = row.IsNull(SchemaTableColumn.NumericPrecision) ? (int?)null : Convert.ToInt32(row[SchemaTableColumn.NumericPrecision]);
            nativeType.Length = row.IsNull(SchemaTableColumn.ColumnSize) ? 0 : Convert.ToInt32(row[SchemaTableColumn.ColumnSize]);
            nativeType.Scale = row.IsNull(SchemaTableColumn.NumericScale) ? (int?)null : Convert.ToInt32(row[SchemaTableColumn.NumericScale]);

            return nativeType;
        }

        public override IDbColumnType TypeToColumnType(OleDbType type, int length, int precision, int scale)
        {
            PgSqlColumnType pgSqlType = new PgSqlColumnType();

            // Builds a fresh column type through the OLE DB overload above, so length is kept only
            // for string or binary types and precision and scale only for numeric ones.
            this.SetType(pgSqlType, type, length, precision, scale);

            return pgSqlType;
        }

        protected override IDbColumnType GetTypeCodeCore(Type type)
        {
            // The column type is built with the schema-object name converter resolved from the
            // PostgreSQL provider container before the CLR-type defaults are applied.
            var serverColumnType =
                    new PgSqlColumnType(ServiceManager.GetContainer(Constants.PgSqlProviderId)
                        .Resolve<ISchemaObjectNameConverter>());

            this.SetType(serverColumnType, type);

            return serverColumnType;
        }

        /// <summary>
        /// Maps each OLE DB code to a PostgreSQL type name. Unsigned and tiny integer codes map to
        /// the nearest signed name, and COM and variant codes map to bytea. Empty and any unlisted
        /// code return null.
        /// </summary>
        private string MapOleDb(OleDbType oleDbType)
        {
            switch (oleDbType)
            {
                case OleDbType.BSTR:
                    return "character varying";
                case OleDbType.BigInt:
                    return "bigint";
                case OleDbType.Binary:
                    return "bytea";
                case OleDbType.Boolean:
                    return "boolean";
                case OleDbType.Char:
                    return "character";
                case OleDbType.Currency:
                    return "numeric";
                case OleDbType.DBDate:
                    return "date";
                case OleDbType.DBTime:
                    return "time without time zone";
                case OleDbType.DBTimeStamp:
                    return "timestamp without time zone";
                case OleDbType.Date:
                    return "date";
                case OleDbType.Decimal:
                    return "numeric";
                case OleDbType.Double:
                    return "double precision";
                case OleDbType.Empty:
                    return null;
                case OleDbType.Error:
                    return "text";
                case OleDbType.Filetime:
                    return "date";
                case OleDbType.Guid:
                    return "uuid";
                case OleDbType.IDispatch:
                    return "bytea";
                case OleDbType.IUnknown:
                    return "bytea";
                case OleDbType.Integer:
                    return "integer";
                case OleDbType.LongVarBinary:
                    return "bytea";
                case OleDbType.LongVarChar:
                    return "text";
                case OleDbType.LongVarWChar:
                    return "text";
                case OleDbType.Numeric:
                    return "numeric";
                case OleDbType.PropVariant:
                    return "bytea";
                case OleDbType.Single:
                    return "real";
                case OleDbType.SmallInt:
                    return "smallint";
                case OleDbType.TinyInt:
                    return "smallint";
                case OleDbType.UnsignedBigInt:
                    return "bigint";
                case OleDbType.UnsignedInt:
                    return "integer";
                case OleDbType.UnsignedSmallInt:
                    return "smallint";
                case OleDbType.UnsignedTinyInt:
                    return "smallint";
                case OleDbType.VarBinary:
                    return "bytea";
                case OleDbType.VarChar:
                    return "character varying";
                case OleDbType.VarNumeric:
                    return "numeric";
                case OleDbType.VarWChar:
                    return "character varying";
                case OleDbType.Variant:
                    return "bytea";
                case OleDbType.WChar:
                    return "character";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Maps each ODBC code to a PostgreSQL type name. NChar maps to character varying, while
        /// Char maps to character. Codes not listed return null.
        /// </summary>
        private string MapOdbc(OdbcType odbcType)
        {
            switch (odbcType)
            {
                case OdbcType.BigInt:
                    return "bigint";
                case OdbcType.Binary:
                    return "bytea";
                case OdbcType.Bit:
                    return "boolean";
                case OdbcType.Char:
                    return "character";
                case OdbcType.Date:
                    return "date";
                case OdbcType.DateTime:
                    return "timestamp without time zone";
                case OdbcType.Decimal:
                    return "numeric";
                case OdbcType.Double:
                    return "double precision";
                case OdbcType.Image:
                    return "bytea";
                case OdbcType.Int:
                    return "integer";
                case OdbcType.NChar:
                    return "character varying";
                case OdbcType.NText:
                    return "text";
                case OdbcType.NVarChar:
                    return "character varying";
                case OdbcType.Numeric:
                    return "numeric";
                case OdbcType.Real:
                    return "real";
                case OdbcType.SmallDateTime:
                    return "date";
                case OdbcType.SmallInt:
                    return "smallint";
                case OdbcType.Text:
                    return "text";
                case OdbcType.Time:
                    return "time without time zone";
                case OdbcType.Timestamp:
                    return "timestamp without time zone";
                case OdbcType.TinyInt:
                    return "smallint";
                case OdbcType.UniqueIdentifier:
                    return "uuid";
                case OdbcType.VarBinary:
                    return "bytea";
                case OdbcType.VarChar:
                    return "character varying";
                default:
                    return null;

            }
        }
    }
}
