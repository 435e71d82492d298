using Devart.Data.PostgreSql;
using Devart.DbForge;
using Devart.DbForge.UI;

namespace Devart.DbForge.PostgreSql
{
    /// <summary>
    /// Supports remote connections command line parameters.
    /// </summary>
    public class PgSqlServerConnectableCommandLineHelper : ConnectableCommandLineHelper
    {
        /// <summary>
        /// Hides password.
        /// </summary>
        /// <param name="connectionString">Original connection string.</param>
        /// <param name="databaseName">Database name.</param>
        /// <returns>Updated connection string.</returns>
        public override string AdaptConnectionString(string connectionString, string databaseName, bool includeTypePassword)
        {
            // The password is replaced with a placeholder so the string can be shown on a command
            // line without the real password; databaseName and includeTypePassword are not used
            // here.
            return new PgSqlConnectionStringBuilder(connectionString) { Password = "<type_password_here>" }.ToString();
        }
    }
}
