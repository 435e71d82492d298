using System;
using System.Collections;
using System.Data;
using System.Collections.Generic;
using System.Xml;
using Devart.DbForge.Data;
using Devart.DbForge.DbObjectModels;
using Devart.Shell;

namespace Devart.DbForge.DbObjects
{
  /// <summary>
  /// A database: the owner of the schemas and their objects.
  /// </summary>
  public abstract class DbDatabase : DbObject
  {
    protected DbDatabase(IIocContainer container, string name, IDataConnectionSupport connectionSupport, IServerInformation serverInformation)
      : base(container, name, string.Empty, string.Empty, connectionSupport, serverInformation)
    {
    }

    public override string ObjectType
    {
      get { return "Database"; }
    }

    public override string FullName
    {
      get { return Name; }
    }

    /// <summary>
    /// The element name of the database in saved XML.
    /// </summary>
    protected virtual string ClosedTag
    {
      get { return "Database"; }
    }
  }

  /// <summary>
  /// A table: its columns, constraints (keys and checks), indexes and triggers.
  /// </summary>
  public abstract class DbTable : DbObject, IDbTable, IContainerObject
  {
    private DbColumnCollection columns;
    private DbObjectCollection constraints;
    private DbIndexCollection indexes;
    private DbObjectCollection triggers;

    protected DbTable(IIocContainer container, string name, string owner, string schema, IDataConnectionSupport connectionSupport, IServerInformation serverInformation)
      : base(container, name, owner, schema, connectionSupport, serverInformation)
    {
    }

    public override string ObjectType
    {
      get { return "Table"; }
    }

    public DbColumnCollection Columns
    {
      get
      {
        if (columns == null)
          columns = new DbColumnCollection(this, null);
        return columns;
      }
    }

    IDbColumnCollection IDbColumnsContainer.Columns
    {
      get { return Columns; }
    }

    public virtual DbObjectCollection Constraints
    {
      get
      {
        if (constraints == null)
          constraints = new DbObjectCollection(this, "Constraints", CreateConstraints);
        return constraints;
      }
    }

    IDbObjectCollection IDbTable.Constraints
    {
      get { return Constraints; }
    }

    public virtual DbIndexCollection Indexes
    {
      get
      {
        if (indexes == null)
          indexes = new DbIndexCollection(this, CreateIndexes);
        return indexes;
      }
    }

    IDbObjectCollection IDbTable.Indexes
    {
      get { return Indexes; }
    }

    public DbObjectCollection Triggers
    {
      get
      {
        if (triggers == null)
          triggers = new DbObjectCollection(this, "Triggers", CreateTriggers);
        return triggers;
      }
    }

    public DbUniqueKey PrimaryKey { get; set; }

    public virtual IDbColumn CreateColumn()
    {
      throw new NotSupportedException();
    }

    public virtual IDbObject CreateIndex(string type)
    {
      throw new NotSupportedException();
    }

    public virtual IDbConstraint CreateConstraint(string type)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Removes the primary key from the constraints and clears it.
    /// </summary>
    public virtual void DeletePrimaryKey()
    {
      if (PrimaryKey != null)
        Constraints.Remove(PrimaryKey);
      PrimaryKey = null;
    }

    public void DeleteIndex(string indexName)
    {
      int index = Indexes.IndexOf(indexName);
      if (index >= 0)
        Indexes.RemoveAt(index);
    }

    protected virtual void CreateIndexes(IList list, IDbCommandExtension command, bool force, SchemaType schemaType, IAsyncOperation asyncOperation)
    {
    }

    protected virtual void CreateConstraints(IList list, IDbCommandExtension command, bool force, SchemaType schemaType, IAsyncOperation asyncOperation)
    {
    }

    protected virtual void CreateTriggers(IList list, IDbCommandExtension command, bool force, SchemaType schemaType, IAsyncOperation asyncOperation)
    {
    }

    /// <summary>
    /// The table's child collections.
    /// </summary>
    public virtual void CreateChildren(IList list, IDbCommandExtension command, bool force, SchemaType schemaType, IAsyncOperation asyncOperation)
    {
      list.Add(Columns);
      list.Add(Constraints);
      list.Add(Indexes);
    }

    public virtual void ClearChildren()
    {
      Columns.ClearChildren();
      Constraints.ClearChildren();
      Indexes.ClearChildren();
      Triggers.ClearChildren();
    }

    public virtual void InsertChild(int index, object child)
    {
      Columns.Insert(index, (IDbObject)child);
    }

    protected virtual void DeserializeColumn(IIocContainer container, XmlReader reader, IList list, DbObject owner)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Copies columns, constraints (with the primary key), indexes and triggers as clones owned by
    /// the destination.
    /// </summary>
    public override void CopyTo(DbObject o, bool copyOwner)
    {
      base.CopyTo(o, copyOwner);
      DbTable table = (DbTable)o;
      table.Columns.Clear();
      foreach (DbObject column in Columns)
        table.Columns.Add(column.CloneTo(table));
      table.Columns.Filled = Columns.Filled;
      table.Constraints.Clear();
      table.PrimaryKey = null;
      foreach (DbObject constraint in Constraints)
      {
        IDbObject clone = constraint.CloneTo(table);
        table.Constraints.Add(clone);
        if (constraint == PrimaryKey)
          table.PrimaryKey = (DbUniqueKey)clone;
      }
      table.Constraints.Filled = Constraints.Filled;
    }

