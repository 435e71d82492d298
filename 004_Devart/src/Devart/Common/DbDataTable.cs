using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Runtime.Serialization;

namespace Devart.Common
{
  /// <summary>
  /// How a row is read back after it was written.
  /// </summary>
  public enum RefreshRowMode
  {
    None,
    UpdatedRowOnly,
    AllRows
  }

  /// <summary>
  /// A DataTable that fills itself from its select command (Open) and writes its changes back
  /// through a data adapter whose commands a command builder generates (Update). With
  /// CachedUpdates off, every changed row is written as soon as its edit ends.
  /// </summary>
  public abstract class DbDataTable : DataTable, ITypedList, Devart.DbForge.Data.IDbDataTable
  {
    protected DbDataAdapter dataAdapter;
    protected DbCommand currenSelectCommand;
    protected DbCommandBuilder commandBuilder;
    protected IDataReader reader;
    protected Hashtable readerMappings;
    protected DataTable schemaTable;
    protected bool returnProviderSpecificTypesInternal;
    protected PropertyDescriptorCollection propertyDescriptorsCache;
    protected bool hasComplexFields;
    private DbConnection connection;
    private DbCommand insertCommand, updateCommand, deleteCommand;
    private DataTableMapping tableMapping = new DataTableMapping();
    private bool active;
    private bool updatingRow;
    private object owner;

    protected DbDataTable()
    {
      MissingSchemaAction = MissingSchemaAction.AddWithKey;
      CachedUpdates = true;
      FetchAll = true;
      RefreshMode = RefreshRowMode.UpdatedRowOnly;
      ConflictOption = ConflictOption.OverwriteChanges;
      UpdatingTable = UpdatingKeyFields = UpdatingFields = RefreshingFields = string.Empty;
      RowChanged += OnRowChangedWriteBack;
      RowDeleted += OnRowChangedWriteBack;
      TableNewRow += (sender, e) => InitNewRow(e.Row);
    }

    protected DbDataTable(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      MissingSchemaAction = MissingSchemaAction.AddWithKey;
      CachedUpdates = true;
      FetchAll = true;
      UpdatingTable = UpdatingKeyFields = UpdatingFields = RefreshingFields = string.Empty;
    }

    // The table itself, for the members written against a wrapped table.
    protected DataTable dataTable
    {
      get { return this; }
    }

    public DbConnection Connection
    {
      get { return connection; }
      set
      {
        connection = value;
        if (currenSelectCommand != null && value != null)
          currenSelectCommand.Connection = value;
      }
    }

    public DbCommand SelectCommand
    {
      get { return currenSelectCommand; }
      set
      {
        currenSelectCommand = value;
        if (dataAdapter != null)
          dataAdapter.SelectCommand = value;
        ClearSchemaTableCache();
      }
    }

    public DbCommand InsertCommand { get { return insertCommand; } set { insertCommand = value; } }
    public DbCommand UpdateCommand { get { return updateCommand; } set { updateCommand = value; } }
    public DbCommand DeleteCommand { get { return deleteCommand; } set { deleteCommand = value; } }

    public DataTableMapping TableMapping
    {
      get { return tableMapping; }
    }

    public MissingSchemaAction MissingSchemaAction { get; set; }

    public bool ReturnProviderSpecificTypes
    {
      get { return returnProviderSpecificTypesInternal; }
      set { returnProviderSpecificTypesInternal = value; }
    }

    /// <summary>
    /// Off: each row is written to the server when its edit ends.
    /// </summary>
    [DefaultValue(true)]
    public bool CachedUpdates { get; set; }

    [DefaultValue(true)]
    public bool FetchAll { get; set; }

    public ConflictOption ConflictOption { get; set; }

    /// <summary>
    /// Generated commands write names in double quotes.
    /// </summary>
    public bool Quoted { get; set; }

    public string UpdatingTable { get; set; }
    public string UpdatingKeyFields { get; set; }
    public string UpdatingFields { get; set; }
    public RefreshRowMode RefreshMode { get; set; }
    public string RefreshingFields { get; set; }

    [Browsable(false)]
    public object Owner
    {
      get { return owner; }
      set { SetOwner(value); }
    }

