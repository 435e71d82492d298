using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Devart.DbForge.Data;
using Devart.DbForge.DbObjectModels;
using Devart.Shell;

namespace Devart.DbForge.DbObjects
{
  /// <summary>
  /// A column's data type: name and sizes.
  /// </summary>
  public class DbColumnType : IDbColumnType
  {
    protected ISchemaObjectNameConverter nameConverter;

    public DbColumnType(ISchemaObjectNameConverter nameConverter)
    {
      this.nameConverter = nameConverter;
    }

    public string Name { get; set; }

    public int Length { get; set; }

    public int? Precision { get; set; }

    public int? Scale { get; set; }

    public DataTypeModel Model { get; set; }

    /// <summary>
    /// The same type name with the same length, precision and scale.
    /// </summary>
    public bool IsEqual(DbColumnType other)
    {
      return other != null && Name == other.Name && Length == other.Length && Precision == other.Precision && Scale == other.Scale;
    }

    public virtual bool IsBlob
    {
      get { return false; }
    }

    public virtual bool IsFloat
    {
      get { return false; }
    }

    public virtual bool IsBinary
    {
      get { return false; }
    }

    public virtual bool IsInteger
    {
      get { return false; }
    }

    public virtual bool IsString
    {
      get { return false; }
    }

    public virtual bool IsDateTime
    {
      get { return false; }
    }

    public virtual bool IsDateTimeOffset
    {
      get { return false; }
    }

    public virtual bool IsText
    {
      get { return false; }
    }

    /// <summary>
    /// Integer, floating point, numeric or decimal.
    /// </summary>
    public virtual bool IsNumeric
    {
      get
      {
        return IsInteger || IsFloat
          || string.Equals(Name, "numeric", StringComparison.OrdinalIgnoreCase)
          || string.Equals(Name, "decimal", StringComparison.OrdinalIgnoreCase);
      }
    }

    public virtual int DefaultLength
    {
      get { return 0; }
    }

    public virtual int? DefaultPrecision
    {
      get { return null; }
    }

    public virtual int? DefaultScale
    {
      get { return null; }
    }

    public virtual string DefaultValue
    {
      get { return string.Empty; }
    }

    public virtual void InitializeFromReference(IDbObjectReference reference)
    {
      Name = reference.Name;
    }

    public void InitializeFromModel(IDbObjectModel model)
    {
      Model = (DataTypeModel)model;
      Name = model.Name;
    }

    public virtual string[] GetNames()
    {
      throw new NotSupportedException();
    }

    public virtual string GetTypeString(IServerInformation serverInfo)
    {
      return ToString();
    }

    public string GetTypeString()
    {
      return GetTypeString(null);
    }

    public virtual object Clone()
    {
      DbColumnType type = new DbColumnType(nameConverter);
      CopyTo(type);
      return type;
    }

    public void CopyTo(DbColumnType destination)
    {
      destination.Name = Name;
      destination.Length = Length;
      destination.Precision = Precision;
      destination.Scale = Scale;
      destination.Model = Model;
    }

    /// <summary>
    /// Reads the type's name and sizes from the attributes of its element.
    /// </summary>
    public void ReadXml(XmlReader reader)
    {
      Name = reader.GetAttribute("name");
      string value = reader.GetAttribute("length");
      if (!string.IsNullOrEmpty(value))
        Length = int.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
      value = reader.GetAttribute("precision");
      if (!string.IsNullOrEmpty(value))
        Precision = int.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
      value = reader.GetAttribute("scale");
      if (!string.IsNullOrEmpty(value))
        Scale = int.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
      reader.Skip();
    }

    public override string ToString()
    {
      return Name;
    }
  }

  /// <summary>
  /// A column of a table or view.
  /// </summary>
  public abstract class DbColumn : DbObject, IDbColumn
  {
    private readonly DbObject ownerObject;
    private DbColumnType dataType;

    protected DbColumn(IIocContainer container, string name, DbObject owner)
      : base(container, name, string.Empty, string.Empty, null, owner != null ? owner.ServerInformation : null)
    {
      ownerObject = owner;
      if (owner != null)
      {
        Database = owner.Database;
        ConnectionSupport = owner.ConnectionSupport;
      }
    }

