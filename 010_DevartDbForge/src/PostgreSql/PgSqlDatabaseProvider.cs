/*
 * Identifies the PostgreSQL provider to the base class by its id, module GUID and display name.
 */
using Devart.DbForge;

namespace Devart.DbForge.PostgreSql
{
  internal class PgSqlDatabaseProvider : DatabaseProvider
  {
    public PgSqlDatabaseProvider()
        : base(Constants.PgSqlProviderId, Modules.PgSqlProviderGuid, "PostgreSql")
    {
    }
  }
}
