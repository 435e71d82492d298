/*
 * Manages a connection to a PostgreSQL server whose settings live in a connection string, with the
 * live session held by an inner connection object from the base class and its pool registry.
 * Getters read that inner connection when it exists and otherwise fall back to the parsed options.
 * Many setters close the connection and rewrite a single key through SetProperty, which re-parses
 * the string, puts the current password back in and assigns the result through the
 * ConnectionString setter. One field tracks the open transaction: BeginDbTransaction returns it if
 * set, and Commit and Rollback clear it once their statement has been tried. The SSL, SSH and
 * proxy option objects are built lazily from the options, write their edits back into the string,
 * and are dropped whenever the string is replaced.
 */
using System;
using System.Data;
using System.Data.Common;
using System.ComponentModel;

using Devart.Common;
using Devart.DbForge.Data;

namespace Devart.Data.PostgreSql
{
	/// <summary>
	/// Represents a connection to a PostgreSQL database.
	/// </summary>
	[ResourceKey("PgSqlConnection_Description")]
	public class PgSqlConnection : DbConnectionBase, IDbConnection, ICloneable
	{
		/// <summary>
		/// Keys into the inherited Events handler list; only their reference identity matters, so
		/// each event needs its own distinct object.
		/// </summary>
		private static readonly object InfoMessageEvent = new object();
		private static readonly object NotificationEvent = new object();
		private static readonly object ErrorEvent = new object();

		/// <summary>
		/// The transaction open on this connection, or null. It is assigned through the Transaction
		/// property, read by InTransaction and BeginDbTransaction, and cleared in the finally
		/// blocks of Commit and Rollback.
		/// </summary>
		PgSqlTransaction transaction;

		/// <summary>
		/// Wanted autocommit mode. While it is false on an open connection, AutoCommitToManual
		/// keeps a transaction started.
		/// </summary>
		bool autocommit = true;

		/// <summary>
		/// Seconds given to the COMMIT statement as its CommandTimeout; the CommitTimeout setter
		/// rejects negative values.
		/// </summary>
		int commitTimeout = 0;

		/// <summary>
		/// Created on first alerter use by GetNotificationListener, then stopped and dropped in
		/// Close.
		/// </summary>
		NotificationListener notificationListener;

		/// <summary>
		/// Lazy caches of the SSL, SSH and proxy settings. Null means the getter rebuilds the
		/// object from ConnectionOptions on its next call. The ConnectionString setter nulls all
		/// three, so a cached object cannot outlive the string it was built from.
		/// </summary>
		SslOptions sslOptions = null;
		SshOptions sshOptions = null;
		ProxyOptions proxyOptions = null;

		/// <summary>
		/// Backing delegates for the AuthenticationPrompt and SshHostKeyConfirmation events. They
		/// are kept outside Events so that their accessors can update them with compare-and-swap.
		/// </summary>
		private PgSqlAuthenticationPromptHandler authenticationPromptHandler = null;
		private SshHostKeyConfirmationHandler sshHostKeyConfirmationHandler = null;

		#region ctor

		/// <summary>
		/// Initializes a new instance of the <see cref="PgSqlConnection"/> class.
		/// </summary>
		public PgSqlConnection()
			:
			base(ConnectionPoolRegistry.Instance)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PgSqlConnection"/> class.
		/// </summary>
		/// <param name="connectionString">A connection string that includes the source database name, and other parameters needed for establishing the initial connection.</param>
		public PgSqlConnection(string connectionString)
			:
			this()
		{
			// Goes through the overridden setter, so the three cached option objects start out
			// null.
			ConnectionString = connectionString;
		}

		/// <summary>
		/// Used by Clone; the base constructor decides what is carried over from the source
		/// connection.
		/// </summary>
		internal PgSqlConnection(PgSqlConnection connection)
			:
			base(connection)
		{ }

		#endregion

		/// <summary>
		/// Returns the live inner connection, or throws InvalidOperationException when
		/// InnerConnection is missing or is not a PostgreSQL inner connection. Locking on this
		/// instance serializes the check with other code that locks the same object.
		/// </summary>
		internal PgSqlInnerConnection GetInnerConnection()
		{
			lock (this)
			{
				PgSqlInnerConnection pgSqlInnerConnection = InnerConnection as PgSqlInnerConnection;
				if (pgSqlInnerConnection == null)
					throw new InvalidOperationException(MessageResources.GetString("ConnMustOpen"));
				return pgSqlInnerConnection;
			}
		}

		#region Database properties 

		/// <summary>
		/// Gets or sets a value indicating whether to automatic commit changes.
		/// </summary>
		/// <value><b>true</b> if autocommit the changes made; otherwise, <b>false</b>.</value>
		[Obsolete("Only for PostgreSQL 7.3")]
		[Browsable(false)]
		[DefaultValue(true)]
		[ResourceKey("DbConnectionString_AutoCommit")]
		public bool AutoCommit
		{
			get
			{
				return InternalAutoCommit;
			}
			set
			{
				// Routed through InternalAutoCommit so that a change on an open connection takes
				// effect at once.
				InternalAutoCommit = value;
			}
		}

