using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text;
using Devart.Common;

namespace Devart.Data.PostgreSql
{
  /// <summary>
  /// The metadata collections of PgSqlConnection.GetSchema, read from the server's catalogs.
  /// Each restriction value filters its column with LIKE (so "%" matches all, and a null or empty
  /// value applies no filter); the values travel as parameters.
  /// </summary>
  internal sealed class PgSqlMetaData
  {
    private sealed class Collection
    {
      public readonly string Name;
      public readonly string Sql;
      public readonly string OrderBy;
      public readonly string[] Restrictions;
      public readonly string[] RestrictionColumns;

      public Collection(string name, string sql, string orderBy, params string[] restrictions)
      {
        Name = name;
        Sql = sql;
        OrderBy = orderBy;
        Restrictions = new string[restrictions.Length];
        RestrictionColumns = new string[restrictions.Length];
        for (int i = 0; i < restrictions.Length; i++)
        {
          string[] pair = restrictions[i].Split('=');
          Restrictions[i] = pair[0];
          RestrictionColumns[i] = pair[1];
        }
      }
    }

    private static readonly List<Collection> collections = new List<Collection>();
    private readonly PgSqlConnection connection;

    static PgSqlMetaData()
    {
      Add("Databases", "SELECT d.datname AS name, pg_catalog.pg_get_userbyid(d.datdba) AS owner, pg_catalog.pg_encoding_to_char(d.encoding) AS encoding FROM pg_catalog.pg_database d WHERE NOT d.datistemplate",
        "d.datname", "Name=d.datname");
      Add("Schemas", "SELECT n.nspname AS name, pg_catalog.pg_get_userbyid(n.nspowner) AS owner FROM pg_catalog.pg_namespace n WHERE true",
        "n.nspname", "Name=n.nspname");
      Add("Users", "SELECT r.rolname AS name, r.oid::int AS id, r.rolsuper AS superuser FROM pg_catalog.pg_roles r WHERE r.rolcanlogin",
        "r.rolname", "Name=r.rolname");
      Add("Groups", "SELECT r.rolname AS name, r.oid::int AS id FROM pg_catalog.pg_roles r WHERE NOT r.rolcanlogin",
        "r.rolname", "Name=r.rolname");
      Add("UserPrivileges", "SELECT grantee, table_schema AS schema, table_name AS \"table\", privilege_type AS privilege FROM information_schema.table_privileges WHERE true",
        "grantee, table_schema, table_name", "Grantee=grantee", "Schema=table_schema", "Table=table_name");
      Add("Tables", "SELECT n.nspname AS schema, c.relname AS name, pg_catalog.pg_get_userbyid(c.relowner) AS owner, CASE c.relkind WHEN 'p' THEN 'PARTITIONED' ELSE 'TABLE' END AS type FROM pg_catalog.pg_class c JOIN pg_catalog.pg_namespace n ON n.oid = c.relnamespace WHERE c.relkind IN ('r', 'p')",
        "n.nspname, c.relname", "Schema=n.nspname", "Name=c.relname");
      Add("Views", "SELECT n.nspname AS schema, c.relname AS name, pg_catalog.pg_get_userbyid(c.relowner) AS owner, pg_catalog.pg_get_viewdef(c.oid) AS definition FROM pg_catalog.pg_class c JOIN pg_catalog.pg_namespace n ON n.oid = c.relnamespace WHERE c.relkind IN ('v', 'm')",
        "n.nspname, c.relname", "Schema=n.nspname", "Name=c.relname");
      Add("Columns", "SELECT n.nspname AS schema, c.relname AS \"table\", a.attname AS name, a.attnum::int AS position, pg_catalog.format_type(a.atttypid, a.atttypmod) AS typename, a.atttypid::int AS datatypeoid, NOT a.attnotnull AS nullable, pg_catalog.pg_get_expr(d.adbin, d.adrelid) AS defaultvalue FROM pg_catalog.pg_attribute a JOIN pg_catalog.pg_class c ON c.oid = a.attrelid JOIN pg_catalog.pg_namespace n ON n.oid = c.relnamespace LEFT JOIN pg_catalog.pg_attrdef d ON d.adrelid = a.attrelid AND d.adnum = a.attnum WHERE a.attnum > 0 AND NOT a.attisdropped AND c.relkind IN ('r', 'p', 'v', 'm', 'f')",
        "n.nspname, c.relname, a.attnum", "Schema=n.nspname", "Table=c.relname", "Name=a.attname");
      Add("PrimaryKeys", ConstraintSql("'p'"), "n.nspname, c.relname, k.conname", "Schema=n.nspname", "Table=c.relname", "Name=k.conname");
      Add("UniqueKeys", ConstraintSql("'u'"), "n.nspname, c.relname, k.conname", "Schema=n.nspname", "Table=c.relname", "Name=k.conname");
      Add("ForeignKeys", "SELECT n.nspname AS schema, c.relname AS \"table\", k.conname AS name, rn.nspname AS referencedschema, rc.relname AS referencedtable, pg_catalog.pg_get_constraintdef(k.oid) AS definition FROM pg_catalog.pg_constraint k JOIN pg_catalog.pg_class c ON c.oid = k.conrelid JOIN pg_catalog.pg_namespace n ON n.oid = c.relnamespace JOIN pg_catalog.pg_class rc ON rc.oid = k.confrelid JOIN pg_catalog.pg_namespace rn ON rn.oid = rc.relnamespace WHERE k.contype = 'f'",
        "n.nspname, c.relname, k.conname", "Schema=n.nspname", "Table=c.relname", "Name=k.conname");
      Add("ForeignKeyColumns", "SELECT n.nspname AS schema, c.relname AS \"table\", k.conname AS name, a.attname AS \"column\", ra.attname AS referencedcolumn, x.ord::int AS position FROM pg_catalog.pg_constraint k JOIN pg_catalog.pg_class c ON c.oid = k.conrelid JOIN pg_catalog.pg_namespace n ON n.oid = c.relnamespace CROSS JOIN LATERAL unnest(k.conkey, k.confkey) WITH ORDINALITY AS x(col, refcol, ord) JOIN pg_catalog.pg_attribute a ON a.attrelid = k.conrelid AND a.attnum = x.col JOIN pg_catalog.pg_attribute ra ON ra.attrelid = k.confrelid AND ra.attnum = x.refcol WHERE k.contype = 'f'",
        "n.nspname, c.relname, k.conname, x.ord", "Schema=n.nspname", "Table=c.relname", "Name=k.conname", "Column=a.attname");
      Add("Indexes", "SELECT n.nspname AS schema, t.relname AS \"table\", i.relname AS name, x.indisunique AS isunique, x.indisprimary AS isprimary, pg_catalog.pg_get_indexdef(x.indexrelid) AS definition FROM pg_catalog.pg_index x JOIN pg_catalog.pg_class i ON i.oid = x.indexrelid JOIN pg_catalog.pg_class t ON t.oid = x.indrelid JOIN pg_catalog.pg_namespace n ON n.oid = t.relnamespace WHERE true",
        "n.nspname, t.relname, i.relname", "Schema=n.nspname", "Table=t.relname", "Name=i.relname");
      Add("IndexColumns", "SELECT n.nspname AS schema, t.relname AS \"table\", i.relname AS \"index\", a.attname AS name, k.ord::int AS position FROM pg_catalog.pg_index x JOIN pg_catalog.pg_class i ON i.oid = x.indexrelid JOIN pg_catalog.pg_class t ON t.oid = x.indrelid JOIN pg_catalog.pg_namespace n ON n.oid = t.relnamespace CROSS JOIN LATERAL unnest(x.indkey::int2[]) WITH ORDINALITY AS k(col, ord) JOIN pg_catalog.pg_attribute a ON a.attrelid = x.indrelid AND a.attnum = k.col WHERE true",
        "n.nspname, t.relname, i.relname, k.ord", "Schema=n.nspname", "Table=t.relname", "Index=i.relname", "Name=a.attname");
      Add("Functions", RoutineSql("p.prokind IN ('f', 'w')"), "n.nspname, p.proname, p.oid", "Schema=n.nspname", "Name=p.proname");
      Add("Procedures", RoutineSql("p.prokind = 'p'"), "n.nspname, p.proname, p.oid", "Schema=n.nspname", "Name=p.proname");
      Add("AggregateFunctions", RoutineSql("p.prokind = 'a'"), "n.nspname, p.proname, p.oid", "Schema=n.nspname", "Name=p.proname");
      Add("Arguments", "SELECT n.nspname AS schema, p.proname AS function, a.ord::int AS position, COALESCE(p.proargnames[a.ord], '') AS name, a.typ::int AS datatypeoid, pg_catalog.format_type(a.typ, NULL) AS datatype, CASE COALESCE(p.proargmodes[a.ord], 'i') WHEN 'i' THEN 'IN' WHEN 'o' THEN 'OUT' WHEN 'b' THEN 'INOUT' WHEN 'v' THEN 'IN' WHEN 't' THEN 'TABLE' END AS direction, p.oid::int AS oid FROM pg_catalog.pg_proc p JOIN pg_catalog.pg_namespace n ON n.oid = p.pronamespace CROSS JOIN LATERAL unnest(COALESCE(p.proallargtypes, p.proargtypes::oid[])) WITH ORDINALITY AS a(typ, ord) WHERE true",
        "n.nspname, p.proname, p.oid, a.ord", "Schema=n.nspname", "Function=p.proname", "Name=COALESCE(p.proargnames[a.ord], '')", "Direction=COALESCE(p.proargmodes[a.ord], 'i')", "Oid=p.oid");
      Add("Sequences", "SELECT n.nspname AS schema, c.relname AS name, s.seqstart AS start, s.seqincrement AS increment, s.seqmin AS minvalue, s.seqmax AS maxvalue FROM pg_catalog.pg_sequence s JOIN pg_catalog.pg_class c ON c.oid = s.seqrelid JOIN pg_catalog.pg_namespace n ON n.oid = c.relnamespace WHERE true",
        "n.nspname, c.relname", "Schema=n.nspname", "Name=c.relname");
      Add("Triggers", "SELECT n.nspname AS schema, c.relname AS \"table\", t.tgname AS name, pg_catalog.pg_get_triggerdef(t.oid) AS definition, t.tgenabled <> 'D' AS enabled FROM pg_catalog.pg_trigger t JOIN pg_catalog.pg_class c ON c.oid = t.tgrelid JOIN pg_catalog.pg_namespace n ON n.oid = c.relnamespace WHERE NOT t.tgisinternal",
        "n.nspname, c.relname, t.tgname", "Schema=n.nspname", "Table=c.relname", "Name=t.tgname");
      Add("Types", "SELECT n.nspname AS schema, t.typname AS name, t.oid::int AS oid, t.typtype AS kind FROM pg_catalog.pg_type t JOIN pg_catalog.pg_namespace n ON n.oid = t.typnamespace WHERE t.typtype IN ('c', 'e', 'r', 'd', 'm') AND (t.typrelid = 0 OR (SELECT c.relkind FROM pg_catalog.pg_class c WHERE c.oid = t.typrelid) = 'c')",
        "n.nspname, t.typname", "Schema=n.nspname", "Name=t.typname");
      Add("CompositeTypeAttributes", "SELECT n.nspname AS schema, t.typname AS type, a.attname AS name, a.attnum::int AS position, pg_catalog.format_type(a.atttypid, a.atttypmod) AS datatype FROM pg_catalog.pg_type t JOIN pg_catalog.pg_namespace n ON n.oid = t.typnamespace JOIN pg_catalog.pg_attribute a ON a.attrelid = t.typrelid WHERE t.typtype = 'c' AND a.attnum > 0 AND NOT a.attisdropped",
        "n.nspname, t.typname, a.attnum", "Schema=n.nspname", "Type=t.typname", "Name=a.attname");
      Add("NestedTables", "SELECT n.nspname AS schema, c.relname AS \"table\", p.relname AS parent FROM pg_catalog.pg_inherits i JOIN pg_catalog.pg_class c ON c.oid = i.inhrelid JOIN pg_catalog.pg_class p ON p.oid = i.inhparent JOIN pg_catalog.pg_namespace n ON n.oid = c.relnamespace WHERE true",
        "n.nspname, c.relname", "Schema=n.nspname", "Table=c.relname");
      Add("Domains", "SELECT n.nspname AS schema, t.typname AS name, pg_catalog.format_type(t.typbasetype, t.typtypmod) AS datatype, t.typnotnull AS notnull, t.typdefault AS defaultvalue FROM pg_catalog.pg_type t JOIN pg_catalog.pg_namespace n ON n.oid = t.typnamespace WHERE t.typtype = 'd'",
        "n.nspname, t.typname", "Schema=n.nspname", "Name=t.typname");
      Add("Operators", "SELECT n.nspname AS schema, o.oprname AS name, pg_catalog.format_type(o.oprleft, NULL) AS lefttype, pg_catalog.format_type(o.oprright, NULL) AS righttype, pg_catalog.format_type(o.oprresult, NULL) AS resulttype FROM pg_catalog.pg_operator o JOIN pg_catalog.pg_namespace n ON n.oid = o.oprnamespace WHERE true",
        "n.nspname, o.oprname", "Schema=n.nspname", "Name=o.oprname");
      Add("OperatorClasses", "SELECT n.nspname AS schema, c.opcname AS name, m.amname AS method FROM pg_catalog.pg_opclass c JOIN pg_catalog.pg_namespace n ON n.oid = c.opcnamespace JOIN pg_catalog.pg_am m ON m.oid = c.opcmethod WHERE true",
        "n.nspname, c.opcname", "Schema=n.nspname", "Name=c.opcname");
      Add("Conversions", "SELECT n.nspname AS schema, c.conname AS name, pg_catalog.pg_encoding_to_char(c.conforencoding) AS sourceencoding, pg_catalog.pg_encoding_to_char(c.contoencoding) AS targetencoding FROM pg_catalog.pg_conversion c JOIN pg_catalog.pg_namespace n ON n.oid = c.connamespace WHERE true",
        "n.nspname, c.conname", "Schema=n.nspname", "Name=c.conname");
      Add("Casts", "SELECT pg_catalog.format_type(c.castsource, NULL) AS sourcetype, pg_catalog.format_type(c.casttarget, NULL) AS targettype, c.castcontext AS context FROM pg_catalog.pg_cast c WHERE true",
        "1, 2", "SourceType=pg_catalog.format_type(c.castsource, NULL)", "TargetType=pg_catalog.format_type(c.casttarget, NULL)");
      Add("Languages", "SELECT l.lanname AS name, l.lanpltrusted AS trusted FROM pg_catalog.pg_language l WHERE true",
        "l.lanname", "Name=l.lanname");
      Add("Rules", "SELECT r.schemaname AS schema, r.tablename AS \"table\", r.rulename AS name, r.definition FROM pg_catalog.pg_rules r WHERE true",
        "r.schemaname, r.tablename, r.rulename", "Schema=r.schemaname", "Table=r.tablename", "Name=r.rulename");
      Add("ReservedWords", "SELECT k.word AS reservedword FROM pg_catalog.pg_get_keywords() k WHERE k.catcode = 'R'",
        "k.word");
      Add("DataTypes", "SELECT t.typname AS typename, t.oid::int AS providerdbtype, t.typlen::int AS columnsize, t.typtype AS kind FROM pg_catalog.pg_type t JOIN pg_catalog.pg_namespace n ON n.oid = t.typnamespace WHERE n.nspname = 'pg_catalog' AND t.typtype IN ('b', 'r', 'm') AND t.typelem = 0",
        "t.typname");
    }

