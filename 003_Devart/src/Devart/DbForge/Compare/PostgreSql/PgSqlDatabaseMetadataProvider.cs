/*
 * Lists the schemas of a PostgreSQL database and builds the provider's display name from the
 * connection string. GetSchemas opens the connection, runs the schema query chosen for the server,
 * and collects schema names as dictionary keys with empty values. CancelSchemasDecribe can be
 * called from another thread. It sets a flag that the reader loop checks before each row, and it
 * reports whether the connection was still being opened.
 */
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Devart.Data.PostgreSql;
using Devart.DbForge.PostgreSql;
using Devart.DbForge.Utils;

namespace Devart.DbForge.Compare.PostgreSql
{
	public class PgSqlDatabaseMetadataProvider : DatabaseMetadataProvider, ISchemaMetadataProvider
	{
		private bool _cancelGetSchemas;
		/// <summary>
		/// True only while Open is running, so a cancel request can tell whether schema reading has
		/// started yet.
		/// </summary>
		private volatile bool _connectionIsOpening;
		private object _dataSource;

		#region Constructors
		public PgSqlDatabaseMetadataProvider()
		{
		}

		public PgSqlDatabaseMetadataProvider(string databaseName, IDataConnectionSupport connectionSupport)
			: base(databaseName, connectionSupport)
		{
		}

		public PgSqlDatabaseMetadataProvider(string databaseName, IDataConnectionSupport connectionSupport, object dataSource)
			: this(databaseName, connectionSupport)
		{
			_dataSource = dataSource;
		}
		#endregion

		public override string Name
		{
			get
			{
				PgSqlConnectionStringBuilder connection = new PgSqlConnectionStringBuilder(connectionSupport.ConnectionString);
				// Host and port come from the connection string rather than the live connection;
				// an empty string fills the fourth format argument.
				return string.Format(CultureInfo.CurrentCulture, PgSqlCompareSR.MetadataProviderNameFormat, schemaName, connection.Host, connection.Port, string.Empty);
			}
		}

		public object DataSource
		{
			get { return _dataSource; }
		}

		#region GetSchemas
		public IDictionary<string, string> GetSchemas(bool forceUpdate)
		{
			// An invalid provider yields null, not an empty dictionary.
			if (!IsValid)
				return null;

			IDictionary<string, string> result = new Dictionary<string, string>();
			try
			{
				_connectionIsOpening = true;
				connectionSupport.Open();
				_connectionIsOpening = false;

				string querySchemas = PgMetadataSql.GetQuerySchema(connectionSupport.ServerInformation);
				QueryHelper.ExecuteReader(connectionSupport, string.Format(CultureInfo.InvariantCulture, querySchemas), delegate(IDataReader reader)
				{
					// A cancel stops the loop between rows, and the schemas read so far are still
					// returned.
					while (!_cancelGetSchemas && reader.Read())
					{
						// Dictionary.Add throws if the query returns the same schema name twice.
						result.Add(reader.GetString(reader.GetOrdinal("object_name")), string.Empty);
					}
				});
			}
			finally
			{
				// The cancel flag is cleared on every exit, so a cancel cannot carry over into the
				// next call.
				_cancelGetSchemas = false;
			}

			return result;
		}
		#endregion

		#region CancelSchemasDecribe
		public bool CancelSchemasDecribe()
		{
			// While Open is still running this returns false. The flag is still set, so once the
			// open finishes the loop stops before its first row.
			bool result = !_connectionIsOpening;
			_cancelGetSchemas = true;
			return result;
		}
		#endregion
	}
}
