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
  /// <summary>
  /// Turns a PostgreSQL schema model into the table or view object the designers edit. Tables,
  /// custom queries and records become tables; views become views.
  /// </summary>
  public class PgDbObjectTransformer : DbObjectTransformer
  {
    public override IDbObject ToDbObjectFromModel(IIocContainer container, IDbObjectModel model, IServerInformation serverInformation)
    {
      // The object is created first so the connection can be attached before its members are
      // filled in.
      DbObject dbObject = (DbObject) this.CreateDbObjectFromModel(container, model, serverInformation);
      IServerLocation location = model.Location as IServerLocation;
      if (location != null)
        dbObject.ConnectionSupport = location.Connection;
      this.ToDbObjectFromModel(container, (IDbObject) dbObject, model);
      // The object id comes from the model UID, so the same model always gives the same id.
      // Triggers get theirs the same way.
      dbObject.ObjectId = Fnv1aHash(model.UID);
      return (IDbObject) dbObject;
    }

    public override IDbObject ToDbObjectFromModel(IIocContainer container, IDbObject dbObject, IDbObjectModel model)
    {
      DbObject obj1 = (DbObject) dbObject;
      obj1.InitializeFromModel(model);
      // Records are created as tables but are not accepted here, so a record model throws at this
      // switch.
      switch (obj1.ObjectType)
      {
        case "CustomQuery":
        case "Table":
          PgDbObjectTransformer.TransformTableModelIntoTable(container, dbObject, model);
          break;
        case "View":
          PgDbObjectTransformer.TransformViewModelIntoView(container, dbObject, model);
          break;
        default:
          throw new ArgumentException(string.Format("Unknown object type:{0}", (object) obj1.ObjectType));
      }
      // This is called only after every member has been rebuilt.
      obj1.FinishModelDescribe();
      return (IDbObject) obj1;
    }

    private IDbObject CreateDbObjectFromModel(IIocContainer container, IDbObjectModel model, IServerInformation serverInformation)
    {
      string objType = DbObjectType.ToString(model.Type, true);
      string database = string.Empty;
      string schema = string.Empty;
      // Schema and database stay empty when the model has no parent object. A parentless schema
      // object leaves the database empty.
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

    private static void TransformCheckConstraintModelIntoCheck(IIocContainer container, PgSqlCheckConstraint dbConstraint, IDbObjectModel model)
    {
      // The current name is read before the model overwrites it. A system-named constraint then
      // keeps the name the object already had, unless that name is empty.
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

    private static void TransformColumnModelIntoColumn(IIocContainer container, PgSqlColumn dbColumn, IDbObjectModel model)
    {
      PgSqlColumnModel columnModel = (PgSqlColumnModel) model;
      dbColumn.InitializeFromModel(model);
      // With no resolved type model, only the type name and the array flag are copied. Clearing
      // Data afterwards makes a second pass skip the array step.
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

    private static void TransformDataTypeModelIntoDiagramDataType(IIocContainer container, IDbColumnType dbDataType, IDbObjectModel model)
    {
      Guard.ArgumentNotNull<IDbObjectModel>(model, nameof (model));
      PgSqlColumnType pgDataType = (PgSqlColumnType) dbDataType;
      pgDataType.InitializeFromModel(model);
      PgSqlDataTypeModel gSqlDataTypeModel = (PgSqlDataTypeModel) model;
      pgDataType.IsArray = gSqlDataTypeModel.IsArray;
      // System type names are lowercased. User types keep their own name as UserDefinedName.
      if (gSqlDataTypeModel.IsSystemType)
        pgDataType.Name = gSqlDataTypeModel.Name.ToLowerInvariant();
      if (gSqlDataTypeModel.BaseType == null)
      {
        pgDataType.UserDefinedName = gSqlDataTypeModel.IsSystemType ? (string) null : gSqlDataTypeModel.Name;
      }
      else
      {
        pgDataType.UserDefinedName = gSqlDataTypeModel.Name;
        // A type with a base type takes the last part of the base type's full name. For example, a
        // domain over pg_catalog.int4 gets the name "int4" and keeps the domain's name as
        // UserDefinedName.
        int count = gSqlDataTypeModel.BaseType.GetFullName().Count;
        pgDataType.Name = gSqlDataTypeModel.BaseType.GetFullName()[count - 1].ToLowerInvariant();
      }
    }

    private static void TransformForeignKeyModelIntoForeignKey(IIocContainer container, PgSqlForeignKey dbConstraint, IDbObjectModel model)
    {
      string name = dbConstraint.Name;
      dbConstraint.InitializeFromModel(model);
      // Unlike checks and unique keys, this tests the flags after the model is applied. The old
      // name is restored only when the result is system-named and has no name.
      if (!dbConstraint.IsSystemNamed || !string.IsNullOrEmpty(dbConstraint.Name))
        return;
      dbConstraint.Name = name;
    }

    private static void TransformIndexModelIntoIndex(IIocContainer container, PgSqlRelationalIndex dbIndex, IDbObjectModel model)
    {
      dbIndex.InitializeFromModel(model);
      PgSqlIndexModel gSqlIndexModel = (PgSqlIndexModel) model;
      PgSqlTable ownerObject = (PgSqlTable) dbIndex.OwnerObject;
      // Index columns are looked up by name among the table's columns, which must already be
      // rebuilt. Columns that cannot be found are skipped without error.
      dbIndex.Columns.Clear();
      foreach (IDbObjectReference column in ((IndexModel) gSqlIndexModel).Columns)
      {
        if (column.Object != null)
        {
          DbColumn dbColumn = ownerObject.Columns[column.Object.Name];
          if (dbColumn != null)
          {
            if (dbIndex.IsSortOrderSupported)
            {
              string sortOrder;
              // A column with no entry in SortOrders stays ascending.
              SortDirection sortDirection = SortDirection.Ascending;
              ((IndexModel) gSqlIndexModel).SortOrders.TryGetValue(dbColumn.Name, out sortDirection);
              sortOrder = sortDirection != SortDirection.Descending ? "ASC" : "DESC";
              dbIndex.AddColumn((IDbColumn) dbColumn, (DbIndex.SortOrderType) Enum.Parse(typeof (DbIndex.SortOrderType), sortOrder, true));
            }
            else
              dbIndex.AddColumn((IDbColumn) dbColumn, DbIndex.SortOrderType.Asc);
          }
        }
      }
      // An index that backs a unique or primary key takes its uniqueness from that constraint
      // instead of from the index model.
      PgSqlUniqueKey constraint = PgDbObjectTransformer.FindIndexConstraintByRelatedModels((IEnumerable<IDbObjectModel>) gSqlIndexModel.RelatedKeys, (IDbObject) dbIndex);
      if (constraint == null)
      {
        dbIndex.Unique = ((IndexModel) gSqlIndexModel).IsUnique;
      }
      else
      {
        dbIndex.Unique = dbIndex.IsUniqueConstraint = true;
        dbIndex.IsPrimary = constraint.IsPrimary;
      }
    }

    /// <summary>
    /// First looks for a constraint whose Model is one of the related models. If none matches,
    /// falls back to a constraint with the same name as the index. Returns null when the match is
    /// not a unique key.
    /// </summary>
    private static PgSqlUniqueKey FindIndexConstraintByRelatedModels(IEnumerable<IDbObjectModel> relatedModels, IDbObject dbObj)
    {
      IDbTable ownerObject = dbObj.OwnerObject as IDbTable;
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
      int index = constraints.IndexOf(dbObj.Name);
      return index <= -1 ? (PgSqlUniqueKey) null : constraints[index] as PgSqlUniqueKey;
    }

    private static void TransformTableModelIntoTable(
      IIocContainer container,
      IDbObject dbObject,
      IDbObjectModel dbObjectModel)
    {
      PgSqlTable dbObj = (PgSqlTable) dbObject;
      dbObj.IsSystem = dbObjectModel.IsSystem;
      // The pending-creation state of the old primary key is kept before it is reset, then carried
      // over to the primary key rebuilt from the model.
      bool flag = dbObj.PrimaryKey == null || dbObj.PrimaryKey.IsNotCreated;
      dbObj.PrimaryKey = (DbUniqueKey) null;
      // The order matters. Columns come first, then constraints, then indexes, because keys and
      // indexes resolve their columns from the table.
      dbObj.Columns.Clear();
      foreach (IDbObjectModel dbObjectModel1 in dbObjectModel.Members.GetMembersOfType(DbObjectType.Column))
      {
        PgSqlColumn dbColumn = new PgSqlColumn(container, dbObjectModel1.Name, (DbObject) dbObj);
        PgDbObjectTransformer.TransformColumnModelIntoColumn(container, dbColumn, dbObjectModel1);
        dbObj.Columns.Add((IDbObject) dbColumn);
      }
      // Constraints are cleared once. Unique, check and foreign keys are all added to the same
      // collection afterwards.
      dbObj.Constraints.Clear();
      foreach (IDbObjectModel dbObjectModel2 in dbObjectModel.Members.GetMembersOfType(DbObjectType.UniqueKey))
      {
        UniqueKeyModel uniqueKeyModel = (UniqueKeyModel) dbObjectModel2;
        PgSqlUniqueKey dbConstraint = new PgSqlUniqueKey(container, dbObjectModel2.Name, uniqueKeyModel.IsPrimary, (DbObject) dbObj);
        PgDbObjectTransformer.TransformUniqueKeyModelIntoUniqueKey(container, dbConstraint, dbObjectModel2);
        dbObj.Constraints.Add((IDbObject) dbConstraint);
        if (dbConstraint.IsPrimary)
        {
          dbObj.PrimaryKey = (DbUniqueKey) dbConstraint;
          dbObj.PrimaryKey.IsNotCreated = flag;
        }
      }
      foreach (IDbObjectModel dbObjectModel3 in dbObjectModel.Members.GetMembersOfType(DbObjectType.CheckConstraint))
      {
        PgSqlCheckConstraint dbConstraint = new PgSqlCheckConstraint(container, dbObjectModel3.Name, (IDbTable) dbObj);
        PgDbObjectTransformer.TransformCheckConstraintModelIntoCheck(container, dbConstraint, dbObjectModel3);
        dbObj.Constraints.Add((IDbObject) dbConstraint);
      }
      foreach (IDbObjectModel dbObjectModel4 in dbObjectModel.Members.GetMembersOfType(DbObjectType.ForeignKey))
      {
        PgSqlForeignKey dbConstraint = new PgSqlForeignKey(container, dbObjectModel4.Name, dbObj);
        PgDbObjectTransformer.TransformForeignKeyModelIntoForeignKey(container, dbConstraint, dbObjectModel4);
        dbObj.Constraints.Add((IDbObject) dbConstraint);
      }
      dbObj.Indexes.Clear();
      // Index members of any other model type are left out.
      IList<IDbObjectModel> list = (IList<IDbObjectModel>) dbObjectModel.Members.GetMembersOfType(DbObjectType.Index).Where<IDbObjectModel>((Func<IDbObjectModel, bool>) (m => m is PgSqlIndexModel)).ToList<IDbObjectModel>();
      foreach (IDbObjectModel dbObjectModel5 in (IEnumerable<IDbObjectModel>) list)
      {
        PgSqlRelationalIndex dbIndex = new PgSqlRelationalIndex(container, dbObjectModel5.Name, (DbObject) dbObj);
        PgDbObjectTransformer.TransformIndexModelIntoIndex(container, dbIndex, dbObjectModel5);
        dbObj.Indexes.Add((IDbObject) dbIndex);
      }
      dbObj.Triggers.Clear();
      if (dbObjectModel is ITableModel tableModel)
      {
        foreach (IDbObjectModel trigger in (IEnumerable<IDbObjectModel>) tableModel.Triggers)
        {
          PgSqlTrigger dbTrigger = new PgSqlTrigger(container, trigger, (IDbObject) dbObj);
          PgDbObjectTransformer.TransformTriggerModelIntoTrigger(container, dbTrigger, trigger);
          dbTrigger.ObjectId = PgDbObjectTransformer.Fnv1aHash(trigger.UID);
          dbObj.Triggers.Add((IDbObject) dbTrigger);
        }
      }
      // Runs last so column uniqueness reflects the keys and indexes just rebuilt.
      DbTable.UpdateColumnsUnique((IDbTable) dbObj);
    }

    private static void TransformTriggerModelIntoTrigger(IIocContainer container, PgSqlTrigger dbTrigger, IDbObjectModel model)
    {
      dbTrigger.InitializeFromModel(model);
      PgSqlTriggerModel gSqlTriggerModel = (PgSqlTriggerModel) model;
      // Every target that is not a table, views included, is stored as "v".
      dbTrigger.TableObjectType = gSqlTriggerModel.Target.Type == DbObjectType.Table ? "t" : "v";
      dbTrigger.Deferrable = gSqlTriggerModel.Deferrable;
      dbTrigger.InitialyDeferred = gSqlTriggerModel.InitialyDeferred;
      dbTrigger.IsConstraintTrigger = gSqlTriggerModel.IsConstraintTrigger;
      dbTrigger.IsDisabled = gSqlTriggerModel.FireMode == TriggerFireMode.Disabled;
    }

    private static void TransformUniqueKeyModelIntoUniqueKey(IIocContainer container, PgSqlUniqueKey dbConstraint, IDbObjectModel model)
    {
      PgSqlUniqueKeyModel gSqlUniqueKeyModel = (PgSqlUniqueKeyModel) model;
      string name = dbConstraint.Name;
      dbConstraint.InitializeFromModel(model);
      // Same name-keeping rule as for checks. The name is also restored when the result is
      // system-named but empty.
      if (((UniqueKeyModel) gSqlUniqueKeyModel).IsSystemNamed || dbConstraint.IsSystemNamed && string.IsNullOrEmpty(dbConstraint.Name))
        dbConstraint.Name = name;
      dbConstraint.IsSystemNamed = ((UniqueKeyModel) gSqlUniqueKeyModel).IsSystemNamed;
      dbConstraint.IsPrimary = ((UniqueKeyModel) gSqlUniqueKeyModel).IsPrimary;
      PgSqlTable ownerObject = (PgSqlTable) dbConstraint.OwnerObject;
      dbConstraint.Columns.Clear();
      foreach (IDbObjectReference column in ((UniqueKeyModel) gSqlUniqueKeyModel).Columns)
      {
        if (column.Object != null)
        {
          DbColumn dbColumn = ownerObject.Columns[column.Object.Name];
          if (dbColumn != null)
            dbConstraint.Columns.Add((IDbObject) dbColumn);
        }
      }
    }

    private static void TransformViewModelIntoView(IIocContainer container, IDbObject dbObject, IDbObjectModel dbObjectModel)
    {
      PgSqlViewModel gSqlViewModel = (PgSqlViewModel) dbObjectModel;
      PgSqlView pgSqlView = (PgSqlView) dbObject;
      pgSqlView.IsGeneralDescribedLocal = true;
      pgSqlView.Columns.Clear();
      foreach (IDbObjectModel column in ((ViewModel) gSqlViewModel).Columns)
      {
        PgSqlColumn dbColumn = new PgSqlColumn(container, column.Name, (DbObject) pgSqlView);
        PgDbObjectTransformer.TransformColumnModelIntoColumn(container, dbColumn, column);
        pgSqlView.Columns.Add((IDbObject) dbColumn);
      }
      // When the model lists no columns, unresolved column references are used as bare columns
      // with no type.
      if (pgSqlView.Columns.Count == 0)
      {
        foreach (IDbObjectReference unresolvedReference in ((DbObjectModel) gSqlViewModel).UnresolvedReferences)
        {
          if (unresolvedReference.Type == DbObjectType.Column)
          {
            string name = unresolvedReference.Name;
            pgSqlView.Columns.Add((IDbObject) new PgSqlColumn(container, name, (DbObject) pgSqlView));
          }
        }
      }
      // Last fallback: column references are matched by name against tables referenced in the
      // body. The first table with that name wins.
      if (pgSqlView.Columns.Count == 0)
      {
        List<IDbObjectReference> list1 = ((IEnumerable<IDbObjectReference>) ((DbObjectModel) gSqlViewModel).References).Where<IDbObjectReference>((Func<IDbObjectReference, bool>) (r => (r.Type & DbObjectType.Column) != DbObjectType.Unknown)).ToList<IDbObjectReference>();
        IList<PgSqlTableModel> list2 = ((IEnumerable) ((IEnumerable<IDbObjectReference>) ((DbObjectModel) gSqlViewModel).References).Where<IDbObjectReference>((Func<IDbObjectReference, bool>) (r => r.Description == "BodyReference" && r.Object != null)).Select<IDbObjectReference, IDbObjectModel>((Func<IDbObjectReference, IDbObjectModel>) (r => r.Object))).OfType<PgSqlTableModel>().ToList<PgSqlTableModel>();
        IList<IDbObjectModel> list3 = (IList<IDbObjectModel>) new List<IDbObjectModel>();
        foreach (IDbObjectReference dbObjectReference in (IEnumerable<IDbObjectReference>) list1)
        {
          string columnName = dbObjectReference.Name;
          PgSqlColumn dbColumn = (PgSqlColumn) null;
          bool found = false;
          foreach (PgSqlTableModel pgSqlTableModel in (IEnumerable<PgSqlTableModel>) list2)
          {
            IDbObjectModel columnModel = (IDbObjectModel) ((TableModel) pgSqlTableModel).Columns.FirstOrDefault<IColumnModel>((Func<IColumnModel, bool>) (n => ((IDbObjectModel) n).Name == columnName));
            if (columnModel != null)
            {
              // A column model already used ends the table search. It is then treated as not
              // found, so a column with that name already present is not added twice.
              if (list3.Contains(columnModel))
                break;
              list3.Add(columnModel);
              dbColumn = new PgSqlColumn(container, columnModel.Name, (DbObject) pgSqlView);
              PgDbObjectTransformer.TransformColumnModelIntoColumn(container, dbColumn, columnModel);
              found = true;
              break;
            }
          }
          if (!found)
          {
            if (pgSqlView.Columns.IndexOf(columnName) != -1)
              continue;
            // A column found in no table gets an unnamed placeholder model.
            IDbObjectModel model = (IDbObjectModel) new PgSqlColumnModel(new ObjectModelName(container.Resolve<ISchemaObjectNameConverter>()), (ILocation) null);
            dbColumn = new PgSqlColumn(container, columnName, (DbObject) pgSqlView);
          }
          pgSqlView.Columns.Add((IDbObject) dbColumn);
        }
      }
      pgSqlView.CheckOption = ((ViewModel) gSqlViewModel).CheckOption;
      pgSqlView.Sql = ((SourceObjectModel) gSqlViewModel).DefinitionText;
    }
  }
}