    private static string ConstraintSql(string kind)
    {
      return "SELECT n.nspname AS schema, c.relname AS \"table\", k.conname AS name, pg_catalog.pg_get_constraintdef(k.oid) AS definition FROM pg_catalog.pg_constraint k JOIN pg_catalog.pg_class c ON c.oid = k.conrelid JOIN pg_catalog.pg_namespace n ON n.oid = c.relnamespace WHERE k.contype = " + kind;
    }

    private static string RoutineSql(string kind)
    {
      return "SELECT n.nspname AS schema, p.proname AS name, p.oid::int AS oid, pg_catalog.pg_get_function_identity_arguments(p.oid) AS arguments, pg_catalog.format_type(p.prorettype, NULL) AS returntype FROM pg_catalog.pg_proc p JOIN pg_catalog.pg_namespace n ON n.oid = p.pronamespace WHERE " + kind;
    }

    private static void Add(string name, string sql, string orderBy, params string[] restrictions)
    {
      collections.Add(new Collection(name, sql, orderBy, restrictions));
    }

    public PgSqlMetaData(PgSqlConnection connection)
    {
      this.connection = connection;
    }

    public DataTable GetSchema(string collectionName, string[] restrictionValues)
    {
      if (string.IsNullOrEmpty(collectionName) || string.Equals(collectionName, "MetaDataCollections", StringComparison.OrdinalIgnoreCase))
        return GetMetaDataCollections();
      if (string.Equals(collectionName, "Restrictions", StringComparison.OrdinalIgnoreCase))
        return GetRestrictions();
      if (string.Equals(collectionName, "DataSourceInformation", StringComparison.OrdinalIgnoreCase))
        return GetDataSourceInformation();
      foreach (Collection collection in collections)
        if (string.Equals(collection.Name, collectionName, StringComparison.OrdinalIgnoreCase))
          return Query(collection, restrictionValues);
      throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "The requested collection ({0}) is not defined.", collectionName));
    }

    private DataTable Query(Collection collection, string[] restrictionValues)
    {
      if (restrictionValues != null && restrictionValues.Length > collection.Restrictions.Length)
        throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "More restrictions were provided than the requested schema ('{0}') supports.", collection.Name));
      using (PgSqlCommand command = new PgSqlCommand(string.Empty, connection))
      {
        StringBuilder sql = new StringBuilder(collection.Sql);
        for (int i = 0; restrictionValues != null && i < restrictionValues.Length; i++)
        {
          if (string.IsNullOrEmpty(restrictionValues[i]))
            continue;
          string name = "r" + i.ToString(CultureInfo.InvariantCulture);
          sql.Append(" AND (").Append(collection.RestrictionColumns[i]).Append(")::text LIKE :").Append(name);
          command.Parameters.Add(name, PgSqlType.Text).Value = restrictionValues[i];
        }
        sql.Append(" ORDER BY ").Append(collection.OrderBy);
        command.CommandText = sql.ToString();
        DataTable table = new DataTable(collection.Name);
        table.Locale = CultureInfo.InvariantCulture;
        using (PgSqlDataAdapter adapter = new PgSqlDataAdapter(command))
          adapter.Fill(table);
        return table;
      }
    }

    private static DataTable GetMetaDataCollections()
    {
      DataTable table = new DataTable("MetaDataCollections");
      table.Locale = CultureInfo.InvariantCulture;
      table.Columns.Add("CollectionName", typeof(string));
      table.Columns.Add("NumberOfRestrictions", typeof(int));
      table.Columns.Add("NumberOfIdentifierParts", typeof(int));
      table.Rows.Add("MetaDataCollections", 0, 0);
      table.Rows.Add("Restrictions", 0, 0);
      table.Rows.Add("DataSourceInformation", 0, 0);
      foreach (Collection collection in collections)
        table.Rows.Add(collection.Name, collection.Restrictions.Length, Math.Min(collection.Restrictions.Length, 3));
      return table;
    }

    private static DataTable GetRestrictions()
    {
      DataTable table = new DataTable("Restrictions");
      table.Locale = CultureInfo.InvariantCulture;
      table.Columns.Add("CollectionName", typeof(string));
      table.Columns.Add("RestrictionName", typeof(string));
      table.Columns.Add("RestrictionNumber", typeof(int));
      foreach (Collection collection in collections)
        for (int i = 0; i < collection.Restrictions.Length; i++)
          table.Rows.Add(collection.Name, collection.Restrictions[i], i + 1);
      return table;
    }

    private DataTable GetDataSourceInformation()
    {
      DataTable table = new DataTable("DataSourceInformation");
      table.Locale = CultureInfo.InvariantCulture;
      table.Columns.Add("CompositeIdentifierSeparatorPattern", typeof(string));
      table.Columns.Add("DataSourceProductName", typeof(string));
      table.Columns.Add("DataSourceProductVersion", typeof(string));
      table.Columns.Add("DataSourceProductVersionNormalized", typeof(string));
      table.Columns.Add("IdentifierCase", typeof(IdentifierCase));
      table.Columns.Add("ParameterMarkerFormat", typeof(string));
      table.Columns.Add("ParameterMarkerPattern", typeof(string));
      table.Columns.Add("ParameterNamePattern", typeof(string));
      table.Columns.Add("QuotedIdentifierPattern", typeof(string));
      table.Columns.Add("QuotedIdentifierCase", typeof(IdentifierCase));
      table.Columns.Add("StatementSeparatorPattern", typeof(string));
      PgSqlInnerConnection inner = (PgSqlInnerConnection)connection.InnerConnection;
      table.Rows.Add("\\.", "PostgreSQL", inner.ServerVersion, inner.ServerVersionNormalized, IdentifierCase.Insensitive,
        ":{0}", ":([\\p{L}_][\\p{L}\\p{N}_]*)", "[\\p{L}_][\\p{L}\\p{N}_]*", "\"(([^\"]|\"\")*)\"", IdentifierCase.Sensitive, ";");
      return table;
    }
  }
}
