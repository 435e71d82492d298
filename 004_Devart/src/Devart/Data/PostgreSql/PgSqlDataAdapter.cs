/*
 * Moves rows between a PostgreSQL server and DataSet or DataTable objects, holding separate
 * commands for select, insert, update and delete. A fill first notes the reader's first oid-typed
 * column, then creates the target table if it is missing. It builds columns from the reader,
 * giving them unique names and adding dotted sub-columns for composite row values. It then lets
 * the base adapter load the rows and copies each composite's attribute values into those
 * sub-columns. During Update, the row-updated hook writes an inserted row's oid into the column
 * remembered by the last Fill, so that Fill has to come before Update. Batched updates collect
 * cloned commands between InitializeBatching and TerminateBatching, then run them one by one or
 * joined into a single statement text.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections;
using System.ComponentModel;
using Devart.Common;

namespace Devart.Data.PostgreSql
{
  /// <summary>
  /// Represents a set of data commands and a database connection that are used to fill a System.Data.DataSet and to update a database.
  /// </summary>
  public class PgSqlDataAdapter : Devart.Common.DbDataAdapter, IDbDataAdapter
  {
    /// <summary>
    /// Keys into the component's Events list. Each public or internal event is stored under its own
    /// key, so handlers added to one event are never invoked by another.
    /// </summary>
    private static readonly object EventRowUpdated = new object();
    private static readonly object EventRowUpdating = new object();
    private static readonly object EventRowUpdatedInternal = new object();
    private static readonly object EventRowUpdatingInternal = new object();

    private PgSqlCommand selectCommand = null;
    private PgSqlCommand insertCommand = null;
    private PgSqlCommand updateCommand = null;
    private PgSqlCommand deleteCommand = null;
    /// <summary>
    /// Clones queued by AddToBatch. The list is null outside a batching session, and AddToBatch,
    /// ExecuteBatch and GetBatchedParameter throw ArgumentNullException in that state.
    /// </summary>
    ArrayList batch = null;
    /// <summary>
    /// Column in the last filled table that holds the server oid. OnRowUpdated writes each inserted
    /// row's InsertOid into it. Every Fill resets it, to null when that reader had no oid column.
    /// </summary>
    DataColumn insertedOidColumn = null;
    /// <summary>
    /// Backing value for UpdateBatchSize. It starts at 1, and the setter stores any value without a
    /// range check.
    /// </summary>
    int updateBatchSize = 1;
    /// <summary>
    /// Read by the Base...Designed helpers, which also treat a non-null command as designed even
    /// when the flag is false.
    /// </summary>
    bool isSelectCommandDesigned = false;
    bool isUpdateCommandDesigned = false;
    bool isInsertCommandDesigned = false;
    bool isDeleteCommandDesigned = false;

    #region СonstructorsСonstructors

    public PgSqlDataAdapter()
    {
      isSelectCommandDesigned = false;
      isUpdateCommandDesigned = false;
      isInsertCommandDesigned = false;
      isDeleteCommandDesigned = false;
    }
    /// <summary>
    /// Returns true when the flag is set or a select command is assigned. The three helpers below
    /// apply the same rule to the other commands.
    /// </summary>
    bool Base_isSelectCommandDesigned()
    {
      return (isSelectCommandDesigned || SelectCommand != null) ? true : false;
    }

    bool BaseisUpdateCommandDesigned()
    {
      return (isUpdateCommandDesigned || this.UpdateCommand != null) ? true : false;
    }

    bool BaseisInsertCommandDesigned()
    {
      return (isInsertCommandDesigned || this.InsertCommand != null) ? true : false;
    }

    bool BaseisDeleteCommandDesigned()
    {
      return (isDeleteCommandDesigned || this.DeleteCommand != null) ? true : false;
    }

    /// <summary>
    /// Only the select command is stored here; the insert, update and delete commands stay null, so
    /// GetConnection later falls back to this command's connection.
    /// </summary>
    public PgSqlDataAdapter(PgSqlCommand selectCommand)
    {
      this.SelectCommand = selectCommand;
    }

    /// <summary>
    /// The new connection is reachable only through the select command; the adapter keeps no other
    /// reference to it.
    /// </summary>
    public PgSqlDataAdapter(string selectCommandText, string selectConnectionString)
    {
      this.SelectCommand = new PgSqlCommand(selectCommandText, new PgSqlConnection(selectConnectionString));
    }

    public PgSqlDataAdapter(string selectCommandText, PgSqlConnection selectConnection)
    {
      this.SelectCommand = new PgSqlCommand(selectCommandText, selectConnection);
    }

    /// <summary>
    /// Only drops the references to the four commands. No Dispose call is made on the commands or
    /// their connections here.
    /// </summary>
    protected override void Dispose(bool disposing) 
    {
      if (disposing) 
      {
        selectCommand = null;
        insertCommand = null;
        updateCommand = null;
        deleteCommand = null;
      }
      
      base.Dispose(disposing);
    }
    #endregion

    #region Internal Methods by mapping
    /// <summary>
    /// Casting to DbDataReader means a reader of another kind throws InvalidCastException. The
    /// two-argument internal FillTable then hands the table straight to the base Fill.
    /// </summary>
    internal int FillTableWithReader(DataTable dataTable, IDataReader dataReader)
    {
      return FillTable(dataTable, (DbDataReader)dataReader);
    }

    #endregion

    #region Protected Methods

    /// <summary>
    /// Creating PgSql-specific args here is what lets OnRowUpdating and OnRowUpdated pass them to
    /// the typed handlers; args of any other type skip every handler.
    /// </summary>
    protected override RowUpdatingEventArgs CreateRowUpdatingEvent(DataRow dataRow, IDbCommand command, StatementType statementType, DataTableMapping tableMapping) 
    {
      return new PgSqlRowUpdatingEventArgs(dataRow, command, statementType, tableMapping);
    }

    protected override RowUpdatedEventArgs CreateRowUpdatedEvent(DataRow dataRow, IDbCommand command, StatementType statementType, DataTableMapping tableMapping) 
    {
      return new PgSqlRowUpdatedEventArgs(dataRow, command, statementType, tableMapping);
    }

    /// <summary>
    /// Looks the column up in the mapping named tableName and returns its DataSet name. If
    /// tableName is null, the mapping is absent or it lacks the column, the name comes back
    /// unchanged. Example: mapping "Table" with "oid" to "RowOid" turns ("oid", "Table") into
    /// "RowOid".
    /// </summary>
    internal string MapColumnName(string columnName, string tableName) 
    {
      if (tableName != null) 
        if (TableMappings.Contains(tableName)) 
        {
          DataTableMapping dataMap = TableMappings[tableName];
          if (dataMap.ColumnMappings.Contains(columnName)) 
            return dataMap.ColumnMappings[columnName].DataSetColumn;
        }

      return columnName;
    }

    /// <summary>
    /// Internal handlers run before the public RowUpdating handlers here, while OnRowUpdated runs
    /// the public handlers first.
    /// </summary>
    protected override void OnRowUpdating(RowUpdatingEventArgs value) 
    {
      PgSqlRowUpdatingEventArgs pgSqlRowUpdatingEvent = value as PgSqlRowUpdatingEventArgs;
      if (pgSqlRowUpdatingEvent != null) 
      {
        PgSqlRowUpdatingEventHandler handler1 = (PgSqlRowUpdatingEventHandler)this.Events[EventRowUpdatingInternal];
        if (handler1 != null) 
          handler1(this, pgSqlRowUpdatingEvent);
        PgSqlRowUpdatingEventHandler EvRowUpdating = (PgSqlRowUpdatingEventHandler)Events[EventRowUpdating];
        if (EvRowUpdating != null) 
          EvRowUpdating(this, pgSqlRowUpdatingEvent);

      }
    }

    protected override void OnRowUpdated(RowUpdatedEventArgs value) 
    {
      PgSqlRowUpdatedEventArgs pgSqlRowUpdatedEvent = value as PgSqlRowUpdatedEventArgs;
      if (pgSqlRowUpdatedEvent != null) 
      {
        PgSqlRowUpdatedEventHandler EvRowUpdated = (PgSqlRowUpdatedEventHandler)Events[EventRowUpdated];
        if (EvRowUpdated != null) 
          EvRowUpdated(this, pgSqlRowUpdatedEvent);

        PgSqlRowUpdatedEventHandler handler1 = (PgSqlRowUpdatedEventHandler)this.Events[EventRowUpdatedInternal];
        if (handler1 != null) 
          handler1(this, pgSqlRowUpdatedEvent);
      }
      
      // After every row insert that finished without errors, the command's InsertOid is written to the
      // oid column. This step also runs when the event args are not the PgSql type.
      DataRow dataRow = value.Row;
      if (dataRow != null && value.StatementType == StatementType.Insert && value.Errors == null && dataRow.RowState != DataRowState.Deleted && dataRow.Table.Columns.IndexOf(insertedOidColumn) >= 0) 
      {
        // AcceptChanges after storing the oid leaves the row Unchanged, so this write is not
        // picked up as a pending change by a later Update.
        dataRow[insertedOidColumn] = ((PgSqlCommand)value.Command).InsertOid;
        dataRow.AcceptChanges();
      }  
    }

    internal int FillTable(DataTable dataTable, IDataReader dataReader)
    {
      return base.Fill(dataTable, dataReader);
    }

    /// <summary>
    /// Scans the columns in order and stops at the first one the server reports as Oid, translated
    /// through srcTable's column mappings. Example: columns (id, oid, oid2), both oid columns of
    /// type Oid, give "oid". With no such column it returns null, which clears insertedOidColumn.
    /// </summary>
    string InsertOidColumnName(PgSqlDataReader dataReader, string sourceTable)
    {
      for (int i = 0; i < dataReader.FieldCount; i++)
        if (dataReader.GetColumnType(i) == PgSqlType.Oid)
          return MapColumnName(dataReader.GetName(i), sourceTable);

      return null;
    }

    /// <summary>
    /// The name is found before filling; afterwards it is resolved to the real DataColumn of the
    /// table that FillInternal filled.
    /// </summary>
    protected override int Fill(DataSet dataSet, string srcTable, IDataReader dataReader, int startRecord, int maxRecords) 
    {
      string insertOidColumnName = InsertOidColumnName((PgSqlDataReader)dataReader, srcTable);
      int result = FillInternal(dataSet, srcTable, dataReader, startRecord, maxRecords);

      if (insertOidColumnName != null) 
      {
        // A mapped source table finds its DataSet table through the mapping's DataSetTable name,
        // and the column through the column mapping when one exists, otherwise by the reader name.
        // An unmapped source table is looked up by srcTable itself.
        if (srcTable == null || (TableMappings != null && TableMappings.Count > 0 && TableMappings.Contains(srcTable))) 
        {
          DataTableMapping tableMapping = TableMappings[srcTable];
          DataTable dataTable = dataSet.Tables[tableMapping.DataSetTable];
          if (tableMapping.ColumnMappings.Contains(insertOidColumnName))
            insertedOidColumn = dataTable.Columns[tableMapping.ColumnMappings[insertOidColumnName].DataSetColumn];
          else
            insertedOidColumn = dataTable.Columns[insertOidColumnName];
        }
        else 
        {
          DataTable dataTable = dataSet.Tables[srcTable];
          insertedOidColumn = dataTable.Columns[insertOidColumnName];
        }
      }
      else
        insertedOidColumn = null;

      return result;
    }

    /// <summary>
    /// Only a PgSqlDataReader takes the composite-aware path. Any other reader goes straight to the
    /// base Fill.
    /// </summary>
    private int FillInternal(DataSet dataSet, string srcTable, IDataReader dataReader, int startRecord, int maxRecords)
    {
      if (dataReader is PgSqlDataReader)
      {
        String tableName = srcTable;
        if (srcTable != null && TableMappings.Contains(srcTable)) 
        {
          // A mapped source table fills the DataSet table named by its mapping, so the lookup and
          // creation below use that name.
          tableName = TableMappings[srcTable].DataSetTable;
        }
        DataTable dataTable = dataSet.Tables[tableName];
        if (dataTable == null) 
        {
          // A PgSqlDataSet gets a PgSqlDataTable, so that its SplitObjects, ObjectView and
          // ReaderMappings settings reach FillTable.
          if (dataSet is PgSqlDataSet)
          {
            dataTable = new PgSqlDataTable(tableName);
            dataSet.Tables.Add(dataTable);
          }
          else
            dataTable = dataSet.Tables.Add(tableName);
        }

        return FillTable(dataTable, (PgSqlDataReader)dataReader, dataSet, srcTable, startRecord, maxRecords);
      }
      else
        return base.Fill(dataSet, srcTable, dataReader, startRecord, maxRecords);
    }

    /// <summary>
    /// Same oid resolution as the DataSet overload. Here the mapping is found by the target table's
    /// DataSet name, and the reader's name is translated through DefaultSourceTableName.
    /// </summary>
    protected override int Fill(DataTable table, IDataReader dataReader) 
    {
      string insertOidColumnName = InsertOidColumnName((PgSqlDataReader)dataReader, DefaultSourceTableName);
      int result = InternalFill(table, dataReader);

      if (insertOidColumnName != null) 
      {
        if (table.TableName == null || (TableMappings != null && TableMappings.Count > 0 && TableMappings.IndexOfDataSetTable(table.TableName) >= 0)) 
        {
          DataTableMapping tableMapping = TableMappings.GetByDataSetTable(table.TableName);
          if (tableMapping.ColumnMappings.Contains(insertOidColumnName))
            insertedOidColumn = table.Columns[tableMapping.ColumnMappings[insertOidColumnName].DataSetColumn];
          else
            insertedOidColumn = table.Columns[insertOidColumnName];
        }
        else 
        {
          insertedOidColumn = table.Columns[insertOidColumnName];
        }
      }
      else
        insertedOidColumn = null;

      return result;
    }

    /// <summary>
    /// Passing a null DataSet and zero for start and max makes FillTable use the base
    /// Fill(DataTable, IDataReader).
    /// </summary>
    private int InternalFill(DataTable dataTable, IDataReader dataReader)
    {
      if (dataReader is PgSqlDataReader)
        return FillTable(dataTable, (PgSqlDataReader)dataReader, null, null, 0, 0);
      else
        return base.Fill(dataTable, dataReader);
    }



    /// <summary>
    /// Columns, including dotted sub-columns for composites, must exist before the base fill, so
    /// that each composite cell arrives as a PgSqlRow in its own column. Only after that can
    /// FillObjectColumns copy the attributes out of it. Returns the row count from the base fill.
    /// </summary>
    private int FillTable(DataTable dataTable, PgSqlDataReader dataReader, DataSet dataSet, string srcTable, int startRecord, int maxRecords) 
    {
      int result = 0;

      PgSqlDataTable pgSqlTable = null;
      DataTableMapping tableMapping = null;
      // With no srcTable, the first mapping in the collection is used if there is one; otherwise
      // the mapping named srcTable is used if present.
      if (srcTable == null && TableMappings.Count > 0) 
        tableMapping = TableMappings[0];
      if (tableMapping == null && srcTable != null && TableMappings.Contains(srcTable)) 
        tableMapping = TableMappings[srcTable];

      pgSqlTable = dataTable as PgSqlDataTable;
      Hashtable columnIndexHtRow = null;
      bool splitObjects = false;
      Hashtable readerMappings = null;

      if (pgSqlTable != null) 
      {
        // Splitting needs SplitObjects on and ObjectView off. A plain DataTable keeps splitObjects
        // false but still gets its sub-columns filled, because the break below requires
        // pgSqlTable.
        splitObjects = pgSqlTable.SplitObjects && !pgSqlTable.ObjectView;
        readerMappings = pgSqlTable.ReaderMappings;
      }

      BuildColumnsFromReader(dataTable, dataReader, tableMapping, ReturnProviderSpecificTypes, readerMappings, out columnIndexHtRow);
      // Keeps the composite-name-to-row-type map on the table after the fill.
      if (pgSqlTable != null)
        pgSqlTable.columnRowTypes = columnIndexHtRow;

      if (dataSet != null)
        result = base.Fill(dataSet, srcTable, dataReader, startRecord, maxRecords);
      else
        result = base.Fill(dataTable, dataReader);

      // BeginLoadData suspends notifications, index upkeep and constraints during the copy. The
      // finally block restores them even if a copy throws.
      dataTable.BeginLoadData();
      try
      {
        for (int i = 0; i < dataTable.Columns.Count; i++) 
        {
          DataColumn dataColumn = dataTable.Columns[i];
          // Only a top-level composite column (a name with no dot) starts the expansion. Each one
          // found is expanded in turn.
          if (columnIndexHtRow[dataColumn.ColumnName] != null && dataColumn.ColumnName.IndexOf('.') < 0)
          {
            // A PgSqlDataTable that does not split keeps composites only as whole objects, so the
            // loop ends at the first composite column it finds.
            if (pgSqlTable != null && !splitObjects)
              break;

            string rowColumnName = dataColumn.ColumnName;
            PgSqlRowType dtRow = (PgSqlRowType)columnIndexHtRow[rowColumnName];

            FillObjectColumns(rowColumnName + ".", dataColumn, dataTable, dtRow.Attributes, splitObjects);
            continue;
          }
        }
      }
      finally
      {
        dataTable.EndLoadData();
      }

      return result;
    }

    /// <summary>
    /// Works in two passes. The first pass makes each reader name unique. The second maps the name
    /// through tableMapping and adds a typed column unless a column of that name exists. The out
    /// map links each composite column name, and nested dotted names, to its PgSqlRowType.
    /// readerMappings receives reader ordinal to DataTable column index.
    /// </summary>
    internal static void BuildColumnsFromReader(DataTable dataTable, PgSqlDataReader reader, DataTableMapping tableMapping, bool returnProviderSpecificTypes, Hashtable readerMappings, out Hashtable columnIndexHtRow)
    {
      DataColumnCollection columns = dataTable.Columns;

      PgSqlDataTable pgSqlTable = dataTable as PgSqlDataTable;
      bool isPgSqlTable = pgSqlTable != null;

      // Cleared first, so that ordinals left over from an earlier fill into this table do not
      // remain.
      if (readerMappings != null)
        readerMappings.Clear();

      bool splitObjects = false;
      if (isPgSqlTable)
        splitObjects = pgSqlTable.SplitObjects && !pgSqlTable.ObjectView;

      columnIndexHtRow = new Hashtable();
      int columnCount = reader.FieldCount;
      ArrayList columnNames = new ArrayList();
      ArrayList upperColumnNames = new ArrayList();

      for (int i = 0; i < columnCount; i++) 
      {
        string columnName = reader.GetName(i);
        string upperName = columnName.ToUpper();
        // Duplicates are compared case-insensitively through ToUpper. Example: names a, A, a1
        // become a, A1, a11. "A" clashes with "a" and takes "A1"; "a1" then clashes with "A1" and
        // takes "a11".
        if (upperColumnNames.IndexOf(upperName) >= 0) 
        {
          int columnIndex = 1;
          while (true) 
          {
            string newColumnName = columnName + columnIndex.ToString();
            bool found = false;
            // A candidate is rejected if this pass already chose it in any casing, or if any
            // reader column has exactly that name. The last check keeps a later original name
            // from being taken.
            if (upperColumnNames.IndexOf(newColumnName.ToUpper()) >= 0)
              found = true;
            else
              for (int j = 0; j < columnCount; j++)
                if (reader.GetName(j) == newColumnName)
                {
                  found = true;
                  break;
                }

            if (!found)
              break;
            columnIndex++;
          }
          // The suffix is the first counter value the loop above accepted, starting from 1.
          columnName = columnName + columnIndex.ToString();
        }

        columnNames.Add(columnName);
        upperColumnNames.Add(columnName.ToUpper());
      }

      for (int i = 0; i < columnCount; i++)
      {
        PgSqlType columnType = reader.GetColumnType(i);
        string columnName = (string)columnNames[i];

        if (tableMapping != null)
          if (tableMapping.ColumnMappings.Contains(columnName))
            columnName = (tableMapping.ColumnMappings[columnName]).DataSetColumn;

        bool exists = false;
        // An existing column of the same name is reused with its existing type; only its index is
        // recorded for this ordinal.
        int index = columns.IndexOf(columnName);
        if (index >= 0) 
        {
          exists = true;
          if (readerMappings != null)
            readerMappings[i] = index;
        }

        if (!exists)
        {
          bool hasBigInt = false;
          // For CLR types, the conversion receives the connection's AllowDateTimeOffset option;
          // for provider types, it receives the normalized server version.
          string version = reader.Connection.InnerConnection.ServerVersionNormalized;
          if (reader.Connection.InnerConnection is PgSqlInnerConnection)
            hasBigInt = ((PgSqlInnerConnection)reader.Connection.InnerConnection).Options.AllowDateTimeOffset;

          if (columnType == PgSqlType.Row) 
          {
            PgSqlRowType pgSqlRow = reader.GetPgSqlRowType(i);
            // The row type may be null here. FillTable then finds null in the map and treats the
            // column as non-composite.
            columnIndexHtRow[columnName] = pgSqlRow;

            if (!returnProviderSpecificTypes)
              columns.Add(columnName, PgSqlUtils.PgSqlTypeToType((int)columnType, hasBigInt));
            else
              columns.Add(columnName, PgSqlUtils.PgSqlTypeToPgSqlType((int)columnType, version));

            // Records the composite column's own index before any of its sub-columns are appended
            // after it.
            if (readerMappings != null)
              readerMappings[i] = columns.Count - 1;

            // Sub-columns are added for a plain DataTable or a splitting PgSqlDataTable, named
            // after the column plus a dot and the attribute, for example "addr.city".
            if (pgSqlRow != null)
              if (!isPgSqlTable || splitObjects)
              {
                FillSchemaToTable(columnName + ".", columns, pgSqlRow.Attributes, isPgSqlTable, columnIndexHtRow, returnProviderSpecificTypes, version);
              }
          }
          else
          {
            if (!returnProviderSpecificTypes)
              columns.Add(columnName, PgSqlUtils.PgSqlTypeToType((int)columnType, hasBigInt));
            else
              columns.Add(columnName, PgSqlUtils.PgSqlTypeToPgSqlType((int)columnType, version));

            if (readerMappings != null)
              readerMappings[i] = columns.Count - 1;
          }
        }
      }
    }

    /// <summary>
    /// For each attribute, copies the value from the PgSqlRow in column into the
    /// prefix-plus-attribute column of every row. It uses the provider-specific value when
    /// ReturnProviderSpecificTypes is set. Rows whose composite cell is DBNull leave the
    /// sub-columns untouched. Nested composites recurse with a longer prefix such as "addr.geo.".
    /// </summary>
    void FillObjectColumns(string prefix, DataColumn column, DataTable dataTable, PgSqlAttributeCollection pgAttributes, bool splitObjects)
    {
      // fill object table's attribute columns with data
      for (int i = 0; i < pgAttributes.Count; i++) 
      {
        PgSqlAttribute pgAttrInfo = pgAttributes[i];
        string colName = prefix + pgAttrInfo.AttributeName;
        // Found by the same prefix scheme FillSchemaToTable used to create the column, so the
        // names line up.
        DataColumn attrColumn = dataTable.Columns[colName];

        if (pgAttrInfo.RowType == null || pgAttrInfo.InternalDbType == PgSqlType.Row)
          foreach (DataRow row in dataTable.Rows) 
          {
            if (row[column] != DBNull.Value) 
            {
              PgSqlRow pgRow = (PgSqlRow)row[column];
              if (!this.ReturnProviderSpecificTypes)
                row[attrColumn] = pgRow[pgAttrInfo];
              else
                row[attrColumn] = pgRow.GetPgSqlValue(pgAttrInfo);
            }
          }

        if (pgAttrInfo.RowType != null)
        {
          PgSqlType attrType = pgAttrInfo.InternalDbType;
          // The nested call reads each row's nested PgSqlRow from attrColumn, which was filled
          // just above.
          if (attrType == PgSqlType.Row)
            FillObjectColumns(colName + ".", attrColumn, dataTable, pgAttrInfo.RowType.Attributes, splitObjects);
        }
      }

      // set object table's rows object column to DBNull if it required
      if (splitObjects)
        foreach (DataRow dataRow in dataTable.Rows) 
        {
          if (dataRow[column] != DBNull.Value)
            dataRow[column] = DBNull.Value;
        }
    }

    /// <summary>
    /// Adds one column per attribute named prefix plus attribute unless that column exists. For a
    /// nested composite, it records the row type under that name and recurses with the extended
    /// prefix, so recursion depth follows the nesting of the types.
    /// </summary>
    static void FillSchemaToTable(string prefix, DataColumnCollection dataColumnCollection, PgSqlAttributeCollection pgAttributes, bool isPgSqlTable, Hashtable columnIndexHtRow, bool returnProviderSpecificTypes, string version)
    {
      for (int i = 0; i < pgAttributes.Count; i++) 
      {
        PgSqlAttribute pgAttrInfo = pgAttributes[i];

        if (dataColumnCollection[prefix + pgAttrInfo.AttributeName] == null) 
        {
          if (!returnProviderSpecificTypes)
            dataColumnCollection.Add(prefix + pgAttrInfo.AttributeName, PgSqlUtils.PgSqlTypeToType((int)pgAttrInfo.DbType, pgAttrInfo.AllowDateTimeOffset));
          else
            dataColumnCollection.Add(prefix + pgAttrInfo.AttributeName, PgSqlUtils.PgSqlTypeToPgSqlType((int)pgAttrInfo.DbType, version));
        }

        if (pgAttrInfo.InternalDbType == PgSqlType.Row && pgAttrInfo.RowType != null)
        {
          columnIndexHtRow[prefix + pgAttrInfo.AttributeName] = pgAttrInfo.RowType;
          FillSchemaToTable(prefix + pgAttrInfo.AttributeName + ".", dataColumnCollection, pgAttrInfo.RowType.Attributes, isPgSqlTable, columnIndexHtRow, returnProviderSpecificTypes, version);
        }
      }
    }

    /// <summary>
    /// The empty body means no column adjustment runs through this hook after a fill.
    /// </summary>
    protected override void CustomizeDataTableColumns(DataTable[] tables) 
    {
    }

    /// <summary>
    /// Adds a copy of the current System.Data.IDbCommand object in the Batch. 
    /// </summary>
    /// <param name="command"> The command cloned to the batch </param>
    /// <returns>The sequence number of the command in the batch</returns>
    protected override int AddToBatch(IDbCommand command) 
    {
      if (batch == null)
        throw new ArgumentNullException("batch");
      // The returned index in the list is the identifier the base adapter later passes to
      // GetBatchedParameter.
      return batch.Add(((ICloneable)command).Clone());
    }

    /// <summary>
    /// Clears the Batch of all System.Data.IDbCommand objects.
    /// </summary>
    protected override void ClearBatch() 
    {
      if (batch != null)
        batch.Clear();
    }

    /// <summary>
    /// Executes the System.Data.IDbCommand objects in the Batch against the Connection.
    /// </summary>
    /// <returns>The number of rows affected.</returns>
    protected override int ExecuteBatch() 
    {
      if (batch == null)
        throw new ArgumentNullException("batch");
      if (batch.Count == 0)
        return 0;

      // Taken from the first of the select, insert, update and delete commands that has a
      // connection.
      PgSqlConnection connection = GetConnection();
      if (connection == null)
        throw new ArgumentNullException("connection");

      // Protocol 3.0 with a prepared first command, or an undefined protocol, runs each queued
      // command separately and sums the counts. Only the first queued command's UnpreparedExecute
      // decides the path for the whole batch.
      if ((connection.ProtocolVersion == ProtocolVersion.Ver30 && !((PgSqlCommand)batch[0]).UnpreparedExecute) || 
        connection.ProtocolVersion == ProtocolVersion.Undefined) 
      {
        int result = 0;
        foreach (IDbCommand command in batch) 
        {
          try 
          {
            result += command.ExecuteNonQuery();
          }
          catch (Exception e) 
          {
            // The inner connection handles the error and it is traced before the rethrow; counts
            // from commands already run in this loop are not returned.
            PgSqlInnerConnection connectionBase = connection.GetInnerConnection();
            connectionBase.HandleFatalError(e);
            PgSqlMonitor.TraceError(e, connectionBase);
            throw e;
          }
        }
        return result;
      }

      PgSqlCommand Command = new PgSqlCommand("", connection);
      Command.UnpreparedExecute = ((PgSqlCommand)batch[0]).UnpreparedExecute;
      string CommandText = "";
      // Joins each command's SQL, with parameters bound into the text, separated by semicolons.
      // Example: two inserts give "INSERT ...;INSERT ...". A TableDirect command throws before
      // anything is sent. The return value is the single ExecuteNonQuery count of the combined
      // text.
      for (int i = 0; i < batch.Count; i++) 
      {
        if (i > 0)
          CommandText += ";";
        if (((PgSqlCommand)batch[i]).CommandType == System.Data.CommandType.TableDirect)
          throw new NotSupportedException("TableDirect mode is not supported in ExecuteBatch");
        ((PgSqlCommand)batch[i]).PartitionParameters();
        CommandText += ((PgSqlCommand)batch[i]).BindParameters(((PgSqlCommand)batch[i]).BuildSql(), true);
      }
      Command.CommandText = CommandText;
      

      try 
      {
        return Command.ExecuteNonQuery();
      }
      catch (Exception e) 
      {
        PgSqlInnerConnection connectionBase = connection.GetInnerConnection();
        connectionBase.HandleFatalError(e);
        PgSqlMonitor.TraceError(e, connectionBase);
        throw e;
      }
    }

    /// <summary>
    /// Gets a parameter from a specified command in the batch.
    /// </summary>
    /// <param name="commandIdentifier"> The row index of the command in the batch. </param>
    /// <param name="parameterIndex"> The index of the parameter </param>
    /// <returns>An System.Data.IDataParameter that represents the requested parameter.</returns>
    protected override IDataParameter GetBatchedParameter(int commandIdentifier, int parameterIndex) 
    {
      if (batch == null)
        throw new ArgumentNullException("batch");

      // commandIdentifier is the list index returned by AddToBatch, and parameterIndex indexes
      // that clone's own parameters.
      return (IDataParameter)((IDbCommand)batch[commandIdentifier]).Parameters[parameterIndex];
    }

    protected override void TerminateBatching() 
    {
      // Dropping the list makes the batch methods throw again until InitializeBatching runs.
      batch = null;
    }

    protected override void InitializeBatching() 
    {
      // Each batching session starts with an empty list, so clones from an earlier session are not
      // reused.
      batch = new ArrayList();
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Gets or sets the number of rows that are processed in each round-trip to the server.
    /// </summary>
    /// <value>
    /// The number of rows to process per batch. The default value is 1.
    /// </value>
    [Browsable(true)]
    public override int UpdateBatchSize 
    {
      get 
      {
        return updateBatchSize;
      }
      set 
      {
        updateBatchSize = value;
      }
    }

    PgSqlConnection GetConnection() 
    {
      // The order fixes precedence: the select command's connection wins, then insert, update and
      // delete.
      if (selectCommand != null && selectCommand.Connection != null)
        return selectCommand.Connection;
      if (insertCommand != null && insertCommand.Connection != null)
        return insertCommand.Connection;
      if (updateCommand != null && updateCommand.Connection != null)
        return updateCommand.Connection;
      if (deleteCommand != null && deleteCommand.Connection != null)
        return deleteCommand.Connection;
      return null;
    }
    #endregion

    #region Public Properties IDbDataAdapter
    /// <summary>
    /// The setter casts, so an IDbCommand of another type throws InvalidCastException, while null
    /// is accepted and clears the command.
    /// </summary>
    IDbCommand IDbDataAdapter.SelectCommand 
    {
      get 
      {
        return (IDbCommand)SelectCommand;
      }
      set 
      {
        SelectCommand = (PgSqlCommand)value;
      }
    }

    /// <summary>
    /// Gets or sets a command used to select records in the data source.
    /// </summary>
    /// <value>
    /// A command used to select records in the data source.
    /// </value>
    [TypeConverter("Devart.Common.Design.ParentTypeConverter, Devart.Data.Design")]
    [RefreshProperties(RefreshProperties.Repaint)]
    [MergableProperty(false)]
    [ResourceKey("DbDataAdapter_SelectCommand")]
    [Category("Fill")]
    [Editor("Devart.Data.PostgreSql.Design.PgSqlCommandEditor, Devart.Data.PostgreSql.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
    public PgSqlCommand SelectCommand 
    {
      get 
      {
        return selectCommand;
      }
      set 
      {
        selectCommand = value;
      }
    }

    /// <summary>
    /// Gets a collection that provides the master mapping between the returned recordset and a DataSet.
    /// </summary>
    /// <value>
    /// A base System.Data.Common.DataTableMappingCollection to use. The default is null.
    /// </value>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [MergableProperty(false)]
    [Editor("Devart.Common.Design.DataTableMappingCollectionEditor, Devart.Data.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
    public new DataTableMappingCollection TableMappings
    {
      // Re-exposes the base collection so the designer attributes above apply; it is the same
      // collection the fill and oid code read.
      get
      {
        return base.TableMappings;
      }
    }

    /// <summary>
    /// True only when the collection exists and holds at least one mapping.
    /// </summary>
    private bool HasTableMappings()
    {
      return (TableMappings != null && TableMappings.Count > 0);
    }

    IDbCommand IDbDataAdapter.InsertCommand 
    {
      get 
      {
        return this.InsertCommand;
      }
      set 
      {
        this.InsertCommand = (PgSqlCommand)value;
      }
    }

    /// <summary>
    /// Gets or sets a command used to insert new records into the data source.
    /// </summary>
    /// <value>
    /// A command used to insert new records into the data source.
    /// </value>
    [MergableProperty(false)]
    [ResourceKey("DbDataAdapter_InsertCommand")]
    [Category("Update")]
    [TypeConverter("Devart.Common.Design.ParentTypeConverter, Devart.Data.Design")]
    [RefreshProperties(RefreshProperties.Repaint)]
    [Editor("Devart.Data.PostgreSql.Design.PgSqlCommandEditor, Devart.Data.PostgreSql.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
    public PgSqlCommand InsertCommand 
    {
      get 
      {
        return insertCommand;
      }
      set 
      {
        insertCommand = value;
      }
    }

    IDbCommand IDbDataAdapter.UpdateCommand 
    {
      get 
      {
        return this.UpdateCommand;
      }
      set 
      {
        this.UpdateCommand = (PgSqlCommand)value;
      }
    }

    /// <summary>
    /// Gets or sets a command used to update records in the data source.
    /// </summary>
    /// <value>
    /// A command used to update records in the data source.
    /// </value>
    [TypeConverter("Devart.Common.Design.ParentTypeConverter, Devart.Data.Design")]
    [ResourceKey("DbDataAdapter_UpdateCommand")]
    [RefreshProperties(RefreshProperties.Repaint)]
    [Editor("Devart.Data.PostgreSql.Design.PgSqlCommandEditor, Devart.Data.PostgreSql.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
    [MergableProperty(false)]
    [Category("Update")]
    public PgSqlCommand UpdateCommand 
    {
      get 
      {
        return updateCommand;
      }
      set 
      {
        updateCommand = value;
      }
    }

    IDbCommand IDbDataAdapter.DeleteCommand 
    {
      get 
      {
        return this.DeleteCommand;
      }
      set 
      {
        this.DeleteCommand = (PgSqlCommand)value;
      }
    }

    /// <summary>
    /// Gets or sets a command used to delete records from the data set.
    /// </summary>
    /// <value>
    /// A command used to delete records in the data set.
    /// </value>
    [Editor("Devart.Data.PostgreSql.Design.PgSqlCommandEditor, Devart.Data.PostgreSql.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
    [RefreshProperties(RefreshProperties.Repaint)]
    [Category("Update")]
    [MergableProperty(false)]
    [TypeConverter("Devart.Common.Design.ParentTypeConverter, Devart.Data.Design")]
    [ResourceKey("DbDataAdapter_DeleteCommand")]
    public PgSqlCommand DeleteCommand 
    {
      get 
      {
        return deleteCommand;
      }
      set 
      {
        deleteCommand = value;
      }
    }
    #endregion

    #region Events
    /// <summary>
    /// Occurs during Update before a command is executed against the data source. The attempt to update is made, so the event fires.
    /// </summary>
    [ResourceKey("DbDataAdapter_RowUpdating")]
    public event PgSqlRowUpdatingEventHandler RowUpdating 
    {
      // Handlers are kept in the component's Events list under their own key; OnRowUpdating
      // invokes them after the internal handlers.
      add 
      {this.Events.AddHandler(EventRowUpdating, value);}
      remove 
      {this.Events.RemoveHandler(EventRowUpdating, value);}
    }

    /// <summary>
    /// Occurs during Update after a command is executed against the data source. The attempt to update is made, so the event fires.
    /// </summary>
    [ResourceKey("DbDataAdapter_RowUpdated")]
    public event PgSqlRowUpdatedEventHandler RowUpdated 
    {
      // OnRowUpdated invokes these before the internal handlers, and before the inserted oid is
      // written to the row.
      add 
      {this.Events.AddHandler(EventRowUpdated, value);}
      remove 
      {this.Events.RemoveHandler(EventRowUpdated, value);}
    }

    /// <summary>
    /// Internal counterparts of the public events; they share the same invocation points but use
    /// separate keys.
    /// </summary>
    internal event PgSqlRowUpdatingEventHandler RowUpdatingInternal
    {
      add 
      {this.Events.AddHandler(EventRowUpdatingInternal, value);}
      remove 
      {this.Events.RemoveHandler(EventRowUpdatingInternal, value);}
    }

    internal event PgSqlRowUpdatedEventHandler RowUpdatedInternal
    {
      add 
      {this.Events.AddHandler(EventRowUpdatedInternal, value);}
      remove 
      {this.Events.RemoveHandler(EventRowUpdatedInternal, value);}
    }
    #endregion

  }
}
