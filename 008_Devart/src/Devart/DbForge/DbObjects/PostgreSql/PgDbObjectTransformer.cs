/*
 * Turns PostgreSQL object models into table or view objects. The overload that takes server
 * information builds an empty table or view named from the model's parent chain, then hands it to
 * the other overload, which initializes it and dispatches on object type. The table path rebuilds
 * columns first, then unique keys, check constraints, foreign keys, indexes and triggers. Keys and
 * indexes look up their columns by name in the freshly built column list, and indexes search the
 * freshly built constraints. The view path builds columns from the model, or falls back to column
 * references when the model lists none. Members are cleared before each rebuild, so a repeated
 * transform replaces them rather than appending.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Devart;
using Devart.DbForge;
using Devart.DbForge.DbObjectModels;
using Devart.DbForge.DbObjectModels.PostgreSql;
using Devart.DbForge.DbObjectModels.PostgreSql.Describe;
using Devart.Shell;

namespace Devart.DbForge.DbObjects.PostgreSql
{
  public class PgDbObjectTransformer : DbObjectTransformer
  {
    /// <summary>
    /// Creates the target object and attaches the connection only when the model sits at a server
    /// location. It then fills the object through the other overload and sets ObjectId to Fnv1aHash
    /// of the model UID.
    /// </summary>
    public override IDbObject ToDbObjectFromModel(IIocContainer container, IDbObjectModel model, IServerInformation serverInformation)
    {
      DbObject dbObject = (DbObject) this.CreateDbObjectFromModel(container, model, serverInformation);
      IServerLocation location = model.Location as IServerLocation;
      if (location != null)
        dbObject.ConnectionSupport = location.Connection;
      this.ToDbObjectFromModel(container, (IDbObject) dbObject, model);
      dbObject.ObjectId = Fnv1aHash(model.UID);
      return (IDbObject) dbObject;
    }

    /// <summary>
    /// InitializeFromModel runs before the switch that reads ObjectType, and CustomQuery and Table
    /// share the table path. An unknown type throws ArgumentException, so FinishModelDescribe is
    /// reached only after a type-specific transform has run.
    /// </summary>
    public override IDbObject ToDbObjectFromModel(IIocContainer container, IDbObject dbObject, IDbObjectModel model)
    {
      DbObject target = (DbObject) dbObject;
      target.InitializeFromModel(model);
      // Records are created as tables, so their object type here is "Table".
      switch (target.ObjectType)
      {
        case "CustomQuery":
        case "Table":
          PgDbObjectTransformer.TransformTableModelIntoTable(container, dbObject, model);
          break;
        case "View":
          PgDbObjectTransformer.TransformViewModelIntoView(container, dbObject, model);
          break;
        default:
          throw new ArgumentException(string.Format("Unknown object type:{0}", (object) target.ObjectType));
      }
      target.FinishModelDescribe();
      return (IDbObject) target;
    }

    /// <summary>
    /// Picks the class from the model type name: CustomQuery, Table and Record become PgSqlTable,
    /// View becomes PgSqlView, and anything else throws. No connection is passed here; the caller
    /// attaches it afterwards.
    /// </summary>
    private IDbObject CreateDbObjectFromModel(IIocContainer container, IDbObjectModel model, IServerInformation serverInformation)
    {
      string objType = DbObjectType.ToString(model.Type, true);
      string database = string.Empty;
      string schema = string.Empty;
      // Schema comes from the parent object and database from the grandparent, and each stays an
      // empty string when that level is missing. For example, a model with a parent but no
      // grandparent gets a schema and an empty database.
      if (model.Parent != null && model.Parent.Object != null)
      {
        schema = model.Parent.Object.Name;
        if (model.Parent.Object.Parent != null)
          database = model.Parent.Object.Parent.Name;
      }
      switch (objType)
      {
        case "CustomQuery":
        case "Table":
        case "Record":
          return (IDbObject) new PgSqlTable(container, model.Name, database, schema, (IDataConnectionSupport) null, serverInformation);
        case "View":
          return (IDbObject) new PgSqlView(container, model.Name, database, schema, (IDataConnectionSupport) null, serverInformation);
        default:
          throw new ArgumentException(string.Format("Unknown object type:{0}", (object) objType));
      }
    }

    /// <summary>
    /// Saves the constraint's current name before InitializeFromModel. If the model is system-named
    /// and that saved name was non-empty, the saved name is put back, so a system-named model does
    /// not replace a name the object already had. The condition is copied only when the model is a
    /// PgSqlCheckConstraintModel.
    /// </summary>
    private static void TransformCheckConstraintModelIntoCheck(IIocContainer container, PgSqlCheckConstraint dbConstraint, IDbObjectModel model)
    {
      string name = dbConstraint.Name;
      dbConstraint.InitializeFromModel(model);
      IDbSystemNamedObject dbSystemNamedObject = (IDbSystemNamedObject) model;
      if (dbSystemNamedObject.IsSystemNamed && !string.IsNullOrEmpty(name))
        dbConstraint.Name = name;
      dbConstraint.IsSystemNamed = dbSystemNamedObject.IsSystemNamed;
      PgSqlCheckConstraintModel checkConstraintModel = model as PgSqlCheckConstraintModel;
      if (checkConstraintModel == null)
        return;
      dbConstraint.Condition = checkConstraintModel.LogicalExpression;
    }

    /// <summary>
    /// When the data type reference has no resolved object, only its name is copied, plus the array
    /// flag if Data holds a ServerDataTypeInfo. That Data is then set to null on the model. A
    /// resolved type is converted in full instead.
    /// </summary>
    private static void TransformColumnModelIntoColumn(IIocContainer container, PgSqlColumn dbColumn, IDbObjectModel model)
    {
      PgSqlColumnModel columnModel = (PgSqlColumnModel) model;
      dbColumn.InitializeFromModel(model);
      if (columnModel.DataType.Object == null)
      {
        dbColumn.DataType.Name = columnModel.DataType.Name;
        if (columnModel.DataType.Data is ServerDataTypeInfo data)
        {
          ((PgSqlColumnType) dbColumn.DataType).IsArray = data.IsArray;
          columnModel.DataType.Data = (object) null;
        }
      }
      else
        PgDbObjectTransformer.TransformDataTypeModelIntoDiagramDataType(container, dbColumn.DataType, columnModel.DataType.Object);
      dbColumn.Collation = columnModel.Collation;
      dbColumn.DefaultValue = columnModel.DefaultValue;
      dbColumn.Nullable = columnModel.Nullable;
      dbColumn.IsUnique = columnModel.IsUnique;
      dbColumn.IsPrimary = columnModel.IsPrimary;
      dbColumn.IsAutoIncrement = columnModel.IsAutoIncrement;
      dbColumn.IsComputed = columnModel.IsComputed;
    }

    /// <summary>
    /// Guard throws when model is null, and system type names are lowercased.
    /// </summary>
    private static void TransformDataTypeModelIntoDiagramDataType(IIocContainer container, IDbColumnType dbDataType, IDbObjectModel model)
    {
      Guard.ArgumentNotNull<IDbObjectModel>(model, nameof (model));
      PgSqlColumnType pgDataType = (PgSqlColumnType) dbDataType;
      pgDataType.InitializeFromModel(model);
      PgSqlDataTypeModel dataTypeModel = (PgSqlDataTypeModel) model;
      pgDataType.IsArray = dataTypeModel.IsArray;
      if (dataTypeModel.IsSystemType)
        pgDataType.Name = dataTypeModel.Name.ToLowerInvariant();
      // Without a base type, a user-defined type keeps its model name as UserDefinedName and a
      // system type gets null. With a base type, say a type named Amount whose base type's full
      // name ends in NUMERIC, UserDefinedName becomes Amount and Name becomes numeric, the last
      // segment lowercased.
      if (dataTypeModel.BaseType == null)
      {
        pgDataType.UserDefinedName = dataTypeModel.IsSystemType ? (string) null : dataTypeModel.Name;
      }
      else
      {
        pgDataType.UserDefinedName = dataTypeModel.Name;
        int count = dataTypeModel.BaseType.GetFullName().Count;
        pgDataType.Name = dataTypeModel.BaseType.GetFullName()[count - 1].ToLowerInvariant();
      }
    }

    /// <summary>
    /// The name held before InitializeFromModel is restored only when the constraint ends up
    /// system-named with an empty name; otherwise the model's name stands.
    /// </summary>
    private static void TransformForeignKeyModelIntoForeignKey(IIocContainer container, PgSqlForeignKey dbConstraint, IDbObjectModel model)
    {
      string name = dbConstraint.Name;
      dbConstraint.InitializeFromModel(model);
      if (!dbConstraint.IsSystemNamed || !string.IsNullOrEmpty(dbConstraint.Name))
        return;
      dbConstraint.Name = name;
    }

    /// <summary>
    /// Columns are resolved by name against the owner table, so the table's columns must already be
    /// built. References with no resolved object, or whose name matches no table column, are
    /// skipped.
    /// </summary>
    private static void TransformIndexModelIntoIndex(IIocContainer container, PgSqlRelationalIndex dbIndex, IDbObjectModel model)
    {
      dbIndex.InitializeFromModel(model);
      PgSqlIndexModel indexModel = (PgSqlIndexModel) model;
      PgSqlTable ownerObject = (PgSqlTable) dbIndex.OwnerObject;
      dbIndex.Columns.Clear();
      foreach (IDbObjectReference column in ((IndexModel) indexModel).Columns)
      {
        if (column.Object != null)
        {
          DbColumn dbColumn = ownerObject.Columns[column.Object.Name];
          if (dbColumn != null)
          {
            // With sort order support, Descending maps to DESC and any other direction to ASC, and
            // the string is parsed case-insensitively into SortOrderType. Without support, every
            // column is added as Asc.
            if (dbIndex.IsSortOrderSupported)
            {
              string sortOrder;
              SortDirection sortDirection = SortDirection.Ascending;
              ((IndexModel) indexModel).SortOrders.TryGetValue(dbColumn.Name, out sortDirection);
              sortOrder = sortDirection != SortDirection.Descending ? "ASC" : "DESC";
              dbIndex.AddColumn((IDbColumn) dbColumn, (DbIndex.SortOrderType) Enum.Parse(typeof (DbIndex.SortOrderType), sortOrder, true));
            }
            else
              dbIndex.AddColumn((IDbColumn) dbColumn, DbIndex.SortOrderType.Asc);
          }
        }
      }
      // A unique key backing this index forces Unique and IsUniqueConstraint on and copies
      // IsPrimary; without one, Unique comes from the index model.
      PgSqlUniqueKey constraint = PgDbObjectTransformer.FindIndexConstraintByRelatedModels((IEnumerable<IDbObjectModel>) indexModel.RelatedKeys, (IDbObject) dbIndex);
      if (constraint == null)
      {
        dbIndex.Unique = ((IndexModel) indexModel).IsUnique;
      }
      else
      {
        dbIndex.Unique = dbIndex.IsUniqueConstraint = true;
        dbIndex.IsPrimary = constraint.IsPrimary;
      }
    }

    /// <summary>
    /// Returns null when the owner is not a table or has no constraints. It first looks for a
    /// constraint whose Model is the same instance as a related model, taken in related-model
    /// order. A match of another constraint kind yields null through the cast. Otherwise it falls
    /// back to a constraint with the index's own name.
    /// </summary>
    private static PgSqlUniqueKey FindIndexConstraintByRelatedModels(IEnumerable<IDbObjectModel> relatedModels, IDbObject dbIndex)
    {
      IDbTable ownerObject = dbIndex.OwnerObject as IDbTable;
      if (ownerObject == null || ownerObject.Constraints == null)
        return (PgSqlUniqueKey) null;
      DbObjectCollection constraints = ownerObject.Constraints as DbObjectCollection;
      foreach (IDbObjectModel relatedModel in relatedModels)
      {
        foreach (IDbConstraint dbConstraint in (CollectionBase) constraints)
        {
          if (dbConstraint.Model == relatedModel)
            return dbConstraint as PgSqlUniqueKey;
        }
      }
      int index = constraints.IndexOf(dbIndex.Name);
      return index <= -1 ? (PgSqlUniqueKey) null : constraints[index] as PgSqlUniqueKey;
    }

    private static void TransformTableModelIntoTable(
      IIocContainer container,
      IDbObject dbObject,
      IDbObjectModel dbObjectModel)
    {
      PgSqlTable table = (PgSqlTable) dbObject;
      table.IsSystem = dbObjectModel.IsSystem;
      // Records whether the previous primary key was marked not created before the key is cleared;
      // with no previous key the flag is true. The flag is carried to the rebuilt primary key, so
      // an uncreated key stays marked after a refresh.
      bool primaryKeyNotCreated = table.PrimaryKey == null || table.PrimaryKey.IsNotCreated;
      table.PrimaryKey = (DbUniqueKey) null;
      table.Columns.Clear();
      // Columns are rebuilt first because unique keys and indexes resolve their columns by name
      // from table.Columns.
      foreach (IDbObjectModel columnModel in dbObjectModel.Members.GetMembersOfType(DbObjectType.Column))
      {
        PgSqlColumn dbColumn = new PgSqlColumn(container, columnModel.Name, (DbObject) table);
        PgDbObjectTransformer.TransformColumnModelIntoColumn(container, dbColumn, columnModel);
        table.Columns.Add((IDbObject) dbColumn);
      }
      // Constraints are cleared once here, then unique keys, checks and foreign keys are appended
      // in that order.
      table.Constraints.Clear();
      foreach (IDbObjectModel keyModel in dbObjectModel.Members.GetMembersOfType(DbObjectType.UniqueKey))
      {
        UniqueKeyModel uniqueKeyModel = (UniqueKeyModel) keyModel;
        PgSqlUniqueKey dbConstraint = new PgSqlUniqueKey(container, keyModel.Name, uniqueKeyModel.IsPrimary, (DbObject) table);
        PgDbObjectTransformer.TransformUniqueKeyModelIntoUniqueKey(container, dbConstraint, keyModel);
        table.Constraints.Add((IDbObject) dbConstraint);
        // If several keys report IsPrimary, the last one processed becomes PrimaryKey.
        if (dbConstraint.IsPrimary)
        {
          table.PrimaryKey = (DbUniqueKey) dbConstraint;
          table.PrimaryKey.IsNotCreated = primaryKeyNotCreated;
        }
      }
      foreach (IDbObjectModel checkModel in dbObjectModel.Members.GetMembersOfType(DbObjectType.CheckConstraint))
      {
        PgSqlCheckConstraint dbConstraint = new PgSqlCheckConstraint(container, checkModel.Name, (IDbTable) table);
        PgDbObjectTransformer.TransformCheckConstraintModelIntoCheck(container, dbConstraint, checkModel);
        table.Constraints.Add((IDbObject) dbConstraint);
      }
      foreach (IDbObjectModel foreignKeyModel in dbObjectModel.Members.GetMembersOfType(DbObjectType.ForeignKey))
      {
        PgSqlForeignKey dbConstraint = new PgSqlForeignKey(container, foreignKeyModel.Name, table);
        PgDbObjectTransformer.TransformForeignKeyModelIntoForeignKey(container, dbConstraint, foreignKeyModel);
        table.Constraints.Add((IDbObject) dbConstraint);
      }
      // Indexes come after constraints so they can be matched to unique keys. Only PgSqlIndexModel
      // members are taken, since the index transform casts to that type.
      table.Indexes.Clear();
      IList<IDbObjectModel> indexModels = (IList<IDbObjectModel>) dbObjectModel.Members.GetMembersOfType(DbObjectType.Index).Where<IDbObjectModel>((Func<IDbObjectModel, bool>) (m => m is PgSqlIndexModel)).ToList<IDbObjectModel>();
      foreach (IDbObjectModel indexModel in (IEnumerable<IDbObjectModel>) indexModels)
      {
        PgSqlRelationalIndex dbIndex = new PgSqlRelationalIndex(container, indexModel.Name, (DbObject) table);
        PgDbObjectTransformer.TransformIndexModelIntoIndex(container, dbIndex, indexModel);
        table.Indexes.Add((IDbObject) dbIndex);
      }
      table.Triggers.Clear();
      // Triggers are read only when the model is an ITableModel; otherwise the trigger list stays
      // empty. Each trigger's ObjectId comes from Fnv1aHash of its UID, as for the top-level
      // object.
      if (dbObjectModel is ITableModel tableModel)
      {
        foreach (IDbObjectModel trigger in (IEnumerable<IDbObjectModel>) tableModel.Triggers)
        {
          PgSqlTrigger dbTrigger = new PgSqlTrigger(container, trigger, (IDbObject) table);
          PgDbObjectTransformer.TransformTriggerModelIntoTrigger(container, dbTrigger, trigger);
          dbTrigger.ObjectId = PgDbObjectTransformer.Fnv1aHash(trigger.UID);
          table.Triggers.Add((IDbObject) dbTrigger);
        }
      }
      // Called after columns, constraints and indexes are rebuilt, so it works on the final sets.
      DbTable.UpdateColumnsUnique((IDbTable) table);
    }

    private static void TransformTriggerModelIntoTrigger(IIocContainer container, PgSqlTrigger dbTrigger, IDbObjectModel model)
    {
      dbTrigger.InitializeFromModel(model);
      PgSqlTriggerModel triggerModel = (PgSqlTriggerModel) model;
      // t when the trigger's target is a table, v for any other target type.
      dbTrigger.TableObjectType = triggerModel.Target.Type == DbObjectType.Table ? "t" : "v";
      dbTrigger.Deferrable = triggerModel.Deferrable;
      dbTrigger.InitialyDeferred = triggerModel.InitialyDeferred;
      dbTrigger.IsConstraintTrigger = triggerModel.IsConstraintTrigger;
      dbTrigger.IsDisabled = triggerModel.FireMode == TriggerFireMode.Disabled;
    }

    private static void TransformUniqueKeyModelIntoUniqueKey(IIocContainer container, PgSqlUniqueKey dbConstraint, IDbObjectModel model)
    {
      PgSqlUniqueKeyModel uniqueKeyModel = (PgSqlUniqueKeyModel) model;
      string name = dbConstraint.Name;
      dbConstraint.InitializeFromModel(model);
      // The saved name is restored when the model is system-named, or when initialization leaves a
      // system-named constraint with an empty name.
      if (((UniqueKeyModel) uniqueKeyModel).IsSystemNamed || dbConstraint.IsSystemNamed && string.IsNullOrEmpty(dbConstraint.Name))
        dbConstraint.Name = name;
      dbConstraint.IsSystemNamed = ((UniqueKeyModel) uniqueKeyModel).IsSystemNamed;
      dbConstraint.IsPrimary = ((UniqueKeyModel) uniqueKeyModel).IsPrimary;
      PgSqlTable ownerObject = (PgSqlTable) dbConstraint.OwnerObject;
      dbConstraint.Columns.Clear();
      // Key columns are matched by name to the owner table's columns, so those columns must exist
      // first; unmatched references are dropped.
      foreach (IDbObjectReference column in ((UniqueKeyModel) uniqueKeyModel).Columns)
      {
        if (column.Object != null)
        {
          DbColumn dbColumn = ownerObject.Columns[column.Object.Name];
          if (dbColumn != null)
            dbConstraint.Columns.Add((IDbObject) dbColumn);
        }
      }
    }

    /// <summary>
    /// View columns come from the first source that yields any: the model's own columns, then
    /// unresolved column references, then column references resolved against tables the view body
    /// refers to.
    /// </summary>
    private static void TransformViewModelIntoView(IIocContainer container, IDbObject dbObject, IDbObjectModel dbObjectModel)
    {
      PgSqlViewModel viewModel = (PgSqlViewModel) dbObjectModel;
      PgSqlView pgSqlView = (PgSqlView) dbObject;
      pgSqlView.IsGeneralDescribedLocal = true;
      pgSqlView.Columns.Clear();
      foreach (IDbObjectModel column in ((ViewModel) viewModel).Columns)
      {
        PgSqlColumn dbColumn = new PgSqlColumn(container, column.Name, (DbObject) pgSqlView);
        PgDbObjectTransformer.TransformColumnModelIntoColumn(container, dbColumn, column);
        pgSqlView.Columns.Add((IDbObject) dbColumn);
      }
      if (pgSqlView.Columns.Count == 0)
      {
        // Unresolved column references give bare columns that carry only the name.
        foreach (IDbObjectReference unresolvedReference in ((DbObjectModel) viewModel).UnresolvedReferences)
        {
          if (unresolvedReference.Type == DbObjectType.Column)
          {
            string name = unresolvedReference.Name;
            pgSqlView.Columns.Add((IDbObject) new PgSqlColumn(container, name, (DbObject) pgSqlView));
          }
        }
      }
      if (pgSqlView.Columns.Count == 0)
      {
        // Keeps references whose type has the Column flag, and collects table models reached
        // through BodyReference references that have a resolved object.
        List<IDbObjectReference> columnReferences = ((IEnumerable<IDbObjectReference>) ((DbObjectModel) viewModel).References).Where<IDbObjectReference>((Func<IDbObjectReference, bool>) (r => (r.Type & DbObjectType.Column) != DbObjectType.Unknown)).ToList<IDbObjectReference>();
        IList<PgSqlTableModel> bodyTables = ((IEnumerable) ((IEnumerable<IDbObjectReference>) ((DbObjectModel) viewModel).References).Where<IDbObjectReference>((Func<IDbObjectReference, bool>) (r => r.Description == "BodyReference" && r.Object != null)).Select<IDbObjectReference, IDbObjectModel>((Func<IDbObjectReference, IDbObjectModel>) (r => r.Object))).OfType<PgSqlTableModel>().ToList<PgSqlTableModel>();
        IList<IDbObjectModel> usedColumnModels = (IList<IDbObjectModel>) new List<IDbObjectModel>();
        foreach (IDbObjectReference dbObjectReference in (IEnumerable<IDbObjectReference>) columnReferences)
        {
          string columnName = dbObjectReference.Name;
          PgSqlColumn dbColumn = (PgSqlColumn) null;
          bool found = false;
          // The first body table with a column of exactly this name supplies it. A table column
          // already used for an earlier reference stops the search with no match, so two
          // references to id in one table give one typed column.
          foreach (PgSqlTableModel pgSqlTableModel in (IEnumerable<PgSqlTableModel>) bodyTables)
          {
            IDbObjectModel columnModel = (IDbObjectModel) ((TableModel) pgSqlTableModel).Columns.FirstOrDefault<IColumnModel>((Func<IColumnModel, bool>) (n => ((IDbObjectModel) n).Name == columnName));
            if (columnModel != null)
            {
              if (usedColumnModels.Contains(columnModel))
                break;
              usedColumnModels.Add(columnModel);
              dbColumn = new PgSqlColumn(container, columnModel.Name, (DbObject) pgSqlView);
              PgDbObjectTransformer.TransformColumnModelIntoColumn(container, dbColumn, columnModel);
              found = true;
              break;
            }
          }
          // With no matching table column, a bare column is added by name unless the view already
          // has a column of that name.
          if (!found)
          {
            if (pgSqlView.Columns.IndexOf(columnName) != -1)
              continue;
            IDbObjectModel model = (IDbObjectModel) new PgSqlColumnModel(new ObjectModelName(container.Resolve<ISchemaObjectNameConverter>()), (ILocation) null);
            dbColumn = new PgSqlColumn(container, columnName, (DbObject) pgSqlView);
          }
          pgSqlView.Columns.Add((IDbObject) dbColumn);
        }
      }
      // CheckOption and the definition text are copied no matter which source supplied the
      // columns.
      pgSqlView.CheckOption = ((ViewModel) viewModel).CheckOption;
      pgSqlView.Sql = ((SourceObjectModel) viewModel).DefinitionText;
    }
  }
}
