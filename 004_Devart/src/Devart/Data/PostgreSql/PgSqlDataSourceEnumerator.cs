/*
 * Enumerates PostgreSQL data sources through the shared base enumerator. The base gets the
 * provider namespace, the name PostgreSql and 5432, the standard PostgreSQL port, and one shared
 * instance is exposed.
 */
namespace Devart.Data.PostgreSql
{
	#region Using Directives

using System.Data.Common;
using System.Data.SqlClient;
using Devart.Common;

#endregion

public class PgSqlDataSourceEnumerator : Devart.Common.DbDataSourceEnumerator
{
  #region Fields

  private static PgSqlDataSourceEnumerator f_instance;

  #endregion

  #region Constructors

  public PgSqlDataSourceEnumerator()
    : base("Devart.Data.PostgreSql", "PostgreSql", 5432)
  {
  }

  #endregion

  #region Properties

  public static PgSqlDataSourceEnumerator Instance
  {
    get
    {
      // Created on the first read of Instance and reused by every later read.
      if (f_instance == null)
      {
        f_instance = new PgSqlDataSourceEnumerator();
      }

      return f_instance;
    }
  }

  #endregion
}

}
