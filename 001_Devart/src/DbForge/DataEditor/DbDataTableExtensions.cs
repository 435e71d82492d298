namespace Devart.DbForge.Data
{
  public static class DbDataTableInfoExtensions
  {
    /// <summary>
    /// The provider data of a table reached through IDbDataTable (the table is a DataTable).
    /// </summary>
    public static DbDataTableInfo GetInfo<T>(this T table) where T : class, IDbDataTable
    {
      return ((System.Data.DataTable)(object)table).GetInfo();
    }
  }
}
