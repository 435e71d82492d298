/*
 * Reads PostgreSQL query results forward-only. A reader wraps one protocol Command, pulls rows
 * from it in batches or, under SequentialAccess, column by column from the stream. It converts raw
 * column bytes through one PgSqlValueReader per column. FetchBatch runs the command and builds
 * those converters; Read and NextResult then move through buffered rows and result sets, passing
 * failures to the connection's failover and error hooks. The value getters go through
 * CheckAccessorArgs and the private GetBytes, which chooses buffered or streamed access.
 * GetSchemaTable builds a schema table from parsed SQL, catalog queries under KeyInfo and wire
 * field descriptors, and caches it per result index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using Devart.Common;

namespace Devart.Data.PostgreSql
{
	/// <summary>
	/// Represents a read-forward-only cursor over a PostgreSQL database.
	/// </summary>
	public class PgSqlDataReader: DbDataReaderBase, IDataReader
	{
		/// <summary>
		/// Null when the reader was built from an inner connection alone; Read, NextResult and
		/// DescribeRowType then skip their failover, error and lookup steps, and Close notifies the
		/// inner connection instead.
		/// </summary>
		private PgSqlConnection connection;
		private PgSqlInnerConnection innerConnection;
		/// <summary>
		/// The protocol-level result: it buffers fetched rows, exposes field descriptors and
		/// statement texts, and in sequential mode streams the columns of the current row.
		/// </summary>
		private Command resultSet;
		/// <summary>
		/// Cache of built schema tables, one DataTable per result set, looked up by position with
		/// the result set's GetResultIndex; BuildSchemaTable appends to it and returns an entry
		/// once the list is long enough.
		/// </summary>
		private ArrayList columnInfos;
		private int recordsAffected;
		/// <summary>
		/// Index of the current row inside the buffered batch: -1 before the first Read of a result
		/// set, and set to 0 when a new batch is fetched.
		/// </summary>
		private int resultSetIndex;
		/// <summary>
		/// Rows requested per Fetch; 0 makes ReadInternal grow the batch size with each fetch, and
		/// SchemaOnly forces 1.
		/// </summary>
		private int fetchSize;
		/// <summary>
		/// Command text as given; BuildSchemaTable parses or splits it to find base tables and
		/// columns.
		/// </summary>
		private string queryString;
		/// <summary>
		/// Decides whether BuildSchemaTable treats the text as SQL or as a procedure or table name.
		/// </summary>
		private CommandType commandType;
		/// <summary>
		/// Per-result-set SQL texts, filled lazily by ParseStatements, TryLoadStatements or a split
		/// on ';', and indexed by GetResultIndex in BuildSchemaTable.
		/// </summary>
		private string[] queryStrings;
		/// <summary>
		/// Held weakly, so an open reader does not keep its command reachable.
		/// </summary>
		private WeakReference commandReference;
		/// <summary>
		/// One value reader per column of the current result set, rebuilt by FetchBatch and
		/// NextResult and cleared by Close; value getters index it by column ordinal.
		/// </summary>
		private PgSqlValueReader[] converters;
		/// <summary>
		/// Counts fetches made while fetchSize is 0, so each later batch asks for 100 more rows
		/// than the last, up to 1000.
		/// </summary>
		private int fetchedRowsAmount;
		/// <summary>
		/// Sequential-access position inside the current column; ReadSequentialBytes and
		/// ReadSequentialChars use it to reject offsets before data already consumed.
		/// </summary>
		private long streamPosition;
		/// <summary>
		/// Ordinal of the column the sequential stream is positioned at; columns before it can no
		/// longer be read in the current row.
		/// </summary>
		private int lastCalledColumn;
		/// <summary>
		/// Set once a Read finds no more rows; it starts true so EndOfData holds until FetchBatch
		/// or NextResult opens a result set.
		/// </summary>
		private bool eofFetched = true;
		/// <summary>
		/// Bytes of the current streamed column still unread: -1 until its length is known, and 0
		/// for a NULL column so chunked reads return 0.
		/// </summary>
		private long realColumnLength = -1;
		/// <summary>
		/// True until the first Read of a result set completes; in sequential mode that Read
		/// returns true without calling MoveToNextRow.
		/// </summary>
		private bool firstRead = true;
		/// <summary>
		/// Wire length of the current streamed column: UNKNOWN_COLUMN_NUMBER until read,
		/// UNKNOWN_COLUMN_LENGTH for NULL, otherwise the byte count.
		/// </summary>
		private int columnLength = UNKNOWN_COLUMN_NUMBER;

		/// <summary>
		/// Copies the command's text, type, fetch size and connection so later work needs only a
		/// weak reference to the command. Nothing is executed here; converters stay null until
		/// FetchBatch runs.
		/// </summary>
		internal PgSqlDataReader(PgSqlCommand command, Command resultSet, CommandBehavior behavior) : base(behavior)
		{
			this.queryString = command.CommandText;
			this.resultSet = resultSet;
			this.commandType = command.CommandType;
			this.fetchSize = command.FetchSize;
			this.connection = command.Connection;
			this.innerConnection = this.connection.GetInnerConnection();
			columnInfos = new ArrayList();
			this.resultSetIndex = -1;
			commandReference = new WeakReference(command);
		}

		/// <summary>
		/// Builds a reader over an inner connection only: no command text or PgSqlConnection is
		/// kept, the fetch size starts at 100, and Close reports back through ReaderClosed.
		/// </summary>
		internal PgSqlDataReader(PgSqlInnerConnection innerConnection, Command resultSet) : base(CommandBehavior.Default)
		{
			this.resultSet = resultSet;
			this.fetchSize = 100;
			this.connection = null;
			this.innerConnection = innerConnection;
			columnInfos = new ArrayList();
			this.resultSetIndex = -1;
		}

		~PgSqlDataReader()
		{
			Dispose(false);
		}

		void IDisposable.Dispose()
		{
			Dispose(true);
		}

		internal PgSqlConnection Connection
		{
			get { return connection; }
		}

		internal Command ResultSet
		{
			get { return resultSet; }
		}

		/// <summary>
		/// Checks only that the reader is open and that the index is below the current field count;
		/// unlike CheckAccessorArgs it needs no buffered row, so metadata calls work before Read.
		/// </summary>
		private void VerifyColumnIndex(int columnIndex)
		{
			if (closed)
				throw new InvalidOperationException(String.Format(MessageResources.GetString("DataReaderClosed"), "access column"));

			if (resultSet == null || columnIndex >= resultSet.GetFieldCount())
				throw new IndexOutOfRangeException();
		}

		/// <summary>
		/// Guards the value getters: the reader must be open, the index below the field count, and
		/// the result set must hold rows; an empty result raises DataReaderNoData instead of
		/// returning a default.
		/// </summary>
		private void CheckAccessorArgs(int columnIndex, string methodName)
		{
			if (closed)
				throw new InvalidOperationException(String.Format(MessageResources.GetString("DataReaderClosed"), methodName));

			if (resultSet == null || columnIndex >= resultSet.GetFieldCount())
				throw new IndexOutOfRangeException();

			if ((resultSet == null) || resultSet.IsEmpty())
			{
				throw new InvalidOperationException(MessageResources.GetString("DataReaderNoData"));
			}
		}

		/// <summary>
		/// Opens the result with fetch size 0, which lets ReadInternal grow each later batch unless
		/// the result is fetch-all.
		/// </summary>
		internal void LoadFirstBatch()
		{
			FetchBatch(0);
		}

		/// <summary>
		/// Runs the result set and readies the reader. Fetch size and prefetch are chosen only
		/// while the result set is not yet active, so later calls reapply the size stored the first
		/// time. SchemaOnly forces a one-row fetch without prefetch. Any failure in setup or
		/// Execute resets the protocol before the original exception is rethrown.
		/// </summary>
		internal void FetchBatch(int fetchSize)
		{
			try
			{
				if (!this.resultSet.IsActive())
				{
					this.fetchedRowsAmount = 0;
					if (this.resultSet.IsFetchAll())
					{
						this.fetchSize = 0;
					}
					else
					{
						this.fetchSize = fetchSize;
					}

					// SchemaOnly Mode
					if (IsCommandBehavior(CommandBehavior.SchemaOnly))
					{
						// SchemaOnly needs only the column descriptions, so prefetch is disabled
						// and one row per fetch is requested; ReadInternal returns false in this
						// mode anyway.
						this.resultSet.SetPrefetch(false);
						this.fetchSize = 1;
						this.resultSet.SetFetchSize(1);
					}
				}

				// Set the fetch size
				this.resultSet.SetFetchSize(this.fetchSize);

				// Applied on every call before Execute, so the result set streams or buffers
				// according to IsSeqAccessMode.
				this.resultSet.SetSequentialAccess(IsSeqAccessMode);

				this.resultSet.Execute();
			}
			catch
			{
				this.resultSet.GetProtocol().Reset();
				throw;
			}

			// Converters are rebuilt from the field descriptors after each successful execute;
			// closed and eofFetched are cleared only here, so a failed FetchBatch leaves them as
			// they were.
			converters = ReadColumnInfos(this.resultSet.GetFields());

			recordsAffected = this.resultSet.GetRecordsAffected();
			closed = false;
			eofFetched = false;
		}

		// Check if we should read row by row in seq. acces mode
		private bool IsSeqAccessMode
		{
			get
			{
				// SchemaOnly takes precedence over SequentialAccess: with both flags no rows are
				// read, so buffered mode is kept.
				return IsCommandBehavior(CommandBehavior.SequentialAccess) &&
					!IsCommandBehavior(CommandBehavior.SchemaOnly);
			}
		}

		/// <summary>
		/// Builds one value reader per field. The parameter hides the columnInfos field; only the
		/// array passed in is touched. On servers whose normalized version is at least "08.01" two
		/// type oids are renumbered first (30 to 10001, 1186 to 10000). Each oid is then mapped to
		/// a PgSqlType and the row and varchar cases adjusted.
		/// </summary>
		private PgSqlValueReader[] ReadColumnInfos(FieldDescriptor[] columnInfos)
		{
			PgSqlValueReader[] result = null;
			if (columnInfos != null)
			{
				// The comparison works on zero-padded version strings, so "09.06" or "12.00" is at
				// or above "08.01" while "07.04" is not; a reader without a PgSqlConnection never
				// renumbers.
				bool handleInetNet = (this.connection != null &&
					this.connection.InnerConnection.ServerVersion != null &&
					string.Compare(this.connection.InnerConnection.ServerVersionNormalized, "08.01") >= 0);
				result = new PgSqlValueReader[columnInfos.Length];
				for (int i = 0; i < columnInfos.Length; i++)
				{
					if (handleInetNet)
					{
						if (columnInfos[i].TypeOid == 30)
							columnInfos[i].TypeOid = 10001;
						else if (columnInfos[i].TypeOid == 1186)
							columnInfos[i].TypeOid = 10000;
					}

					PgSqlType realType = TypeMapper.ToPgSqlType(columnInfos[i].TypeOid, this.connection);
					// A user type the driver has not met yet is described when its column arrives,
					// so a composite reads as a row; a row without a layout (a record) reads as its
					// text.
					if (realType == PgSqlType.VarChar && columnInfos[i].TypeOid >= FirstUserOid && TypeMapper.GetTypeName(columnInfos[i].TypeOid) == "unknown" && DescribeRowType(columnInfos[i].TypeOid) != null)
						realType = PgSqlType.Row;
					else if (realType == PgSqlType.Row && PgSqlRowType.GetNotAnonymous(columnInfos[i].TypeOid) == null)
						realType = PgSqlType.VarChar;

					// The value reader gets the adjusted type while DataTypeOid is passed
					// unchanged, along with a flag that is true when the field's Format is 0;
					// ColumnType records the adjusted type for GetColumnType and for the GetBytes
					// and GetChars type checks.
					result[i] = PgSqlValueReader.CreateFromReaderOptions(
						this.connection, realType, columnInfos[i].DataTypeOid,
						columnInfos[i].Format == 0, this.innerConnection);
					result[i].ColumnType = realType;
				}
			}
			return result;
		}


		// The oids below are the server's own types.
		private const int FirstUserOid = 16384;

		/// <summary>
		/// Describes the composite type of that oid (null when it is none), over a second
		/// connection while this one still has rows to send.
		/// </summary>
		private PgSqlRowType DescribeRowType(int oid)
		{
			// Without a PgSqlConnection there is nothing to clone, so the type stays undescribed
			// and ReadColumnInfos keeps VarChar.
			if (this.connection == null)
				return null;
			// GetCloneIfConnectionIsBusy may return this same connection; the finally block
			// disposes the describer only when it is a different object, so the reader's own
			// connection is not disposed here.
			PgSqlConnection describer = PgSqlUtils.GetCloneIfConnectionIsBusy(this.connection);
			try
			{
				if (describer.State != ConnectionState.Open)
					describer.Open();
				return PgSqlRowType.Create(oid, describer);
			}
			finally
			{
				if (describer != this.connection)
					describer.Dispose();
			}
		}

		/// <summary>
		/// Rewinds to before the first buffered row without refetching; the next Read starts again
		/// at row 0 of the current batch.
		/// </summary>
		internal void ResetRowIndex()
		{
			resultSetIndex = -1;
		}
		#region Helpers

		/// <summary>
		/// See superclass for details.
		/// </summary>
		public override void Close()
		{
			// State is cleared before the closed check, so a second Close still leaves converters
			// null and EndOfData true, while the cleanup below runs only once.
			converters = null;
			resultSetIndex = -1;
			eofFetched = true;

			if (closed)
				return;
			closed = true;

			// The result set is disposed before the connection learns of the close, so a
			// CloseConnection close happens after the result is gone.
			if (resultSet != null)
				resultSet.Dispose();

			// A reader built from a PgSqlConnection unregisters itself and honours
			// CommandBehavior.CloseConnection; one built from an inner connection only tells that
			// connection through ReaderClosed.
			if (connection != null)
			{
				connection.RemoveReader(this);

				if (IsCommandBehavior(CommandBehavior.CloseConnection))
				{
					connection.Close();
				}
			}
			else if (innerConnection != null)
			{
				innerConnection.ReaderClosed();
			}
			return;
		}
		
		/// <summary>
		/// See superclass for details.
		/// </summary>
		public override bool Read()
		{
			// The failover scope covers the whole read, including any batch fetch inside
			// ReadInternal, whose error handler raises the failover event while the scope is held.
			if (Connection != null)
			{
				// the following code is to make sure that Local failover can work
				using (Connection.LocalFailoverManager.StartUse())
				{
					return ReadInternal();
				}
			}
			return ReadInternal();
		}
		/// <summary>
		/// Advances one row. Buffered rows are walked by resultSetIndex; in sequential mode the
		/// stream moves with MoveToNextRow; otherwise the next batch is fetched and the index
		/// restarts at 0. With fetchSize 0 each fetch asks for 100 rows more than the last: 100,
		/// 200 and so on, so the tenth and later fetches ask for 1000. Any exception is traced,
		/// passed to HandleFatalError, the failover event and OnError, then rethrown.
		/// </summary>
		private bool ReadInternal()
		{
			// SchemaOnly readers never return rows, even though FetchBatch requested a one-row
			// fetch to describe the columns.
			if ((CommandBehavior & CommandBehavior.SchemaOnly) != 0)
				return false;
			if (IsSeqAccessMode)
			{
				// Each new row restarts sequential column access at column 0 with no column length
				// read.
				lastCalledColumn = 0;
				InitializeStreamValues();
			}

			bool result;
			try
			{
				// The base Read result is ignored; the row decision below depends only on the
				// result set.
				base.Read();

				if (resultSet.IsEmpty())
					return false;

				// Example: with 50 buffered rows and resultSetIndex 48, Read moves to 49; at 49
				// the buffer is exhausted and the branches below decide.
				if (resultSetIndex < resultSet.GetRowCount() - 1)
				{
					resultSetIndex++;
					result = true;
				}
				else if (IsSeqAccessMode && (firstRead || resultSet.MoveToNextRow()))
				{
					result = true;
				}
				else
				{
					// For a fetch-all result no further Fetch is attempted once the buffer is
					// exhausted.
					if (resultSet.IsFetchAll())
						result = false;
					else
					{
						int fetchSize = this.fetchSize;
						if (fetchSize == 0)
						{
							fetchedRowsAmount++;
							fetchSize = fetchedRowsAmount * 100;
							if (fetchSize > 1000)
								fetchSize = 1000;
						}
						// The index is set to 0 before Fetch because the first row of the new
						// batch is the row this Read returns.
						resultSetIndex = 0;
						this.resultSet.SetFetchSize(fetchSize);
						try
						{
							result = this.resultSet.Fetch();
						}
						catch (PgSqlException e)
						{
							// Server error code 34000 from Fetch is read as end of data, not as a
							// failure; any other PgSqlException reaches the handler below.
							if (e.Error.ErrorCode == "34000")
							{
								result = false;
							}
							else
								throw;
						}
					}
				}
			}
			catch (Exception exception)
			{
				// Each exception is traced and handed to HandleFatalError before failover; OnError
				// is raised only for a PgSqlException and only when a PgSqlConnection exists.
				PgSqlMonitor.TraceError(exception, this.innerConnection);
				PgSqlException pgEx = exception as PgSqlException;

				this.innerConnection.HandleFatalError(exception);

				if (Connection != null)
				{
					Connection.LocalFailoverManager.DoLocalFailoverEvent(this, ConnectionLostCause.Reading, RetryMode.Raise, exception);
					if (pgEx != null)
						this.connection.OnError(this, pgEx.Error);
				}
				throw;
			}
			// eofFetched becomes true on the first Read that finds no row, which EndOfData
			// reports; firstRead is cleared whether or not a row was found.
			eofFetched = !result;
			firstRead = false;
			return result;
		}

		/// <summary>
		/// See superclass for details.
		/// </summary>
		public override bool NextResult()
		{
			// the following code is to make sure that Local failover can work
			if (Connection != null)
			{
				// Same failover scope as Read, so errors while moving to the next result raise the
				// failover event while the scope is held.
				using (Connection.LocalFailoverManager.StartUse())
				{
					return NextResultInternal();
				}
			}
			return NextResultInternal();
		}
		/// <summary>
		/// Moves to the next result set. On success the per-result state is reset as for a fresh
		/// FetchBatch: row index -1, firstRead true, EOF cleared and converters rebuilt from the
		/// new fields. recordsAffected is not updated here. Errors go to failover and OnError but,
		/// unlike in ReadInternal, are not traced or passed to HandleFatalError.
		/// </summary>
		private bool NextResultInternal()
		{
			base.NextResult();
			try
			{
				bool result = this.resultSet.NextResult();
				if (result)
				{
					eofFetched = false;
					firstRead = true;
					resultSetIndex = -1;
					converters = ReadColumnInfos(this.resultSet.GetFields());
				}
				return result;
			}
			catch (Exception exception)
			{
				if (Connection != null)
				{
					Connection.LocalFailoverManager.DoLocalFailoverEvent(this, ConnectionLostCause.Reading, RetryMode.Raise, exception);
					if (exception is PgSqlException)
						this.connection.OnError(this, ((PgSqlException)exception).Error);
				}
				throw;
			}
		}

		/// <summary>
		/// Returns a System.Data.DataTable that describes the column metadata of the DbDataReader.
		/// </summary>
		public override DataTable GetSchemaTable()
		{
			// Default-value checking is on for the public call; BuildSchemaTable(false) copies
			// catalog defaults without parsing them.
			return BuildSchemaTable(true);
		}

		/// <summary>
		/// Doubles single quotes so a name can sit inside a SQL string literal: a'b becomes a''b;
		/// null stays null.
		/// </summary>
		private static string EscapeLiteral(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// Builds the schema table of the current result set.
		/// </summary>
		internal DataTable BuildSchemaTable(bool checkDefaultValue)
		{
			// Entries are looked up by position, so tables must be built in result order: the
			// first table appended lands at index 0 and is returned for result 0 on every later
			// call.
			if (columnInfos.Count > resultSet.GetResultIndex())
			{
				return (DataTable)columnInfos[resultSet.GetResultIndex()];
			}

			// The table keeps the standard SchemaTableColumn layout plus a DataTypeName column;
			// the DataColumn locals are also used as indexers by the wire-metadata fallback below.
			DataTable result = new DataTable("SchemaTable");

			// Define columns of the Schema Table
			DataColumnCollection resultColumns = result.Columns;
			// Simple Columns
			DataColumn ColumnName = resultColumns.Add(SchemaTableColumn.ColumnName, typeof(String));
			DataColumn ColumnOrdinal = resultColumns.Add(SchemaTableColumn.ColumnOrdinal, typeof(int));
			DataColumn ColumnSize = resultColumns.Add(SchemaTableColumn.ColumnSize, typeof(int));
			DataColumn NumericPrecision = resultColumns.Add(SchemaTableColumn.NumericPrecision, typeof(short));
			DataColumn NumericScale = resultColumns.Add(SchemaTableColumn.NumericScale, typeof(short));
			DataColumn DataType = resultColumns.Add(SchemaTableColumn.DataType, typeof(object));
			DataColumn ProviderType = resultColumns.Add(SchemaTableColumn.ProviderType, typeof(int));
			DataColumn IsLong = resultColumns.Add(SchemaTableColumn.IsLong, typeof(bool));
			DataColumn AllowDBNull = resultColumns.Add(SchemaTableColumn.AllowDBNull, typeof(bool));
			DataColumn IsReadOnly = resultColumns.Add(SchemaTableOptionalColumn.IsReadOnly, typeof(bool));
			DataColumn IsRowVersion = resultColumns.Add(SchemaTableOptionalColumn.IsRowVersion, typeof(bool));
			DataColumn IsUnique = resultColumns.Add(SchemaTableColumn.IsUnique, typeof(bool));
			DataColumn IsKey = resultColumns.Add(SchemaTableColumn.IsKey, typeof(bool));
			DataColumn IsAutoIncrement = resultColumns.Add(SchemaTableOptionalColumn.IsAutoIncrement, typeof(bool));

			// Advanced Columns
			DataColumn BaseSchemaName = resultColumns.Add(SchemaTableColumn.BaseSchemaName, typeof(String));
			DataColumn BaseCatalogName = resultColumns.Add(SchemaTableOptionalColumn.BaseCatalogName, typeof(String));
			DataColumn BaseTableName = resultColumns.Add(SchemaTableColumn.BaseTableName, typeof(String));
			DataColumn BaseColumnName = resultColumns.Add(SchemaTableColumn.BaseColumnName, typeof(String));
			DataColumn IsExpression = resultColumns.Add(SchemaTableColumn.IsExpression, typeof(bool));
			DataColumn IsAliased = resultColumns.Add(SchemaTableColumn.IsAliased, typeof(String));
			DataColumn DefaultValue = resultColumns.Add(SchemaTableOptionalColumn.DefaultValue, typeof(string));
			DataColumn ProviderSpecificDataType = resultColumns.Add(SchemaTableOptionalColumn.ProviderSpecificDataType, typeof(Type));
			DataColumn DataTypeName = resultColumns.Add("DataTypeName", typeof(string));

			// Serves only as the owner of the table and column collections built for non-Text
			// commands.
			PgSqlSelectStatement selectStatement = new PgSqlSelectStatement();

			SelectTableCollection tables = null;
			SelectColumnCollection columns = null;
			string serverVersion = innerConnection.ServerVersionNormalized;

			int schemaColumnOrdinal = 0;

			// For StoredProcedure and TableDirect commands the text is a name, not a query, so a
			// select of all columns from that name is assembled: "sch.obj" gives schema sch and
			// table obj, a bare "obj" leaves the schema null, and for "a.b.c" only the last two
			// parts count.
			if (commandType != System.Data.CommandType.Text)
			{
				// for function calls - init table & column collection of select statement
				if (queryStrings == null)
					queryStrings = queryString.Split(';');

				if (queryStrings == null)
					return null;

				tables = new SelectTableCollection(selectStatement, "from ");
				columns = new SelectColumnCollection(selectStatement, "select ", true);

				// A null entry for the current result ends the build with null and nothing cached.
				if (queryStrings[this.resultSet.GetResultIndex()] == null)
					return null; // check for function call fail

				string[] parts = queryStrings[this.resultSet.GetResultIndex()].Split('.');
				SelectTable fromClauseTable = new SelectTable(null, null, null);
				SelectColumn selectClauseColumn = new SelectColumn(String.Empty, null, null, null, String.Empty, null, 0, 0);

				if (parts.Length == 1)
				{
					fromClauseTable.Name = PgSqlUtils.UnQuoteName(parts[0]);
				}
				else
				{
					fromClauseTable.Schema = PgSqlUtils.UnQuoteName(parts[parts.Length - 2]);
					fromClauseTable.Name = PgSqlUtils.UnQuoteName(parts[parts.Length - 1]);
					selectClauseColumn.Schema = fromClauseTable.Schema;
				}

				fromClauseTable.Alias = fromClauseTable.Alias;
				selectClauseColumn.Table = fromClauseTable.Name;
				selectClauseColumn.Name = "*";

				// assign collections
				tables.Add(fromClauseTable);
				columns.Add(selectClauseColumn);
			}
			else
			{
				PgSqlSelectStatement statement = null;
				StringComparison mode = StringComparison.InvariantCultureIgnoreCase;
				// Plain SQL is parsed into tables and columns; texts starting with FETCH ALL FROM,
				// WITH or EXECUTE are not parsed, and a parse failure leaves statement null, so no
				// catalog lookup follows. The WITH and EXECUTE tests trim leading white space
				// first; the FETCH test does not.
				bool skipSelect =
					this.queryString.StartsWith("FETCH ALL FROM ", mode) ||
					this.queryString.TrimStart(new Char[] { }).StartsWith("WITH ", mode) ||
					this.queryString.TrimStart(new Char[] { }).StartsWith("EXECUTE ", mode);
				if (!skipSelect)
				{
					if (queryStrings == null)
					{
						// Statements are split once and reused for later result indexes.
						ParseStatements();
					}
					if (queryStrings != null)
					{
						string queryString = queryStrings[this.resultSet.GetResultIndex()];
						try
						{
							statement = this.commandType == CommandType.StoredProcedure ? null :
								PgSqlSelectStatement.Parse(queryString, ParserBehavior.All);
						}
						catch
						{
							statement = null;
						}
					}
				}
				if (statement != null)
				{
					tables = statement.Tables;
					columns = statement.Columns;
					// Names are normalized as the server resolves identifiers: quoted names are
					// unquoted as written and unquoted ones folded to lower case, so quoted
					// "Orders" stays Orders while unquoted Orders becomes orders; these values are
					// matched against catalog text later.
					for (int i = 0; i < tables.Count; i++)
					{
						tables[i].Name = PgSqlUtils.IsQuoted(tables[i].Name) || tables[i].Name == null ?
							PgSqlUtils.UnQuoteName(tables[i].Name) : tables[i].Name.ToLower();
						tables[i].Schema = PgSqlUtils.IsQuoted(tables[i].Schema) || tables[i].Schema == null ?
							PgSqlUtils.UnQuoteName(tables[i].Schema) : tables[i].Schema.ToLower();
						tables[i].Alias = PgSqlUtils.IsQuoted(tables[i].Alias) || tables[i].Alias == null ?
							PgSqlUtils.UnQuoteName(tables[i].Alias) : tables[i].Alias.ToLower();
						tables[i].Database = PgSqlUtils.IsQuoted(tables[i].Database) || tables[i].Database == null ?
							PgSqlUtils.UnQuoteName(tables[i].Database) : tables[i].Database.ToLower();
					}
					for (int i = 0; i < columns.Count; i++)
					{
						columns[i].Name = PgSqlUtils.IsQuoted(columns[i].Name) || columns[i].Name == null ?
							PgSqlUtils.UnQuoteName(columns[i].Name) : columns[i].Name.ToLower();

						columns[i].Schema = PgSqlUtils.IsQuoted(columns[i].Schema) || columns[i].Schema == null ?
							PgSqlUtils.UnQuoteName(columns[i].Schema) : columns[i].Schema.ToLower();

						columns[i].Alias = PgSqlUtils.IsQuoted(columns[i].Alias) || columns[i].Alias == null ?
							PgSqlUtils.UnQuoteName(columns[i].Alias) : columns[i].Alias.ToLower();

						columns[i].Database = PgSqlUtils.IsQuoted(columns[i].Database) || columns[i].Database == null ?
							PgSqlUtils.UnQuoteName(columns[i].Database) : columns[i].Database.ToLower();
					}
					// Without both a table and a column there is nothing to look up, so the
					// KeyInfo query below is skipped.
					if (statement.Tables.Count == 0 || statement.Columns.Count == 0)
					{
						tables = null;
						columns = null;
					}
				}
			}

			// The catalog lookup runs only when KeyInfo was requested, tables are known, the
			// server is "07.03" or newer and the command is not a stored procedure; otherwise the
			// fallback below fills the table from wire metadata.
			if (IsCommandBehavior(CommandBehavior.KeyInfo) && tables != null &&
				string.Compare(serverVersion, "07.03") >= 0 &&
				commandType != CommandType.StoredProcedure)
			{
				string strQueryFieldInfo = ""
					+ "SELECT DISTINCT a.attname as fieldname, a.attnum  as fieldordinal, a.atttypid as datatype, a.atttypmod as fieldmod,"
					+ "a.attnotnull as isnull, c.relname as tablename, n.nspname as schema,  false as iskey, false as isunique, d.adsrc  as defvalue, a.atttypid as basetype "
					+ " FROM pg_namespace n inner join pg_class c  on c.relnamespace = n.oid"
					+ " inner join pg_attribute a on c.oid = a.attrelid"
					+ " left join pg_attrdef d on d.adrelid = a.attrelid and d.adnum =a.attnum "
					+ " WHERE  a.attisdropped = false  AND c.relkind = 'r'  AND a.attnum > 0 AND ";

				string strQueryAllFields = ""
					+ "SELECT "
					+ "        a.attname as fieldname,"
					+ "        a.attnum  as fieldordinal,"
					+ "        a.atttypid as datatype,"
					+ "        a.atttypmod as fieldmod,"
					+ "        a.attnotnull as isnull,"
					+ "        c.relname as tablename,n.nspname as schema, "
					+ "        CASE WHEN exists(select null from pg_constraint c1 where c1.conrelid = c.oid and c1.contype = 'p' and a.attnum = ANY (c1.conkey))"
					+ "             THEN true ELSE false END as iskey,"
					+ "        CASE WHEN exists(select null from pg_constraint c1 where c1.conrelid = c.oid and c1.contype = 'u' and a.attnum = ANY (c1.conkey))"
					+ "             THEN true ELSE false END as isunique,"
					+ "        d.adsrc  as defvalue,"
					+ "        CASE WHEN t.typtype = 'd' THEN t.typbasetype ELSE a.atttypid END as basetype,"
					+ "        CASE WHEN t.typname Like 'bit' OR t.typname Like 'varbit' and a.atttypmod > 0 THEN a.atttypmod "
					+ "             WHEN t.typname Like 'interval' OR t.typname Like 'timestamp' OR t.typname Like 'timestamptz' OR t.typname Like 'time' OR t.typname Like 'timetz' THEN -1"
					+ "             WHEN a.atttypmod > 0 THEN a.atttypmod - 4 ELSE a.atttypmod END as Length,"
					+ "        (information_schema._pg_numeric_precision(information_schema._pg_truetypid(a .*, t.*), information_schema._pg_truetypmod(a .*, t.*)))::information_schema.cardinal_number AS Precision,"
					+ "        (information_schema._pg_numeric_scale(information_schema._pg_truetypid(a .*, t.*), information_schema._pg_truetypmod(a .*, t.*)))::information_schema.cardinal_number AS Scale,"
					+ "        (information_schema._pg_datetime_precision(information_schema._pg_truetypid(a .*, t.*), information_schema._pg_truetypmod(a .*, t.*)))::information_schema.cardinal_number AS DatetimePrecision "
					+ " FROM   pg_namespace n "
					+ " INNER JOIN pg_class c  on c.relnamespace = n.oid"
					+ " INNER JOIN pg_attribute a on c.oid = a.attrelid"
					+ " LEFT JOIN pg_attrdef d on d.adrelid = a.attrelid and d.adnum =a.attnum"
					+ " LEFT JOIN pg_type t on t.oid = a.atttypid"
					+ " WHERE "
					+ "      a.attisdropped = false "
					+ "      AND ((c.relkind = 'r') OR (c.relkind = 's') OR (c.relkind = 'v') OR (c.relkind = 'm'))"
					+ "      AND a.attnum > 0 AND ";
				string strQueryAllFields84 = ""
					+ "SELECT "
					+ "        a.attname as fieldname,"
					+ "        a.attnum  as fieldordinal, "
					+ "        a.atttypid as datatype,"
					+ "        a.atttypmod as fieldmod,"
					+ "        a.attnotnull as isnull,"
					+ "        c.relname as tablename,"
					+ "        n.nspname as schema,"
					+ "        CASE WHEN exists(select null from pg_constraint c1 where c1.conrelid = c.oid and c1.contype = 'p' and a.attnum = ANY (c1.conkey))"
					+ "             THEN true ELSE false END as iskey,"
					+ "        CASE WHEN exists(select null from pg_constraint c1 where c1.conrelid = c.oid and c1.contype = 'u' and a.attnum = ANY (c1.conkey)) "
					+ "             THEN true ELSE false END as isunique,"
					+ "        CAST(pg_get_expr(d.adbin, d.adrelid) AS varchar)  as defvalue,"
					+ "        CASE WHEN t.typtype = 'd' THEN t.typbasetype ELSE a.atttypid END as basetype,"
					+ "        CASE WHEN a.attidentity = 'a' THEN true ELSE false END as IsAutoIncrement,"
					+ "        CASE WHEN t.typname Like 'bit' OR t.typname Like 'varbit' and a.atttypmod > 0 THEN a.atttypmod "
					+ "             WHEN t.typname Like 'interval' OR t.typname Like 'timestamp' OR t.typname Like 'timestamptz' OR t.typname Like 'time' OR t.typname Like 'timetz' THEN -1"
					+ "             WHEN a.atttypmod > 0 THEN a.atttypmod - 4 ELSE a.atttypmod END as Length,"
					+ "        (information_schema._pg_numeric_precision(information_schema._pg_truetypid(a .*, t.*), information_schema._pg_truetypmod(a .*, t.*)))::information_schema.cardinal_number AS Precision,"
					+ "        (information_schema._pg_numeric_scale(information_schema._pg_truetypid(a .*, t.*), information_schema._pg_truetypmod(a .*, t.*)))::information_schema.cardinal_number AS Scale,"
					+ "        (information_schema._pg_datetime_precision(information_schema._pg_truetypid(a .*, t.*), information_schema._pg_truetypmod(a .*, t.*)))::information_schema.cardinal_number AS DatetimePrecision "
					+ " FROM   pg_namespace n "
					+ " INNER JOIN pg_class c ON c.relnamespace = n.oid"
					+ " INNER JOIN pg_attribute a on c.oid = a.attrelid"
					+ " LEFT JOIN pg_attrdef d on d.adrelid = a.attrelid and d.adnum =a.attnum"
					+ " LEFT JOIN pg_type t on t.oid = a.atttypid"
					+ " WHERE "
					+ "      a.attisdropped = false "
					+ "      AND ((c.relkind = 'r') OR (c.relkind = 's') OR (c.relkind = 'v') OR (c.relkind = 'm') OR (c.relkind = 'f'))"
					+ "      AND a.attnum > 0 AND ";

				// Query choice by normalized version: below "07.04" the plain field query without
				// key or length data, at "10.00" or above the variant that also returns
				// IsAutoIncrement from attidentity, and the middle variant in between. All three
				// end in "AND " so the table condition can be appended.
				StringBuilder sbQuery;
				if (string.Compare(serverVersion, "07.04") < 0)
				{
					sbQuery = new StringBuilder(strQueryFieldInfo);
				}
				else if (string.Compare(serverVersion, "10.00") >= 0)
					sbQuery = new StringBuilder(strQueryAllFields84);
				else
				{
					sbQuery = new StringBuilder(strQueryAllFields);
				}
				// One condition per table, joined with OR; an empty schema means current_schema().
				// Example: tables orders and s.items give ((c.relname LIKE 'orders' AND n.nspname
				// LIKE current_schema()) OR (c.relname LIKE 'items' AND n.nspname LIKE 's')) ORDER
				// BY tablename, fieldordinal;
				string strSingleTableCondition = "(c.relname LIKE '{0}' AND n.nspname LIKE {1})";
				string strOrCondition = string.Empty;
				for (int i = 0; i < tables.Count; i++)
				{
					SelectTable table = tables[i];
					string schema = Utils.IsEmpty(table.Schema) ? "current_schema()" : "'" + EscapeLiteral(table.Schema) + "'";
					if (strOrCondition != string.Empty)
					{
						strOrCondition += " OR ";
					}
					strOrCondition += String.Format(strSingleTableCondition, EscapeLiteral(table.Name), schema);
				}
				strOrCondition = "(" + strOrCondition + ") ORDER BY tablename, fieldordinal;";
				sbQuery.Append(strOrCondition);

				// The catalog query runs over a second connection while this reader still holds
				// its own; a clone is used when the connection is busy and is disposed in finally
				// only if it is not the reader's connection.
				PgSqlConnection connection2 = PgSqlUtils.GetCloneIfConnectionIsBusy(this.connection);
				PgSqlDataAdapter da = null;
				PgSqlCommand cmd = null;
				DataTable dtParameters = null;
				try
				{
					if (connection2.State != ConnectionState.Open)
					{
						connection2.Open();
					}
					cmd = connection2.CreateCommand();
					cmd.CommandText = sbQuery.ToString();
					da = new PgSqlDataAdapter(cmd);
					dtParameters = new DataTable();
					// Case-sensitive so the DataTable.Select filters below match catalog names
					// exactly, which is why names were folded to lower case earlier.
					dtParameters.CaseSensitive = true;
					cmd.Prepare();
					da.Fill(dtParameters);
				}
				catch
				{
					// On any failure the table built so far, with columns but no rows, is returned
					// without being cached, so a later call runs the query again.
					return result;
				}
				finally
				{
					if (da != null)
						da.Dispose();
					if (cmd != null)
						cmd.Dispose();
					if (connection2 != this.connection)
					{
						try
						{
							connection2.Dispose();
						}
						catch { }
					}
					connection2 = null;
				}

				// Each parsed select column is matched to catalog rows: "*" takes the fields of
				// all tables, or of the one table whose name or alias equals its qualifier; a
				// named column matches fieldname and, when qualified, that table. ColumnOrdinal
				// numbers the resulting rows consecutively across all matches.
				for (int i = 0; i < columns.Count; i++)
				{
					SelectColumn column = columns[i];
					DataRow[] fieldInfos = null;
					if (column.Name == "*")
					{
						string condition = "";
						if (column.Table == "")
						{
							foreach (SelectTable table in tables)
							{
								if (condition != "")
									condition += " OR ";
								condition += String.Format("tablename = '{0}'", table.Name);
							}
						}
						else
						{
							foreach (SelectTable table in tables)
							{
								if (String.Compare(table.Alias, column.Table, true) == 0
									|| String.Compare(table.Name, column.Table, true) == 0)
								{
									condition = String.Format("tablename = '{0}'", table.Name);
									break;
								}
							}
						}
						fieldInfos = dtParameters.Select(condition);
					}
					else
					{
						string condition = String.Format("fieldname = '{0}'", column.Name);
						if (!Utils.IsEmpty(column.Table))
						{
							foreach (SelectTable table in tables)
							{
								if (String.Compare(table.Alias, column.Table, true) == 0
									|| String.Compare(table.Name, column.Table, true) == 0)
								{
									condition += String.Format(" and tablename = '{0}'", table.Name);
									break;
								}
							}
						}
						fieldInfos = dtParameters.Select(condition);
					}
					foreach (DataRow fieldInfo in fieldInfos)
					{
						DataRow newRow = result.NewRow();
						int baseDataType = Convert.ToInt32(fieldInfo["basetype"]);
						if (this.innerConnection != null)
						{
							// Geometry and geography columns are mapped as oid 17 for the type
							// handling below.
							if (baseDataType == this.innerConnection.GeometryOid || baseDataType == this.innerConnection.GeographyOid)
							{
								baseDataType = 17;
							}
						}
						PgSqlType type = (PgSqlType)baseDataType;
						int columnPrecision = 0;
						int columnScale = 0;
						int columnSize = -1;

						// From "07.04" on, precision, scale and length come from the catalog
						// query; older servers decode them from the raw type modifier with
						// ApplyFieldMod.
						if (string.Compare(serverVersion, "07.04") >= 0)
						{
							switch (baseDataType)
							{
								case 1700:
									if (fieldInfo["Precision"] != null && fieldInfo["Precision"] != DBNull.Value)
										columnPrecision = Convert.ToInt32(fieldInfo["Precision"]);
									// NumericPrecision is a short column, so a catalog precision
									// above 32767 would not fit and is stored as 0.
									if (columnPrecision > 32767)
										columnPrecision = 0;
									if (fieldInfo["Scale"] != null && fieldInfo["Scale"] != DBNull.Value)
										columnScale = Convert.ToInt32(fieldInfo["Scale"]);
									break;
								case 1083:
								case 1114:
								case 1184:
								case 1186:
								case 1266:
								case 10000:
									if (fieldInfo["DatetimePrecision"] != null && fieldInfo["DatetimePrecision"] != DBNull.Value)
										columnPrecision = Convert.ToInt32(fieldInfo["DatetimePrecision"]);
									if (columnPrecision > 32767)
										columnPrecision = 0;
									break;
								case 25:
								case 114:
								case 142:
								case 1042:
								case 1043:
								case 1560:
								case 1562:
								case 3802:
									if (fieldInfo["Length"] != null && fieldInfo["Length"] != DBNull.Value)
										columnSize = Convert.ToInt32(fieldInfo["Length"]);
									break;
								default:
									columnPrecision = 0;
									columnScale = 0;
									columnSize = -1;
									break;
							}
						}
						else
						{
							ApplyFieldMod(baseDataType, (int)fieldInfo["fieldmod"],
							  out columnPrecision, out columnScale, out columnSize);
						}
						// An alias, when the parser found one, replaces the catalog field name as
						// ColumnName; BaseColumnName keeps the catalog name.
						newRow[SchemaTableColumn.ColumnName] = column.Alias != string.Empty ? column.Alias :
																	fieldInfo["fieldname"];
						newRow[SchemaTableColumn.ColumnOrdinal] = schemaColumnOrdinal++;
						newRow[SchemaTableColumn.ColumnSize] = columnSize;
						newRow[SchemaTableColumn.NumericPrecision] = columnPrecision;
						newRow[SchemaTableColumn.NumericScale] = columnScale;
						bool isUdtAsBytes = false;
						if (this.innerConnection != null)
							isUdtAsBytes = this.innerConnection.Options.AllowDateTimeOffset;
						// DataType follows the base type (a domain's underlying type in the
						// catalog query), with the AllowDateTimeOffset option passed as the
						// mapping flag.
						newRow[SchemaTableColumn.DataType] = PgSqlUtils.PgSqlTypeToType(baseDataType, isUdtAsBytes);
						int datatype = Convert.ToInt32(fieldInfo["datatype"]);
						if (this.innerConnection != null)
						{
							if (datatype == this.innerConnection.GeometryOid || datatype == this.innerConnection.GeographyOid)
							{
								datatype = 17;
							}
						}
						// ProviderType uses the declared type oid rather than the base type, so a
						// domain column keeps its own provider type while DataType follows the
						// base.
						newRow[SchemaTableColumn.ProviderType] = (int)TypeMapper.GetProviderType(datatype, true);
						// Arrays report their element type's name, except oid 1028, which keeps
						// its own name.
						if (TypeMapper.IsArrayType(baseDataType) && baseDataType != 1028)
						{
							int itemType = (int)TypeMapper.GetElementType(baseDataType, true);
							newRow["DataTypeName"] = TypeMapper.GetTypeName(itemType);
						}
						else
							newRow["DataTypeName"] = TypeMapper.GetTypeName(baseDataType);
						// Only ByteA columns are long; oid columns are flagged both read-only and
						// row-version.
						newRow[SchemaTableColumn.IsLong] = (type == PgSqlType.ByteA);
						// The catalog column flags NOT NULL, so AllowDBNull is its negation.
						newRow[SchemaTableColumn.AllowDBNull] = !(bool)fieldInfo["isnull"];
						newRow[SchemaTableOptionalColumn.IsReadOnly] = (type == PgSqlType.Oid);
						newRow[SchemaTableOptionalColumn.IsRowVersion] = (type == PgSqlType.Oid);
						newRow[SchemaTableColumn.IsUnique] = fieldInfo["isunique"];
						newRow[SchemaTableColumn.IsKey] = fieldInfo["iskey"];
						newRow[SchemaTableColumn.BaseSchemaName] = fieldInfo["schema"];
						// BaseCatalogName is the connection's database for every row.
						newRow[SchemaTableOptionalColumn.BaseCatalogName] = this.connection.Database;
						newRow[SchemaTableColumn.BaseTableName] = fieldInfo["tablename"];
						newRow[SchemaTableColumn.BaseColumnName] = fieldInfo["fieldname"];
						newRow[SchemaTableColumn.IsExpression] = (column.Expression != null && column.Expression != string.Empty);
						newRow[SchemaTableColumn.IsAliased] = (column.Alias != string.Empty);

						// With checking on, a catalog default is kept only if CheckDefaultValue
						// can parse it as the column type, so expression defaults become DBNull;
						// with checking off the text is copied as is.
						if (checkDefaultValue && fieldInfo["defvalue"] != null && fieldInfo["defvalue"] != DBNull.Value)
						{
							if (CheckDefaultValue(fieldInfo["defvalue"].ToString(), type))
								newRow[SchemaTableOptionalColumn.DefaultValue] = fieldInfo["defvalue"];
							else
								newRow[SchemaTableOptionalColumn.DefaultValue] = DBNull.Value;
						}
						else
							newRow[SchemaTableOptionalColumn.DefaultValue] = fieldInfo["defvalue"];
						// Auto-increment: when IsRedshift is set, a default starting with
						// "identity"( marks it; from "10.00" the catalog's attidentity result
						// decides; older servers report false.
						if (this.innerConnection.IsRedshift)
							newRow[SchemaTableOptionalColumn.IsAutoIncrement] = (fieldInfo["defvalue"] != null
								&& fieldInfo["defvalue"] != DBNull.Value && fieldInfo["defvalue"].ToString().StartsWith("\"identity\"("));
						else
							if (string.Compare(serverVersion, "10.00") >= 0)
								newRow[SchemaTableOptionalColumn.IsAutoIncrement] = (bool)fieldInfo["IsAutoIncrement"];
							else
								newRow[SchemaTableOptionalColumn.IsAutoIncrement] = false;

						newRow[SchemaTableOptionalColumn.ProviderSpecificDataType] = PgSqlUtils.PgSqlTypeToPgSqlType(
							baseDataType, serverVersion);

						result.Rows.Add(newRow);
					}
				}

				//Get primary and unique keys info
				if (string.Compare(serverVersion, "07.04") < 0)
				{
					try
					{
						string strCondition = String.Empty;
						string strIndexCondition = "c.relname LIKE '{0}'";
						for (int i = 0; i < tables.Count; i++)
						{
							SelectTable table = tables[i];

							if (strCondition != String.Empty)
							{
								strCondition += " OR ";
							}
							strCondition += String.Format(strIndexCondition, EscapeLiteral(table.Name));
						}
						strCondition = "(" + strCondition + ")";

						string strQuery = "SELECT c.relname, i.indkey, i.indisprimary, i.indisunique "
							+ "FROM pg_class c INNER JOIN pg_index i ON i.indrelid = c.oid "
							+ "WHERE " + strCondition;
						cmd.CommandText = strQuery;
						da = new PgSqlDataAdapter(cmd);
						dtParameters = new DataTable();
						da.Fill(dtParameters);
					}
					catch
					{
						return null;
					}
					finally
					{
						if (da != null)
							da.Dispose();
						if (cmd != null)
							cmd.Dispose();
						if (!resultSet.IsFetchAll() && connection2 != null)
						{
							connection2.Close();
						}
					}

					foreach (DataRow fieldInfo in dtParameters.Rows)
					{
						string tableName = (string)fieldInfo["relname"];
						bool isKeyField = ((bool)fieldInfo["indisprimary"] || (bool)fieldInfo["indisunique"]);
						bool isUnique = (!(bool)fieldInfo["indisprimary"] && (bool)fieldInfo["indisunique"]);
						Array indkey = null;
						// v.7.3 uses Int16[] type
						if (string.Compare(serverVersion, "07.04") < 0)
						{
							Int16[] i16indkey = ((Int16[])fieldInfo["indkey"]);
							indkey = Array.CreateInstance(typeof(Int32), i16indkey.Length);
							for (int i = 0; i < i16indkey.Length; i++)
							{
								indkey.SetValue(i16indkey[i], i);
							}
						}
						else
						{
							indkey = PgSqlUtils.ParseArrayType((string)fieldInfo["indkey"], typeof(Int32));
						}
						foreach (DataRow newRow in result.Rows)
						{
							if (((string)newRow[SchemaTableColumn.BaseTableName] == tableName)
								&& (Array.IndexOf(indkey, (Int32)newRow[SchemaTableColumn.ColumnOrdinal] + 1, 0, indkey.Length) != -1))
							{
								newRow[SchemaTableColumn.IsUnique] = isUnique;
								newRow[SchemaTableColumn.IsKey] = isKeyField;
							}
						}
					}
				}
			}

			// Counter for naming several ?column? fields: the first becomes ?column1?, the second
			// ?column2?.
			int unknownColumnCounter = 1;
			// The fallback runs when the catalog gave fewer rows than the result has fields,
			// including when no lookup ran; it rebuilds the table from the wire field descriptors
			// and reuses catalog rows that still match.
			if (result.Rows.Count < FieldCount && commandType != CommandType.StoredProcedure)
			{
				string tableName = null;
				string schemaName = null;
				string strQuery;
				if (queryStrings == null)
					strQuery = this.queryString;
				else
					strQuery = queryStrings[this.resultSet.GetResultIndex()];

				// TableDirect text is a table name, so it is wrapped as SELECT * FROM name before
				// parsing for the base table.
				if (this.commandType == CommandType.TableDirect)
					strQuery = "SELECT * FROM " + this.queryString;

				PgSqlSelectStatement statement;

				try
				{
					statement = PgSqlSelectStatement.Parse(strQuery, ParserBehavior.Tables);
				}
				catch
				{
					statement = null;
				}

				// Base table and schema are filled only for a single-table query, and an
				// unqualified table gets schema public; other queries or parse failures leave both
				// empty, which makes every column read-only below.
				if (statement != null && statement.Tables.Count == 1)
				{
					schemaName = PgSqlUtils.UnQuoteName(statement.Tables[0].Schema);
					tableName = PgSqlUtils.UnQuoteName(statement.Tables[0].Name);
					if (tableName != string.Empty && tableName != null &&
						(schemaName == null || schemaName == string.Empty))
					{
						schemaName = "public";
					}
				}
				else
				{
					schemaName = "";
					tableName = "";
				}
				// Existing catalog rows are copied out as value arrays and the table cleared, so
				// rows can be added back in field order.
				ArrayList savedRows = new ArrayList();
				for (int i = 0; i < result.Rows.Count; i++)
				{
					savedRows.Add(result.Rows[i].ItemArray);
				}
				result.Rows.Clear();
				int columnNameIndex = result.Columns.IndexOf(ColumnName.ColumnName);
				int datatypeIndex = result.Columns.IndexOf(ProviderType.ColumnName);
				int ordinalIndex = result.Columns.IndexOf(ColumnOrdinal.ColumnName);

				for (int i = 0; i < FieldCount; i++)
				{
					string colName = GetName(i);
					// Type modifier, type oid and table oid come straight from the field
					// descriptor, so this path needs no server round trip.
					int colSize = resultSet.GetField(i).TypeModifier;
					int type1 = resultSet.GetField(i).TypeOid;
					int tableOid = resultSet.GetField(i).TableOid;
					PgSqlType type = (PgSqlType)type1;
					int numericPrecision = (int)TypeMapper.GetProviderType((int)type, true);
					Type providerSpecificDataType = PgSqlUtils.PgSqlTypeToPgSqlType(type1, serverVersion);
					int columnPrecision;
					int columnScale;
					int columnSize;
					ApplyFieldMod(type1, colSize, out columnPrecision, out columnScale, out columnSize);
					DataRow newRow = null;

					// copy info from unknown column if it is found
					bool skip = false;
					// A saved row is reused when its name matches case-insensitively and its
					// ProviderType equals this field's, which numericPrecision holds here; its
					// ordinal becomes the field index and it is removed so it cannot match twice.
					for (int j = 0; j < savedRows.Count; j++)
					{
						object[] oldRow = (object[])savedRows[j];
						if (String.Compare((string)oldRow[columnNameIndex], colName, true) == 0 &&
							(int)oldRow[datatypeIndex] == numericPrecision)
						{
							oldRow[ordinalIndex] = i;
							result.Rows.Add(oldRow);
							savedRows.RemoveAt(j);
							skip = true;
							break;
						}
					}
					if (skip)
						continue;

					newRow = result.NewRow();
					newRow[ColumnName] = colName;
					newRow[ColumnOrdinal] = i;
					newRow[NumericPrecision] = columnPrecision;
					newRow[NumericScale] = columnScale;
					newRow[ColumnSize] = columnSize;
					// DataType comes from GetFieldType, which uses the raw oid and the
					// AllowDateTimeOffset option.
					newRow[DataType] = GetFieldType(i);
					newRow[ProviderType] = numericPrecision;
					newRow[IsLong] = (type == PgSqlType.ByteA);
					newRow[AllowDBNull] = true;
					newRow[IsReadOnly] = (type == PgSqlType.Oid);
					newRow[IsRowVersion] = (type == PgSqlType.Oid);
					newRow[IsUnique] = false;
					newRow[IsKey] = false;
					newRow[IsAutoIncrement] = false;
					newRow[BaseCatalogName] = connection.Database;
					newRow[BaseTableName] = tableName;
					newRow[BaseSchemaName] = schemaName;
					newRow[BaseColumnName] = colName;
					newRow[IsExpression] = false;
					newRow[DefaultValue] = DBNull.Value;
					newRow[ProviderSpecificDataType] = providerSpecificDataType;
					if (TypeMapper.IsArrayType(type1))
					{
						int itemType = (int)TypeMapper.GetElementType(type1, true);
						newRow[DataTypeName] = TypeMapper.GetTypeName(itemType);
					}
					else
					{
						newRow[DataTypeName] = TypeMapper.GetTypeName(resultSet.GetField(i).DataTypeOid);
					}
					// Fields named ?column?, fields with table oid 0 under a protocol other than
					// Ver20, and fields with no known base table get blank base names and become
					// read-only.
					if (colName.Trim() == "?column?" || (tableOid == 0
						&& innerConnection.ProtocolVersion != ProtocolVersion.Ver20)
						|| (schemaName == string.Empty && tableName == string.Empty))
					{
						if (colName.Trim() == "?column?")
						{
							newRow[ColumnName] = string.Format("?column{0}?", unknownColumnCounter);
							unknownColumnCounter++;
						}
						newRow[BaseCatalogName] = "";
						newRow[BaseTableName] = "";
						newRow[BaseSchemaName] = "";
						newRow[BaseColumnName] = "";
						newRow[IsReadOnly] = true;
					}
					result.Rows.Add(newRow);
				}
			}
			else if (result.Rows.Count < FieldCount)//get basic information from fields without querying server
			{
				// Stored procedures skip parsing and catalog matching: each field gets a row from
				// its descriptor with blank base table and schema, and the same ?column? renaming
				// applies.
				for (int i = 0; i < FieldCount; i++)
				{
					string colName = GetName(i);
					int colSize = resultSet.GetField(i).TypeModifier;
					int type1 = resultSet.GetField(i).TypeOid;
					int tableOid = resultSet.GetField(i).TableOid;
					PgSqlType type = (PgSqlType)type1;
					int numericPrecision = (int)TypeMapper.GetProviderType((int)type, true);
					Type providerSpecificDataType = PgSqlUtils.PgSqlTypeToPgSqlType(type1, serverVersion);
					int columnPrecision;
					int columnScale;
					int columnSize;
					ApplyFieldMod(type1, colSize, out columnPrecision, out columnScale, out columnSize);
					DataRow newRow = null;

					newRow = result.NewRow();
					newRow[ColumnName] = colName;
					newRow[ColumnOrdinal] = i;
					newRow[NumericPrecision] = columnPrecision;
					newRow[NumericScale] = columnScale;
					newRow[ColumnSize] = columnSize;
					newRow[DataType] = GetFieldType(i);
					newRow[ProviderType] = numericPrecision;
					newRow[IsLong] = (type == PgSqlType.ByteA);
					newRow[AllowDBNull] = true;
					newRow[IsReadOnly] = (type == PgSqlType.Oid);
					newRow[IsRowVersion] = (type == PgSqlType.Oid);
					newRow[IsUnique] = false;
					newRow[IsKey] = false;
					newRow[IsAutoIncrement] = false;
					newRow[BaseCatalogName] = connection.Database;
					newRow[BaseTableName] = "";
					newRow[BaseSchemaName] = "";
					newRow[BaseColumnName] = colName;
					newRow[IsExpression] = false;
					newRow[DefaultValue] = DBNull.Value;
					newRow[ProviderSpecificDataType] = providerSpecificDataType;
					if (TypeMapper.IsArrayType(type1))
					{
						int itemType = (int)TypeMapper.GetElementType(type1, true);
						newRow[DataTypeName] = TypeMapper.GetTypeName(itemType);
					}
					else
					{
						newRow[DataTypeName] = TypeMapper.GetTypeName(resultSet.GetField(i).DataTypeOid);
					}
					// Here blanking does not depend on a base table, since none was looked up.
					if (colName.Trim() == "?column?" || (tableOid == 0 && innerConnection.ProtocolVersion != ProtocolVersion.Ver20))
					{
						if (colName.Trim() == "?column?")
						{
							newRow[ColumnName] = string.Format("?column{0}?", unknownColumnCounter);
							unknownColumnCounter++;
						}
						newRow[BaseCatalogName] = "";
						newRow[BaseTableName] = "";
						newRow[BaseSchemaName] = "";
						newRow[BaseColumnName] = "";
						newRow[IsReadOnly] = true;
					}
					result.Rows.Add(newRow);
				}
			}
			// The finished table is appended to the per-result cache checked at the top of this
			// method.
			this.columnInfos.Add(result);
			return result;
		}

		/// <summary>
		/// Reports whether a catalog default text parses as the given type. Integer and boolean
		/// types use TryParse; most others call a parser and treat any exception as false; binary,
		/// text, json and xml types accept anything; Row and unlisted types return false. Example:
		/// "42" for Int is true, "nextval('s'::regclass)" for BigInt is false.
		/// </summary>
		private bool CheckDefaultValue(string aValStr, PgSqlType aType)
		{
			try
			{
				switch (aType)
				{
					case PgSqlType.BigInt:
						long i64r;
						return (long.TryParse(aValStr, out i64r));
					case PgSqlType.Int:
						int i32r;
						return (int.TryParse(aValStr, out i32r));
					case PgSqlType.SmallInt:
						short i16r;
						return (short.TryParse(aValStr, out i16r));
					case PgSqlType.Boolean:
						bool bSetValue;
						return (bool.TryParse(aValStr, out bSetValue));
					case PgSqlType.Bit:
					case PgSqlType.VarBit:
						PgSqlValueReader.ParseBitString(aValStr);
						break;
					case PgSqlType.Uuid:
						// When uuids are handled as strings no Guid parse is attempted, so any
						// text is accepted.
						if (PgSqlUtils.UuidAsString)
							break;
						new Guid(aValStr);
						break;
					case PgSqlType.Box:
						PgSqlBox.Parse(aValStr);
						break;
					case PgSqlType.Circle:
						PgSqlCircle.Parse(aValStr);
						break;
					case PgSqlType.Date:
					case PgSqlType.TimeStamp:
					case PgSqlType.TimeStampTZ:
						PgSqlUtils.PgSqlTimeStampConvert(aValStr, aType);
						break;
					case PgSqlType.Time:
					case PgSqlType.TimeTZ:
						PgSqlUtils.PgSqlTimeConvert(aValStr, aType);
						break;
					case PgSqlType.Double:
						Convert.ToDouble(aValStr);
						break;
					case PgSqlType.Interval:
						PgSqlInterval.Parse(aValStr);
						break;
					case PgSqlType.LSeg:
						PgSqlLSeg.Parse(aValStr);
						break;
					case PgSqlType.Line:
						// Servers at "09.04" or above use the line parser for Line defaults, older
						// ones the segment parser.
						if (this.innerConnection.ServerVersionNormalized.CompareTo("09.04") >= 0)
							PgSqlLine.Parse(aValStr);
						else
							PgSqlLSeg.Parse(aValStr);
						break;
					case PgSqlType.Money:
						Convert.ToDecimal(aValStr);
						break;
					case PgSqlType.Numeric:
						Convert.ToDecimal(aValStr);
						break;
					case PgSqlType.Path:
						PgSqlPath.Parse(aValStr);
						break;
					case PgSqlType.Point:
						PgSqlPoint.Parse(aValStr);
						break;
					case PgSqlType.Polygon:
						PgSqlPolygon.Parse(aValStr);
						break;
					case PgSqlType.MacAddr8:
					case PgSqlType.MacAddr:
						PgSqlMacAddr.Parse(aValStr);
						break;
					case PgSqlType.CIdr:
					case PgSqlType.Inet:
						PgSqlInet.Parse(aValStr);
						break;
					case PgSqlType.Real:
						Convert.ToSingle(aValStr);
						break;
					case PgSqlType.Row:
						return false;
					case PgSqlType.IntRange:
						PgSqlIntRange.Parse(aValStr);
						break;
					case PgSqlType.BigIntRange:
						PgSqlBigIntRange.Parse(aValStr);
						break;
					case PgSqlType.NumericRange:
						PgSqlNumericRange.Parse(aValStr);
						break;
					case PgSqlType.TimeStampRange:
						PgSqlTimeStampRange.Parse(aValStr);
						break;
					case PgSqlType.TimeStampTZRange:
						PgSqlTimeStampTZRange.Parse(aValStr);
						break;
					case PgSqlType.DateRange:
						PgSqlDateRange.Parse(aValStr);
						break;
					case PgSqlType.ByteA:
					case PgSqlType.Json:
					case PgSqlType.Xml:
					case PgSqlType.Char:
					case PgSqlType.VarChar:
					case PgSqlType.JsonB:
						break;
					default:
						return false;

				}
				return true;
			}
			catch
			{
				return false;
			}

		}

		/// <summary>
		/// Decodes a raw type modifier into precision, scale and size for a type oid; a modifier of
		/// -1 leaves precision 0, scale 0 and size -1, as does any unlisted oid.
		/// </summary>
		private void ApplyFieldMod(int aType, int aMod, out int aPrecision, out int aScale, out int aSize)
		{
			aPrecision = 0;
			aScale = 0;
			aSize = -1;

			switch (aType)
			{
				// numeric
				case 1700:
					if (aMod > -1)
					{
						// Numeric modifiers hold ((precision << 16) | scale) + 4: numeric(10,2)
						// arrives as 655366, minus 4 is 655362, shifted right by 16 gives
						// precision 10 and the low 16 bits give scale 2.
						aPrecision = (aMod - 4 >> 16) & ushort.MaxValue;
						aScale = (aMod - 4) & ushort.MaxValue;
					}
					break;

				case 1186:
				case 10000:
					// Only the low 16 bits carry the precision here; a value above 32767 would not
					// fit the short NumericPrecision column and becomes 0.
					if (aMod > -1)
						aPrecision = aMod & ushort.MaxValue;
					if (aPrecision > 32767)
					{
						aPrecision = 0;
						return;
					}
					break;

				case 1083:
				case 1114:
				case 1184:
				case 1266:
					// For these types the modifier is the precision itself.
					if (aMod > -1)
						aPrecision = aMod;
					break;

				// bit string
				case 1560:
				case 1562:
					if (aMod > -1)
						aSize = aMod;
					break;

				// varying length - strings
				case 25:
				case 114:
				case 142:
				case 1042:
				case 1043:
				case 3802:
					// String modifiers include a 4-byte header, so varchar(20) arrives as 24 and
					// yields size 20.
					if (aMod > -1)
						aSize = aMod - 4;
					break;

				default:
					aPrecision = 0;
					aScale = 0;
					aSize = -1;
					break;
			}
		}

		/// <summary>
		/// See superclass for details.
		/// </summary>
		public override Type GetProviderSpecificFieldType(int i)
		{
			// The type comes from the column's converter, so it reflects the adjusted column type
			// rather than the raw oid.
			VerifyColumnIndex(i);
			return converters[i].GetValueType();
		}

		/// <summary>
		/// See superclass for details.
		/// </summary>
		public override object GetProviderSpecificValue(int i)
		{
			// The raw bytes, NULL or not, go to the converter, whose GetValue produces the
			// provider-specific object.
			CheckAccessorArgs(i, "GetProviderSpecificValue");
			int offset;
			int length;
			byte[] value = GetBytes(i, out offset, out length);
			return converters[i].GetValue(value, offset, length);
		}

		/// <summary>
		/// See superclass for details.
		/// </summary>
		public override int GetProviderSpecificValues(object[] values)
		{
			AssertReaderIsOpen("GetProviderSpecificValues");
			AssertReaderHasData();

			// Copies at most FieldCount values; a shorter array receives only its first
			// values.Length columns.
			int copyLength = FieldCount;
			if (values.Length < copyLength)
			{
				copyLength = values.Length;
			}
			for (int i = 0; i < copyLength; i++)
			{
				values[i] = GetProviderSpecificValue(i);
			}

			return values.Length;
		}


		/// <summary>
		/// See superclass for details.
		/// </summary>
		public override string GetName(int i)
		{
			VerifyColumnIndex(i);
			return resultSet.GetField(i).Name;
		}

		/// <summary>
		/// See superclass for details.
		/// </summary>
		public override Type GetFieldType(int i)
		{
			VerifyColumnIndex(i);
			bool isUdtAsBytes = false;
			if (this.innerConnection != null)
				isUdtAsBytes = innerConnection.Options.AllowDateTimeOffset;
			// Uses the wire type oid directly, while GetColumnType reads the converter's adjusted
			// type; the AllowDateTimeOffset option is the mapping flag.
			return PgSqlUtils.PgSqlTypeToType(resultSet.GetField(i).TypeOid, isUdtAsBytes);
		}

		internal PgSqlType GetColumnType(int i)
		{
			VerifyColumnIndex(i);
			// Reflects the type chosen in ReadColumnInfos, for example Row for a newly described
			// composite.
			return converters[i].ColumnType;
		}

		/// <summary>
		/// See superclass for details.
		/// </summary>
		public override string GetDataTypeName(int i)
		{
			VerifyColumnIndex(i);
			// Geometry and geography oids are compared against the inner connection's recorded
			// oids first; oids defined in PgSqlType return the upper-cased enum name, so VarChar
			// gives VARCHAR.
			int type = resultSet.GetField(i).DataTypeOid;
			if (this.innerConnection != null && type == this.innerConnection.GeometryOid)
				return "GEOMETRY";
			if (this.innerConnection != null && type == this.innerConnection.GeographyOid)
				return "GEOGRAPHY";
			if (Enum.IsDefined(typeof(PgSqlType), type))
				return (((PgSqlType)type).ToString()).ToUpper();
			return TypeMapper.GetDisplayTypeName(type);
		}

		/// <summary>
		/// Indicates that meta-info was read.
		/// </summary>
		internal bool TryLoadStatements()
		{
			// Takes the statement texts the result set already holds, so BuildSchemaTable need not
			// run ParseStatements; returns false when there are none.
			if (resultSet.HasStatements())
			{
				queryStrings = resultSet.GetStatements();
				return true;
			}
			return false;
		}
		#region Data Exchange

		/// <summary>
		/// Length markers: -1 is the wire length of a NULL value, -2 means the current streamed
		/// column's length has not been read yet.
		/// </summary>
		const int UNKNOWN_COLUMN_LENGTH = -1;
		const int UNKNOWN_COLUMN_NUMBER = -2;

		/// <summary>
		/// Returns the raw bytes of a column plus offset and length. Buffered mode reads from the
		/// current batch row. Sequential mode moves to the column, reads it whole, resets the
		/// stream state and advances lastCalledColumn, so each column can be fetched once per row
		/// and only in ascending order.
		/// </summary>
		private byte[] GetBytes(int columnIndex, out int offset, out int length)
		{
			byte[] value = null;
			if (IsSeqAccessMode)
			{
				MoveToColumn(columnIndex);
				length = columnLength;
				value = resultSet.ReadColumn(length, out offset);
				InitializeStreamValues();
				lastCalledColumn++;
			}
			else
			{
				value = resultSet.GetColumn(resultSetIndex, columnIndex, out offset, out length);
			}
			return value;
		}

		/// <summary>
		/// Positions the stream at columnIndex and refuses to go back. When moving forward after
		/// the current column's length was read, one column fewer is skipped and the stream state
		/// is cleared first. The target column's length is read once and kept in columnLength, so
		/// IsDBNull followed by a getter on the same column does not read it twice.
		/// </summary>
		private void MoveToColumn(int columnIndex)
		{
			if (columnIndex < lastCalledColumn)
				throw new InvalidOperationException(MessageResources.GetString("NonSequentialColumnAccess", columnIndex, lastCalledColumn));

			if (columnIndex > lastCalledColumn)
			{
				int step = columnIndex - lastCalledColumn;
				lastCalledColumn += step;
				if (realColumnLength >= 0)
				{
					step--;
					InitializeStreamValues();
				}
				resultSet.SkipColumns(step);
			}

			if (columnLength == UNKNOWN_COLUMN_NUMBER)
			{
				columnLength = resultSet.ReadColumnLength();
				realColumnLength = (columnLength == UNKNOWN_COLUMN_LENGTH ? 0 : columnLength);
			}
		}

		internal int[] ReadOidVector(int columnIndex)
		{
			CheckAccessorArgs(columnIndex, "GetOidVector");
			int value_offset;
			int value_len;
			byte[] value = GetBytes(columnIndex, out value_offset, out value_len);
			// A NULL vector returns null instead of an array.
			if (value_len == UNKNOWN_COLUMN_LENGTH)
				return null;

			return converters[columnIndex].ReadInt32Array(value, value_offset, value_len);
		}

		internal short[] ReadInt2Vector(int columnIndex)
		{
			CheckAccessorArgs(columnIndex, "GetInt2Vector");
			int value_offset;
			int value_len;
			byte[] value = GetBytes(columnIndex, out value_offset, out value_len);
			if (value_len == UNKNOWN_COLUMN_LENGTH)
				return null;

			return converters[columnIndex].ReadInt16Array(value, value_offset, value_len);
		}

		/// <summary>
		/// See superclass for details.
		/// </summary>
		public override string GetString(int i)
		{
			CheckAccessorArgs(i, "GetString");
			int value_offset;
			int value_len;
			byte[] value = GetBytes(i, out value_offset, out value_len);
			// Only NULL yields null; a zero-length value still goes to the converter, so an empty
			// string comes back as "", unlike the numeric getters, which turn zero length into 0.
			if (value_len == UNKNOWN_COLUMN_LENGTH || value == null)
				return null;

			return converters[i].ReadString(value, value_offset, value_len);
		}

		/// <summary>
		/// See superclass for details.
		/// </summary>
		public override short GetInt16(int i)
		{
			CheckAccessorArgs(i, "GetInt16");
			int value_offset;
			int value_len;
			byte[] value = GetBytes(i, out value_offset, out value_len);
			// NULL and zero-length values both read as 0; IsDBNull is the way to tell them apart.
			if (value_len == UNKNOWN_COLUMN_LENGTH || value_len == 0)
				return 0;

			return converters[i].ReadInt16(value, value_offset, value_len);
		}

		/// <summary>
		/// See superclass for details.
		/// </summary>
		public override int GetInt32(int i)
		{
			CheckAccessorArgs(i, "GetInt32");
			int value_offset;
			int value_len;
			byte[] value = GetBytes(i, out value_offset, out value_len);
			if (value_len == UNKNOWN_COLUMN_LENGTH || value_len == 0)
				return 0;

			return converters[i].ReadInt32(value, value_offset, value_len);
		}

		/// <summary>
		/// See superclass for details.
		/// </summary>
		public override long GetInt64(int i)
		{
			CheckAccessorArgs(i, "GetInt64");
			int value_offset;
			int value_len;
			byte[] value = GetBytes(i, out value_offset, out value_len);
			if (value_len == UNKNOWN_COLUMN_LENGTH || value_len == 0)
				return 0;

			return converters[i].ReadInt64(value, value_offset, value_len);
		}

		/// <summary>
		/// See superclass for details.
		/// </summary>
		public override double GetDouble(int i)
		{
			CheckAccessorArgs(i, "GetDouble");
			int value_offset;
			int value_len;
			byte[] value = GetBytes(i, out value_offset, out value_len);
			if (value_len == UNKNOWN_COLUMN_LENGTH || value_len == 0)
				return 0;

			return converters[i].ReadDouble(value, value_offset, value_len);
		}

		/// <summary>
		/// See superclass for details.
		/// </summary>
		public override float GetFloat(int i)
		{
			CheckAccessorArgs(i, "GetFloat");
			int value_offset;
			int value_len;
			byte[] value = GetBytes(i, out value_offset, out value_len);
			if (value_len == UNKNOWN_COLUMN_LENGTH || value_len == 0)
				return 0;

			return converters[i].ReadSingle(value, value_offset, value_len);
		}

		/// <summary>
		/// See superclass for details.
		/// </summary>
		public override decimal GetDecimal(int i)
		{
			CheckAccessorArgs(i, "GetDecimal");
			int value_offset;
			int value_len;
			byte[] value = GetBytes(i, out value_offset, out value_len);
			if (value_len == UNKNOWN_COLUMN_LENGTH || value_len == 0)
				return Decimal.Zero;

			return converters[i].ReadNumeric(value, value_offset, value_len);
		}

		/// <summary>
		/// See superclass for details.
		/// </summary>
		public override DateTime GetDateTime(int i)
		{
			CheckAccessorArgs(i, "GetDateTime");
			int value_offset;
			int value_len;
			byte[] value = GetBytes(i, out value_offset, out value_len);
			if (value_len == UNKNOWN_COLUMN_LENGTH || value_len == 0)
				return DateTime.MinValue;

			return converters[i].ReadDateTime(value, value_offset, value_len);
		}

		/// <summary>
		/// Gets TimeSpan value of the specified column.
		/// </summary>
		public TimeSpan GetTimeSpan(int i)
		{
			CheckAccessorArgs(i, "GetTimeSpan");
			int value_offset;
			int value_len;
			byte[] value = GetBytes(i, out value_offset, out value_len);
			if (value_len == UNKNOWN_COLUMN_LENGTH || value_len == 0)
				return TimeSpan.Zero;

			return converters[i].ReadTimeSpan(value, value_offset, value_len);
		}

		/// <summary>
		/// Gets TimeSpan value of the specified column.
		/// </summary>
		public TimeSpan GetTimeSpan(string name)
		{
			// Name overloads resolve the ordinal with GetOrdinal and then share the ordinal
			// overload's checks and NULL handling.
			return GetTimeSpan(GetOrdinal(name));
		}

		/// <summary>
		/// See superclass for details.
		/// </summary>
		public override byte GetByte(int i)
		{
			CheckAccessorArgs(i, "GetByte");
			int value_offset;
			int value_len;
			byte[] value = GetBytes(i, out value_offset, out value_len);
			if (value_len == UNKNOWN_COLUMN_LENGTH || value_len == 0)
				return 0;

			return converters[i].GetByte(value, value_offset, value_len);
		}

		/// <summary>
		/// See superclass for details.
		/// </summary>
		public override char GetChar(int i)
		{
			CheckAccessorArgs(i, "GetChar");
			int value_offset;
			int value_len;
			byte[] value = GetBytes(i, out value_offset, out value_len);
			if (value_len == UNKNOWN_COLUMN_LENGTH || value_len == 0)
				return '\0';

			return converters[i].GetChar(value, value_offset, value_len);
		}

		/// <summary>
		/// See superclass for details.
		/// </summary>
		public override bool GetBoolean(int i)
		{
			CheckAccessorArgs(i, "GetBoolean");
			int value_offset;
			int value_len;
			byte[] value = GetBytes(i, out value_offset, out value_len);
			if (value_len == UNKNOWN_COLUMN_LENGTH || value_len == 0)
				return false;

			return converters[i].ReadBoolean(value, value_offset, value_len);
		}

		/// <summary>
		/// See superclass for details.
		/// </summary>
		public override Guid GetGuid(int i)
		{
			CheckAccessorArgs(i, "GetGuid");
			int value_offset;
			int value_len;
			byte[] value = GetBytes(i, out value_offset, out value_len);
			if (value_len == UNKNOWN_COLUMN_LENGTH || value_len == 0)
				return Guid.Empty;

			return converters[i].GetGuid(value, value_offset, value_len);
		}

		/// <summary>
		/// See superclass for details.
		/// </summary>
		public override DateTimeOffset GetDateTimeOffset(int i)
		{
			CheckAccessorArgs(i, "GetDateTimeOffset");
			int value_offset;
			int value_len;
			byte[] value = GetBytes(i, out value_offset, out value_len);
			if (value_len == UNKNOWN_COLUMN_LENGTH || value_len == 0)
				return DateTimeOffset.MinValue;

			return converters[i].ReadDateTimeOffset(value, value_offset, value_len);
		}

		/// <summary>
		/// See superclass for details.
		/// </summary>
		public override long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferOffset, int length)
		{
			CheckAccessorArgs(i, "GetBytes");
			// Sequential mode streams only ByteA columns, in chunks, through ReadSequentialBytes;
			// other column types raise InvalidCastException.
			if (IsSeqAccessMode)
			{
				if (converters[i].ColumnType != PgSqlType.ByteA)
					throw new InvalidCastException(MessageResources.GetString("NonBlobColumn", GetName(i)));
				return ReadSequentialBytes(i, fieldOffset, buffer, bufferOffset, length);
			}

			int value_offset;
			int value_len;
			byte[] value = GetBytes(i, out value_offset, out value_len);
			if (value_len == UNKNOWN_COLUMN_LENGTH || value_len == 0)
				return 0;

			// When the result set is active the value is decoded with ReadBinary and offsets count
			// decoded bytes; otherwise raw bytes are copied directly. A null buffer or
			// non-positive length returns the total length, and a read running past the end is
			// trimmed: 10 bytes, offset 8, length 5 copies 2 and returns 2. A buffer too small for
			// the trimmed length returns 0.
			if (ResultSet.IsActive())
			{
				byte[] bytes = converters[i].ReadBinary(value, value_offset, value_len);
				int totalLength = bytes.Length;
				if (length <= 0 || buffer == null)
					return totalLength;
				if (fieldOffset + length > totalLength)
					length = totalLength - (int)fieldOffset;
				if (buffer.Length - bufferOffset < length)
					return 0;
				Buffer.BlockCopy(bytes, (int)fieldOffset, buffer, bufferOffset, length);
			}
			else
			{
				int totalLength = value_len;
				if (length <= 0 || buffer == null)
					return totalLength;
				if (fieldOffset + length > totalLength)
					length = totalLength - (int)fieldOffset;
				if (buffer.Length - bufferOffset < length)
					return 0;
				converters[i].CopyBytes(value, value_offset + (int)fieldOffset, buffer, bufferOffset, length);
			}
			return length;
		}

		/// <summary>
		/// See superclass for details.
		/// </summary>
		public override long GetChars(int i, long fieldOffset, char[] buffer, int bufferOffset, int length)
		{
			CheckAccessorArgs(i, "GetChars");
			// Sequential mode accepts text types and ByteA only and reads through
			// ReadSequentialChars.
			if (IsSeqAccessMode)
			{
				PgSqlType columnType = converters[i].ColumnType;
				if (!PgSqlUtils.IsTextTypes(columnType) && columnType != PgSqlType.ByteA)
					throw new InvalidCastException(MessageResources.GetString("NonCharColumn", GetName(i)));
				return ReadSequentialChars(i, fieldOffset, buffer, bufferOffset, length);
			}

			PgSqlType type = converters[i].ColumnType;
			if (!PgSqlUtils.IsTextTypes(type) && type != PgSqlType.ByteA)
				throw new InvalidCastException(string.Format("Unsupported type for '{0}' field.", GetName(i)));

			int value_offset = 0;
			int value_len = 0;
			Encoding encoding = innerConnection.Protocol.GetEncoding();
			byte[] value = GetBytes(i, out value_offset, out value_len);
			if (value == null || value_len == UNKNOWN_COLUMN_LENGTH)
				return -1;

			if (type == PgSqlType.ByteA)
				value = converters[i].ReadBinary(value, value_offset, value_len);

			// Counts characters after any ByteA decoding; a null buffer or non-positive length
			// returns this count.
			int charCount = encoding.GetCharCount(value);
			if (buffer == null || length <= 0)
				return charCount;

			// A request running past the end copies from fieldOffset to the end, finding the byte
			// position by re-encoding the first fieldOffset characters. Example with UTF-8:
			// "héllo" is 6 bytes and 5 chars; offset 2 and length 10 skip 3 bytes for "hé", decode
			// "llo" and return 3.
			if (fieldOffset + length > charCount)
			{
				int byteOffset = 0;
				if (fieldOffset > 0)
					byteOffset = encoding.GetByteCount(encoding.GetString(value).Substring(0, Convert.ToInt32(fieldOffset)));
				encoding.GetChars(value, byteOffset, value.Length - byteOffset, buffer, bufferOffset);
				return charCount - (int)fieldOffset;
			}

			// Otherwise exactly length characters starting at fieldOffset are copied one by one
			// and their count returned.
			string text = encoding.GetString(value).Substring(Convert.ToInt32(fieldOffset), Convert.ToInt32(length));
			int copied = 0;
			foreach (char c in text)
			{
				buffer[bufferOffset++] = c;
				copied++;
			}
			return copied;
		}

		/// <summary>
		/// Fills output parameter from reader.
		/// </summary>
		/// <param name="columnIndex">Index of column in reader for output parameter.</param>
		/// <param name="parameter">Parameter which will be filled.</param>
		internal void FillOutParameter(int columnIndex, PgSqlParameter parameter)
		{
			if (parameter == null)
				throw new ArgumentNullException("p");

			// Sets both views of the parameter from the same column bytes: Value gets the
			// converted value or DBNull, and PgSqlValue gets the converter's provider-specific
			// value.
			CheckAccessorArgs(columnIndex, "FillOutParameter");
			if (converters == null || converters.Length == 0)
			{
				throw new PgSqlException(MessageResources.GetString("CannotConvert"));
			}

			int offset;
			int length;
			byte[] value = GetBytes(columnIndex, out offset, out length);
			if (length == UNKNOWN_COLUMN_LENGTH || value == null)
			{
				parameter.Value = DBNull.Value;
			}
			else
			{
				object convertedObject = converters[columnIndex].ReadValue(value, offset, length);
				parameter.Value = (convertedObject != null ? convertedObject : DBNull.Value);
			}
			// PgSqlValue is built from the bytes whether or not the column was NULL.
			parameter.PgSqlValue = converters[columnIndex].GetValue(value, offset, length);
		}

		/// <summary>
		/// Available in SequentialAccessMode only.
		/// </summary>
		private long ReadSequentialBytes(int columnIndex, long fieldOffset, byte[] buffer, int bufferOffset, int length)
		{
			// Reads a chunk of the current streamed ByteA column. Arguments are checked, the
			// stream is moved forward to the column, its length is read once, and bytes before
			// fieldOffset are skipped; offsets may only grow within a column. Example: a 10-byte
			// value read with offset 4 and length 3 skips 4 bytes, reads 3, leaves streamPosition
			// at 7 and 3 bytes remaining.
			if (length < 0)
				throw new IndexOutOfRangeException(MessageResources.GetString("InvalidDataLength", length));
			if (buffer != null && buffer.Length == 0)
				return 0;
			if (bufferOffset < 0 || (buffer != null && bufferOffset >= buffer.Length))
				throw new ArgumentOutOfRangeException("bufferOffset", MessageResources.GetString("InvalidDestinationBufferIndex",
					buffer.Length, bufferOffset));
			if (buffer != null && length + bufferOffset > buffer.Length)
				throw new IndexOutOfRangeException(MessageResources.GetString("InvalidBufferSizeOrIndex",
					length, bufferOffset));

			if (lastCalledColumn > columnIndex)
				throw new InvalidOperationException(MessageResources.GetString("NonSequentialColumnAccess", columnIndex, lastCalledColumn));

			// Columns are visited only in ascending order; a later column skips the ones in
			// between and resets the stream state.
			if (lastCalledColumn < columnIndex)
			{
				int step = columnIndex - lastCalledColumn;
				resultSet.SkipColumns(step);
				lastCalledColumn += step;
				InitializeStreamValues();
			}

			// The length is learned once per column, from the stream or from a length MoveToColumn
			// already read; a NULL column counts as 0 bytes.
			if (realColumnLength == -1)
			{
				if (columnLength == UNKNOWN_COLUMN_NUMBER)
				{
					realColumnLength = resultSet.ReadColumnLength();
					columnLength = (int)realColumnLength;
				}
				else
					realColumnLength = columnLength;

				if (realColumnLength == UNKNOWN_COLUMN_LENGTH)
					realColumnLength = 0;
			}

			if (realColumnLength == 0)
				return 0;

			// A null buffer returns the remaining byte count, which after partial reads is less
			// than the full length.
			if (buffer == null)
				return realColumnLength;

			// The stream cannot rewind, so an offset before what was already consumed raises
			// NonSeqByteAccess.
			if (fieldOffset < streamPosition)
				throw new InvalidOperationException(MessageResources.GetString("NonSeqByteAccess",
					fieldOffset, streamPosition, "GetBytes"));

			long needToRead = fieldOffset - streamPosition;
			// An offset beyond the remaining data returns 0 without skipping anything.
			if (needToRead > realColumnLength && realColumnLength > -1)
				return 0;

			// read some bytes to reach need position
			if (needToRead > 0)
			{
				int dataRead;
				// SkipBytes reports both the bytes skipped and the data consumed, tracked
				// separately in streamPosition and realColumnLength.
				needToRead = resultSet.SkipBytes((int)needToRead, out dataRead);
				streamPosition += needToRead;
				realColumnLength -= dataRead;
			}

			// Never asks for more than remains in the column, so a large buffer receives only the
			// rest of the value.
			needToRead = (realColumnLength < length ? realColumnLength : length);

			long readed = resultSet.ReadBytes(buffer, bufferOffset, (int)needToRead);

			streamPosition += readed;
			realColumnLength -= readed;
			return readed;
		}

		/// <summary>
		/// Available in SequentialAccessMode only.
		/// </summary>
		private long ReadSequentialChars(int columnIndex, long fieldOffset, char[] buffer, int bufferOffset, int length)
		{
			// Character counterpart of ReadSequentialBytes with the same argument and order
			// checks; positions and counts are in characters, while realColumnLength still counts
			// bytes, reduced by the byte count ReadChars reports.
			if (length < 0)
				throw new IndexOutOfRangeException(MessageResources.GetString("InvalidDataLength", length));
			if (buffer != null && buffer.Length == 0)
				return 0;
			if (bufferOffset < 0 || (buffer != null && bufferOffset >= buffer.Length))
				throw new ArgumentOutOfRangeException("bufferOffset", MessageResources.GetString("InvalidDestinationBufferIndex",
					buffer.Length, bufferOffset));
			if (buffer != null && length + bufferOffset > buffer.Length)
				throw new IndexOutOfRangeException(MessageResources.GetString("InvalidBufferSizeOrIndex",
					length, bufferOffset));

			if (lastCalledColumn > columnIndex)
				throw new InvalidOperationException(MessageResources.GetString("NonSequentialColumnAccess", columnIndex, lastCalledColumn));

			if (lastCalledColumn < columnIndex)
			{
				int step = columnIndex - lastCalledColumn;
				resultSet.SkipColumns(step);
				lastCalledColumn += step;
				InitializeStreamValues();
			}

			if (realColumnLength == -1)
			{
				if (columnLength == UNKNOWN_COLUMN_NUMBER)
				{
					realColumnLength = resultSet.ReadColumnLength(); // get length via reading stream
					columnLength = (int)realColumnLength;
				}
				else
					realColumnLength = columnLength;

				if (realColumnLength == UNKNOWN_COLUMN_LENGTH)
					realColumnLength = 0;
			}

			if (realColumnLength == 0)
				return 0;

			if (buffer == null)
				return realColumnLength;

			if (fieldOffset < streamPosition)
				throw new InvalidOperationException(MessageResources.GetString("NonSeqByteAccess",
					fieldOffset, streamPosition, "GetChars"));

			long needToRead = fieldOffset - streamPosition;
			if (needToRead > realColumnLength && realColumnLength > -1)
				return 0;

			// read some bytes to reach need position
			if (needToRead > 0)
			{
				// read as much as need to reach needed position
				needToRead = resultSet.SkipChars((int)needToRead);
				streamPosition += needToRead;
			}

			int lengthInBytes;
			// ReadChars returns the characters read and, through lengthInBytes, the bytes
			// consumed; a read of nothing marks the column as exhausted.
			needToRead = resultSet.ReadChars(buffer, bufferOffset, length, out lengthInBytes);

			streamPosition += needToRead;

			if (needToRead == 0 && lengthInBytes == 0)
				realColumnLength = 0;
			else
				realColumnLength -= lengthInBytes;

			return needToRead;
		}

		/// <summary>
		/// Clears per-column stream state: position 0, remaining length unknown (-1) and column
		/// length not yet read (-2); called for each new row and after each completed column.
		/// </summary>
		private void InitializeStreamValues()
		{
			streamPosition = 0;
			realColumnLength = -1;
			columnLength = UNKNOWN_COLUMN_NUMBER;
		}

		#endregion
		#endregion


		/// <summary>
		/// Gets PgSqlRowType value of the specified column.
		/// </summary>
		public PgSqlRowType GetPgSqlRowType(int i)
		{
			VerifyColumnIndex(i);
			// Describes the column's type oid over the reader's connection on each call; it needs
			// no buffered row.
			return  PgSqlRowType.Create(resultSet.GetField(i).TypeOid, this.connection);
		}

		/// <summary>
		/// Gets PgSqlRowType value of the specified column.
		/// </summary>
		public PgSqlRowType GetPgSqlRowType(string name)
		{
			return GetPgSqlRowType(GetOrdinal(name));
		}
        		/// <summary>
		/// Gets PgSqlBlob value of the specified column.
		/// </summary>
		public PgSqlBlob GetPgSqlBlob(int i)
		{
			CheckAccessorArgs(i, "GetPgSqlBlob");
			int value_offset;
			int value_len;
			byte[] value = GetBytes(i, out value_offset, out value_len);
			if (value_len == UNKNOWN_COLUMN_LENGTH || value_len == 0)
				return null;

			// Zero-length values return null, like NULL ones; other bytes are decoded with
			// ReadBinary and wrapped.
			return new PgSqlBlob(converters[i].ReadBinary(value, value_offset, value_len));
		}
                   
        /// <summary>
		/// Gets a PgSqlBlob object that represents the data of the specified column.
		/// </summary>
		public PgSqlBlob GetPgSqlBlob(string name)
		{
			return GetPgSqlBlob(GetOrdinal(name));
		}
		/// <summary>
		/// Gets PgSqlText value of the specified column.
		/// </summary>
		public PgSqlText GetPgSqlText(int i)
		{
			CheckAccessorArgs(i, "GetPgSqlText");
			int value_offset;
			int value_len;
			byte[] value = GetBytes(i, out value_offset, out value_len);
			if (value_len == UNKNOWN_COLUMN_LENGTH || value_len == 0)
				return null;

			// Text is decoded by the converter and wrapped together with the converter's encoding.
			return new PgSqlText(converters[i].ReadString(value, value_offset, value_len), converters[i].GetEncoding());
		}
                   
        /// <summary>
		/// Gets a PgSqlText object that represents the data of the specified column.
		/// </summary>
		public PgSqlText GetPgSqlText(string name)
		{
			return GetPgSqlText(GetOrdinal(name));
		}        

		/// <summary>
		/// Gets PgSqlBox value of the specified column.
		/// </summary>
		public PgSqlBox GetPgSqlBox(int i)
		{
			CheckAccessorArgs(i, "GetPgSqlBox");
			int value_offset;
			int value_len;
			byte[] value = GetBytes(i, out value_offset, out value_len);
			// NULL and zero-length values give the type's Null instance; other values are decoded
			// by the column's converter.
			if (value_len == UNKNOWN_COLUMN_LENGTH || value_len == 0)
				return PgSqlBox.Null;

			return converters[i].ReadBox(value, value_offset, value_len);
		}

		/// <summary>
		/// Gets a PgSqlBox object that represents the data of the specified column.
		/// </summary>
		public PgSqlBox GetPgSqlBox(string name)
		{
			return GetPgSqlBox(GetOrdinal(name));
		}

		/// <summary>
		/// Gets PgSqlCircle value of the specified column.
		/// </summary>
		public PgSqlCircle GetPgSqlCircle(int i)
		{
			CheckAccessorArgs(i, "GetPgSqlCircle");
			int value_offset;
			int value_len;
			byte[] value = GetBytes(i, out value_offset, out value_len);
			if (value_len == UNKNOWN_COLUMN_LENGTH || value_len == 0)
				return PgSqlCircle.Null;

			return converters[i].ReadCircle(value, value_offset, value_len);
		}

		/// <summary>
		/// Gets a PgSqlCircle object that represents the data of the specified column.
		/// </summary>
		public PgSqlCircle GetPgSqlCircle(string name)
		{
			return GetPgSqlCircle(GetOrdinal(name));
		}

		/// <summary>
		/// Gets PgSqlInterval value of the specified column.
		/// </summary>
		public PgSqlInterval GetPgSqlInterval(int i)
		{
			CheckAccessorArgs(i, "GetPgSqlInterval");
			int value_offset;
			int value_len;
			byte[] value = GetBytes(i, out value_offset, out value_len);
			if (value_len == UNKNOWN_COLUMN_LENGTH || value_len == 0)
				return PgSqlInterval.Null;

			return converters[i].ReadInterval(value, value_offset, value_len);
		}

		/// <summary>
		/// Gets a PgSqlInterval object that represents the data of the specified column.
		/// </summary>
		public PgSqlInterval GetPgSqlInterval(string name)
		{
			return GetPgSqlInterval(GetOrdinal(name));
		}

		/// <summary>
		/// Gets a PgSqlTimeStamp object that represents the data of the specified column.
		/// </summary>
		public PgSqlTimeStamp GetPgSqlTimeStamp(string name)
		{
			return GetPgSqlTimeStamp(GetOrdinal(name));
		}

		/// <summary>
		/// Gets PgSqlTimeStamp value of the specified column.
		/// </summary>
		public PgSqlTimeStamp GetPgSqlTimeStamp(int i)
		{
			CheckAccessorArgs(i, "GetPgSqlTimeStamp");
			int value_offset;
			int value_len;
			byte[] value = GetBytes(i, out value_offset, out value_len);
			if (value_len == UNKNOWN_COLUMN_LENGTH || value_len == 0)
				return PgSqlTimeStamp.Null;

			return converters[i].ReadTimeStamp(value, value_offset, value_len);
		}

		/// <summary>
		/// Gets a PgSqlTime object that represents the data of the specified column.
		/// </summary>
		public PgSqlTime GetPgSqlTime(string name)
		{
			return GetPgSqlTime(GetOrdinal(name));
		}

		/// <summary>
		/// Gets PgSqlTime value of the specified column.
		/// </summary>
		public PgSqlTime GetPgSqlTime(int i)
		{
			CheckAccessorArgs(i, "GetPgSqlTime");
			int value_offset;
			int value_len;
			byte[] value = GetBytes(i, out value_offset, out value_len);
			if (value_len == UNKNOWN_COLUMN_LENGTH || value_len == 0)
				return PgSqlTime.Null;

			return converters[i].ReadTime(value, value_offset, value_len);
		}

		/// <summary>
		/// Gets PgSqlLSeg value of the specified column.
		/// </summary>
		public PgSqlLSeg GetPgSqlLSeg(int i)
		{
			CheckAccessorArgs(i, "GetPgSqlLSeg");
			int value_offset;
			int value_len;
			byte[] value = GetBytes(i, out value_offset, out value_len);
			if (value_len == UNKNOWN_COLUMN_LENGTH || value_len == 0)
				return PgSqlLSeg.Null;

			return converters[i].ReadLSeg(value, value_offset, value_len);
		}

		/// <summary>
		/// Gets a PgSqlLSeg object that represents the data of the specified column.
		/// </summary>
		public PgSqlLSeg GetPgSqlLSeg(string name)
		{
			return GetPgSqlLSeg(GetOrdinal(name));
		}

		/// <summary>
		/// Gets PgSqlLine value of the specified column.
		/// </summary>
		public PgSqlLine GetPgSqlLine(int i)
		{
			CheckAccessorArgs(i, "GetPgSqlLine");
			int value_offset;
			int value_len;
			byte[] value = GetBytes(i, out value_offset, out value_len);
			if (value_len == UNKNOWN_COLUMN_LENGTH || value_len == 0)
				return PgSqlLine.Null;

			return converters[i].ReadLine(value, value_offset, value_len);
		}

		/// <summary>
		/// Gets a PgSqlLine object that represents the data of the specified column.
		/// </summary>
		public PgSqlLine GetPgSqlLine(string name)
		{
			return GetPgSqlLine(GetOrdinal(name));
		}

		/// <summary>
		/// Gets BitArray value of the specified column.
		/// </summary>
		public System.Collections.BitArray GetBitArray(int i)
		{
			CheckAccessorArgs(i, "GetBitArray");
			int value_offset;
			int value_len;
			byte[] value = GetBytes(i, out value_offset, out value_len);
			if (value_len == UNKNOWN_COLUMN_LENGTH || value_len == 0)
				return null;

			return converters[i].ReadBitArray(value, value_offset, value_len);
		}

		/// <summary>
		/// Gets a BitArray object that represents the data of the specified column.
		/// </summary>
		public System.Collections.BitArray GetBitArray(string name)
		{
			return GetBitArray(GetOrdinal(name));
		}

		/// <summary>
		/// Gets PgSqlPath value of the specified column.
		/// </summary>
		public PgSqlPath GetPgSqlPath(int i)
		{
			CheckAccessorArgs(i, "GetPgSqlPath");
			int value_offset;
			int value_len;
			byte[] value = GetBytes(i, out value_offset, out value_len);
			if (value_len == UNKNOWN_COLUMN_LENGTH || value_len == 0)
				return PgSqlPath.Null;

			return converters[i].ReadPath(value, value_offset, value_len);
		}

		/// <summary>
		/// Gets a PgSqlPath object that represents the data of the specified column.
		/// </summary>
		public PgSqlPath GetPgSqlPath(string name)
		{
			return GetPgSqlPath(GetOrdinal(name));
		}
        
		/// <summary>
		/// Gets PgSqlRow value of the specified column.
		/// </summary>
		public PgSqlRow GetPgSqlRow(int i)
		{
			CheckAccessorArgs(i, "GetPgSqlRow");
			int value_offset;
			int value_len;
			byte[] value = GetBytes(i, out value_offset, out value_len);
			if (value_len == UNKNOWN_COLUMN_LENGTH || value_len == 0)
				return null;

			return converters[i].ReadRow(value, value_offset, value_len);
		}

		/// <summary>
		/// Gets a PgSqlRow object that represents the data of the specified column.
		/// </summary>
		public PgSqlRow GetPgSqlRow(string name)
		{
			return GetPgSqlRow(GetOrdinal(name));
		}

        /// <summary>
		/// Gets PgSqlCursor value of the specified column.
		/// </summary>
		public PgSqlCursor GetPgSqlCursor(int i)
		{
			CheckAccessorArgs(i, "GetPgSqlCursor");
			int value_offset;
			int value_len;
			byte[] value = GetBytes(i, out value_offset, out value_len);
			if (value_len == UNKNOWN_COLUMN_LENGTH || value_len == 0)
				return null;

			// The column text is wrapped together with the reader's connection.
			return new PgSqlCursor(converters[i].ReadString(value, value_offset, value_len), this.connection);
		}
                    
		/// <summary>
		/// Gets a PgSqlCursor object that represents the data of the specified column.
		/// </summary>
		public PgSqlCursor GetPgSqlCursor(string name)
		{
			return GetPgSqlCursor(GetOrdinal(name));
		}

		/// <summary>
		/// Gets PgSqlPoint value of the specified column.
		/// </summary>
		public PgSqlPoint GetPgSqlPoint(int i)
		{
			CheckAccessorArgs(i, "GetPgSqlPoint");
			int value_offset;
			int value_len;
			byte[] value = GetBytes(i, out value_offset, out value_len);
			if (value_len == UNKNOWN_COLUMN_LENGTH || value_len == 0)
				return PgSqlPoint.Null;

			return converters[i].ReadPoint(value, value_offset, value_len);
		}

		/// <summary>
		/// Gets a PgSqlPoint object that represents the data of the specified column.
		/// </summary>
		public PgSqlPoint GetPgSqlPoint(string name)
		{
			return GetPgSqlPoint(GetOrdinal(name));
		}

		/// <summary>
		/// Gets PgSqlPolygon value of the specified column.
		/// </summary>
		public PgSqlPolygon GetPgSqlPolygon(int i)
		{
			CheckAccessorArgs(i, "GetPgSqlPolygon");
			int value_offset;
			int value_len;
			byte[] value = GetBytes(i, out value_offset, out value_len);
			if (value_len == UNKNOWN_COLUMN_LENGTH || value_len == 0)
				return PgSqlPolygon.Null;

			return converters[i].ReadPolygon(value, value_offset, value_len);
		}

		/// <summary>
		/// Gets a PgSqlPolygon object that represents the data of the specified column.
		/// </summary>
		public PgSqlPolygon GetPgSqlPolygon(string name)
		{
			return GetPgSqlPolygon(GetOrdinal(name));
		}

		/// <summary>
		/// Gets PgSqlMacAddr value of the specified column.
		/// </summary>
		public PgSqlMacAddr GetPgSqlMacAddr(int i)
		{
			CheckAccessorArgs(i, "PgSqlMacAddr");
			int value_offset;
			int value_len;
			byte[] value = GetBytes(i, out value_offset, out value_len);
			if (value_len == UNKNOWN_COLUMN_LENGTH || value_len == 0)
				return PgSqlMacAddr.Null;

			return converters[i].ReadMacAddr(value, value_offset, value_len);
		}

		/// <summary>
		/// Gets a PgSqlMacAddr object that represents the data of the specified column.
		/// </summary>
		public PgSqlMacAddr GetPgSqlMacAddr(string name)
		{
			return GetPgSqlMacAddr(GetOrdinal(name));
		}

		/// <summary>
		/// Gets PgSqlInet value of the specified column.
		/// </summary>
		public PgSqlInet GetPgSqlInet(int i)
		{
			CheckAccessorArgs(i, "PgSqlInet");
			int value_offset;
			int value_len;
			byte[] value = GetBytes(i, out value_offset, out value_len);
			if (value_len == UNKNOWN_COLUMN_LENGTH || value_len == 0)
				return PgSqlInet.Null;

			return converters[i].ReadInet(value, value_offset, value_len);
		}

		/// <summary>
		/// Gets a PgSqlInet object that represents the data of the specified column.
		/// </summary>
		public PgSqlInet GetPgSqlInet(string name)
		{
			return GetPgSqlInet(GetOrdinal(name));
		}        

        /// <summary>
		/// Gets PgSqlIntRange value of the specified column.
		/// </summary>
		public PgSqlIntRange GetPgSqlIntRange(int i)
		{
			CheckAccessorArgs(i, "GetPgSqlIntRange");
			int value_offset;
			int value_len;
			byte[] value = GetBytes(i, out value_offset, out value_len);
			if (value_len == UNKNOWN_COLUMN_LENGTH || value_len == 0)
				return PgSqlIntRange.Null;

			return converters[i].ReadIntRange(value, value_offset, value_len);
		}

		/// <summary>
		/// Gets a PgSqlIntRange object that represents the data of the specified column.
		/// </summary>
		public PgSqlIntRange GetPgSqlIntRange(string name)
		{
			return GetPgSqlIntRange(GetOrdinal(name));
		}

        /// <summary>
		/// Gets PgSqlBigIntRange value of the specified column.
		/// </summary>
		public PgSqlBigIntRange GetPgSqlBigIntRange(int i)
		{
			CheckAccessorArgs(i, "PgSqlBigIntRange");
			int value_offset;
			int value_len;
			byte[] value = GetBytes(i, out value_offset, out value_len);
			if (value_len == UNKNOWN_COLUMN_LENGTH || value_len == 0)
				return PgSqlBigIntRange.Null;

			return converters[i].ReadBigIntRange(value, value_offset, value_len);
		}

		/// <summary>
		/// Gets a PgSqlBigIntRange object that represents the data of the specified column.
		/// </summary>
		public PgSqlBigIntRange GetPgSqlBigIntRange(string name)
		{
			return GetPgSqlBigIntRange(GetOrdinal(name));
		}

        /// <summary>
		/// Gets PgSqlNumericRange value of the specified column.
		/// </summary>
		public PgSqlNumericRange GetPgSqlNumericRange(int i)
		{
			CheckAccessorArgs(i, "PgSqlNumericRange");
			int value_offset;
			int value_len;
			byte[] value = GetBytes(i, out value_offset, out value_len);
			if (value_len == UNKNOWN_COLUMN_LENGTH || value_len == 0)
				return PgSqlNumericRange.Null;

			return converters[i].ReadNumericRange(value, value_offset, value_len);
		}

		/// <summary>
		/// Gets a PgSqlNumericRange object that represents the data of the specified column.
		/// </summary>
		public PgSqlNumericRange GetPgSqlNumericRange(string name)
		{
			return GetPgSqlNumericRange(GetOrdinal(name));
		}

        /// <summary>
		/// Gets PgSqlTimeStampRange value of the specified column.
		/// </summary>
		public PgSqlTimeStampRange GetPgSqlTimeStampRange(int i)
		{
			CheckAccessorArgs(i, "PgSqlTimeStampRange");
			int value_offset;
			int value_len;
			byte[] value = GetBytes(i, out value_offset, out value_len);
			if (value_len == UNKNOWN_COLUMN_LENGTH || value_len == 0)
				return PgSqlTimeStampRange.Null;

			return converters[i].ReadTimeStampRange(value, value_offset, value_len);
		}

		/// <summary>
		/// Gets a PgSqlTimeStampRange object that represents the data of the specified column.
		/// </summary>
		public PgSqlTimeStampRange GetPgSqlTimeStampRange(string name)
		{
			return GetPgSqlTimeStampRange(GetOrdinal(name));
		}

        /// <summary>
		/// Gets PgSqlTimeStampTZRange value of the specified column.
		/// </summary>
		public PgSqlTimeStampTZRange GetPgSqlTimeStampTZRange(int i)
		{
			CheckAccessorArgs(i, "PgSqlTimeStampTZRange");
			int value_offset;
			int value_len;
			byte[] value = GetBytes(i, out value_offset, out value_len);
			if (value_len == UNKNOWN_COLUMN_LENGTH || value_len == 0)
				return PgSqlTimeStampTZRange.Null;

			return converters[i].ReadTimeStampTzRange(value, value_offset, value_len);
		}

		/// <summary>
		/// Gets a PgSqlTimeStampTZRange object that represents the data of the specified column.
		/// </summary>
		public PgSqlTimeStampTZRange GetPgSqlTimeStampTZRange(string name)
		{
			return GetPgSqlTimeStampTZRange(GetOrdinal(name));
		}

        /// <summary>
		/// Gets PgSqlDateRange value of the specified column.
		/// </summary>
		public PgSqlDateRange GetPgSqlDateRange(int i)
		{
			CheckAccessorArgs(i, "PgSqlDateRange");
			int value_offset;
			int value_len;
			byte[] value = GetBytes(i, out value_offset, out value_len);
			if (value_len == UNKNOWN_COLUMN_LENGTH || value_len == 0)
				return PgSqlDateRange.Null;

			return converters[i].ReadDateRange(value, value_offset, value_len);
		}

		/// <summary>
		/// Gets a PgSqlDateRange object that represents the data of the specified column.
		/// </summary>
		public PgSqlDateRange GetPgSqlDateRange(string name)
		{
			return GetPgSqlDateRange(GetOrdinal(name));
		}

		/// <summary>
		/// Gets PgSqlArray value of the specified column.
		/// </summary>
		public PgSqlArray GetPgSqlArray(int i)
		{
			CheckAccessorArgs(i, "GetPgSqlArray");
			int value_offset;
			int value_len;
			byte[] value = GetBytes(i, out value_offset, out value_len);
			if (value_len == UNKNOWN_COLUMN_LENGTH || value_len == 0)
				return PgSqlArray.Null;

			return converters[i].ReadArray(value, value_offset, value_len);
		}

		/// <summary>
		/// Gets a PgSqlArray object that represents the data of the specified column.
		/// </summary>
		public PgSqlArray GetPgSqlArray(string name)
		{
			return GetPgSqlArray(GetOrdinal(name));
		}

		/// <summary>
		/// Gets PgSqlLargeObject value of the specified column.
		/// </summary>
		public PgSqlLargeObject GetPgSqlLargeObject(int i)
		{
			CheckAccessorArgs(i, "GetPgSqlLargeObject");
			int value_offset;
			int value_len;
			byte[] value = GetBytes(i, out value_offset, out value_len);
			if (value_len == UNKNOWN_COLUMN_LENGTH || value_len == 0)
				return PgSqlLargeObject.Null;

			// The column is read as an Int32 and wrapped with the connection in a
			// PgSqlLargeObject.
			return new PgSqlLargeObject(this.connection, converters[i].ReadInt32(value, value_offset, value_len));
		}

		/// <summary>
		/// Gets a PgSqlLargeObject object that represents the data of the specified column.
		/// </summary>
		public PgSqlLargeObject GetPgSqlLargeObject(string name)
		{
			return GetPgSqlLargeObject(GetOrdinal(name));
		}
		/// <summary>
		/// Reads the value of the specified column as an instance of <see langword="Object" />.
		/// </summary>
		/// <param name="i">The column to be retrieved.</param>
		/// <returns>An <see langword="Object" /> representing the data in the column.</returns>
		public override object GetValue(int i)
		{
			CheckAccessorArgs(i, "GetValue");
			// Without converters no conversion is possible, so CannotConvert is raised instead of
			// returning raw data.
			if (converters == null || converters.Length == 0)
			{
				throw new PgSqlException(MessageResources.GetString("CannotConvert"));
			}
			int value_offset;
			int value_len;
			byte[] value = GetBytes(i, out value_offset, out value_len);
			if (value_len == UNKNOWN_COLUMN_LENGTH || value == null)
				return DBNull.Value;

			object converted_object = converters[i].ReadValue(value, value_offset, value_len);
			// A converter returning null is reported as DBNull, the same as a NULL column.
			return (converted_object != null ? converted_object : DBNull.Value);
		}
		
		/// <summary>
		/// See superclass for details.
		/// </summary>
		public override int GetValues(object[] values)
		{
			AssertReaderIsOpen("GetValues");
			AssertReaderHasData();

			// Returns how many values were copied: the smaller of FieldCount and the array length.
			int	copyLength = FieldCount;
			if (values.Length < copyLength)
			{
				copyLength = values.Length;
			}
			for (int i = 0; i < copyLength; i++)
			{
				values[i] = GetValue(i);
			}

			return copyLength;
		}

		protected override bool IsValidRow
		{
			// A row counts as valid while the buffer holds any row.
			get { return !resultSet.IsEmpty(); }
		}

		public override int RecordsAffected
		{
			get { return recordsAffected; }
		}

		public override bool HasRows
		{
			get { return (!resultSet.IsEmpty()); }
		}

		public override bool EndOfData
		{
			// True when closed, when the buffer holds no rows, or once a Read found no more rows.
			get { return IsClosed || resultSet.GetRowCount() == 0 || eofFetched; }
		}

		public override int FieldCount
		{
			get
			{
				AssertReaderIsOpen("FieldCount");
				return resultSet.GetFieldCount();
			}
		}

		/// <summary>
		/// Gets a value indicating whether the column contains non-existent or missing values.
		/// </summary>
		/// <param name="ordinal">The zero-based column ordinal.</param>
		/// <returns>
		/// true if the specified column is equivalent to DBNull; otherwise false.
		/// </returns>
		public override bool IsDBNull(int ordinal)
		{
			// In sequential mode the column's length is read from the stream without consuming the
			// value, so a getter on the same column can still follow; a length of -1 means NULL.
			// Earlier columns can no longer be read afterwards.
			if (IsSeqAccessMode)
			{
				AssertReaderIsOpen("IsDBNull");
				AssertReaderHasData();

				MoveToColumn(ordinal);

				return (columnLength == UNKNOWN_COLUMN_LENGTH);
			}

			// Buffered mode leaves NULL detection to the base class.
			return base.IsDBNull(ordinal);
		}

		#region Reader Helper

		/// <summary>
		/// Splits the command text into statements with the lexer, dropping comments and custom
		/// parameter names. Text is gathered from the first token with code 2028 in a statement up
		/// to the next end-of-statement token (code 1010), which is not included; a statement
		/// without such a token contributes nothing. queryStrings stays unchanged when no text was
		/// gathered.
		/// </summary>
		internal void ParseStatements()
		{
            PgSqlLexer lexer = new PgSqlLexer(this.queryString, TokenizerSettings.Default, TokenizerSettings.Keywords, PgSqlParseOptions.RemoveComments | PgSqlParseOptions.RemoveCustomParamNames);
			PgSqlToken pgToken;
			string current = string.Empty;
			ArrayList sqlStrings = new ArrayList();
			bool isPlString = false;
			do
			{
				pgToken = lexer.NextToken();
				if (pgToken.Code == 1010) // End of statement
				{
					isPlString = false;
					if (current != string.Empty)
					{
						sqlStrings.Add(current);
						current = string.Empty;
					}
				}
				if (pgToken.Code == 2028)
				{
					isPlString = true;
					current = current + pgToken.Value;
				}
				else
				{
					if (isPlString)
					{
						current = current + pgToken.Value;
					}
				}

			} while (pgToken.Type != PgSqlTokenType.EndOfText);
			// A final statement without a closing terminator is added as well.
			bool isHaveLast = current != string.Empty;
			if (sqlStrings.Count >= 1 || isHaveLast)
			{
				if (current != string.Empty)
					sqlStrings.Add(current);
				this.queryStrings = new string[sqlStrings.Count];
				sqlStrings.CopyTo(this.queryStrings, 0);
			}
		}
		#endregion
	}
}