    protected virtual void SetOwner(object value)
    {
      SetOwnerReal(value);
    }

    protected void SetOwnerReal(object value)
    {
      owner = value;
    }

    /// <summary>
    /// Filling asks for key information when keys are to be added.
    /// </summary>
    protected CommandBehavior ExecuteCommBehavior
    {
      get { return (MissingSchemaAction & MissingSchemaAction.AddWithKey) == MissingSchemaAction.AddWithKey ? CommandBehavior.KeyInfo : CommandBehavior.Default; }
    }

    protected bool CachedUpdateSchema
    {
      get { return true; }
    }

    protected DbCommandBuilder CommandBuilderInternal
    {
      get
      {
        CheckDataAdapterCreated();
        return commandBuilder;
      }
    }

    [Browsable(false)]
    public bool Active
    {
      get { return active; }
      set
      {
        if (value)
          Open();
        else
          Close();
      }
    }

    /// <summary>
    /// Fills the table from the select command (columns first, then the rows).
    /// </summary>
    public void Open()
    {
      if (currenSelectCommand == null)
        throw new InvalidOperationException(MessageResources.GetString("CommandTextNotSet"));
      if (currenSelectCommand.Connection == null)
        currenSelectCommand.Connection = connection;
      CheckDataAdapterCreated();
      ExecuteCommand();
      active = true;
    }

    public void Close()
    {
      Clear();
      active = false;
    }

    /// <summary>
    /// Writes the changed rows to the server; returns the number of rows written.
    /// </summary>
    public int Update()
    {
      CheckDataAdapterCreated();
      if (dataAdapter.SelectCommand.Connection == null)
        dataAdapter.SelectCommand.Connection = connection;
      dataAdapter.InsertCommand = insertCommand;
      dataAdapter.UpdateCommand = updateCommand;
      dataAdapter.DeleteCommand = deleteCommand;
      DataRow[] changed = Select(null, null, DataViewRowState.Added | DataViewRowState.ModifiedCurrent | DataViewRowState.Deleted);
      return UpdateRows(changed);
    }

    private int UpdateRows(DataRow[] rows)
    {
      updatingRow = true;
      try
      {
        foreach (DataRow row in rows)
          BeforeUpdatingRow(row);
        int count = dataAdapter.Update(rows);
        foreach (DataRow row in rows)
          if (row.RowState != DataRowState.Detached)
            AfterUpdatingRow(row);
        return count;
      }
      finally
      {
        updatingRow = false;
      }
    }

    protected void CheckDataAdapterCreated()
    {
      if (dataAdapter == null)
        CreateDataAdapter();
    }

    /// <summary>
    /// The derived table makes the adapter and builder; the base wires mapping, updates and quoting.
    /// </summary>
    protected virtual void CreateDataAdapter()
    {
      dataAdapter.MissingSchemaAction = MissingSchemaAction;
      dataAdapter.FillError += (sender, e) => { if (FillError != null) FillError(this, e); };
      if (commandBuilder != null)
      {
        commandBuilder.ConflictOption = ConflictOption;
        if (Quoted)
        {
          commandBuilder.QuotePrefix = "\"";
          commandBuilder.QuoteSuffix = "\"";
        }
      }
    }

    private void OnRowChangedWriteBack(object sender, DataRowChangeEventArgs e)
    {
      if (CachedUpdates || !active || updatingRow)
        return;
      if (e.Action == DataRowAction.Add || e.Action == DataRowAction.Change || e.Action == DataRowAction.Delete)
      {
        CheckDataAdapterCreated();
        UpdateRows(new DataRow[] { e.Row });
      }
    }

    /// <summary>
    /// Clears the rows, builds the columns when there are none, and fills the rows.
    /// </summary>
    protected virtual void ExecuteCommand()
    {
      Clear();
      if (Columns.Count == 0)
      {
        CacheGetSchemaTable();
        CreateColumnsInternal(false);
      }
      FillPage(currenSelectCommand, 0, 0);
    }

    protected abstract void CreateColumnsInternal(bool throwOnEmptySchemaTable);

    protected abstract int FillPage(DbCommand command, int startRecord, int maxRecords);