    public override string ObjectType
    {
      get { return "Column"; }
    }

    public override DbObject OwnerObject
    {
      get { return ownerObject; }
    }

    public override string FullName
    {
      get { return ownerObject != null ? ownerObject.FullName + "." + ValidName : ValidName; }
    }

    public DbColumnType DataType
    {
      get
      {
        if (dataType == null)
          dataType = CreateColumnType();
        return dataType;
      }
    }

    IDbColumnType IDbColumn.DataType
    {
      get { return DataType; }
    }

    public int Length
    {
      get { return DataType.Length; }
      set { DataType.Length = value; }
    }

    public virtual bool IsAutoIncrement { get; set; }

    public bool IsComputed { get; set; }

    public bool IsVirtual { get; set; }

    public bool IsPrimary { get; set; }

    public bool IsUnique { get; set; }

    public bool Nullable { get; set; }

    public string Collation { get; set; }

    public string DefaultValue { get; set; }

    protected virtual DbColumnType CreateColumnType()
    {
      return new DbColumnType(NameConverter);
    }

    public override void CopyTo(DbObject o, bool copyOwner)
    {
      base.CopyTo(o, copyOwner);
      DbColumn column = (DbColumn)o;
      column.dataType = (DbColumnType)DataType.Clone();
      column.IsAutoIncrement = IsAutoIncrement;
      column.IsComputed = IsComputed;
      column.IsVirtual = IsVirtual;
      column.IsPrimary = IsPrimary;
      column.IsUnique = IsUnique;
      column.Nullable = Nullable;
      column.Collation = Collation;
      column.DefaultValue = DefaultValue;
    }
  }

  /// <summary>
  /// An index of a table or view.
  /// </summary>
  public abstract class DbIndex : DbObject, IDbIndex
  {
    public enum SortOrderType
    {
      Asc,
      Desc
    }

    private readonly DbObject table;
    private bool unique;
    private DbColumnCollection columns;
    private readonly Dictionary<IDbColumn, SortOrderType> sortOrders = new Dictionary<IDbColumn, SortOrderType>();

    protected DbIndex(IIocContainer container, string name, DbObject table)
      : base(container, name, string.Empty, string.Empty, null, table != null ? table.ServerInformation : null)
    {
      this.table = table;
      if (table != null)
      {
        Database = table.Database;
        ConnectionSupport = table.ConnectionSupport;
      }
    }

    public override string ObjectType
    {
      get { return "Index"; }
    }

    public override DbObject OwnerObject
    {
      get { return table; }
    }

    public virtual bool Unique
    {
      get { return unique; }
      set { unique = value; }
    }

    public DbColumnCollection Columns
    {
      get
      {
        if (columns == null)
          columns = new DbColumnCollection(table as IContainerObject, null);
        return columns;
      }
    }

    public virtual bool IsSortOrderSupported
    {
      get { return true; }
    }

    public void AddColumn(IDbColumn column, SortOrderType sortOrder)
    {
      Columns.Add(column);
      sortOrders[column] = sortOrder;
    }

    public SortOrderType GetSortOrder(IDbColumn column)
    {
      SortOrderType order;
      return sortOrders.TryGetValue(column, out order) ? order : SortOrderType.Asc;
    }

    /// <summary>
    /// Copies the flags and the columns (as the destination table's columns of the same names).
    /// </summary>
    public override void CopyTo(DbObject o, bool copyOwner)
    {
      base.CopyTo(o, copyOwner);
      DbIndex index = (DbIndex)o;
      index.unique = unique;
      index.Columns.Clear();
      index.sortOrders.Clear();
      IDbColumnsContainer owner = index.OwnerObject as IDbColumnsContainer;
      foreach (DbColumn column in Columns)
      {
        IDbColumn target = owner != null ? owner.Columns[column.Name] : null;
        index.AddColumn(target ?? column, GetSortOrder(column));
      }
      index.Columns.Filled = Columns.Filled;
    }
  }

  /// <summary>
  /// Base of the constraints: unique keys, foreign keys, checks.
  /// </summary>
  public abstract class DbConstraint : DbObject, IDbConstraint
  {
    private readonly DbObject table;

