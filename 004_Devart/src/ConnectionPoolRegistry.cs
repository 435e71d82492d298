/*
 * Supplies the PostgreSQL-specific parts that the generic connection pool base class asks for. It
 * parses a connection string into PgSqlConnectionOptions and derives pool sizing from those
 * options. It also hands out the provider factory, the monitor and new inner connections, and runs
 * a ping check. Only one shared instance exists, because the constructor is private.
 */
using Devart.Common;
using Devart.Data.PostgreSql;
using System.Data.Common;

internal class ConnectionPoolRegistry : ConnectionPool
{
	public static ConnectionPoolRegistry Instance = new ConnectionPoolRegistry();

	private ConnectionPoolRegistry()
	{
	}

	~ConnectionPoolRegistry()
	{
		PruneConnections(true);
	}

	protected override ConnectionStringOptionsBase CreateOptions(string optionsString, ConnectionStringOptionsBase parent)
	{
		// The parent argument is ignored, so every options string is parsed fresh.
		return new PgSqlConnectionOptions(optionsString);
	}

	protected override ConnectionOptionsInfo CreateConnectionInfo(ConnectionStringOptionsBase connectionOptions)
	{
		PgSqlConnectionOptions options = (PgSqlConnectionOptions)connectionOptions;
		if (options.Pooling)
		{
			// Minimum and maximum pool size, connection timeout and lifetime are passed straight
			// from the parsed options.
			return new ConnectionOptionsInfo(false, options.MinPoolSize, options.MaxPoolSize, options.ConnectionTimeout, options.ConnectionLifetime, false, true);
		}
		// When pooling=false in the string, no pool settings are produced.
		return null;
	}

	public override DbProviderFactory GetProviderFactory()
	{
		return PgSqlProviderFactory.Instance;
	}

	protected override ConnectionInfoBase CreateAdapterInfo(ConnectionBaseImpl connection)
	{
		return new ConnectionInfo(connection.ServerVersion, connection.ServerVersionNormalized);
	}

	protected override ConnectionBaseImpl CreateConnection(ConnectionStringOptionsBase connectionOptions, object providerFactory, DbConnectionBase externalConnection)
	{
		return new PgSqlInnerConnection((PgSqlConnectionOptions)connectionOptions, externalConnection as PgSqlConnection);
	}

	internal override DbMonitor GetMonitor()
	{
		return PgSqlMonitor.SingletonInstance;
	}

	protected internal override bool IsPooled(ConnectionBaseImpl connection)
	{
		// A connection stays eligible for the pool only if its Ping call returns true.
		return ((PgSqlInnerConnection)connection).Ping();
	}
}
