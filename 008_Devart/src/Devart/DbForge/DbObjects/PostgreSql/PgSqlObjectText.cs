using System;
using System.Collections;
using System.Data;
using Devart.DbForge.Data;
using Devart.Shell;

namespace Devart.DbForge.DbObjects.PostgreSql
{
  // The reader-based describe of tables, views, indexes and triggers reads columns no PostgreSQL
  // catalog query gives (object_id, is_system_view, ...); these objects are built from models
  // (PgDbObjectTransformer) instead, so those queries are refused here.

  public partial class PgSqlDatabase
  {
    private string GetTablesQuery(SchemaType schemaType, object[] criteria, string schemaCriteria, bool isReaderComplex)
    {
      throw new NotSupportedException("Tables are described through their models.");
    }

    private string GetViewsQuery(SchemaType schemaType, object[] criteria, string schemaCriteria, bool isReaderComplex)
    {
      throw new NotSupportedException("Views are described through their models.");
    }

    private void CreateTables(IList list, IDbCommandExtension command, bool force, SchemaType schemaType, IAsyncOperation asyncOperation, bool views)
    {
      throw new NotSupportedException("Tables are described through their models.");
    }
  }

  public partial class PgSqlTable
  {
    private string GetTriggersSql(SchemaType schemaType, object[] criteria, bool isReaderComplex)
    {
      throw new NotSupportedException("Triggers are described through their models.");
    }
  }

  public partial class PgSqlView
  {
    private string BuildIndexesSql(SchemaType schemaType, object[] criteria)
    {
      throw new NotSupportedException("Indexes are described through their models.");
    }

    private string BuildIndexColumnSql(SchemaType schemaType, object[] criteria)
    {
      throw new NotSupportedException("Indexes are described through their models.");
    }
  }

  public partial class PgSqlSchema
  {
    private string GetSchemaDdlText(IOptionGroup options, IServerInformation serverInformation)
    {
      return FormatDdl("CREATE SCHEMA {0}", ValidName);
    }
  }

  public partial class PgSqlCheckConstraint
  {
    private string GetCheckDdlText(string condition, IOptionGroup options, IServerInformation serverInformation)
    {
      return FormatDdl("ALTER TABLE {0}\r\n  ADD CONSTRAINT {1} CHECK ({2})", OwnerObject.FullName, ValidName, condition);
    }
  }
}
