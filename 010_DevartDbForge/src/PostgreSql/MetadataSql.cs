namespace Devart.DbForge.PostgreSql
{
  /// <summary>
  /// Catalog queries of the connection support.
  /// </summary>
  internal static class MetadataSql
  {
    /// <summary>
    /// The databases of the server (without the templates), one column "name", ordered by name.
    /// </summary>
    public static string GetDatabasesText(IServerInformation serverInformation, Devart.DbForge.DbObjectTypes types = Devart.DbForge.DbObjectTypes.Database)
    {
      return "SELECT datname AS name FROM pg_catalog.pg_database WHERE NOT datistemplate ORDER BY datname";
    }
  }
}
