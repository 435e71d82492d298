using System.Collections.Generic;
using System.Data;
using Devart.DbForge.Compare.PostgreSql;
using Devart.DbForge.DbObjectModels.Describe;
using Devart.Shell;

namespace Devart.DbForge.DbObjectModels.PostgreSql.Describe
{
    /// <summary>
    /// Describes the user schemas of a PostgreSQL database: the catalog queries, in the column names
    /// CreateObjectModelHelper reads, and the read delegates that turn each row into a model.
    /// </summary>
    public class PgSqlServerObjectsDescriber : PgSqlServerObjectsMapper
    {
        private const string UserSchema = "n.nspname !~ '^pg_' AND n.nspname <> 'information_schema'";

        private const string SchemasQuery =
            "SELECT n.nspname AS object_name FROM pg_catalog.pg_namespace n WHERE " + UserSchema + " ORDER BY 1";

        // System types are named as format_type writes them, so that column type names find them.
        private const string DataTypesQuery =
            "SELECT n.nspname AS schema_name, CASE WHEN n.nspname = 'pg_catalog' THEN pg_catalog.format_type(t.oid, NULL) ELSE t.typname END AS object_name, " +
            "t.typtype AS type_type, n.nspname IN ('pg_catalog', 'information_schema') AS is_system_type " +
            "FROM pg_catalog.pg_type t JOIN pg_catalog.pg_namespace n ON n.oid = t.typnamespace " +
            "LEFT JOIN pg_catalog.pg_class c ON c.oid = t.typrelid " +
            "WHERE (n.nspname = 'pg_catalog' OR (" + UserSchema + ")) AND t.typcategory <> 'A' AND (t.typrelid = 0 OR c.relkind = 'c') ORDER BY 1, 2";

        private const string EnumValuesQuery =
            "SELECT n.nspname AS schema_name, t.typname AS owner_name, e.enumlabel AS object_name, " +
            "row_number() OVER (PARTITION BY e.enumtypid ORDER BY e.enumsortorder)::int AS column_position " +
            "FROM pg_catalog.pg_enum e JOIN pg_catalog.pg_type t ON t.oid = e.enumtypid JOIN pg_catalog.pg_namespace n ON n.oid = t.typnamespace " +
            "WHERE " + UserSchema;

        private const string TablesQuery =
            "SELECT n.nspname AS schema_name, c.relname AS object_name FROM pg_catalog.pg_class c JOIN pg_catalog.pg_namespace n ON n.oid = c.relnamespace " +
            "WHERE c.relkind IN ('r', 'p') AND " + UserSchema + " ORDER BY 1, 2";

        private const string ViewsQuery =
            "SELECT n.nspname AS schema_name, c.relname AS view_name, pg_catalog.pg_get_viewdef(c.oid) AS definition, pg_catalog.pg_get_userbyid(c.relowner) AS owner_name " +
            "FROM pg_catalog.pg_class c JOIN pg_catalog.pg_namespace n ON n.oid = c.relnamespace WHERE c.relkind = 'v' AND " + UserSchema + " ORDER BY 1, 2";

        // User types are named without their schema (format_type would qualify those off the search path);
        // an array column names its element type with "[]".
        private const string ColumnsQuery =
            "SELECT n.nspname AS schema_name, c.relname AS table_name, CASE c.relkind WHEN 'p' THEN 'r'::\"char\" ELSE c.relkind END AS owner_type, " +
            "a.attname AS object_name, a.attnum::int AS column_position, a.attnotnull AS is_not_null, " +
            "CASE WHEN en.nspname = 'pg_catalog' THEN pg_catalog.format_type(a.atttypid, a.atttypmod) " +
            "ELSE et.typname || CASE WHEN et.oid <> t.oid THEN '[]' ELSE '' END END AS formatedtype, " +
            "a.attndims::int AS dimensions_number, " +
            "EXISTS (SELECT 1 FROM pg_catalog.pg_depend d JOIN pg_catalog.pg_class s ON s.oid = d.objid AND s.relkind = 'S' " +
            "WHERE d.refobjid = c.oid AND d.refobjsubid = a.attnum AND d.deptype = 'a') AS \"isSerial\", a.attgenerated <> '' AS is_generated, " +
            "en.nspname IN ('pg_catalog', 'information_schema') AS is_system_type, et.typtype AS type_type, en.nspname AS schema_type_name " +
            "FROM pg_catalog.pg_attribute a JOIN pg_catalog.pg_class c ON c.oid = a.attrelid JOIN pg_catalog.pg_namespace n ON n.oid = c.relnamespace " +
            "JOIN pg_catalog.pg_type t ON t.oid = a.atttypid " +
            "JOIN pg_catalog.pg_type et ON et.oid = CASE WHEN t.typcategory = 'A' AND t.typelem <> 0 THEN t.typelem ELSE t.oid END " +
            "JOIN pg_catalog.pg_namespace en ON en.oid = et.typnamespace " +
            "WHERE a.attnum > 0 AND NOT a.attisdropped AND c.relkind IN ('r', 'p', 'v', 'c') AND " + UserSchema + " ORDER BY 1, 2, a.attnum";