    protected virtual void CacheGetSchemaTable()
    {
    }

    protected virtual DataTable GetSchemaTable()
    {
      return schemaTable;
    }

    /// <summary>
    /// The schema of the select command's result (null before the table is opened).
    /// </summary>
    public DataTable SchemaTable
    {
      get { return GetSchemaTable(); }
    }

    /// <summary>
    /// Raised when a value read while filling can't be stored in its column.
    /// </summary>
    public event FillErrorEventHandler FillError;

    protected virtual void ClearSchemaTableCache()
    {
      schemaTable = null;
    }

    /// <summary>
    /// The select text with an added condition.
    /// </summary>
    protected virtual string AddWhere(string commandText, string whereText)
    {
      return commandText + " WHERE " + whereText;
    }

    /// <summary>
    /// The values of the reader's current row, one per column.
    /// </summary>
    protected virtual object[] GetDataRow()
    {
      object[] row = new object[reader.FieldCount];
      for (int i = 0; i < row.Length; i++)
      {
        int column = readerMappings != null && readerMappings[i] != null ? (int)readerMappings[i] : i;
        if (column >= 0 && column < row.Length)
          GetField(row, column, reader, i);
      }
      return row;
    }

    protected virtual void GetField(object[] row, int rowInd, IDataReader reader, int readerInd)
    {
      row[rowInd] = reader.GetValue(readerInd);
    }

    protected virtual void BeforeUpdatingRow(DataRow row)
    {
    }

    protected virtual void AfterUpdatingRow(DataRow row)
    {
    }

    protected virtual void InitNewRow(DataRow newRow)
    {
    }

    protected void SetPrimaryKey(DataColumn[] columns)
    {
      PrimaryKey = columns;
    }

    // ---- data binding ----

    protected virtual PropertyDescriptorCollection GetProperties(PropertyDescriptor[] listAccessors)
    {
      if (listAccessors != null && listAccessors.Length > 0)
        return ((ITypedList)DefaultView).GetItemProperties(listAccessors);
      PropertyDescriptorCollection properties = new PropertyDescriptorCollection(null);
      propertyDescriptorsCache = ((ITypedList)DefaultView).GetItemProperties(null);
      foreach (DataColumn column in Columns)
        AddPropertyDescriptor(properties, column);
      return properties;
    }

    protected virtual void AddPropertyDescriptor(PropertyDescriptorCollection propertyDescriptors, DataColumn dataColumn)
    {
      if (propertyDescriptorsCache == null)
        propertyDescriptorsCache = ((ITypedList)DefaultView).GetItemProperties(null);
      PropertyDescriptor descriptor = propertyDescriptorsCache.Find(dataColumn.ColumnName, false);
      if (descriptor != null)
        propertyDescriptors.Add(descriptor);
    }

    /// <summary>
    /// The value a bound property shows for a column value of this type.
    /// </summary>
    protected virtual object GetPropertyValue(object obj, Type objType, IEditableObject objectItemView, PropertyDescriptor property)
    {
      return obj;
    }

    protected virtual Type GetPropertyType(Type objType)
    {
      return objType;
    }

    /// <summary>
    /// The value to store in a column after a nested part of it was edited.
    /// </summary>
    protected object MakeModifiedObjectTree(DbDataRowView row, object value, PropertyDescriptor property)
    {
      return value;
    }

    PropertyDescriptorCollection ITypedList.GetItemProperties(PropertyDescriptor[] listAccessors)
    {
      return GetProperties(listAccessors);
    }

    string ITypedList.GetListName(PropertyDescriptor[] listAccessors)
    {
      return TableName;
    }
  }

  /// <summary>
  /// A row of a DbDataTable as a bound item: editing goes to the row.
  /// </summary>
  public class DbDataRowView : IEditableObject
  {
    public DbDataRowView(DataRow row)
    {
      Row = row;
    }

    public DataRow Row { get; private set; }

    void IEditableObject.BeginEdit()
    {
      Row.BeginEdit();
    }

    void IEditableObject.EndEdit()
    {
      Row.EndEdit();
    }

    void IEditableObject.CancelEdit()
    {
      Row.CancelEdit();
    }
  }
}
