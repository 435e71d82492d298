namespace Devart.DbForge.PostgreSql
{
  /// <summary>
  /// The PostgreSQL provider's category provider, registered by the provider.
  /// </summary>
  public class PgSqlCategoryProvider : ICategoryProvider
  {
  }
}
