/*
 * Customises how PostgreSQL errors are reported. When a PgSqlException carries both a message and
 * a detail message, they are shown on two lines. Any other exception, and any ProxyException, is
 * handled by the base class's rules.
 */
using System;
using Devart.Data.PostgreSql;
using Devart.DbForge;
using Devart.Common;

namespace Devart.DbForge.PostgreSql
{
	public class PgSqlProviderErrorHandler : ProviderErrorHandler
	{
		public PgSqlProviderErrorHandler(object databaseProviderModule)
			: base(databaseProviderModule)
		{
		}

		public override string GetCustomMessage(Exception ex)
		{
			var pgSqlException = ex as PgSqlException;
			// Both texts must be non-empty; if either is missing, the base message is used instead
			// of a half-filled pair.
			if (pgSqlException != null && pgSqlException.Error != null && !string.IsNullOrEmpty(pgSqlException.Error.Message) && !string.IsNullOrEmpty(pgSqlException.Error.DetailMessage))
			{
				return string.Format("{0}{1}{2}", pgSqlException.Error.Message, Environment.NewLine, pgSqlException.Error.DetailMessage);
			}
			return base.GetCustomMessage(ex);
        }

        public override bool IsMessageException(object sender, Exception ex)
        {
            // ProxyException is treated as a message exception in addition to whatever the base
            // class already accepts.
            return base.IsMessageException(sender, ex) || ex is ProxyException;
        }
	}
}