		internal bool InternalAutoCommit
		{
			get
			{
				return autocommit;
			}
			set
			{
				// Only a real change does anything; assigning the current value never commits or
				// begins a transaction.
				if (autocommit != value)
				{
					autocommit = value;
					// On an open connection, switching to true commits the pending transaction and
					// switching to false starts one. On a closed connection only the flag changes,
					// and Open applies it just for servers older than 7.4.
					if (State == ConnectionState.Open)
						AutoCommitToManual();
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether unicode is used when communicating with the server.
		/// </summary>
		/// <value><b>true</b> if unicode is used when communicating with the server; otherwise, <b>false</b>.</value>
		[Category("Initialization")]
		[DefaultValue(false)]
		[RefreshProperties(RefreshProperties.Repaint)]
		[ResourceKey("DbConnectionString_Unicode")]
		public bool Unicode
		{
			get
			{
				PgSqlInnerConnection pgSqlInnerConnection = (InnerConnection as PgSqlInnerConnection);
				if (pgSqlInnerConnection != null)
				{
					// While open, the answer comes from the server-reported client encoding, not
					// from the option. Only "UTF8" in any letter case counts as Unicode, so for
					// example "utf8" gives true and "LATIN1" gives false.
					if (pgSqlInnerConnection.ClientEncodingName.ToUpper() == "UTF8")
						return true;
					return false;
				}
				PgSqlConnectionOptions options = ConnectionOptions as PgSqlConnectionOptions;
				if (options == null)
					return false;
				return options.Unicode;
			}
			set
			{
				// The comparison goes through the getter, so on an open connection it compares
				// against the live encoding. Close comes first because the new key only applies at
				// the next open.
				if (Unicode != value)
				{
					Close();
					SetProperty("Unicode", value);
				}
			}
		}

		/// <summary>
		/// Gets or sets the character set of the issued queries.
		/// </summary>
		/// <value>The character set name.</value>
		[Category("Initialization")]
		[DefaultValue("")]
		[RefreshProperties(RefreshProperties.Repaint)]
		[ResourceKey("DbConnectionString_CharSet")]
		[MergableProperty(false)]
		[Editor("Devart.Data.PostgreSql.Design.PgSqlConnectionCharSetEditor, Devart.Data.PostgreSql.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		public string Charset
		{
			get
			{
				PgSqlInnerConnection pgSqlInnerConnection = (InnerConnection as PgSqlInnerConnection);
				// An open connection reports the encoding name the server negotiated; a closed one
				// reports the configured character set, or an empty string when there are no
				// options.
				if (pgSqlInnerConnection != null)
					return pgSqlInnerConnection.ClientEncodingName;
				PgSqlConnectionOptions options = ConnectionOptions as PgSqlConnectionOptions;
				if (options == null)
					return "";
				return options.CharacterSet;
			}
			set
			{
				if (Charset != value)
				{
					Close();
					SetProperty("Character Set", value);
				}
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ProtocolVersion ProtocolVersion
		{
			get
			{
				PgSqlInnerConnection pgSqlInnerConnection = (InnerConnection as PgSqlInnerConnection);
				// The negotiated protocol of a live session comes first; Undefined is returned
				// only when there are neither an inner connection nor options.
				if (pgSqlInnerConnection != null)
					return pgSqlInnerConnection.ProtocolVersion;
				PgSqlConnectionOptions options = ConnectionOptions as PgSqlConnectionOptions;
				if (options == null)
					return ProtocolVersion.Undefined;
				return options.Protocol;
			}
		}

		internal bool ForceProtocol20
		{
			get
			{
				// Tests the Ver30 flag bit. Any effective protocol value without that bit, such as
				// a 2.0-only value, forces the 2.0 protocol.
				return (ProtocolVersion & ProtocolVersion.Ver30) == 0;
			}
		}

		#endregion

		#region Additional properties

		/// <summary>
		/// Gets or sets the server parameters required to establish a successful connection.
		/// </summary>
		/// <example>
		/// This example demonstrates how to set up a connection to a local database using port 5432, user id 'admin' and password 'admin'.
		/// <code>
		/// PgSqlConnection connection = new PgSqlConnection();
		/// connection.ConnectionString = "User Id=admin;Password=admin;Host=locahost;Port =5432;";
		/// connection.Open();
		/// </code>
		/// </example>
		///  <example>
		/// This example demonstrates how to set up a connection to a local database using port 5432, user id 'admin' and password 'admin'.
		/// <code>
		/// PgSqlConnection connection = new PgSqlConnection();
		/// connection.UserId="admin";
		/// connection.Password="admin";
		/// connection.Host="locahost";
		/// connection.Port=5432;
		/// connection.Open();
		/// </code>
		/// </example>
		[Editor("Devart.Data.PostgreSql.Design.PgSqlConnectionStringEditor, Devart.Data.PostgreSql.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		[DefaultValue("")]
		[RefreshProperties(RefreshProperties.Repaint)]
		[Category("Data")]
		[ResourceKey("DbConnectionString_ConnectionString")]
		public override string ConnectionString
		{
			get
			{
				return base.ConnectionString;
			}
			set
			{
				base.ConnectionString = value;
				// The caches are cleared after the base setter runs, so their next getter call
				// rebuilds them from the new string. Every SetProperty call ends up here, which is
				// why the Recreate methods keep their options object in a local.
				sslOptions = null;
				sshOptions = null;
				proxyOptions = null;
			}
		}

		[Category("Security")]
		[RefreshProperties(RefreshProperties.Repaint)]
		[ResourceKey("DbConnection_User")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue("")]
		public string UserId
		{
			get
			{
				PgSqlConnectionOptions options = ConnectionOptions as PgSqlConnectionOptions;
				if (options == null)
					return "";
				return options.UserId;
			}
			set
			{
				if (UserId != value)
				{
					// Same pattern as the other setters: an unchanged value is ignored, and a
					// change closes the connection before the single key is rewritten.
					Close();
					SetProperty("User Id", value);
				}
			}
		}

		[Category("Security")]
		[RefreshProperties(RefreshProperties.Repaint)]
		[ResourceKey("DbConnection_Password")]
		[PasswordPropertyText(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue("")]
		public string Password
		{
			get
			{
				PgSqlConnectionOptions options = ConnectionOptions as PgSqlConnectionOptions;
				if (options == null)
					return "";
				// SetProperty copies this value into every rebuilt string itself, so the password
				// carries over each rewrite whatever the ConnectionString getter returns.
				return options.Password;
			}
			set
			{
				if (Password != value)
				{
					Close();
					// Close happens before the rewrite, so the new password only matters for the
					// next open.
					SetProperty("Password", value);
				}
			}
		}

		/// <summary>
		/// Gets or sets the host of the data source to connect to.
		/// </summary>
		/// <value>The host.</value>
		[Category("Source")]
		[DefaultValue("")]
		[RefreshProperties(RefreshProperties.Repaint)]
		[ResourceKey("DbConnectionString_Host")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Editor("Devart.Data.PostgreSql.Design.PgSqlConnectionHostEditor, Devart.Data.PostgreSql.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		public string Host
		{
			get
			{
				PgSqlConnectionOptions options = ConnectionOptions as PgSqlConnectionOptions;
				if (options == null)
					return "";
				// Read from the parsed options even while open, unlike Charset or Database.
				return options.Host;
			}
			set
			{
				if (Host != value)
				{
					Close();
					SetProperty("Host", value);
				}
			}
		}
		/// <summary>
		/// Gets the name of the databse server to connect to.
		/// </summary>
		/// <value>The <see cref="String"/>.</value>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[ResourceKey("DbConnection_DataSource")]
		public override string DataSource
		{
			get
			{
				// Reported as the host setting; the port and the database are not included.
				return Host;
			}
		}

		/// <summary>
		/// Gets or sets the name of the database to connect to.
		/// </summary>
		/// <value>The database name.</value>
		[Category("Source")]
		[Browsable(true)]
		[DefaultValue("")]
		[ResourceKey("DbConnectionString_Database")]
		[MergableProperty(false)]
		[RefreshProperties(RefreshProperties.Repaint)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Editor("Devart.Data.PostgreSql.Design.PgSqlConnectionDatabaseEditor, Devart.Data.PostgreSql.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		public string Database
		{
			get
			{
				return DatabaseInternal;
			}
			set
			{
				DatabaseInternal = value;
			}
		}

		/// <summary>
		/// Gets or sets the schema search path of the connection.
		/// </summary>
		/// <value>The schema name.</value>
		[MergableProperty(false)]
		[Browsable(true)]
		[DefaultValue("")]
		[Category("Source")]
		[ResourceKey("DbConnectionString_InitialSchema")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[RefreshProperties(RefreshProperties.Repaint)]
		[Editor("Devart.Data.PostgreSql.Design.PgSqlConnectionSchemaEditor, Devart.Data.PostgreSql.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		public string Schema
		{
			get
			{
				// While the connection is not closed (and outside the designer), each read runs
				// select current_schema() on the server. The result therefore reflects the
				// session, including changes made by other statements. A closed connection returns
				// the configured Initial Schema instead.
				if (!DesignMode && State != ConnectionState.Closed)
				{
					using (PgSqlCommand command = new PgSqlCommand("select current_schema()", this))
						return Convert.ToString(command.ExecuteScalar());
				}
				PgSqlConnectionOptions options = ConnectionOptions as PgSqlConnectionOptions;
				if (options == null)
					return "";
				return options.Schema;
			}
			set
			{
				if (Schema != value)
				{
					if (!DesignMode && State != ConnectionState.Closed)
					{
						// set_config with false as its third argument changes search_path for the
						// rest of the session rather than only the current transaction. The schema
						// goes in as a bound parameter. This branch leaves the connection string
						// unchanged, so a later reopen uses the stored Initial Schema.
						using (PgSqlCommand command = new PgSqlCommand("select set_config('search_path', :schema, false)", this))
						{
							command.Parameters.AddWithValue("schema", value);
							command.ExecuteNonQuery();
						}
					}
					else
					{
						Close();
						// A closed connection only records the value as Initial Schema for the
						// next open.
						SetProperty("Initial Schema", value);
					}
				}
			}
		}

		protected override string DatabaseInternal
		{
			get
			{
				PgSqlInnerConnection pgSqlInnerConnection = (InnerConnection as PgSqlInnerConnection);
				// A live session reports the database from the inner connection's own options,
				// which reflect what it actually opened.
				if (pgSqlInnerConnection != null)
					return pgSqlInnerConnection.Options.Database;
				PgSqlConnectionOptions options = ConnectionOptions as PgSqlConnectionOptions;
				if (options == null)
					return "";
				return options.Database;
			}
			set
			{
				if (Database != value)
				{
					// An open connection is closed, rewritten and reopened, so ChangeDatabase
					// takes effect at once. The reopen goes through Open, which runs session setup
					// and the autocommit check again. A closed connection only gets its string
					// updated.
					if (State == ConnectionState.Open)
					{
						Close();
						SetProperty("Database", value);
						this.Open();
					} 
					else
						SetProperty("Database", value);
				}
			}
		}

		/// <summary>
		/// Gets or sets the protocol port to use to connect to the server.
		/// </summary>
		/// <value>The port number.</value>
		[Category("Source")]
		[DefaultValue(5432)]
		[RefreshProperties(RefreshProperties.Repaint)]
		[ResourceKey("DbConnectionString_Port")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int Port
		{
			get
			{
				PgSqlConnectionOptions options = ConnectionOptions as PgSqlConnectionOptions;
				if (options == null)
					return 5432;
				return options.Port;
			}
			set
			{
				if (Port != value)
				{
					Close();
					// The default 5432 is written by removing the Port key rather than storing it;
					// the getter then reads the options value. For example, "Host=h;Port=5433" set
					// to 5432 becomes "Host=h" with the current password added, as SetProperty
					// would also do.
					if (value == 5432)
					{
						PgSqlConnectionStringBuilder connStr = new PgSqlConnectionStringBuilder(ConnectionString);
						connStr["Password"] = Password;
						connStr.Remove("Port");
						ConnectionString = connStr.ConnectionString;
					}
					else
						SetProperty("Port", value);
				}
			}
		}

		/// <summary>
		/// Gets or sets the time (in seconds) to wait while trying to establish a connection before terminating the attempt and generating an error.
		/// </summary>
		/// <value>The connection time-out value, in seconds. The default is 15 seconds.</value>
		[Category("Initialization")]
		[DefaultValue(15)]
		[RefreshProperties(RefreshProperties.Repaint)]
		[ResourceKey("DbConnection_ConnectionTimeout")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new int ConnectionTimeout
		{
			get
			{
				return base.ConnectionTimeout;
			}
			set
			{
				// Unlike the other setters, this does not call Close first.
				if (ConnectionTimeout != value)
					SetProperty("Connection Timeout", value);
			}
		}

		protected override int ConnectionTimeoutInternal
		{
			get
			{
				PgSqlConnectionOptions options = ConnectionOptions as PgSqlConnectionOptions;
				// 15 seconds when there are no options, matching the DefaultValue on
				// ConnectionTimeout.
				if (options == null)
					return 15;
				return options.ConnectionTimeout;
			}
		}

		/// <summary>
		/// Gets a string containing the version of the instance of PostgreSQL to which the client is connected.
		/// </summary>
		/// <value>The server version string.</value>
		/// <filterpriority>1</filterpriority>
		[Category("Source")]
		[Browsable(true)]
		[ResourceKey("DbConnectionString_ServerVersion")]
		public new string ServerVersion
		{
			get
			{
				return base.ServerVersion;
			}
		}

		[Category("Initialization")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Editor("Devart.Common.Design.ConnectionStateEditor, Devart.Data.PostgreSql.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		[RefreshProperties(RefreshProperties.Repaint)]
		[ResourceKey("DbConnection_State")]
		[Browsable(true)]
		[DefaultValue(ConnectionState.Closed)]
		public new ConnectionState State
		{
			get
			{
				return base.State;
			}
			set
			{
				// Assignment goes to the base ConnectionStateInternal, which decides what opening
				// or closing that implies.
				base.ConnectionStateInternal = value;
			}
		}

		#endregion

		#region Protocol Methods

		/// <summary>
		/// Opens a database connection with the settings specified by the <see cref="PgSqlConnection.ConnectionString"/> property of the provider-specific Connection object.
		/// </summary>
		public override void Open()
		{
			// Calling Open on an already open connection does nothing.
			if (State != ConnectionState.Open)
			{
				try
				{
					base.Open();
					var inner = GetInnerConnection();
					// InitSession runs only when the inner session is not yet initialized, so an
					// inner connection that already went through it is not set up twice.
					if (!inner.Session.IsInitialized())
						inner.InitSession();
					// This is a string comparison against "07.04", so the normalized version must
					// use the same zero-padded layout to sort correctly. For example, "07.03"
					// sorts before it and gets the autocommit handling, while "09.06" does not.
					if (inner.ServerVersionNormalized.CompareTo("07.04") < 0)
						AutoCommitToManual();
				}
				catch (PgSqlException ex)
				{
					// With local failover enabled, the Error event is not raised here. The
					// exception is rethrown either way.
					if (!LocalFailover)
						OnError(this, ex.Error);
					throw;
				}
			}
		}

		public static void ClearAllPools()
		{
			// Prunes with forced set to false; the registry decides what the forced flag changes.
			ClearAllPools(false);
		}

		public static void ClearAllPools(bool forced)
		{
			// Acts on the same registry instance the default constructor passes to the base class.
			ConnectionPoolRegistry.Instance.PruneConnections(forced);
		}

		public static void ClearPool(PgSqlConnection connection)
		{
			// Prunes only the pool entry that matches this connection.
			ConnectionPoolRegistry.Instance.PruneConnection(connection);
		}


		/// <summary>
		/// Brings the transaction in line with autocommit. Autocommit on with an open transaction
		/// commits it, and autocommit off with none begins one; the other two combinations do
		/// nothing.
		/// </summary>
		void AutoCommitToManual()
		{
			// Called for its check only, so a closed connection throws InvalidOperationException
			// before any statement is sent.
			GetInnerConnection();
			try
			{
				if (autocommit && transaction != null)
					Commit();
				else if (!autocommit && transaction == null)
					BeginTransaction();
			}
			catch (Exception ex)
			{
				// Any failure, not just a server error, is handed to the inner connection as fatal
				// before it is rethrown.
				GetInnerConnection().HandleFatalError(ex);
				throw ex;
			}
		}
		#endregion

		#region Description methods

		protected override System.Data.Common.DbCommand CreateInitializationCommand()
		{
			// Built through CreateCommand so that option defaults apply first, then forced to
			// unprepared execution with the text taken from the options.
			PgSqlCommand command = CreateCommand();
			command.UnpreparedExecute = true;
			command.CommandText = ConnectionOptions.GetInitializationCommand();
			return command;
		}

		#endregion

		#region Transactions

		/// <summary>
		/// Begins a database transaction.
		/// </summary>
		/// <returns>A <see cref="PgSqlTransaction"/> object representing the new transaction.</returns>
		public new PgSqlTransaction BeginTransaction()
		{
			// Unspecified leaves the choice of isolation level to the base class and the server.
			return BeginTransaction(IsolationLevel.Unspecified);
		}

		/// <summary>
		/// Begins a database transaction.
		/// </summary>
		/// <param name="il">The transaction isolation level.</param>
		/// <returns>A <see cref="PgSqlTransaction"/> object representing the new transaction.</returns>
		public new PgSqlTransaction BeginTransaction(IsolationLevel il)
		{
			// The failover scope covers every retry. Each exception asks the failover manager with
			// the Demand cause, and any answer other than Raise loops to try again. A manager that
			// never answers Raise keeps the loop going.
			using (LocalFailoverManager.StartUse(true))
			{
				while (true)
				{
					try
					{
						return (PgSqlTransaction)base.BeginTransaction(il);
					}
					catch (Exception e)
					{
						RetryMode mode = LocalFailoverManager.DoLocalFailoverEvent(this, ConnectionLostCause.Demand, RetryMode.Demand, e);
						if (mode == RetryMode.Raise)
							throw;
					}
				}
			}
		}

		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
		{
			// An existing transaction is handed back instead of starting a nested one, so a second
			// BeginTransaction returns the same object.
			if (transaction != null)
				return transaction;
			return base.BeginDbTransaction(isolationLevel);
		}

		#endregion

		#region Commit and Rollback

		/// <summary>
		/// Gets or sets the time to wait (in seconds) for a commit to complete before generating an error.
		/// </summary>
		/// <value>The commit timeout, in seconds. The default is 0.</value>
		[Browsable(false)]
		public int CommitTimeout
		{
			get
			{
				return commitTimeout;
			}
			set
			{
				// Zero is accepted and is the default; Rollback uses a timeout of 0 no matter what
				// this holds.
				if (value < 0)
					throw new ArgumentException(string.Format("Invalid CommitTimeout value {0}; the value must be >= 0.", value));
				commitTimeout = value;
			}
		}

		/// <summary>
		/// Commits the database transaction.
		/// </summary>
		public void Commit()
		{
			// Throws unless the connection is open. The before-trace and the cleanup below are
			// then skipped.
			Utils.CheckConnectionOpen(this);

			PgSqlMonitor.TraceCommit(MonitorTracePoint.BeforeEvent, this);

			using (LocalFailoverManager.StartUse())
			{
				// COMMIT is sent as a plain statement on this connection, so it works whether the
				// transaction was begun through BeginTransaction or by AutoCommitToManual.
				PgSqlCommand command = new PgSqlCommand("COMMIT", this);
				command.CommandTimeout = CommitTimeout;
				try
				{
					command.ExecuteNonQuery();
				}
				catch (Exception ex)
				{
					PgSqlMonitor.TraceError(ex, this);

					// On failure the order is: trace the error, mark the inner connection as
					// fatal, notify the failover manager with Reconnect and Raise, raise Error for
					// server errors, and rethrow the original exception. The failover manager's
					// answer is not used here.
					PgSqlInnerConnection pgSqlInnerConnection = GetInnerConnection();
					PgSqlException exception = (ex as PgSqlException);
					pgSqlInnerConnection.HandleFatalError(ex);
					LocalFailoverManager.DoLocalFailoverEvent(this, ConnectionLostCause.Reconnect, RetryMode.Raise, ex);
					if (exception != null)
						OnError(this, exception.Error);
					throw;
				}
				finally
				{
					command.Dispose();
					// Cleared even when COMMIT fails, so InTransaction reports false afterwards
					// and the next BeginDbTransaction starts a new transaction.
					transaction = null;
				}
			}

			// Reached only when COMMIT succeeded.
			PgSqlMonitor.TraceCommit(MonitorTracePoint.AfterEvent, this);
		}

		/// <summary>
		/// Rolls back a transaction.
		/// </summary>
		public void Rollback()
		{
			Utils.CheckConnectionOpen(this);

			PgSqlMonitor.TraceRollback(MonitorTracePoint.BeforeEvent, this);

			using (LocalFailoverManager.StartUse())
			{
				PgSqlCommand command = new PgSqlCommand("ROLLBACK", this);
				// Zero regardless of CommitTimeout.
				command.CommandTimeout = 0;
				try
				{
					command.ExecuteNonQuery();
				}
				catch (Exception ex)
				{
					PgSqlMonitor.TraceError(ex, this);

					PgSqlInnerConnection pgSqlInnerConnection = GetInnerConnection();
					PgSqlException exception = ex as PgSqlException;
					pgSqlInnerConnection.HandleFatalError(ex);
					LocalFailoverManager.DoLocalFailoverEvent(this, ConnectionLostCause.Reconnect, RetryMode.Raise, ex);
					if (exception != null)
						OnError(this, exception.Error);
					throw;
				}
				finally
				{
					command.Dispose();
					// Cleared on failure too, as in Commit.
					transaction = null;
				}
			}

			PgSqlMonitor.TraceRollback(MonitorTracePoint.AfterEvent, this);
		}

		#endregion

		#region IDbConnection Members

		IDbCommand IDbConnection.CreateCommand()
		{
			// Goes through the same CreateDbCommand override, so interface callers get the same
			// option defaults.
			return CreateDbCommand();
		}

		/// <summary>
		/// Returns a PgSqlCommand object representing query.
		/// </summary>
		/// <returns>A PgSqlCommand object representing query.</returns>
		public new PgSqlCommand CreateCommand()
		{
			return (PgSqlCommand)(CreateDbCommand());
		}

		protected override DbCommand CreateDbCommand()
		{
			// The base factory creates the command. When options exist, their
			// unprepared-execution, timeout and fetch-all defaults are copied onto it; otherwise
			// the command keeps its own defaults.
			PgSqlCommand command = base.CreateDbCommand() as PgSqlCommand;
			PgSqlConnectionOptions options = ConnectionOptions as PgSqlConnectionOptions;
			if (options != null)
			{
				command.UnpreparedExecute = options.UnpreparedExecute;
				command.CommandTimeout = options.CommandTimeout;
				command.FetchAll = options.DefaultFetchAll;
			}
			return command;
		}

		public object Clone()
		{
			// The copy constructor does the work; the clone is a separate connection object.
			return new PgSqlConnection(this);
		}

		#endregion

		#region Ping

		public bool Ping()
		{
			// GetInnerConnection throws InvalidOperationException on a closed connection, so Ping
			// then throws instead of returning false.
			PgSqlInnerConnection pgSqlInnerConnection = GetInnerConnection();
			return pgSqlInnerConnection != null && pgSqlInnerConnection.Ping();
		}

		#endregion

		#region Additional methods
		void SetProperty(string key, object val)
		{
			// Re-parses the current string and writes the current Password back before setting the
			// one key. The result is assigned through the ConnectionString setter, which also
			// nulls the SSL, SSH and proxy caches. For example, RecreateSslSettings calls this
			// seven times and restores its object from a local at the end.
			PgSqlConnectionStringBuilder tss = new PgSqlConnectionStringBuilder(ConnectionString);
			tss["Password"] = Password;
			tss[key] = val;
			ConnectionString = tss.ConnectionString;
		}

		/// <summary>
		/// Gets provider factory.
		/// </summary>
		protected override DbProviderFactory DbProviderFactory
		{
			get
			{
				// Factories and builders obtained from this connection come from the single
				// PostgreSQL provider factory instance.
				return PgSqlProviderFactory.Instance;
			}
		}

		#endregion

		#region Overrides
		protected internal override bool InTransaction()
		{
			// Based only on the tracked field, not on the server's transaction state.
			return (this.transaction != null);
		}

		protected override bool IsConnectionLostError(Exception e)
		{
			PgSqlException postgreSQLException = e as PgSqlException;
			// Only a PgSqlException that PgSqlUtils judges fatal counts as a lost connection;
			// other exception types never do.
			return (postgreSQLException != null && PgSqlUtils.IsFatalError(postgreSQLException));
		}

		public override void Close()
		{
			try
			{
				// The listener is stopped before the base close. If Stop throws, the field keeps
				// the old listener, yet base.Close still runs from the finally block.
				if (notificationListener != null)
				{
					notificationListener.Stop();
					notificationListener = null;
				}
			}
			finally
			{
				base.Close();
			}
		}

		/// <summary>
		/// The metadata collections (PgSqlMetaDataCollectionNames) from the server's catalogs.
		/// </summary>
		public override DataTable GetSchema(string collectionName, string[] restrictionValues)
		{
			Utils.CheckConnectionOpen(this);
			// Requires an open connection, and each call builds a new metadata reader over it.
			return new PgSqlMetaData(this).GetSchema(collectionName, restrictionValues);
		}

		public override DataTable GetSchema(string collectionName)
		{
			return GetSchema(collectionName, null);
		}

		public override DataTable GetSchema()
		{
			// Both arguments are null; PgSqlMetaData decides what an absent collection name
			// returns.
			return GetSchema(null, null);
		}

		/// <summary>
		/// The connection alerters register on.
		/// </summary>
		internal PgSqlConnection ProviderSpecificConnection
		{
			get { return this; }
		}

		internal void AddAlerter(string[] names, PgSqlAlerterAlertEventHandler onAlert, PgSqlAlerterErrorEventHandler onError)
		{
			// Creates the listener on first use. After Close drops it, the next call creates a
			// fresh one.
			GetNotificationListener().Listen(names, onAlert, onError);
		}

		internal void RemoveAlerter(string[] names, PgSqlAlerterAlertEventHandler onAlert, PgSqlAlerterErrorEventHandler onError)
		{
			GetNotificationListener().Unlisten(names, onAlert, onError);
		}

		internal NotificationListener GetNotificationListener()
		{
			// Lazy creation; this is not locked, unlike GetInnerConnection.
			if (notificationListener == null)
				notificationListener = new NotificationListener(this);
			return notificationListener;
		}
		#endregion

		#region Events

		/// <summary>
		/// Occurs when the server retrieve additional information about the execution of the SQL statement.
		/// </summary>
		[ResourceKey("PgSqlConnection_InfoMessage")]
		public event PgSqlInfoMessageEventHandler InfoMessage
		{
			// Subscriptions go into the base Events list under the static key objects.
			add { Events.AddHandler(InfoMessageEvent, value); }
			remove { Events.RemoveHandler(InfoMessageEvent, value); }
		}

		[ResourceKey("PgSqlConnection_Notification")]
		public event PgSqlNotificationEventHandler Notification
		{
			add { Events.AddHandler(NotificationEvent, value); }
			remove { Events.RemoveHandler(NotificationEvent, value); }
		}


		/// <summary>
		/// Occurs when the server retrieve error.
		/// </summary>
		[ResourceKey("PgSqlConnection_Error")]
		public event PgSqlErrorEventHandler Error
		{
			add { Events.AddHandler(ErrorEvent, value); }
			remove { Events.RemoveHandler(ErrorEvent, value); }
		}

		#endregion

		#region Event Triggering

		internal void OnNotification(int pid, string message, string payload)
		{
			// The handler is looked up on each raise; null means there are no subscribers and
			// nothing happens.
			PgSqlNotificationEventHandler handler = (PgSqlNotificationEventHandler)Events[NotificationEvent];
			if (handler != null)
				handler(this, new PgSqlNotificationEventArgs(pid, message, payload));
		}

		internal void OnInfoMessage(PgSqlErrorCollection errors)
		{
			PgSqlInfoMessageEventHandler handler = (PgSqlInfoMessageEventHandler)Events[InfoMessageEvent];
			if (handler != null)
				handler(this, new PgSqlInfoMessageEventArgs(errors));
		}

		internal void OnError(object sender, PgSqlError error)
		{
			// The sender is passed through as given; Open, Commit and Rollback pass this
			// connection.
			PgSqlErrorEventHandler handler = (PgSqlErrorEventHandler)Events[ErrorEvent];
			if (handler != null)
				handler(sender, new PgSqlErrorEventArgs(error));
		}

		internal void OnAuthenticationPrompt(string user, string prompt, string[] promptDescription, string[] promptHints)
		{
			// The arguments are built even when no handler is subscribed. If there is none,
			// promptHints stays as it came in.
			PgSqlAuthenticationPromptEventArgs eventArgs = new PgSqlAuthenticationPromptEventArgs(user, prompt, promptDescription, promptHints);
			if (authenticationPromptHandler != null)
			{
				authenticationPromptHandler(this, eventArgs);
				// The caller reads the answers back from the array it passed.
				if (eventArgs.Responses != null && promptHints != null)
					Array.Copy(eventArgs.Responses, promptHints, Math.Min(eventArgs.Responses.Length, promptHints.Length));
			}
		}

		internal void OnSshHostKeyConfirmation(string warning, string host, int port, string keyType, string md5Fingerprint, string sha1Fingerprint, ref SshHostKeyConfirmation confirmation)
		{
			SshHostKeyConfirmationEventArgs eventArgs = new SshHostKeyConfirmationEventArgs(warning, host, port, keyType, md5Fingerprint, sha1Fingerprint, confirmation);
			if (sshHostKeyConfirmationHandler != null)
			{
				sshHostKeyConfirmationHandler(this, eventArgs);
				// Without a subscriber the ref value keeps what the caller passed in. With one, it
				// takes whatever the handler left in the arguments.
				confirmation = eventArgs.Confirmation;
			}
		}

		#endregion

		#region Overrides
		public override void ChangeDatabase(string databaseName)
		{
			// Goes through the Database property, so an open connection is closed and reopened on
			// the new database.
			Database = databaseName;
		}

		internal PgSqlTransaction Transaction
		{
			get
			{
				return transaction;
			}
			set
			{
				// Set without checks; an existing value is simply replaced.
				transaction = value;
			}
		}

		protected override void Reconnect()
		{
			// The inner connection's internals are closed first, then a full Close and Open
			// follows, which runs session setup and the autocommit check again.
			PgSqlInnerConnection pgSqlInnerConnection = (InnerConnection as PgSqlInnerConnection);
			if (pgSqlInnerConnection != null)
				pgSqlInnerConnection.CloseInternals();

			this.Close();
			this.Open();
		}

		protected override void DoErrorEvent(Exception ex)
		{
			// Only PgSqlException raises Error; other exceptions raise nothing here.
			PgSqlException exception = ex as PgSqlException;
			if (exception != null)
				OnError(this, exception.Error);
		}

		#endregion

		#region AppFailover

		[RefreshProperties(RefreshProperties.Repaint)]
		[DefaultValue(false)]
		[Category("Initialization")]
		[ResourceKey("PgSqlConnection_LocalFailover")]
		public new bool LocalFailover
		{
			// Open reads this to decide whether to suppress the Error event.
			get { return base.LocalFailover; }
			set { base.LocalFailover = value; }
		}

		[ResourceKey("PgSqlConnection_ConnectionLost")]
		public new event ConnectionLostEventHandler ConnectionLost
		{
			add { base.ConnectionLost += value; }
			remove { base.ConnectionLost -= value; }
		}

		#endregion

		#region SSL

		[ResourceKey("DbConnection_AuthenticationPrompt")]
		public event PgSqlAuthenticationPromptHandler AuthenticationPrompt
		{
			add
			{
				PgSqlAuthenticationPromptHandler eventHandler2;
				// Lock-free add: combine with a snapshot, then swap only if the field still holds
				// that snapshot. Otherwise retry with the newer value, so a concurrent add or
				// remove is not lost.
				PgSqlAuthenticationPromptHandler eventHandler = authenticationPromptHandler;
				do
				{
					eventHandler2 = eventHandler;
					PgSqlAuthenticationPromptHandler handler3 = (PgSqlAuthenticationPromptHandler)Delegate.Combine(eventHandler2, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<PgSqlAuthenticationPromptHandler>(ref authenticationPromptHandler, handler3, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
			remove
			{
				PgSqlAuthenticationPromptHandler eventHandler2;
				// Same compare-and-swap loop as add, using Delegate.Remove.
				PgSqlAuthenticationPromptHandler eventHandler = authenticationPromptHandler;
				do
				{
					eventHandler2 = eventHandler;
					PgSqlAuthenticationPromptHandler handler3 = (PgSqlAuthenticationPromptHandler)Delegate.Remove(eventHandler2, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<PgSqlAuthenticationPromptHandler>(ref authenticationPromptHandler, handler3, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
		}

		[ResourceKey("DbConnection_SshHostKeyConfirmation")]
		public event SshHostKeyConfirmationHandler SshHostKeyConfirmation
		{
			add
			{
				SshHostKeyConfirmationHandler eventHandler2;
				// Same compare-and-swap pattern as the authentication prompt event.
				SshHostKeyConfirmationHandler eventHandler = sshHostKeyConfirmationHandler;
				do
				{
					eventHandler2 = eventHandler;
					SshHostKeyConfirmationHandler handler3 = (SshHostKeyConfirmationHandler)Delegate.Combine(eventHandler2, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<SshHostKeyConfirmationHandler>(ref sshHostKeyConfirmationHandler, handler3, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
			remove
			{
				SshHostKeyConfirmationHandler eventHandler2;
				SshHostKeyConfirmationHandler eventHandler = sshHostKeyConfirmationHandler;
				do
				{
					eventHandler2 = eventHandler;
					SshHostKeyConfirmationHandler handler3 = (SshHostKeyConfirmationHandler)Delegate.Remove(eventHandler2, value);
					eventHandler = System.Threading.Interlocked.CompareExchange<SshHostKeyConfirmationHandler>(ref sshHostKeyConfirmationHandler, handler3, eventHandler2);
				}
				while (eventHandler != eventHandler2);
			}
		}

		[RefreshProperties(RefreshProperties.Repaint)]
		[Browsable(true)]
		[ResourceKey("")]
		[Category("Security")]
		public SslOptions SslOptions
		{
			get
			{
				// Built from the options on first read and subscribed to, so edits made on the
				// returned object are written back into the connection string.
				if (sslOptions == null)
				{
					var options = ConnectionOptions as PgSqlConnectionOptions;
					if (options == null)
						sslOptions = new SslOptions();
					else
						sslOptions = new SslOptions(
							options.SslCipherList,
							options.SslCaCert,
							options.SslCert,
							options.SslKey,
							options.SslMode,
							options.SslTlsProtocol,
							options.SslOld);
					sslOptions.PropertyChanged += new SslOptionChangedHandler(sslOptions_PropertyChanged);
				}

				return sslOptions;
			}

			set
			{
				// The subscription moves from the old object to the new one before every SSL key
				// is rewritten from the new value. Assigning null writes the disabled defaults.
				if (sslOptions != value)
				{
					if (sslOptions != null)
						sslOptions.PropertyChanged -= new SslOptionChangedHandler(sslOptions_PropertyChanged);

					if (value != null)
						value.PropertyChanged += new SslOptionChangedHandler(sslOptions_PropertyChanged);

					sslOptions = value;
					RecreateSslSettings();
				}
			}
		}

		void RecreateSslSettings()
		{
			// Closes first, then writes all seven SSL keys. A null settings object writes SSL
			// disabled with empty paths and Old false.
			Close();

			SslOptions settings = sslOptions;

			SetProperty("SSLMode", (settings != null) ? settings.SslMode : SslMode.Disable);
			SetProperty("SSL Cipher List", (settings != null) ? settings.CipherList : string.Empty);
			SetProperty("SSL CA Cert", (settings != null) ? settings.CACert : string.Empty);
			SetProperty("SSL Cert", (settings != null) ? settings.Cert : string.Empty);
			SetProperty("SSL Key", (settings != null) ? settings.Key : string.Empty);
			SetProperty("SSL TLS Protocol", (settings != null) ? settings.TlsProtocol : string.Empty);
			SetProperty("SSL Old", settings != null && settings.Old);

			// The object is kept only if it is null or reports IsConfigured. An unconfigured one
			// is dropped and unsubscribed, so the next get rebuilds it from the string. The
			// reassignment is needed because each SetProperty nulled the field.
			if (settings == null || settings.IsConfigured())
			{
				this.sslOptions = settings;
				return;
			}

			sslOptions = null;
			settings.PropertyChanged -= new SslOptionChangedHandler(sslOptions_PropertyChanged);
		}

		void sslOptions_PropertyChanged(string propertyName, object propertyValue)
		{
			Close();

			SslOptions settings = sslOptions;
			// The key name comes from the options object itself and is used directly as the
			// connection string key.
			SetProperty(propertyName, propertyValue);

			if (settings == null || settings.IsConfigured())
			{
				this.sslOptions = settings;
				return;
			}

			sslOptions = null;
			settings.PropertyChanged -= new SslOptionChangedHandler(sslOptions_PropertyChanged);
		}

		void ResetSsl()
		{
			// Clearing the field before recreating writes the disabled SSL defaults.
			sslOptions = null;
			RecreateSslSettings();
		}

		bool ShouldSerializeSsl()
		{
			// True only for a cached object that reports IsConfigured.
			return sslOptions != null && sslOptions.IsConfigured();
		}

		#endregion

		#region SSH

		[RefreshProperties(RefreshProperties.Repaint)]
		[Category("Security")]
		[ResourceKey("")]
		[Browsable(true)]
		public SshOptions SshOptions
		{
			get
			{
				// Built lazily from the options and subscribed to, as the SSL options are.
				if (sshOptions == null)
				{
					var options = ConnectionOptions as PgSqlConnectionOptions;
					if (options == null)
						sshOptions = new SshOptions();
					else
						sshOptions = new SshOptions(
							options.SshHost,
							options.SshPort,
							options.SshUser,
							options.SshPassword,
							options.SshCipherList,
							options.SshPrivateKey,
							options.SshPassphrase,
							options.SshAuthenticationType,
							options.SshHostKey,
							options.SshStrictHostKeyChecking);
					sshOptions.PropertyChanged += new SshOptionChangedHandler(sshOptions_PropertyChanged);
				}

				return sshOptions;
			}

			set
			{
				if (sshOptions != value)
				{
					if (sshOptions != null)
						sshOptions.PropertyChanged -= new SshOptionChangedHandler(sshOptions_PropertyChanged);

					if (value != null)
						value.PropertyChanged += new SshOptionChangedHandler(sshOptions_PropertyChanged);

					sshOptions = value;
					RecreateSshSettings();
				}
			}
		}

		void RecreateSshSettings()
		{
			Close();

			SshOptions settings = sshOptions;

			// A null settings object writes empty strings, port 22, password authentication and
			// strict host key checking off.
			SetProperty("SSH Host", (settings == null) ? string.Empty : settings.Host);
			SetProperty("SSH User", (settings == null) ? string.Empty : settings.User);
			SetProperty("SSH Port", (settings == null) ? 22 : settings.Port);
			SetProperty("SSH Password", (settings == null) ? string.Empty : settings.Password);
			SetProperty("SSH Cipher List", (settings == null) ? string.Empty : settings.CipherList);
			SetProperty("SSH Private Key", (settings == null) ? string.Empty : settings.PrivateKey);
			SetProperty("SSH Passphrase", (settings == null) ? string.Empty : settings.Passphrase);
			SetProperty("SSH Authentication Type", (settings == null) ? SshAuthenticationType.Password : settings.AuthenticationType);
			SetProperty("SSH Host Key", (settings == null) ? string.Empty : settings.HostKey);
			SetProperty("SSH Strict Host Key Checking", settings != null && settings.StrictHostKeyChecking);

			// Same keep-or-drop rule as the SSL options, based on IsConfigured.
			if (settings == null || settings.IsConfigured())
			{
				this.sshOptions = settings;
				return;
			}

			sshOptions = null;
			settings.PropertyChanged -= new SshOptionChangedHandler(sshOptions_PropertyChanged);
		}

		void sshOptions_PropertyChanged(string propertyName, object propertyValue)
		{
			Close();

			SshOptions settings = sshOptions;
			// The changed key is written on its own; the local keeps the object across the cache
			// reset that SetProperty triggers.
			SetProperty(propertyName, propertyValue);

			if (settings == null || settings.IsConfigured())
			{
				this.sshOptions = settings;
				return;
			}

			sshOptions = null;
			settings.PropertyChanged -= new SshOptionChangedHandler(sshOptions_PropertyChanged);
		}

		void ResetSsh()
		{
			sshOptions = null;
			RecreateSshSettings();
		}

		bool ShouldSerializeSsh()
		{
			// True only for a cached object that reports IsConfigured.
			return sshOptions != null && sshOptions.IsConfigured();
		}

		#endregion

		#region Proxy

		[Category("Tunneling")]
		[Browsable(true)]
		[ResourceKey("DbConnection_ProxyOptions")]
		[RefreshProperties(RefreshProperties.Repaint)]
		public ProxyOptions ProxyOptions
		{
			get
			{
				if (proxyOptions == null)
				{
					// Built lazily from the options, with host, port, user and password.
					PgSqlConnectionOptions options = ConnectionOptions as PgSqlConnectionOptions;
					if (options != null)
						proxyOptions = new ProxyOptions(options.ProxyHost, options.ProxyPort, options.ProxyUser, options.ProxyPassword);
					else
						proxyOptions = new ProxyOptions();
					proxyOptions.PropertyChanged += new ProxyOptionsPropertyChanged(proxyOptions_PropertyChanged);
				}

				return proxyOptions;
			}

			set
			{
				if (proxyOptions != value)
				{
					if (proxyOptions != null)
						proxyOptions.PropertyChanged -= new ProxyOptionsPropertyChanged(proxyOptions_PropertyChanged);

					if (value != null)
						value.PropertyChanged += new ProxyOptionsPropertyChanged(proxyOptions_PropertyChanged);

					proxyOptions = value;
					RecreateProxySettings();
				}
			}
		}

		void RecreateProxySettings()
		{
			Close();

			ProxyOptions settings = proxyOptions;

			SetProperty("Proxy Host", (settings == null) ? string.Empty : settings.Host);
			// A null settings object writes empty strings and port 3128.
			SetProperty("Proxy Port", (settings == null) ? 3128 : settings.Port);
			SetProperty("Proxy User", (settings == null) ? string.Empty : settings.User);
			SetProperty("Proxy Password", (settings == null) ? string.Empty : settings.Password);
			// Unlike the SSL and SSH options, keeping the object depends on ShouldSerialize rather
			// than IsConfigured.
			if (settings == null || settings.ShouldSerialize())
			{
				this.proxyOptions = settings;
				return;
			}

			proxyOptions = null;
			settings.PropertyChanged -= new ProxyOptionsPropertyChanged(proxyOptions_PropertyChanged);
		}

		void proxyOptions_PropertyChanged(string propertyName, object propertyValue)
		{
			Close();

			ProxyOptions settings = proxyOptions;
			SetProperty(propertyName, propertyValue);

			// Same keep-or-drop rule after writing the single changed key.
			if (settings == null || settings.ShouldSerialize())
			{
				this.proxyOptions = settings;
				return;
			}

			proxyOptions = null;
			settings.PropertyChanged -= new ProxyOptionsPropertyChanged(proxyOptions_PropertyChanged);
		}

		void ResetProxyOptions()
		{
			// Clearing the field before recreating writes the empty proxy defaults.
			proxyOptions = null;
			RecreateProxySettings();
		}

		bool ShouldSerializeProxyOptions()
		{
			// True only for a cached object whose ShouldSerialize reports true.
			return proxyOptions != null && proxyOptions.ShouldSerialize();
		}

		#endregion

		#region Debugger support

		[DefaultValue("")]
		[Browsable(false)]
		public new string Name
		{
			// Forwarded to the base class and hidden from the property browser.
			get { return base.Name; }
			set { base.Name = value; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public new object Owner
		{
			// Forwarded to the base class and excluded from designer serialization.
			get { return base.Owner; }
			set { base.Owner = value; }
		}

		#endregion Debugger support
	}
}
