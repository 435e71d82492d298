/*
 * Adapts a generic data-connection layer to PostgreSQL by creating provider connections, commands,
 * adapters, scripts and editable data tables, and by keeping a lazily filled collection of
 * database objects. Database objects come from a metadata query run by CreateObject into
 * mDatabases. FindDatabase searches that collection first and fills it on demand, and the
 * name-splitting and describe helpers build on FindDatabase. Data tables borrow a locked pooled
 * connection for each row update and release it after the update. Database-name lookups are
 * serialized on SyncRoot and structure lookups on StructureSyncRoot, and setting a new connection
 * string empties the database collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text;

using Devart.Common;

using Devart.Data.PostgreSql;

using Devart.DbForge.Data;
using Devart.DbForge.DbObjects;
using Devart.DbForge.DbObjects.PostgreSql;
using Devart.DbForge.Utils;

using Devart.Shell;
using Devart.Shell.Common;

namespace Devart.DbForge.PostgreSql
{
	/// <summary>
	/// Data connection support for PostgreSQL database.
	/// </summary>
	public class PgSqlDataConnectionSupport : DataConnectionSupport
	{
		/// <summary>
		/// Placeholder host used when a connection string has no host, both when comparing logins
		/// and when building the default display name.
		/// </summary>
		public const string LocalServerName = "(local)";

		/// <summary>
		/// Database objects for this connection, filled through CreateDatabases when first needed
		/// and emptied in SetConnectionString.
		/// </summary>
		DbObjectExtendedCollection mDatabases;

		/// <summary>
		/// Result of the last successful GetDatabaseNames query, read and written under SyncRoot;
		/// null means nothing is cached yet.
		/// </summary>
		private volatile string[] databaseNames;

		/// <summary>
		/// Initializes a new instance of the <see cref="PgSqlDataConnectionSupport"/> class.
		/// </summary>
		public PgSqlDataConnectionSupport()
			: base(Constants.PgSqlProviderId)
		{
			// The collection calls CreateDatabases whenever it has to populate itself.
			mDatabases = new DbObjectExtendedCollection(this, GlossaryRes.Databases, new CreateObjectsDelegate(CreateDatabases), null);
		}

		[Browsable(false)]
		internal DbObjectCollection Databases { get { return mDatabases; } }
		/// <summary>
		/// The server information object is created on first access and stored through the base
		/// setter, so later reads return the same instance.
		/// </summary>
		public override IServerInformation ServerInformation
		{
			get
			{
				if (base.ServerInformation == null)
					this.ServerInformation = new PgSqlServerInformation(this);
				return base.ServerInformation;
			}
		}

		/// <summary>
		/// A password prompt is suppressed when the connection string enables integrated security;
		/// if the string cannot be parsed (ArgumentException), the base decision is used unchanged.
		/// </summary>
		public override bool PromptForPassword
		{
			get
			{
				try
				{
					var connStrBuilder = new PgSqlConnectionStringBuilder(this.ConnectionString);
					return base.PromptForPassword && !connStrBuilder.IntegratedSecurity;
				}
				catch (ArgumentException)
				{
					return base.PromptForPassword;
				}
			}
		}

		/// <summary>
		/// After the base open, the server is checked for support; an unsupported server is closed
		/// again and reported with its version, host and port.
		/// </summary>
		public override void Open()
		{
			base.Open();
			if (IsOpen && !IsServerConnectionSupported(ServerInformation))
			{
				var con = this.NonexclusiveConnection as PgSqlConnection;
				Close();
				// The connection is read for host and port before Close, and an empty version
				// string is shown as 'N/A'.
				throw new MessageException(string.Format(PgSqlSR.ServerVersionNotSupported, string.IsNullOrEmpty(ServerInformation.ServerVersion)
					? "'N/A'" : ServerInformation.ServerVersion, con.Host, con.Port));
			}
		}

		/// <summary>
		/// Only the password is reported, and only when it is explicitly present in the connection
		/// string; otherwise the entry's value is null.
		/// </summary>
		public override Dictionary<string, string> GetSecurityInfo()
		{
			var csBuilder = new PgSqlConnectionStringBuilder(ConnectionString);
			return new Dictionary<string, string>(1)
			{
				{ "Password", csBuilder.ShouldSerialize("Password") ? csBuilder.Password : null }
			};
		}

		/// <summary>
		/// Returns the array of database names.
		/// </summary>
		/// <param name="command">command to use</param>
		/// <param name="forceUpdate">specifies whether it is required to update names</param>
		/// <returns>the array of database instance names or an empty array if there is no open connection</returns>
		public override string[] GetDatabaseNames(IDbCommandExtension command, bool forceUpdate)
		{
			// A closed connection yields an empty array and leaves the cache untouched.
			if (this.IsOpen)
			{
				lock (this.SyncRoot)
				{
					List<string> names = new List<string>();

					// Without forceUpdate, a cached array is returned as is, so repeated calls
					// cost no query.
					if (!forceUpdate && databaseNames != null)
						return databaseNames;

					// Clearing first means that if the query throws, nothing is cached and the
					// next call queries again.
					this.databaseNames = null;

					// The wait indicator is started here and stopped in the finally block, even
					// when the query fails.
					ServiceManager.Wait.Start();
					try
					{
						string sql = MetadataSql.GetDatabasesText(this.ServerInformation);
						// A caller-supplied command runs the query directly; otherwise the helper
						// runs it through this object's own connection and feeds the reader to the
						// callback.
						if (command != null)
						{
							using (IDataReader reader = QueryHelper.ExecuteReader(command, sql, this.ServerInformation))
								while (reader.Read())
									names.Add(reader.GetString(0));
						}
						else
							QueryHelper.ExecuteReader(this, sql, delegate(IDataReader reader)
							{
								while (reader.Read())
									names.Add(reader.GetString(0));
							});
					}
					finally
					{
						ServiceManager.Wait.Stop();
					}

					this.databaseNames = names.ToArray();
					return this.databaseNames;
				}
			}
			else
				return new string[0];
		}

		public override DataSet CreateDataSet()
		{
			return new PgSqlDataSet();
		}

		/// <summary>
		/// Creates <see cref="PgSqlDataTable"/> instance.
		/// </summary>
		/// <returns></returns>
		public override IDbDataTable CreateDataTable()
		{
			// The table sends each change immediately (no cached updates), fetches rows
			// incrementally, returns provider-specific types, overwrites on conflicts and quotes
			// identifiers.
			PgSqlDataTable result = new PgSqlDataTable();
			result.CachedUpdates = false;
			result.FetchAll = false;
			//DbDataTable's extended properties
			result.GetInfo().DataConnectionSupport = this;
			result.ReturnProviderSpecificTypes = true;
			result.ConflictOption = ConflictOption.OverwriteChanges;
			result.Quoted = true;
			// After each row is sent, the connection locked in RowUpdating is unlocked and
			// detached from the select command, so the table holds no pooled connection between
			// updates; this applies only while CachedUpdates is off.
			result.RowUpdated += delegate(object sender, PgSqlRowUpdatedEventArgs e)
			{
				PgSqlDataTable table = (PgSqlDataTable)e.Row.Table;
				if (!table.CachedUpdates)
				{
					IDataConnectionSupport support = (IDataConnectionSupport)table.GetInfo().DataConnectionSupport;
					if (support != null)
					{
						support.UnlockIDbConnection(table.SelectCommand.Connection);
						table.SelectCommand.Connection = null;
					}
				}
			};
			// Before each row is sent, the support is opened and a connection is locked and
			// attached. If the table's database differs from the connection's current one
			// (compared case-insensitively), the connection switches to it. With no support
			// attached, a NoConnection error is thrown.
			result.RowUpdating += delegate(object sender, PgSqlRowUpdatingEventArgs e)
			{
				PgSqlDataTable table = (PgSqlDataTable)e.Row.Table;
				if (!table.CachedUpdates)
				{
					IDataConnectionSupport support = (IDataConnectionSupport)table.GetInfo().DataConnectionSupport;
					if (support != null)
					{
						support.Open();
						table.SelectCommand.Connection = (PgSqlConnection)support.LockIDbConnection();
						if (!string.IsNullOrEmpty(table.GetInfo().Database))
						{
							string dbName = table.GetInfo().Database;
							if (!string.IsNullOrEmpty(dbName) && !string.Equals(dbName, table.SelectCommand.Connection.Database, StringComparison.InvariantCultureIgnoreCase))
								table.SelectCommand.Connection.ChangeDatabase(dbName);
						}
					}
					else
					{
						table.SelectCommand.Connection = null;
						throw new MessageException(Devart.DbForge.DbErrorsRes.NoConnection);
					}
				}
			};
			result.FillError += ProcessTableFillError;
			return result;
		}

		/// <summary>
		/// Relays server info messages from every connection made by CreateIDbConnection, through
		/// PgSqlInfoMessage.
		/// </summary>
		public event PgSqlInfoMessageEventHandler InfoMessage;

		/// <summary>
		/// For each requested type in turn, the name is split into parts, the database is resolved,
		/// and the name is rebuilt from validated parts before the type is handled. The db variable
		/// is passed by reference and keeps its value from one type to the next.
		/// </summary>
		public override IDbObject CreateObjectByType(string fullName, bool cacheObject, bool describe, bool throwError, string parentType, params string[] types)
		{
			IDbObject resultObject = null;
			Exception ex = null;

			ISchemaObjectNameConverter converter = ServiceManager.Container.Resolve<ISchemaObjectNameConverter>();
			PgSqlDatabase db = null;
			foreach (string type in types)
			{
				string[] blocks;

				const char dot = '.';

				try
				{
					// find the database
					blocks = SplitNameToBlocks(fullName, type, ref db);
					// When SplitNameToBlocks did not set db, the first part is looked up as a
					// database name; an empty first part means no database was selected.
					if (db == null)
						if (!string.IsNullOrEmpty(blocks[0]))
							db = (PgSqlDatabase)FindDatabase(blocks[0], null);
						else
							throw new MessageException(DbErrorsRes.DbObject_NoDatabaseSelected);

					// A name with fewer than two parts ends the loop here, and resultObject keeps
					// its current value.
					if (blocks.Length < 2)
						break;

					// Each non-empty part is validated and joined with dots; an empty part is
					// skipped, so "db..t" becomes "db.t".
					fullName = string.Empty;
					if (blocks.Length > 0 && blocks[0].Length > 0)
						fullName += converter.Validate(blocks[0], ValidateOptions.ThreePartQualifiedName);
					if (blocks.Length > 1 && blocks[1].Length > 0)
						fullName += dot + converter.Validate(blocks[1], ValidateOptions.ThreePartQualifiedName);
					if (blocks.Length > 2 && blocks[2].Length > 0)
						fullName += dot + converter.Validate(blocks[2], ValidateOptions.ThreePartQualifiedName);
				}
				catch (DbException e)
				{
					Tracer.WriteException(e);
					resultObject = null;
					ex = e;
					break;
				}
				catch (MessageException e)
				{
					Tracer.WriteException(e);
					resultObject = null;
					ex = e;
					break;
				}

				switch (type)
				{
					case ObjectTypeKind.Database:
						resultObject = DbObjectManager.GetObject(fullName, typeof(PgSqlDatabase), Container, blocks[0], this, ServerInformation);
						if (describe)
							DescribeObject(ref resultObject, ref ex, "Minimal");
						break;

					// Any type without a case throws NotImplementedException, which this method
					// does not catch.
					default:
						throw new NotImplementedException();
				};
			}

			return resultObject;
		}

		/// <summary>
		/// A null result is turned into an ArgumentException so the catch treats it like any other
		/// failure: it is rethrown when throwError is set and otherwise gives null.
		/// </summary>
		public override IDbObject DescribeDatabaseObject(string name, bool throwError, params string[] types)
		{
			IDbObject result = null;
			try
			{
				result = CreateObjectByType(name, true, true, throwError, null, types);
				if (result == null)
					throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, DbErrorsRes.ObjectNotExists, name));
			}
			catch
			{
				if (throwError)
					throw;
				result = null;
			}
			return result;
		}

		public override IDbCommandExtension CreateCommand(string commandText)
		{
			return TuneCommand(new PgSqlCommand(commandText));
		}

		public override IDbDataAdapterExtension CreateDataAdapter()
		{
			return new PgSqlDataAdapter();
		}
		public override IDbScript CreateScript(string scriptText)
		{
			return new PgSqlScript(scriptText, null);
		}

		/// <summary>
		/// Generated statements quote identifiers, matching the quoted data tables.
		/// </summary>
		public override IDbCommandBuilder CreateCommandBuilder()
		{
			PgSqlCommandBuilder builder = new PgSqlCommandBuilder();
			builder.Quoted = true;
			return builder;
		}

		/// <summary>
		/// A trivial query round-trip; a broken connection surfaces as the exception thrown by
		/// ExecuteNonQuery.
		/// </summary>
		public override void Ping()
		{
			this.ExecuteNonQuery("SELECT ''");
		}

		/// <summary>
		/// Only a PgSqlException whose SQLSTATE is in class 08 (connection exception) is fatal. For
		/// example, "08006" is fatal, while "42P01" or an empty code is not. Any other exception
		/// type is never fatal.
		/// </summary>
		public override bool IsFatalError(Exception e)
		{
			PgSqlException pgSqlExp = e as PgSqlException;

			// http://www.postgresql.org/docs/9.0/static/errcodes-appendix.html
			// 08 – Connection Exception
			return pgSqlExp != null
				&& !string.IsNullOrEmpty(pgSqlExp.ErrorCode)
				&& pgSqlExp.ErrorCode.StartsWith("08");
		}

		/// <summary>
		/// Each new connection has local failover enabled, reports connection loss to
		/// connection_Failover, and forwards info messages to InfoMessage subscribers.
		/// </summary>
		public override IDbConnectionExtension CreateIDbConnection()
		{
			var result = new PgSqlConnection { ConnectionString = this.ConnectionString, LocalFailover = true };
			result.ConnectionLost += this.connection_Failover;
			result.InfoMessage += PgSqlInfoMessage;
			return result;
		}

		/// <summary>
		/// CanShowCurrentSchema is true only when a database is set; unrecognized names go to the
		/// base class.
		/// </summary>
		public override object GetProperty(string propertyName)
		{
			switch (propertyName)
			{
				case "CanShowCurrentSchema":
					return !String.IsNullOrEmpty(this.Database);
				case "Databases":
					return this.mDatabases;
				case "Unicode":
				case "CanShowAllSchemas":
					return true;
			}

			return base.GetProperty(propertyName);
		}

		/// <summary>
		/// This overload returns null for every property name and argument list.
		/// </summary>
		public override object GetProperty(string propertyName, params object[] args)
		{
			return null;
		}

		/// <summary>
		/// The cache and its subcollections are searched first without opening anything. On a miss,
		/// the connection is opened outside the lock, and the collection is filled if needed and
		/// searched in depth. As a last resort, a name equal to the current database is described
		/// directly, with errors suppressed.
		/// </summary>
		public override IDbObject FindDatabase(string databaseName, IDbCommandExtension command)
		{
			lock (StructureSyncRoot)
			{
				int index = mDatabases.IndexOf(databaseName);
				if (index > -1)
					return mDatabases[index] as PgSqlDatabase;

				// search in children collections
				PgSqlDatabase result = mDatabases.FindInSubCollection(databaseName) as PgSqlDatabase;
				if (result != null)
					return result;
			}

			// Open runs between the two locked sections, so StructureSyncRoot is not held while
			// connecting.
			this.Open();

			lock (StructureSyncRoot)
			{
				ArrayList allCollections = new ArrayList();
				try
				{
					if (!mDatabases.Filled)
						mDatabases.CreateChildren(allCollections, command, true, this.SchemaType, null);
					PgSqlDatabase db = FindDatabaseInternal(allCollections, databaseName, command);
					if (db != null)
						return db;

					if (string.Compare(this.Database, databaseName, true) == 0)
						return (PgSqlDatabase)this.DescribeDatabaseObject(databaseName, false, ObjectTypeKind.Database);

					return null;
				}
				finally
				{
					allCollections.Clear();
				}
			}
		}

		/// <summary>
		/// Support depends on the current ServerInformation reporting the "SupportPgSqlServer"
		/// property.
		/// </summary>
		protected override bool IsServerConnectionSupported(IServerInformation serverInformation)
		{
			return ServerInformation.IsPropertySupported("SupportPgSqlServer");
		}

		/// <summary>
		/// Searches level by level. All direct items of the list are checked first, and a name
		/// match is case-insensitive; a null dbName matches the first database found. Nested
		/// collections are set aside, then each is expanded with CreateChildren (not forced) and
		/// searched recursively. For example, in [collectionA, dbX], dbX is checked before
		/// collectionA is expanded.
		/// </summary>
		PgSqlDatabase FindDatabaseInternal(IList list, string dbName, IDbCommandExtension command)
		{
			List<IDbObjectCollection> levelCollections = new List<IDbObjectCollection>();
			for (int i = 0; i < list.Count; i++)
			{
				PgSqlDatabase db = null;
				IDbObjectCollection collection = list[i] as IDbObjectCollection;
				if (collection != null)
				{
					levelCollections.Add(collection);
					continue;
				}

				db = list[i] as PgSqlDatabase;
				if (db != null)
				{
					if (dbName == null || string.Compare(db.Name, dbName, true) == 0)
						return db;
				}
			}

			foreach (IDbObjectCollection collection in levelCollections)
			{
				ArrayList allCollections = new ArrayList();
				collection.CreateChildren(allCollections, command, false, this.SchemaType, null);
				PgSqlDatabase db = FindDatabaseInternal(allCollections, dbName, command);
				if (db != null)
					return db;
			}

			return null;
		}

		/// <summary>
		/// Two logins match when user, host, port and database all compare equal. An empty host on
		/// either side becomes "(local)" first, and ports are compared as their string forms.
		/// </summary>
		public override bool LoginEquivalentTo(string connectionString)
		{
			var otherBuilder = new PgSqlConnectionStringBuilder(connectionString);
			if (string.IsNullOrEmpty(otherBuilder.Host))
				otherBuilder.Host = PgSqlDataConnectionSupport.LocalServerName;

			var ownBuilder = new PgSqlConnectionStringBuilder(this.ConnectionString);
			if (string.IsNullOrEmpty(ownBuilder.Host))
				ownBuilder.Host = PgSqlDataConnectionSupport.LocalServerName;

			return Devart.Common.Utils.Compare(ownBuilder.UserId, otherBuilder.UserId, false)
				&& Devart.Common.Utils.Compare(ownBuilder.Host, otherBuilder.Host, true)
				&& Devart.Common.Utils.Compare(ownBuilder.Port.ToString(), otherBuilder.Port.ToString(), false)
				&& Devart.Common.Utils.Compare(ownBuilder.Database, otherBuilder.Database, true);
		}

		/// <summary>
		/// The copy gets its own empty database collection from the constructor, and CopyTo then
		/// transfers the remaining state.
		/// </summary>
		public override object Clone()
		{
			PgSqlDataConnectionSupport support = new PgSqlDataConnectionSupport();
			this.CopyTo(support);
			return support;
		}

		/// <summary>
		/// No connection options are changed for PostgreSQL.
		/// </summary>
		protected override void OverrideConnectionOptions(System.Data.Common.DbConnectionStringBuilder connectionStringBuilder) { }

		/// <summary>
		/// A non-empty database replaces the Database value in the given connection string; an
		/// empty one is left to the base class.
		/// </summary>
		protected override string CreateConnectionStringForDatabase(string database, string connectionString)
		{
			if (String.IsNullOrEmpty(database))
				return base.CreateConnectionStringForDatabase(database, connectionString);

			PgSqlConnectionStringBuilder connString = new PgSqlConnectionStringBuilder(connectionString);
			connString.Database = database;
			return connString.ToString();
		}

		/// <summary>
		/// The string is normalized through the builder before being stored. Cached database
		/// objects are dropped because they belong to the previous connection.
		/// </summary>
		protected override void SetConnectionString(string newConnectionString)
		{
			PgSqlConnectionStringBuilder builder = new PgSqlConnectionStringBuilder(newConnectionString);
			base.SetConnectionString(builder.ToString());
			this.mDatabases.Clear();
		}

		protected override bool IsFatalError(DbConnectionErrorEventArgs e)
		{
			return this.IsFatalError(e.Exception);
		}

		/// <summary>
		/// A child that is not a DbObject is rejected. An empty collection or an index past the end
		/// appends. For example, with 3 databases, index 5 appends and index 1 inserts before the
		/// second.
		/// </summary>
		protected override void DoInsertChild(int index, object child)
		{
			DbObject dbObject = child as DbObject;
			if (dbObject == null)
				throw new ArgumentNullException("child");

			if (mDatabases.Count == 0 || index > mDatabases.Count)
			{
				mDatabases.Add(dbObject);
				return;
			}

			mDatabases.Insert(index, dbObject);
		}

		/// <summary>
		/// An open connection has its transaction rolled back and skips base handling. If the
		/// rollback throws, the connection is removed from the pool instead, again skipping base
		/// handling. Only a connection that is not open goes to the base class.
		/// </summary>
		protected override void OnIDbConnectionUnlocking(IDbConnection connection, bool restoreDatabase)
		{
			bool done = false;
			if (connection.State == ConnectionState.Open)
			{
				try
				{
					((PgSqlConnection)connection).Rollback();
					done = true;
				}
				catch
				{
					this.RemoveIDbConnection(connection);
					return;
				}
			}
			if (!done)
				base.OnIDbConnectionUnlocking(connection, restoreDatabase);
		}

		/// <summary>
		/// The database is never restored when a connection is unlocked.
		/// </summary>
		protected override bool IsDatabaseRestoreNeeded(IDbConnection connection, bool restoreDatabase)
		{
			return false;
		}

		/// <summary>
		/// With no connection and nothing open, the database is switched by rewriting Database in
		/// the stored connection string instead of on a live connection.
		/// </summary>
		protected override void ChangeDatabaseInternal(IDbConnection connection, string databaseName)
		{
			if (connection == null && !this.IsOpen)
			{
				PgSqlConnectionStringBuilder builder = new PgSqlConnectionStringBuilder(this.ConnectionString);
				builder.Database = databaseName;
				this.ConnectionString = builder.ConnectionString;
				return;
			}
			base.ChangeDatabaseInternal(connection, databaseName);
		}

		/// <summary>
		/// Builds "database.host[:port]", using "(local)" when there is no host and omitting the
		/// PostgreSQL default port 5432. For example, database "sales" on "db1" at port 5433 gives
		/// "sales.db1:5433", and no database on the default host and port gives "(local)".
		/// </summary>
		protected override string GetDefaultNameInternal()
		{
			PgSqlConnection connection = this.NonexclusiveConnection as PgSqlConnection;
			if (connection == null)
				return base.GetDefaultNameInternal();

			StringBuilder sb = new StringBuilder();
			if (!string.IsNullOrEmpty(connection.Database))
				sb.AppendFormat("{0}.", connection.Database);
			sb.Append(!string.IsNullOrEmpty(connection.DataSource) ? connection.DataSource : PgSqlDataConnectionSupport.LocalServerName);
			if (connection.Port != 5432)
				sb.AppendFormat(":{0}", connection.Port);
			return sb.ToString();
		}

		/// <summary>
		/// Lexer for PostgreSQL syntax that skips whitespace and comments, so only significant
		/// tokens are inspected.
		/// </summary>
		private Lexer NewLexer(string sql)
		{
			return new Lexer(sql, PgSqlLexem.symbols, PgSqlLexem.keywords, LexerBehavior.SkipWhitespaces | LexerBehavior.SkipComments);
		}

		/// <summary>
		/// Population callback for mDatabases; loads database objects through the object manager's
		/// cache.
		/// </summary>
		void CreateDatabases(IList list, IDbCommandExtension command, bool force, SchemaType schemaType, IAsyncOperation asyncOperation)
		{
			this.CreateObject(Devart.DbForge.DbObjectTypes.Database, list, command, force, schemaType, asyncOperation, true);
		}

		/// <summary>
		/// When the command or its connection is missing, this method opens the support, creates
		/// the command, locks a connection, and unlocks it in the finally block. A connection
		/// supplied by the caller is left for the caller to manage. Cancellation is checked after
		/// the query and before each row.
		/// </summary>
		void CreateObject(Devart.DbForge.DbObjectTypes types, IList list, IDbCommandExtension command, bool force, SchemaType schemaType, IAsyncOperation asyncOperation, bool useCache)
		{
			IDataReader reader = null;
			bool managedCommand = command == null || command.Connection == null;
			try
			{
				if (managedCommand)
				{
					this.Open();
					if (command == null)
						command = (IDbCommandExtension)this.CreateCommand(string.Empty);
					if (command.Connection == null)
						command.Connection = (IDbConnection)this.LockIDbConnection();
				}

				string metadataCommandValue = MetadataSql.GetDatabasesText(this.ServerInformation, types);
				reader = QueryHelper.ExecuteReader(command, metadataCommandValue, this.ServerInformation);
				if (asyncOperation != null && asyncOperation.CancelRequested)
					throw new OperationCanceledException();

				if (reader != null)
				{
					DbObjectManager manager = (DbObjectManager)this.DbObjectManager;
					// One scratch database object is renamed for each row only to compute the
					// FullName used as the cache key.
					PgSqlDatabase tmpDatabase = new PgSqlDatabase(this.Container, string.Empty, this, this.ServerInformation);
					while (reader.Read())
					{
						if (asyncOperation != null && asyncOperation.CancelRequested)
							throw new OperationCanceledException();
						tmpDatabase.Name = reader.GetString(0);
						var database = useCache
							? (PgSqlDatabase)manager.GetObject(tmpDatabase.FullName, typeof(PgSqlDatabase), this.Container, tmpDatabase.Name, this, this.ServerInformation)
							: (PgSqlDatabase)Activator.CreateInstance(typeof(PgSqlDatabase), this.Container, tmpDatabase.Name, this, this.ServerInformation);
						// A Fictive object was just created by the manager, so it is marked
						// Actual; an object that already existed is marked Refreshing.
						bool isNew = database.ObjectState == DbObjectState.Fictive;
						database.InitializeFromReader(reader);
						if (useCache)
						{
							if (isNew)
								manager.SetObjectCacheState(database, CacheItemState.Actual);
							else
								manager.SetObjectCacheState(database, CacheItemState.Refreshing);
						}
						// Any children already loaded on the database are cleared before it is
						// added to the list.
						database.ClearChildren();
						list.Add(database);
					}
				}
			}
			finally
			{
				if (reader != null && !reader.IsClosed)
					reader.Close();
				if (managedCommand && command != null && command.Connection != null)
					this.UnlockIDbConnection(command.Connection);
			}
		}

		/// <summary>
		/// Describes the item partially. Database and message errors are recorded in ex, and
		/// NotExistedException clears the item without touching ex. Whenever ex ends up non-null,
		/// including a value passed in, it is traced and the item becomes null.
		/// </summary>
		private void DescribeObject(ref IDbObject item, ref Exception ex, params string[] data)
		{
			if (item == null)
				return;

			try
			{
				item.PartialDescribe(false, data);
				ex = null;
			}
			catch (DbException e)
			{
				ex = e;
			}
			catch (NotExistedException)
			{
				item = null;
			}
			catch (MessageException e)
			{
				ex = e;
			}

			if (ex != null)
			{
				Tracer.WriteException(ex);
				item = null;
			}
		}

		/// <summary>
		/// An empty name throws NotExistedException. For the Database type only the first part is
		/// returned. Other types need at least two parts, whose first part must resolve to a
		/// database through FindDatabase; db is set to that database. Two or three parts are
		/// returned as they are, for example "sales.public.orders". Four parts are accepted only
		/// for sub-object types such as columns, indexes, keys, constraints, triggers, parameters
		/// and statistics. Anything else throws NotExistedException.
		/// </summary>
		private string[] SplitNameToBlocks(string fullName, string type, ref PgSqlDatabase db)
		{
			if (string.IsNullOrEmpty(fullName))
				throw new NotExistedException("Unknown");

			ISchemaObjectNameConverter converter = ServiceManager.Container.Resolve<ISchemaObjectNameConverter>();
			fullName = converter.Validate(fullName, true);
			string[] blocks = converter.Split(fullName);

			if (type == ObjectTypeKind.Database)
				return new string[]
				{
					blocks[0]
				};

			bool useDefaultDatabase = false;
			if ((blocks.Length == 2) && useDefaultDatabase)
			{
				return new string[]
				{
					Database,
					blocks[0],
					blocks[1]
				};
			}

			if ((blocks.Length > 2) || (blocks.Length > 1 && !useDefaultDatabase))
			{
				db = (PgSqlDatabase)FindDatabase(blocks[0], null);
				if (db == null)
					throw new NotExistedException(fullName);

				if (blocks.Length == 2 || blocks.Length == 3)
					return blocks;
				if (blocks.Length == 4)
				{
					if (
						ObjectTypeKind.Column == type
						|| ObjectTypeKind.Index == type
						|| ObjectTypeKind.XmlIndex == type
						|| ObjectTypeKind.SpatialIndex == type
						|| ObjectTypeKind.UniqueKey == type
						|| "Primary" == type
						|| ObjectTypeKind.CheckConstraint == type
						|| ObjectTypeKind.DefaultConstraint == type
						|| ObjectTypeKind.ForeignKey == type
						|| ObjectTypeKind.Trigger == type
						|| ObjectTypeKind.Parameter == type
						|| ObjectTypeKind.Statistics == type
						)
						return blocks;
				}
			}

			throw new NotExistedException(fullName);
		}

		private void PgSqlInfoMessage(object sender, PgSqlInfoMessageEventArgs args)
		{
			if (InfoMessage != null)
				InfoMessage(sender, args);
		}

		/// <summary>
		/// Returns false when the first token is an identifier other than SELECT, for example
		/// "UPDATE t SET ...". A leading USE first advances until a symbol is current or the next
		/// token is an identifier, so "USE sales" ends on "sales" and returns false. A statement
		/// whose first token is not an identifier returns true.
		/// </summary>
		protected override bool CanReexecute(string statement)
		{
			var lexer = NewLexer(statement);
			if (lexer.GetNextToken().Type == TokenType.Identifier)
			{
				if (lexer.Current.ToString().ToUpperInvariant() == "USE")
					do { } while (lexer.Current.Type != TokenType.Symbol && lexer.GetNextToken().Type != TokenType.Identifier);
				if (lexer.Current.Type == TokenType.Identifier
					&& lexer.Current.ToString().ToUpperInvariant() != "SELECT"
				)
				{

					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Children are not built here; databases are listed through the mDatabases collection.
		/// </summary>
		public override void CreateChildren(System.Collections.IList list, IDbCommandExtension command, bool force, SchemaType schemaType, IAsyncOperation asyncOperation)
		{
			throw new NotSupportedException();
		}
		/// <summary>
		/// Clearing is delegated to the database collection's own ClearChildren.
		/// </summary>
		public override void ClearChildren()
		{
			this.mDatabases.ClearChildren();
		}
	}
}
