using System.Data;
using System.Data.Common;

namespace Devart.Data.PostgreSql
{
  /// <summary>
  /// The command builder of a PgSqlDataTable: it builds its commands from the layout of the
  /// reader the table was filled from, cached until the table's schema changes.
  /// </summary>
  internal sealed class DataTableCommandBuilder : PgSqlCommandBuilder
  {
    private DataTable cachedSchema;

    public DataTableCommandBuilder(PgSqlDataAdapter adapter)
      : base(adapter)
    {
    }

    public void BuildCache(IDataReader reader)
    {
      DataTable table = reader.GetSchemaTable();
      cachedSchema = table == null ? null : GetUpdateSchemaTable(table.Copy());
    }

    public void ClearCache()
    {
      cachedSchema = null;
      RefreshSchema();
    }

    protected override DataTable GetSchemaTable(DbCommand sourceCommand)
    {
      return cachedSchema ?? base.GetSchemaTable(sourceCommand);
    }
  }
}