        // pg_get_constraintdef has no "CONSTRAINT name", so it is prefixed to keep the name on re-create.
        private const string ConstraintsQuery =
            "SELECT n.nspname AS schema_name, c.relname AS table_name, co.conname AS object_name, co.contype::text AS constr_type, " +
            "co.condeferrable AS defferable, co.condeferred AS deffered, " +
            "'CONSTRAINT ' || pg_catalog.quote_ident(co.conname) || ' ' || pg_catalog.pg_get_constraintdef(co.oid) AS definition, " +
            "co.conkey::text AS column_numbers, rn.nspname AS referenced_table_schema, rc.relname AS referenced_table_name, " +
            "xn.nspname AS constr_rel_index_schema, xt.relname AS constr_rel_index_table, xi.relname AS constr_rel_index " +
            "FROM pg_catalog.pg_constraint co JOIN pg_catalog.pg_class c ON c.oid = co.conrelid JOIN pg_catalog.pg_namespace n ON n.oid = c.relnamespace " +
            "LEFT JOIN pg_catalog.pg_class rc ON rc.oid = co.confrelid LEFT JOIN pg_catalog.pg_namespace rn ON rn.oid = rc.relnamespace " +
            "LEFT JOIN pg_catalog.pg_class xi ON xi.oid = co.conindid LEFT JOIN pg_catalog.pg_namespace xn ON xn.oid = xi.relnamespace " +
            "LEFT JOIN pg_catalog.pg_index x ON x.indexrelid = co.conindid LEFT JOIN pg_catalog.pg_class xt ON xt.oid = x.indrelid " +
            "WHERE co.contype IN ('c', 'f', 'p', 'u', 'x') AND " + UserSchema + " ORDER BY 1, 2, 3";

        // indkey stays int2vector, which the driver reads as short[].
        private const string IndexesQuery =
            "SELECT n.nspname AS schema_name, c.relname AS table_name, i.relname AS object_name, x.indisunique AS is_unique, x.indisprimary AS is_primary, " +
            "pg_catalog.pg_get_indexdef(x.indexrelid) AS definition, x.indkey AS column_numbers " +
            "FROM pg_catalog.pg_index x JOIN pg_catalog.pg_class i ON i.oid = x.indexrelid JOIN pg_catalog.pg_class c ON c.oid = x.indrelid " +
            "JOIN pg_catalog.pg_namespace n ON n.oid = c.relnamespace WHERE c.relkind IN ('r', 'p') AND " + UserSchema + " ORDER BY 1, 2, 3";

        private const string TriggersQuery =
            "SELECT n.nspname AS schema_name, c.relname AS table_name, t.tgname AS object_name, t.tgenabled::text AS enabled, " +
            "t.tgdeferrable AS defferable, t.tginitdeferred AS deffered, t.tgconstraint = 0 AS internal, c.relkind::text AS tabletype, " +
            "pg_catalog.pg_get_triggerdef(t.oid) AS definition " +
            "FROM pg_catalog.pg_trigger t JOIN pg_catalog.pg_class c ON c.oid = t.tgrelid JOIN pg_catalog.pg_namespace n ON n.oid = c.relnamespace " +
            "WHERE NOT t.tgisinternal AND " + UserSchema + " ORDER BY 1, 2, 3";