    protected DbConstraint(IIocContainer container, string name, DbObject table)
      : base(container, name, string.Empty, string.Empty, null, table != null ? table.ServerInformation : null)
    {
      this.table = table;
      if (table != null)
      {
        Database = table.Database;
        ConnectionSupport = table.ConnectionSupport;
      }
    }

    public override DbObject OwnerObject
    {
      get { return table; }
    }

    public abstract IDbObjectCollection Columns { get; }

    /// <summary>
    /// Fills the constraint's columns from a describe reader.
    /// </summary>
    protected virtual void InternalCreateColumns(SchemaObjectCreateParams createParams)
    {
    }

    /// <summary>
    /// Puts into the destination's columns the destination owner's columns of the same names.
    /// </summary>
    protected static void CopyToColumns(IList source, DbConstraint destination, IDbColumnsContainer destinationOwner)
    {
      IDbObjectCollection target = destination.Columns;
      target.Clear();
      if (source == null)
        return;
      foreach (DbObject column in source)
      {
        IDbColumn found = destinationOwner != null ? destinationOwner.Columns[column.Name] : null;
        target.Add(found ?? (object)column);
      }
    }

    public override void CopyTo(DbObject o, bool copyOwner)
    {
      base.CopyTo(o, copyOwner);
      CopyToColumns((IList)Columns, (DbConstraint)o, ((DbConstraint)o).OwnerObject as IDbColumnsContainer);
    }
  }

  public abstract class DbUniqueKey : DbConstraint
  {
    private DbObjectCollection columns;

    protected DbUniqueKey(IIocContainer container, string name, bool isPrimary, DbObject table)
      : base(container, name, table)
    {
      IsPrimary = isPrimary;
    }

    public override string ObjectType
    {
      get { return IsPrimary ? "Primary" : "UniqueKey"; }
    }

    public bool IsPrimary { get; set; }

    public override IDbObjectCollection Columns
    {
      get
      {
        if (columns == null)
          columns = new DbObjectCollection(this, "Columns", null);
        return columns;
      }
    }

    public override void CopyTo(DbObject o, bool copyOwner)
    {
      ((DbUniqueKey)o).IsPrimary = IsPrimary;
      base.CopyTo(o, copyOwner);
    }
  }

  public abstract class DbForeignKey : DbConstraint, IDbForeignKey
  {
    protected DbObjectCollection columns;
    private readonly List<string> referencedColumns = new List<string>();

    protected DbForeignKey(IIocContainer container, string name, DbTable table)
      : base(container, name, table)
    {
    }

    public override string ObjectType
    {
      get { return "ForeignKey"; }
    }

    public override IDbObjectCollection Columns
    {
      get
      {
        if (columns == null)
          columns = new DbObjectCollection(this, "Columns", null);
        return columns;
      }
    }

    public virtual string ReferencedTableSchema { get; set; }

    public string ReferencedTableName { get; set; }

    public string ReferencedConstraint { get; set; }

    public List<string> ReferencedColumns
    {
      get { return referencedColumns; }
    }

    public string DeleteRule { get; set; }

    public string UpdateRule { get; set; }

    public virtual bool Enabled { get; set; }

    public override void CopyTo(DbObject o, bool copyOwner)
    {
      base.CopyTo(o, copyOwner);
      DbForeignKey key = (DbForeignKey)o;
      key.ReferencedTableSchema = ReferencedTableSchema;
      key.ReferencedTableName = ReferencedTableName;
      key.ReferencedConstraint = ReferencedConstraint;
      key.referencedColumns.Clear();
      key.referencedColumns.AddRange(referencedColumns);
      key.DeleteRule = DeleteRule;
      key.UpdateRule = UpdateRule;
    }
  }

  public abstract class DbCheckConstraint : DbConstraint
  {
    protected DbCheckConstraint(IIocContainer container, string name, IDbTable table)
      : base(container, name, (DbObject)table)
    {
    }

    public override string ObjectType
    {
      get { return "CheckConstraint"; }
    }

    /// <summary>
    /// The check's boolean expression.
    /// </summary>
    public string Condition { get; set; }

    public override void CopyTo(DbObject o, bool copyOwner)
    {
      base.CopyTo(o, copyOwner);
      ((DbCheckConstraint)o).Condition = Condition;
    }
  }
}
