/*
 * Fills a custom query model with column models taken from an ADO.NET schema table. Each row must
 * carry a provider type code defined in PgSqlType or PgSqlArrayType. It becomes a PgSqlColumnModel
 * with a Database, Schema, Table and Column name, its nullability, a data type reference and a
 * default value, parented to the query. After all rows, the first column's Database and Schema are
 * copied onto the query as its parent chain and name parts.
 */
using System;
using System.Data;
using System.Data.Common;
using Devart.Common;
using Devart.Data.PostgreSql;
using Devart.DbForge;
using Devart.DbForge.DbObjectModels;
using Devart.DbForge.DbObjectModels.PostgreSql;
using Devart.Shell;

namespace Devart.DbForge.DbObjectModels.Controllers
{
    public class PgSqlDbCustomQueryModelDescriber : DbCustomQueryModelDescriber
    {
        /// <summary>
        /// The container is kept so that InitializeFromSchemaTable can resolve the name converter
        /// and data type helper on each call.
        /// </summary>
        public PgSqlDbCustomQueryModelDescriber(IIocContainer container)
        {
            Container = container;
        }

        #region Private Members

        IIocContainer Container { get; set; }

        #endregion

        protected override void InitializeFromSchemaTable(DbCustomQueryModel query, DataTable schemaTable)
        {
            var nameConverter = Container.Resolve<ISchemaObjectNameConverter>();
            // The registered IDataTypeHelper must be a PgSqlDataTypeHelper, or this cast throws
            // InvalidCastException.
            var dataTypeHelper = (PgSqlDataTypeHelper)Container.Resolve<IDataTypeHelper>();

            foreach (DataRow row in schemaTable.Rows)
            {
                // An unknown code aborts the loop with NotSupportedException, and columns added
                // for earlier rows stay in query.Members.
                if (IsKnownType(row.Field<int>(SchemaTableColumn.ProviderType)))
                {
                    // The parts are added in the order Database, Schema, Table; Column is appended
                    // below once its fallback is settled.
                    var columnName = new ObjectModelName(nameConverter)
                    {
                        Parts =
                    {
                        {"Database", row.Field<string>("BaseCatalogName")},
						{"Schema", row.Field<string>(SchemaTableColumn.BaseSchemaName)},
						{"Table", row.Field<string>(SchemaTableColumn.BaseTableName)},
                    }
                    };

                    var baseColumnName = row.Field<string>(SchemaTableColumn.BaseColumnName);
                    // A null or empty base column name falls back to the result column's
                    // ColumnName, so a column labelled total with no base column gets the Column
                    // part total.
                    if (string.IsNullOrEmpty(baseColumnName))
                        baseColumnName = row.Field<string>(SchemaTableColumn.ColumnName);

                    columnName.Parts.Add("Column", baseColumnName);
                    // Field<bool> on AllowDBNull throws if that cell holds DBNull, so the schema
                    // table must fill it for every row.
                    var column = new PgSqlColumnModel(columnName, (query.Location))
                    {
                        Nullable = row.Field<bool>(SchemaTableColumn.AllowDBNull),
                        DataType = GetTypeReference(dataTypeHelper, row),
                        DefaultValue = row.Field<string>("DefaultValue")
                    };
                    // Points each column back at the query that owns it.
                    column.Parent = new DbObjectReference { Object = query };

                    query.Members.Add(column);
                }
                else
                {
                    throw new NotSupportedException(string.Format("The data type with code '{0}' is not supported.", row.Field<int>(SchemaTableColumn.ProviderType)));
                }
            }
            // Runs only when at least one column was added. The query takes the Database and
            // Schema of column 0, so if a query spans several schemas, the first column decides.
            if (query.Columns.Count > 0)
            {
                var columnName = query.Columns[0].ModelName;
                var database = columnName.Parts["Database"];
                var schema = columnName.Parts["Schema"];

                // The parent chain is Schema, then Database, with both names copied from that
                // first column.
                query.Parent = new DbObjectReference
                {
                    Name = schema,
                    Type = DbObjectType.Schema,
                    Parent = new DbObjectReference
                    {
                        Type = DbObjectType.Database,
                        Name = database
                    }
                };

                query.ModelName.Parts.Add("Database", database);
                query.ModelName.Parts.Add("Schema", schema);
            }
        }

        /// <summary>
        /// Accepts exactly the codes that GetTypeReference can turn into a scalar or an array type.
        /// </summary>
        private static bool IsKnownType(int dataType)
        {
            return Enum.IsDefined(typeof(PgSqlType), dataType) || Enum.IsDefined(typeof(PgSqlArrayType), dataType);
        }

        private static IDbObjectReference GetTypeReference(PgSqlDataTypeHelper dataTypeHelper, DataRow row)
        {
            int columnType = row.Field<int>(SchemaTableColumn.ProviderType);
            // A scalar type gets a list of type arguments chosen by its kind, and an array type
            // gets none.
            if (Enum.IsDefined(typeof(PgSqlType), columnType))
            {
                PgSqlType pgSqlType = (PgSqlType)columnType;

                System.Collections.Generic.List<string> args = null;
                switch (pgSqlType)
                {
                    case PgSqlType.Char:
                    case PgSqlType.VarChar:
                    case PgSqlType.Bit:
                    case PgSqlType.VarBit:
                        // Length-bearing types take ColumnSize, so varchar with size 50 gives
                        // ["50"]. A null size gives "", because ToString on an empty nullable
                        // returns an empty string.
                        args = new System.Collections.Generic.List<string> { row.Field<int?>(SchemaTableColumn.ColumnSize).ToString() };
                        break;

                    case PgSqlType.Numeric:
                        // Numeric takes precision then scale, so precision 10 and scale 2 give
                        // ["10", "2"].
                        args = new System.Collections.Generic.List<string> { row.Field<short?>(SchemaTableColumn.NumericPrecision).ToString(), row.Field<short?>(SchemaTableColumn.NumericScale).ToString() };
                        break;

                    case PgSqlType.Time:
                    case PgSqlType.TimeStamp:
                    case PgSqlType.TimeStampTZ:
                    case PgSqlType.Interval:
                    case PgSqlType.TimeTZ:
                        // Time, timestamp and interval types take only NumericPrecision, as a
                        // single argument.
                        args = new System.Collections.Generic.List<string> { row.Field<short?>(SchemaTableColumn.NumericPrecision).ToString() };
                        break;
                }

                // Types not listed above keep args null and get a reference with no type
                // arguments.
                return dataTypeHelper.CreateTypeReference(PgSqlDataTypeHelper.GetTypeName(pgSqlType), args, null);
            }
            else
            {
                // Reached only for PgSqlArrayType codes, because IsKnownType has already rejected
                // everything else.
                IDbObjectReference result = dataTypeHelper.CreateTypeReference(PgSqlDataTypeHelper.GetTypeName((PgSqlArrayType)columnType), (System.Collections.Generic.IList<string>)null, null);
                PgSqlDataTypeModel pgSqlDataTypeModel = (PgSqlDataTypeModel)result.Object;
                // Every array column is marked as an array of dimension 1, whatever the row says.
                pgSqlDataTypeModel.IsArray = true;
                pgSqlDataTypeModel.Dimension = 1;
                return result;
            }
        }
    }
}