        private const string RulesQuery =
            "SELECT n.nspname AS schema_name, c.relname AS table_name, r.rulename AS object_name, pg_catalog.pg_get_ruledef(r.oid) AS definition " +
            "FROM pg_catalog.pg_rewrite r JOIN pg_catalog.pg_class c ON c.oid = r.ev_class JOIN pg_catalog.pg_namespace n ON n.oid = c.relnamespace " +
            "WHERE r.rulename <> '_RETURN' AND " + UserSchema + " ORDER BY 1, 2, 3";

        private const string FunctionsQuery =
            "SELECT n.nspname AS schema_name, p.proname AS object_name, pg_catalog.pg_get_functiondef(p.oid) AS definition " +
            "FROM pg_catalog.pg_proc p JOIN pg_catalog.pg_namespace n ON n.oid = p.pronamespace " +
            "WHERE p.prokind IN ('f', 'p') AND " + UserSchema + " ORDER BY 1, 2";

        private readonly ISchemaObjectNameConverter converter;
        private ServerLocation location;

        public PgSqlServerObjectsDescriber(IIocContainer container)
        {
            converter = container.Resolve<ISchemaObjectNameConverter>();
        }

        protected override IList<DescribeObjectsQuery> GetQueries(IServerInformation serverInformation)
        {
            location = new ServerLocation(ConnectionSupport);
            PgSqlDatabaseModel database = CreateObjectModelHelper.CreateDatabase(DatabaseName, location, converter);
            describeData.Objects.Add(database);
            describeData.SetRootObject(DbObjectType.Database, database);

            return new List<DescribeObjectsQuery>
            {
                new DescribeObjectsQuery(SchemasQuery, (r, s) => Add(CreateObjectModelHelper.CreateSchema(r, location, DatabaseName, converter)), "Schemas"),
                new DescribeObjectsQuery(DataTypesQuery, (r, s) => Add(CreateObjectModelHelper.CreateDataType(r, location, DatabaseName, converter)), "Data types"),
                new DescribeObjectsQuery(EnumValuesQuery, (r, s) => Add(CreateObjectModelHelper.CreateEnumValue(r, location, DatabaseName, converter)), "Enum values"),
                new DescribeObjectsQuery(TablesQuery, (r, s) => Add(CreateObjectModelHelper.CreateTable(r, location, DatabaseName, converter)), "Tables"),
                new DescribeObjectsQuery(ViewsQuery, (r, s) => Add(CreateObjectModelHelper.CreateView(r, location, DatabaseName, converter)), "Views"),
                new DescribeObjectsQuery(ColumnsQuery, (r, s) => Add(CreateObjectModelHelper.CreateColumn(r, location, DatabaseName, converter)), "Columns"),
                new DescribeObjectsQuery(ConstraintsQuery, (r, s) => Add(CreateObjectModelHelper.CreateConstraint(r, location, DatabaseName, converter)), "Constraints"),
                new DescribeObjectsQuery(IndexesQuery, (r, s) => Add(CreateObjectModelHelper.CreateIndex(r, location, DatabaseName, converter)), "Indexes"),
                new DescribeObjectsQuery(TriggersQuery, ReadTrigger, "Triggers"),
                new DescribeObjectsQuery(RulesQuery, (r, s) => Add(CreateObjectModelHelper.CreateRule(r, location, DatabaseName, converter)), "Rules"),
                new DescribeObjectsQuery(FunctionsQuery, (r, s) => Add(CreateObjectModelHelper.CreateFunction(r, location, DatabaseName, converter)), "Functions")
            };
        }

        /// <summary>
        /// The trigger factory leaves the definition out; the create DDL is the server's CREATE TRIGGER text.
        /// </summary>
        private void ReadTrigger(IDataReader reader, IServerInformation serverInformation)
        {
            PgSqlTriggerModel model = CreateObjectModelHelper.CreateTrigger(reader, location, DatabaseName, converter);
            model.DefinitionText = reader.GetString(reader.GetOrdinal(PgMetadataCommonColumns.Definition));
            Add(model);
        }

        private void Add(IDbObjectModel model)
        {
            describeData.Objects.Add(model);
        }
    }
}
