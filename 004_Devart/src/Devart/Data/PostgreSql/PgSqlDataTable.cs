/*
 * Keeps a DataTable in step with PostgreSQL commands, filling it through a PgSqlDataAdapter that
 * is created on demand and whose internal RowUpdating and RowUpdated events are passed on to the
 * table's own subscribers. When columns are built from a PgSqlDataReader, the schema table
 * supplies nullability, unique flags and a primary key or unique constraint. The same step records
 * a map from reader field to column index (readerMappings) and a map from column name to composite
 * row type (columnRowTypes). ObjectView and SplitObjects choose how composite (PgSqlRow) columns
 * appear: as PgSqlRow objects, as dotted property descriptors over one column, or split into
 * dotted columns. In the split case the fill spreads each composite into those columns,
 * BeforeUpdatingRow rebuilds the PgSqlRow for the update, and AfterUpdatingRow resets it to
 * DBNull.
 */
namespace Devart.Data.PostgreSql
{
using System;
using System.Reflection;
using System.Data;
using System.Data.Common;
using System.Collections;
using Devart.Common;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Runtime.Serialization;

/// <summary>
/// Represents an in-memory cache of data for PostgreSQL.
/// </summary>
[
ResourceKey("DbDataTable_Description")
]
public class PgSqlDataTable : DbDataTable, ISupportInitialize
{
#region Fields

/// <summary>
/// Maps a column name to the PgSqlRowType of its composite values; CreateColumnsInternal replaces
/// it through the out parameter of BuildColumnsFromReader, and InitNewRow, BeforeUpdatingRow and
/// AddPropertyDescriptor look types up in it by column name.
/// </summary>
internal Hashtable columnRowTypes;

/// <summary>
/// Composite values are split into dotted columns only when objectView is false and splitObjects is
/// true; the constructors start objectView at true and leave splitObjects false.
/// </summary>
private bool objectView;
private bool splitObjects;

/// <summary>
/// Backing delegates for the public RowUpdating and RowUpdated events; they are raised only from
/// the handlers hooked onto the adapter in CreateDataAdapter.
/// </summary>
private PgSqlRowUpdatedEventHandler rowUpdated;
private PgSqlRowUpdatingEventHandler rowUpdating;

private bool connectionAssigned = false;
private bool selectCommandAssigned = false;
private bool updateCommandAssigned = false;
private bool insertCommandAssigned = false;
private bool deleteCommandAssigned = false;

#endregion

#region Private Methods

/// <summary>
/// Each of these checks counts a member as assigned when its flag is set or the matching base
/// property is non-null.
/// </summary>
private bool ConnectionIsAssigned()
{
	return this.connectionAssigned || base.Connection != null;
}
private bool SelectCommandIsAssigned()
{
	return this.selectCommandAssigned || base.SelectCommand != null;
}
private bool UpdateCommandIsAssigned()
{
	return this.updateCommandAssigned || base.UpdateCommand != null;
}
private bool InsertCommandIsAssigned()
{
	return this.insertCommandAssigned || base.InsertCommand != null;
}
private bool DeleteCommandIsAssigned()
{
	return this.deleteCommandAssigned || base.DeleteCommand != null;
}
/// <summary>
/// True when a mapping exists and has any column mappings, a DataSetTable other than "", or a
/// non-null SourceTable.
/// </summary>
private bool TableMappingNotEmpty()
{
	return base.TableMapping != null && (base.TableMapping.ColumnMappings.Count > 0 || base.TableMapping.DataSetTable != "" || base.TableMapping.SourceTable != null);
}

#endregion

#region Constructors

/// <include file='doc.xml' path='doc/PgSqlDataTable/PgSqlDataTable/*'/>
public PgSqlDataTable() : base()
{
	// The other public constructors chain here first, so they all start from these defaults before
	// setting commands or the connection.
	this.objectView = true;
	this.columnRowTypes = Utils.CreateHashtable(true);
	this.connectionAssigned = false;
	this.selectCommandAssigned = false;
	this.updateCommandAssigned = false;
	this.insertCommandAssigned = false;
	this.deleteCommandAssigned = false;
}

/// <include file='doc.xml' path='doc/PgSqlDataTable/PgSqlDataTable/PgSqlDataTable1.xml'/>
public PgSqlDataTable(string tableName) : this()
{
	this.TableName = tableName;
}

/// <include file='doc.xml' path='doc/PgSqlDataTable/PgSqlDataTable/PgSqlDataTable2.xml'/>
public PgSqlDataTable(PgSqlCommand selectCommand) : this()
{
	this.SelectCommand = selectCommand;
}

/// <include file='doc.xml' path='doc/PgSqlDataTable/PgSqlDataTable/PgSqlDataTable3.xml'/>
public PgSqlDataTable(PgSqlCommand selectCommand, PgSqlConnection connection) : this()
{
	this.SelectCommand = selectCommand;
	this.Connection = connection;
}

/// <include file='doc.xml' path='doc/PgSqlDataTable/PgSqlDataTable/PgSqlDataTable4.xml'/>
public PgSqlDataTable(string selectCommandText, PgSqlConnection connection) : this()
{
	this.SelectCommand = new PgSqlCommand(selectCommandText, connection);
	this.Connection = connection;
}

/// <include file='doc.xml' path='doc/PgSqlDataTable/PgSqlDataTable/PgSqlDataTable5.xml'/>
public PgSqlDataTable(string selectCommandText, string connectionString) : this()
{
	// The connection is created first so that the new select command is bound to that same
	// connection object.
	this.Connection = new PgSqlConnection(connectionString);
	this.SelectCommand = new PgSqlCommand(selectCommandText, this.Connection);
}

/// <include file='doc.xml' path='doc/PgSqlDataTable/PgSqlDataTable/PgSqlDataTable6.xml'/>
protected PgSqlDataTable(SerializationInfo info, StreamingContext context) : base(info, context)
{
	// Deserialization sets the same defaults as the parameterless constructor, so a deserialized
	// table starts with ObjectView on and SplitObjects off.
	this.objectView = true;
	this.columnRowTypes = Utils.CreateHashtable(true);
	this.connectionAssigned = false;
	this.selectCommandAssigned = false;
	this.updateCommandAssigned = false;
	this.insertCommandAssigned = false;
	this.deleteCommandAssigned = false;
}

#endregion

#region Protected Methods

/// <include file='doc.xml' path='doc/PgSqlDataTable/CreateDataAdapter/*'/>
protected override void CreateDataAdapter()
{
	// The old adapter's table mappings are cleared before it is replaced.
	if (dataAdapter != null)
	{
		dataAdapter.TableMappings.Clear();
	}
	// The new adapter takes the current select command, the command builder wraps it, and the
	// internal row events are hooked so table subscribers see them. Only after that does the base
	// class finish setup.
	dataAdapter = new PgSqlDataAdapter();
	dataAdapter.SelectCommand = currenSelectCommand;
	commandBuilder = new DataTableCommandBuilder((PgSqlDataAdapter)dataAdapter);
	((PgSqlDataAdapter)dataAdapter).RowUpdatedInternal += new PgSqlRowUpdatedEventHandler(this.DataAdapterRowUpdatedInternal);
	((PgSqlDataAdapter)dataAdapter).RowUpdatingInternal += new PgSqlRowUpdatingEventHandler(this.DataAdapterRowUpdatingInternal);
	base.CreateDataAdapter();
}

/// <summary>
/// Relays the adapter's event with the adapter as sender; it does nothing when no one has
/// subscribed to the table's event.
/// </summary>
private void DataAdapterRowUpdatingInternal(object sender, PgSqlRowUpdatingEventArgs e)
{
	if (rowUpdating != null)
	{
		rowUpdating(sender, e);
	}
}

private void DataAdapterRowUpdatedInternal(object sender, PgSqlRowUpdatedEventArgs e)
{
	if (rowUpdated != null)
	{
		rowUpdated(sender, e);
	}
}

/// <include file='doc.xml' path='doc/PgSqlDataTable/SetOwner/*'/>
protected override void SetOwner(object value)
{
	SetOwnerReal(value);
}

/// <include file='doc.xml' path='doc/PgSqlDataTable/CreateColumnsInternal/*'/>
protected override void CreateColumnsInternal(bool throwOnEmptySchemaTable)
{
	// The cache is cleared first so that GetSchemaTable reads the schema again from the current
	// reader or command rather than from an earlier fill.
	ClearSchemaTableCache();

	DataTable schemaTable = GetSchemaTable();
	PgSqlDataReader dataReader = this.reader as PgSqlDataReader;

	// With no schema the method either throws or leaves the columns unchanged, depending on the
	// caller's flag.
	if (schemaTable == null)
	{
		if (throwOnEmptySchemaTable)
			throw new ArgumentNullException("schemaTable");
		else
			return;
	}
	else
	{
		if (dataReader != null)
		{
			this.readerMappings = new Hashtable();
			// Creates the columns, fills readerMappings (reader field index to column index,
			// negative for an unmapped field) and replaces columnRowTypes.
			PgSqlDataAdapter.BuildColumnsFromReader(this, dataReader, this.TableMapping, ReturnProviderSpecificTypes, this.readerMappings, out this.columnRowTypes);

			if (schemaTable != null)
			{
				string currentTableName = null;
				int rowCount = schemaTable.Rows.Count;
				ArrayList primaryKeyColumns = new ArrayList();

				bool isNullablePrimaryKey = false;
				for (int i = 0; i < rowCount; ++i)
				{
					// Schema row i describes reader field i, so its mapping gives the column to
					// adjust; unmapped fields are skipped.
					int iCol = (int)readerMappings[i];
					if (iCol >= 0)
					{
						DataRow targetCol = schemaTable.Rows[i];
						DataColumn mapped_column = this.Columns[iCol];

						string tableName = targetCol[SchemaTableColumn.BaseTableName] as String;

						// A key is collected only while every mapped column comes from one named
						// base table. For example, base tables "a","a" keep the key list; "a","b",
						// or an empty name on the first mapped column, set currentTableName to ""
						// and drop the list.
						if (currentTableName == null)
						{
							if (String.IsNullOrEmpty(tableName))
							{
								currentTableName = "";
								primaryKeyColumns = null;
							}
							else
								currentTableName = tableName;
						}
						else if (!String.IsNullOrEmpty(tableName) && currentTableName != tableName)
						{
							currentTableName = "";
							primaryKeyColumns = null;
						}
					

						object isKey = targetCol[SchemaTableColumn.IsKey];

						// Key columns are gathered only when MissingSchemaAction includes
						// AddWithKey, since it is a flags test.
						if (primaryKeyColumns != null &&
							(MissingSchemaAction & MissingSchemaAction.AddWithKey) == MissingSchemaAction.AddWithKey &&
							(isKey is Boolean && (bool)isKey))
						{
							primaryKeyColumns.Add(mapped_column);

							// One nullable key column is enough to turn the key into a unique
							// constraint below.
							if (!isNullablePrimaryKey)
							{
								object allowNullObj = targetCol[SchemaTableColumn.AllowDBNull];
								if (allowNullObj is Boolean && ((bool)allowNullObj))
									isNullablePrimaryKey = true;
							}
						}

						object unique = targetCol[SchemaTableColumn.IsUnique];
						// Unique non-key columns are marked Unique under the same AddWithKey rule;
						// key columns are left to the key handling.
						if ((MissingSchemaAction & MissingSchemaAction.AddWithKey) == MissingSchemaAction.AddWithKey &&
							!(isKey is Boolean && (bool)isKey) 
							&& unique is Boolean && (bool)unique)
						{
							mapped_column.Unique = true;
						}

						// The schema's AllowDBNull value is cast directly, so it must be a Boolean
						// for every mapped row.
						mapped_column.AllowDBNull = (bool)targetCol[SchemaTableColumn.AllowDBNull];
					}
				}
				if (primaryKeyColumns != null && primaryKeyColumns.Count > 0)
				{
					// DataTable primary key columns cannot hold nulls, so a key with a nullable
					// column becomes a UniqueConstraint instead. It is added only if no equal
					// constraint is already in the collection.
					if (isNullablePrimaryKey)
					{
						UniqueConstraint Constraint = new UniqueConstraint("", (DataColumn[])primaryKeyColumns.ToArray(typeof(DataColumn)));
						ConstraintCollection constraints = this.Constraints;

						for (int i = 0; i < constraints.Count; ++i)
						{
							if (Constraint.Equals(constraints[i]))
							{
								Constraint = null;
								break;
							}
						}

						if (Constraint != null)
						{
							constraints.Add(Constraint);
						}
					}
					else
					{
						base.SetPrimaryKey((DataColumn[])primaryKeyColumns.ToArray(typeof(DataColumn)));
					}
				}
			}
		}
		else
			DataAdapter.FillSchema(this, SchemaType.Mapped);
	}
}

/// <include file='doc.xml' path='doc/PgSqlDataTable/AddWhere/*'/>
protected override string AddWhere(string commandText, string whereText)
{
	// The select text is parsed, the condition is merged into its WHERE clause, and the
	// regenerated SQL is returned.
	PgSqlSelectStatement statement = PgSqlSelectStatement.Parse(commandText, Devart.Common.ParserBehavior.All);
	statement.AddWhereCondition(whereText);
	return statement.ToString();
}

/// <summary>
/// Copies a composite value's leaf attributes into the flat row by dotted column name and recurses
/// into nested composites. For example, column "addr" with attribute "city" fills "addr.city", and
/// a nested "geo.lat" fills "addr.geo.lat"; attributes with no such column are skipped.
/// </summary>
private void SetRetrievedRow(string prefix, PgSqlRow row, object[] dataRow, PgSqlAttributeCollection attributes)
{
	for (int i = 0; i < attributes.Count; ++i)
	{
		PgSqlAttribute attr = attributes[i];
		int iCol = Columns.IndexOf(prefix + attr.Name);

		if (iCol >= 0 && attr.RowType == null)
		{
			if (!this.ReturnProviderSpecificTypes)
				dataRow[iCol] = row[attr];
			else
				dataRow[iCol] = row.GetPgSqlValue(attr);
		}
		if (attr.RowType != null)
		{
			PgSqlType pgsqlType = attr.type;

			// A null nested composite is not recursed into, so its dotted columns keep whatever
			// the array already held.
			if (pgsqlType == PgSqlType.Row)
			{
				PgSqlRow cRow = row[attr] as PgSqlRow;
				if (cRow != null)
					SetRetrievedRow(prefix + attr.Name + ".", cRow, dataRow, attr.RowType.Attributes);
			}
		}
	}
}

/// <include file='doc.xml' path='doc/PgSqlDataTable/GetField/*'/>
protected override void GetField(object[] row, int rowInd, IDataReader reader, int readerInd)
{
	// The value is read as a provider-specific type or as a plain CLR value, depending on the
	// internal flag.
	PgSqlDataReader pgreader = (PgSqlDataReader)reader;
	PgSqlType type = pgreader.GetColumnType(readerInd);

	object val;

	if (this.returnProviderSpecificTypesInternal)
		val = pgreader.GetProviderSpecificValue(readerInd);
	else
		val = pgreader.GetValue(readerInd);

	// In split mode a composite field is spread into its dotted columns, with the composite
	// column's own name as the prefix, and its own slot is not set.
	if (type == PgSqlType.Row && !this.objectView && this.splitObjects)
	{
		PgSqlRow data_row = val as PgSqlRow;
		if (data_row != null)
		{
			SetRetrievedRow(this.Columns[(int)readerMappings[readerInd]].ColumnName + ".", data_row, row, data_row.RowType.Attributes);
		}
	}
	else
		row[rowInd] = val;
}

/// <include file='doc.xml' path='doc/PgSqlDataTable/GetDataRow/*'/>
protected override object[] GetDataRow()
{
	// Only split mode builds rows here; the other modes use the base layout.
	if (this.objectView || !this.splitObjects)
		return base.GetDataRow();

	int fieldCount = reader.FieldCount;

	// Sized to Columns.Count, not FieldCount, because split mode adds dotted columns that have no
	// reader field of their own.
	object[] dataRow = new object[Columns.Count];

	for (int i = 0; i < fieldCount; ++i)
	{
		object ind = readerMappings[i];
		int iCol = -1;

		// A reader field with no mapping, or with a negative mapping, is skipped.
		if (ind != null)
			iCol = (int)ind;

		if (iCol >= 0)
			GetField(dataRow, iCol, reader, i);
	}
	return dataRow;
}

/// <summary>
/// Does the reverse of SetRetrievedRow, filling a PgSqlRow from the dotted columns and building
/// nested composites recursively. Each leaf attribute needs a matching dotted column, since the
/// DataRow indexer throws for an unknown name.
/// </summary>
private void GetChangedRow(string prefix, PgSqlRow row, System.Data.DataRow dataRow)
{
	PgSqlAttributeCollection attributes = row.RowType.Attributes;

	for (int i = 0; i < attributes.Count; ++i)
	{
		PgSqlAttribute attr = attributes[i];

		string columnName = prefix + attr.Name;
		if (attr.RowType == null)
		{
			row[attr] = dataRow[columnName];
		}
		else
		{
			PgSqlRow cRow = new PgSqlRow(attr.RowType);
			GetChangedRow(columnName + ".", cRow, dataRow);
			row[attr] = cRow;
		}
	}
}

/// <include file='doc.xml' path='doc/PgSqlDataTable/BeforeUpdatingRow/*'/>
protected override void BeforeUpdatingRow(System.Data.DataRow row)
{
	// Runs only in split mode and only for added or modified rows. A composite column that is
	// DBNull and has a known row type is rebuilt from its dotted columns, so the update command
	// sees a composite value.
	if (!this.objectView && this.splitObjects)
	{
		if (row.RowState != DataRowState.Added && row.RowState != DataRowState.Modified)
			return;

		for (int i = 0; i < Columns.Count; ++i)
		{
			DataColumn col = Columns[i];
			if (col.DataType == typeof(PgSqlRow) && row[col] == DBNull.Value)
			{
				PgSqlRowType rowType = this.columnRowTypes[col.ColumnName] as PgSqlRowType;
				if (rowType != null)
				{
					PgSqlRow value = new PgSqlRow(rowType);
					GetChangedRow(col.ColumnName + ".", value, row);
					row[col] = value;
				}
			}
		}
	}
}

/// <include file='doc.xml' path='doc/PgSqlDataTable/AfterUpdatingRow/*'/>
protected override void AfterUpdatingRow(DataRow row)
{
	// Resets the composite columns to DBNull after the update, so the dotted columns stay the
	// values that are edited and the DBNull test in BeforeUpdatingRow matches on the next update.
	if (!this.objectView && this.splitObjects)
	{
		for (int i = 0; i < Columns.Count; ++i)
		{
			DataColumn col = Columns[i];
			if (col.DataType == typeof(PgSqlRow) && row[col] != DBNull.Value)
			{
				row[col] = DBNull.Value;
			}
		}
	}
}

/// <include file='doc.xml' path='doc/PgSqlDataTable/Clone/*'/>
public override DataTable Clone()
{
	PgSqlDataTable res = (PgSqlDataTable)base.Clone();
	// The two mode flags are copied so the clone fills and binds the same way as this table.
	res.ObjectView = ObjectView;
	res.SplitObjects = SplitObjects;
	return res;
}

/// <include file='doc.xml' path='doc/PgSqlDataTable/GetProperties/*'/>
protected override PropertyDescriptorCollection GetProperties(PropertyDescriptor[] listAccessors)
{
	// This case applies when data binding navigates into a column by name. The nested properties
	// come from the composite type of that column's value in the first row that is not deleted.
	if (listAccessors != null && listAccessors.Length != 0 && Columns.IndexOf(listAccessors[0].Name) >= 0)
	{
		PropertyDescriptorCollection properties = new PropertyDescriptorCollection(null);

		PropertyDescriptor prop = listAccessors[0];
		DataRow row = null;
		for (int i = 0; i < Rows.Count; ++i)
		{
			DataRow curRow = Rows[i];
			if (curRow.RowState != DataRowState.Deleted)
			{
				row = curRow;
				break;
			}
		}

		// With no usable row, or a value that is not a PgSqlRow (for example DBNull), an empty
		// collection is returned.
		if (row == null)
			return properties;

		object value = row[prop.Name];
		if (value is PgSqlRow)
		{
			PgSqlRowView.GetProperties(properties, ((PgSqlRow)value).RowType, listAccessors, 1);
		}
		else
			properties.Clear();

		return properties;
	}
	return base.GetProperties(listAccessors);
}

/// <include file='doc.xml' path='doc/PgSqlDataTable/GetPropertyValue/*'/>
protected override object GetPropertyValue(object obj, Type objType, IEditableObject objectItemView, PropertyDescriptor property)
{
	// Composite values are wrapped in a PgSqlRowView so that binding can reach their attributes
	// and route edits through the row's editable view.
	if (objType == typeof(PgSqlRow))
		return new PgSqlRowView(obj, objectItemView, property);
	return base.GetPropertyValue(obj, objType, objectItemView, property);
}

/// <include file='doc.xml' path='doc/PgSqlDataTable/GetPropertyType/*'/>
protected override Type GetPropertyType(Type objType)
{
	if (objType == typeof(PgSqlRow))
		return typeof(PgSqlRowView);
	return objType;
}

/// <include file='doc.xml' path='doc/PgSqlDataTable/InitNewRow/*'/>
protected override void InitNewRow(DataRow newRow)
{
	// After the base setup, a DBNull composite column gets an empty PgSqlRow of its recorded type.
	// In split mode it stays DBNull so that BeforeUpdatingRow can assemble it from the dotted
	// columns.
	base.InitNewRow(newRow);

	foreach (DataColumn col in dataTable.Columns)
	{
		if (newRow[col.ColumnName] == DBNull.Value)
		{
			PgSqlRowType rType = (PgSqlRowType)columnRowTypes[col.ColumnName];

			if (col.DataType == typeof(PgSqlRow))
			{
				if (this.objectView || !this.splitObjects)
				{
					newRow[col.ColumnName] = new PgSqlRow(rType);
				}
			}
		}
	}
}

/// <include file='doc.xml' path='doc/PgSqlDataTable/FillPage/*'/>
protected override int FillPage(DbCommand command, int startRecord, int maxRecords)
{
	// A closed connection is opened here and CloseConnection is added, so closing the reader also
	// closes the connection again.
	CommandBehavior commBehavior = ExecuteCommBehavior;
	if (command.Connection != null && command.Connection.State == System.Data.ConnectionState.Closed)
	{
		command.Connection.Open();
		commBehavior |= CommandBehavior.CloseConnection;
	}

	// In this class the override is empty, so the schema is loaded lazily by GetSchemaTable during
	// the fill.
	CacheGetSchemaTable();

	// Only the requested page is fetched: maxRecords rows starting at startRecord.
	PgSqlDataReader reader = ((PgSqlCommand)command).ExecutePageReader(commBehavior, startRecord, maxRecords);
	try
	{
		return ((PgSqlDataAdapter)DataAdapter).FillTableWithReader(this, reader);
	}
	finally
	{
		// The reader is closed in finally, so the connection opened above is released even if the
		// fill throws.
		reader.Close();
	}
}

/// <summary>
/// Adds one dotted descriptor for each leaf attribute and recurses into nested composites with a
/// longer prefix. A name already in the collection is not added twice, and a cached descriptor is
/// reused when one exists.
/// </summary>
private void AddProperties(string prefix, PropertyDescriptorCollection properties, PgSqlAttributeCollection attributes)
{
	for (int i = 0; i < attributes.Count; ++i)
	{
		PgSqlAttribute attr = attributes[i];
		string columnName = prefix + attr.Name;

		if (attr.RowType == null)
		{
			if (properties[columnName] == null)
			{
				Type type;
				// When ObjectView is off, a Row-typed attribute here is described as int; any
				// other attribute gets the CLR type mapped from its PostgreSQL type.
				if (this.objectView || attr.type != PgSqlType.Row)
					type = PgSqlUtils.PgSqlTypeToType((int)attr.type, attr.AllowDateTimeOffset);
				else
					type = typeof(int);

				PropertyDescriptor propertyDescriptor = null;
				if (propertyDescriptorsCache != null)
					propertyDescriptor = propertyDescriptorsCache.Find(columnName, false);
				if (propertyDescriptor == null)
					propertyDescriptor = new RowPropertyDescriptor(type, columnName);

				properties.Add(propertyDescriptor);
			}
		}
		else
		{
			if (attr.type == PgSqlType.Row)
				AddProperties(columnName + ".", properties, attr.RowType.Attributes);
		}
	}
}

/// <include file='doc.xml' path='doc/PgSqlDataTable/AddPropertyDescriptor/*'/>
protected override void AddPropertyDescriptor(PropertyDescriptorCollection propertyDescriptors, DataColumn dataColumn)
{
	// With both modes off, a composite column is replaced by dotted leaf descriptors. Columns
	// without a recorded row type fall through to the base descriptor.
	if (!this.objectView && !this.splitObjects)
	{
		PgSqlRowType rowType = (PgSqlRowType)this.columnRowTypes[dataColumn.ColumnName];
		if (rowType != null)
		{
			AddProperties(dataColumn.ColumnName + ".", propertyDescriptors, rowType.Attributes);
			return;
		}
	}
	else if (!this.objectView && this.splitObjects && dataColumn.DataType == typeof(PgSqlRow))
	{
		// In split mode the composite column itself is hidden from binding, because its dotted
		// columns are real columns with their own descriptors.
		return;
	}
	base.AddPropertyDescriptor(propertyDescriptors, dataColumn);
}

#endregion

#region Internal Properties

internal Devart.Common.DbDataAdapter DataAdapter
{
	get
	{
		// Makes sure the adapter exists, so FillPage and CreateColumnsInternal can use it without
		// creating it themselves.
		CheckDataAdapterCreated();
		return dataAdapter;
	}
}

#endregion

#region Internal Methods

private void SetSelectCommand()
{
	TableMapping.DataSetTable = "";
	TableMapping.SourceTable = "";
	TableMapping.ColumnMappings.Clear();
}

internal object GetModifiedObjectTree(DbDataRowView row, object val, PropertyDescriptor property)
{
	return MakeModifiedObjectTree(row, val, property);
}

/// <summary>
/// Stores a composite value edited through a nested row view into its column.
/// </summary>
internal void PgSqlObjectColumnValueSetPatch(DbDataRowView row, object val, PropertyDescriptor property)
{
	// The edited composite tree is rebuilt and assigned through the DataRow indexer, so the row
	// records the change to that column.
	row.Row[property.Name] = GetModifiedObjectTree(row, val, property);
}

#endregion

#region Public Properties

/// <include file='doc.xml' path='doc/PgSqlDataTable/Connection/*'/>
[
Category("Behavior"),
MergableProperty(false),
RefreshProperties(RefreshProperties.Repaint),
TypeConverter("Devart.Common.Design.ParentTypeConverter, Devart.Data.Design"),
Editor("Devart.Data.PostgreSql.Design.PgSqlConnectionEditor, Devart.Data.PostgreSql.Design", "System.Drawing.Design.UITypeEditor, System.Drawing"),
ResourceKey("DbTable_Connection")
]
public new PgSqlConnection Connection
{
	// The typed accessors cast the base value, so a connection or command of another provider type
	// in the base property makes the getter throw.
	get { return (PgSqlConnection)base.Connection; }
	set { base.Connection = value; }
}

/// <include file='doc.xml' path='doc/PgSqlDataTable/SelectCommand/*'/>
[
Category("Fill"),
MergableProperty(false),
TypeConverter("Devart.Common.Design.ParentTypeConverter, Devart.Data.Design"),
Editor("Devart.Data.PostgreSql.Design.PgSqlCommandEditor, Devart.Data.PostgreSql.Design", "System.Drawing.Design.UITypeEditor, System.Drawing"),
RefreshProperties(RefreshProperties.Repaint),
ResourceKey("DbTable_SelectCommand")
]
public new PgSqlCommand SelectCommand
{
	get { return (PgSqlCommand)base.SelectCommand; }
	set { base.SelectCommand = value; }
}

/// <include file='doc.xml' path='doc/PgSqlDataTable/InsertCommand/*'/>
[
Category("Update"),
MergableProperty(false),
TypeConverter("Devart.Common.Design.ParentTypeConverter, Devart.Data.Design"),
Editor("Devart.Data.PostgreSql.Design.PgSqlCommandEditor, Devart.Data.PostgreSql.Design", "System.Drawing.Design.UITypeEditor, System.Drawing"),
RefreshProperties(RefreshProperties.Repaint),
ResourceKey("DbTable_InsertCommand")
]
public new PgSqlCommand InsertCommand
{
	get { return (PgSqlCommand)base.InsertCommand; }
	set { base.InsertCommand = value; }
}

/// <include file='doc.xml' path='doc/PgSqlDataTable/UpdateCommand/*'/>
[
Category("Update"),
MergableProperty(false),
TypeConverter("Devart.Common.Design.ParentTypeConverter, Devart.Data.Design"),
Editor("Devart.Data.PostgreSql.Design.PgSqlCommandEditor, Devart.Data.PostgreSql.Design", "System.Drawing.Design.UITypeEditor, System.Drawing"),
RefreshProperties(RefreshProperties.Repaint),
ResourceKey("DbTable_UpdateCommand")
]
public new PgSqlCommand UpdateCommand
{
	get { return (PgSqlCommand)base.UpdateCommand; }
	set { base.UpdateCommand = value; }
}

/// <include file='doc.xml' path='doc/PgSqlDataTable/DeleteCommand/*'/>
[
Category("Update"),
MergableProperty(false),
TypeConverter("Devart.Common.Design.ParentTypeConverter, Devart.Data.Design"),
Editor("Devart.Data.PostgreSql.Design.PgSqlCommandEditor, Devart.Data.PostgreSql.Design", "System.Drawing.Design.UITypeEditor, System.Drawing"),
RefreshProperties(RefreshProperties.Repaint),
ResourceKey("DbTable_DeleteCommand")
]
public new PgSqlCommand DeleteCommand
{
	get { return (PgSqlCommand)base.DeleteCommand; }
	set { base.DeleteCommand = value; }
}

/// <include file='doc.xml' path='doc/PgSqlDataTable/TableMapping/*'/>
[
Category("Mapping"),
MergableProperty(false),
DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
TypeConverter("Devart.Common.Design.DataTableMappingConverter, Devart.Data.Design"),
Editor("Devart.Data.PostgreSql.Design.PgSqlDataTableMappingEditor, Devart.Data.PostgreSql.Design", "System.Drawing.Design.UITypeEditor, System.Drawing"),
ResourceKey("DbTable_TableMapping")
]
public new DataTableMapping TableMapping
{
	get { return base.TableMapping; }
}

/// <include file='doc.xml' path='doc/PgSqlDataTable/ObjectView/*'/>
[
Category("Fill"),
DefaultValue(true),
ResourceKey("PgSqlDataTable_ObjectView")
]
public bool ObjectView
{
	// The setter only stores the flag; columns and descriptors follow it on the next fill or
	// descriptor build.
	get { return this.objectView; }
	set { this.objectView = value; }
}

/// <include file='doc.xml' path='doc/PgSqlDataTable/SplitObjects/*'/>
[
Category("Fill"),
DefaultValue(false),
ResourceKey("PgSqlDataTable_SplitObjects")
]
public bool SplitObjects
{
	get { return this.splitObjects; }
	set { this.splitObjects = value; }
}

#endregion

#region Public Events

/// <include file='doc.xml' path='doc/PgSqlDataTable/RowUpdating/*'/>
[
ResourceKey("DbDataAdapter_RowUpdating")
]
public event PgSqlRowUpdatingEventHandler RowUpdating
{
	// Subscribers are kept here and reached only through the adapter's internal events.
	add { rowUpdating += value; }
	remove { rowUpdating -= value; }
}

/// <include file='doc.xml' path='doc/PgSqlDataTable/RowUpdated/*'/>
[
ResourceKey("DbDataAdapter_RowUpdated")
]
public event PgSqlRowUpdatedEventHandler RowUpdated
{
	add { rowUpdated += value; }
	remove { rowUpdated -= value; }
}

#endregion

#region Internal Properties

internal bool HasComplexFields
{
	set
	{
		// Write-only; it sets the base class field.
		hasComplexFields = value;
	}
}

internal Hashtable ReaderMappings
{
	get
	{
		// Exposes the reader field to column index map that CreateColumnsInternal builds.
		return this.readerMappings;
	}
}

#endregion

#region Internal Methods

protected override void ExecuteCommand()
{
	CacheGetSchemaTable();
	base.ExecuteCommand();
}
protected override void CacheGetSchemaTable()
{
	// Left empty so that no schema is prefetched; GetSchemaTable loads it on first use.
	return;
}

protected override DataTable GetSchemaTable()
{
	// The schema stays cached until ClearSchemaTableCache. It comes from the open reader if there
	// is one, or else from a SchemaOnly execution when KeyInfo behavior is requested; otherwise it
	// stays null.
	if (this.schemaTable == null)
	{
		if (reader != null)
		{
			schemaTable = reader.GetSchemaTable();
		}
		else if (SelectCommand != null && SelectCommand.Connection != null && (ExecuteCommBehavior & CommandBehavior.KeyInfo) == CommandBehavior.KeyInfo)
		{
			// On an error the connection is closed again only if it was opened here.
			bool closeOnError = SelectCommand.Connection.State == ConnectionState.Closed;
			if (closeOnError)
				SelectCommand.Connection.Open();
			try
			{
				using (PgSqlDataReader dataReader = ((PgSqlCommand)SelectCommand).ExecuteReader(ExecuteCommBehavior | CommandBehavior.SchemaOnly | CommandBehavior.SequentialAccess))
					schemaTable = dataReader.GetSchemaTable();
			}
			catch
			{
				if (closeOnError)
					currenSelectCommand.Connection.Close();
				throw;
			}
		}
		// The update command cache is built from the reader only when the schema is first loaded
		// and a reader exists.
		if (CachedUpdateSchema && reader != null)
			((DataTableCommandBuilder)CommandBuilderInternal).BuildCache(reader);
	}
	return schemaTable;
}

protected override void ClearSchemaTableCache()
{
	base.ClearSchemaTableCache();
	// The command builder cache is dropped as well, so update statements are built again from the
	// next schema.
	if (commandBuilder != null)
		((DataTableCommandBuilder)commandBuilder).ClearCache();
}

#endregion

#region Public Properties

/// <include file='doc.xml' path='doc/PgSqlDataTable/UpdatingTable/*'/>
[
Category("Update"),
DefaultValue(""),
Editor("Devart.Common.Design.DbDataTableUpdatingTableEditor, Devart.Data.Design", "System.Drawing.Design.UITypeEditor, System.Drawing"),
ResourceKey("DbDataTable_UpdatingTable")
]
public new string UpdatingTable
{
	// These properties are redeclared to carry PostgreSQL designer attributes and pass straight
	// through to the base.
	get { return base.UpdatingTable; }
	set { base.UpdatingTable = value; }
}

/// <include file='doc.xml' path='doc/PgSqlDataTable/UpdatingKeyFields/*'/>
[
Category("Update"),
Editor("Devart.Data.PostgreSql.Design.PgSqlDataTableKeyFieldsEditor, Devart.Data.PostgreSql.Design", "System.Drawing.Design.UITypeEditor, System.Drawing"),
MergableProperty(false),
ResourceKey("DbDataTable_KeyFields")
]
public new string UpdatingKeyFields
{
	get { return base.UpdatingKeyFields; }
	set { base.UpdatingKeyFields = value; }
}

/// <include file='doc.xml' path='doc/PgSqlDataTable/UpdatingFields/*'/>
[
Category("Update"),
Editor("Devart.Data.PostgreSql.Design.PgSqlDataTableUpdatingFieldsEditor, Devart.Data.PostgreSql.Design", "System.Drawing.Design.UITypeEditor, System.Drawing"),
ResourceKey("DbDataTable_UpdatingFields")
]
public new string UpdatingFields
{
	get { return base.UpdatingFields; }
	set { base.UpdatingFields = value; }
}

/// <include file='doc.xml' path='doc/PgSqlDataTable/RefreshMode/*'/>
[
Category("Update"),
DefaultValue(RefreshRowMode.UpdatedRowOnly),
ResourceKey("PgSqlDataTable_RefreshMode")
]
public new RefreshRowMode RefreshMode
{
	get { return base.RefreshMode; }
	set { base.RefreshMode = value; }
}

/// <include file='doc.xml' path='doc/PgSqlDataTable/RefreshingFields/*'/>
[
Category("Update"),
Editor("Devart.Data.PostgreSql.Design.PgSqlDataTableRefreshingFieldsEditor, Devart.Data.PostgreSql.Design", "System.Drawing.Design.UITypeEditor, System.Drawing"),
]
public new string RefreshingFields
{
	get { return base.RefreshingFields; }
	set { base.RefreshingFields = value; }
}

#endregion

}

}