    /// <summary>
    /// Sets IsUnique on the columns that alone make up a unique key or unique index.
    /// </summary>
    public static void UpdateColumnsUnique(IDbTable table)
    {
      foreach (DbColumn column in table.Columns)
        column.IsUnique = false;
      foreach (object item in table.Constraints)
      {
        DbUniqueKey key = item as DbUniqueKey;
        if (key != null && key.Columns.Count == 1)
          ((DbColumn)key.Columns[0]).IsUnique = true;
      }
      foreach (object item in table.Indexes)
      {
        DbIndex index = item as DbIndex;
        if (index != null && index.Unique && index.Columns.Count == 1)
          ((DbColumn)index.Columns[0]).IsUnique = true;
      }
    }
  }

  /// <summary>
  /// A view: a table whose rows come from its query text.
  /// </summary>
  public abstract class DbView : DbTable, IDbView
  {
    protected bool checkOption;

    protected DbView(IIocContainer container, string name, string owner, string schema, IDataConnectionSupport connectionSupport, IServerInformation serverInformation)
      : base(container, name, owner, schema, connectionSupport, serverInformation)
    {
    }

    public override string ObjectType
    {
      get { return "View"; }
    }

    public string Sql { get; set; }

    public bool CheckOption
    {
      get { return checkOption; }
      set { checkOption = value; }
    }

    public override void CopyTo(DbObject o, bool copyOwner)
    {
      base.CopyTo(o, copyOwner);
      DbView view = (DbView)o;
      view.Sql = Sql;
      view.checkOption = checkOption;
    }
  }

  /// <summary>
  /// A trigger of a table or view.
  /// </summary>
  public abstract class DbTrigger : DbObject
  {
    protected DbTrigger(IIocContainer container, string name, string database, string schema, string tableName, string owner, IDataConnectionSupport connectionSupport, IServerInformation serverInformation)
      : base(container, name, database, schema, connectionSupport, serverInformation)
    {
      TableName = tableName;
      TableOwner = database;
    }

    public override string ObjectType
    {
      get { return "Trigger"; }
    }

    public string TableName { get; set; }

    public string TableOwner { get; set; }

    /// <summary>
    /// "t" for a table's trigger, "v" for a view's.
    /// </summary>
    public string TableObjectType { get; set; }

    public override void CopyTo(DbObject o, bool copyOwner)
    {
      base.CopyTo(o, copyOwner);
      DbTrigger trigger = (DbTrigger)o;
      trigger.TableName = TableName;
      trigger.TableOwner = TableOwner;
      trigger.TableObjectType = TableObjectType;
    }
  }
}

namespace Devart.DbForge
{
  using Devart.DbForge.DbObjects;

  /// <summary>
  /// A query compared like a table: its rows are those of the SQL text.
  /// </summary>
  public abstract class DbCustomQuery : DbTable
  {
    protected DbCustomQuery(IIocContainer container)
      : base(container, string.Empty, string.Empty, string.Empty, null, null)
    {
    }

    protected DbCustomQuery(IIocContainer container, string name, string sourceText, IDataConnectionSupport connectionSupport)
      : base(container, name, string.Empty, string.Empty, connectionSupport, connectionSupport != null ? connectionSupport.ServerInformation : null)
    {
      Sql = sourceText;
    }

    public override string ObjectType
    {
      get { return "CustomQuery"; }
    }

    /// <summary>
    /// The query's SQL text.
    /// </summary>
    public string Sql { get; set; }

    protected string SourceTextInternal
    {
      get { return Sql; }
    }

    /// <summary>
    /// The query text as it stands in a FROM clause.
    /// </summary>
    public virtual string BorderedSourceText
    {
      get { return "(" + SourceTextInternal + ")"; }
    }

    public override void CopyTo(DbObject o, bool copyOwner)
    {
      base.CopyTo(o, copyOwner);
      ((DbCustomQuery)o).Sql = Sql;
    }

    /// <summary>
    /// Reads the columns of the query's result: the provider's describer fills a custom query model
    /// from the schema of the result, the transformer makes that model's columns, which the query
    /// takes as its own.
    /// </summary>
    public void Describe()
    {
      ObjectModelName name = new ObjectModelName(Container.Resolve<ISchemaObjectNameConverter>());
      name.Name = Name;
      DbCustomQueryModel model = Container.Resolve<DbCustomQueryModel>(name, new ServerLocation(ConnectionSupport));
      model.DefinitionText = Sql;
      Container.Resolve<DbObjectModels.Controllers.DbCustomQueryModelDescriber>().Describe(model);
      IDbTable table = (IDbTable)Container.Resolve<Interfaces.IDbObjectTransformer>().ToDbObjectFromModel(Container, model, ServerInformation);
      InitializeFromModel(model);
      Columns.Clear();
      foreach (DbColumn column in table.Columns)
      {
        DbColumn own = (DbColumn)CreateColumn();
        column.CopyTo(own, false);
        Columns.Add(own);
      }
    }
  }
}
