using System.Data;

namespace Devart.Data.PostgreSql
{
  /// <summary>
  /// A DataSet whose adapter-filled tables are PgSqlDataTables.
  /// </summary>
  public class PgSqlDataSet : DataSet
  {
    public PgSqlDataSet()
    {
    }

    public PgSqlDataSet(string dataSetName)
      : base(dataSetName)
    {
    }
  }
}
