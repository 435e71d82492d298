using System;
using System.Collections.Generic;
using System.Linq;
using Devart.DbForge.DbObjects;
using Devart.Shell;

namespace Devart.DbForge.Compare
{
  /// <summary>
  /// A source column and the target column it is compared with.
  /// </summary>
  public class ColumnComparisonObject
  {
    public ColumnComparisonObject(IIocContainer container)
    {
      Included = true;
    }

    public IDbColumn Source { get; set; }

    public IDbColumn Target { get; set; }

    /// <summary>
    /// A column of the comparison key: rows are matched on these.
    /// </summary>
    public bool IsKey { get; set; }

    public bool Included { get; set; }
  }

  /// <summary>
  /// A source table or view and the target one it is compared with: the mapped columns, the
  /// comparison key and, after the comparison, the result.
  /// </summary>
  public class DataComparisonObject
  {
    public DataComparisonObject(IIocContainer container)
    {
      Container = container;
      CompareColumns = new List<ColumnComparisonObject>();
      Included = true;
    }

    protected IIocContainer Container { get; private set; }

    public IDbTable Source { get; set; }

    public IDbTable Target { get; set; }

    public List<ColumnComparisonObject> CompareColumns { get; private set; }

    public IEnumerable<ColumnComparisonObject> KeyColumns
    {
      get { return CompareColumns.Where(c => c.IsKey); }
    }

    public bool Included { get; set; }

    /// <summary>
    /// Why the object is not compared (no comparison key ...); null when it is.
    /// </summary>
    public string Note { get; set; }

    /// <summary>
    /// A WHERE condition applied on both sides; null for all rows.
    /// </summary>
    public string Filter { get; set; }

    public DataComparisonResult Result { get; set; }

    public bool CanSynchronize
    {
      get { return Target != null && CanSynchronizeObjectOfType(Target.ObjectType); }
    }

    public virtual string GetObjectFullName(GetFullNamePurpose purpose, IDbObject dbObject, IOptionGroup options, IServerInformation serverInfo)
    {
      return dbObject == null ? string.Empty : dbObject.FullName;
    }

    protected virtual bool CanSynchronizeObjectOfType(string objectType)
    {
      return objectType == "Table";
    }

    public override string ToString()
    {
      return GetObjectFullName(GetFullNamePurpose.Report, Source, null, null);
    }

    /// <summary>
    /// A pair of this object's columns by their names; null when a side has no such column.
    /// </summary>
    public ColumnComparisonObject CreateColumn(string source, string target, bool isKey, bool included)
    {
      ColumnComparisonObject column = Container.Resolve<ColumnComparisonObject>();
      column.Source = Source.Columns.Cast<IDbColumn>().FirstOrDefault(c => c.Name == source);
      column.Target = Target.Columns.Cast<IDbColumn>().FirstOrDefault(c => c.Name == target);
      column.IsKey = isKey;
      column.Included = included;
      return column.Source == null || column.Target == null ? null : column;
    }

    /// <summary>
    /// Maps the columns anew (as the column mapping gives them): the key columns go first, in the
    /// order given; without a key the object is not compared. The result is dropped.
    /// </summary>
    public void MapColumns(IEnumerable<ColumnComparisonObject> columns)
    {
      List<ColumnComparisonObject> list = columns.ToList();
      CompareColumns.Clear();
      CompareColumns.AddRange(list.Where(c => c.IsKey));
      CompareColumns.AddRange(list.Where(c => !c.IsKey));
      Note = list.Any(c => c.IsKey) ? null : "NoComparisonKey";
      Result = null;
    }
  }

  public class SchemaMappingObject
  {
    public bool Included { get; set; }

    public string SourceSchema { get; set; }

    public string TargetSchema { get; set; }
  }

  public class SchemaMappingData
  {
    public SchemaMappingData()
    {
      SchemasMap = new Dictionary<string, IList<SchemaMappingObject>>(StringComparer.Ordinal);
      SourceSchemas = new List<string>();
      TargetSchemas = new List<string>();
    }

    /// <summary>
    /// Per source schema, the target schemas it maps to.
    /// </summary>
    public IDictionary<string, IList<SchemaMappingObject>> SchemasMap { get; private set; }

    public IList<string> SourceSchemas { get; private set; }

    public IList<string> TargetSchemas { get; private set; }
  }

  public interface ISchemaMapping
  {
    SchemaMappingData MappingData { get; }

    event EventHandler<EventArgs> MappingChanged;

    event EventHandler<EventArgs> Reset;
  }

  /// <summary>
  /// The schema mapping of a comparison: by default each source schema maps to the target schema
  /// of the same name.
  /// </summary>
  public class SchemaMapping : ISchemaMapping
  {
    public SchemaMapping()
    {
      MappingData = new SchemaMappingData();
    }

    public SchemaMappingData MappingData { get; private set; }

    public event EventHandler<EventArgs> MappingChanged;

    public event EventHandler<EventArgs> Reset;

    public void MapByName(IEnumerable<string> sourceSchemas, IEnumerable<string> targetSchemas)
    {
      MappingData.SchemasMap.Clear();
      MappingData.SourceSchemas.Clear();
      MappingData.TargetSchemas.Clear();
      foreach (string schema in targetSchemas)
        MappingData.TargetSchemas.Add(schema);
      foreach (string schema in sourceSchemas)
      {
        MappingData.SourceSchemas.Add(schema);
        if (MappingData.TargetSchemas.Contains(schema))
          Map(schema, schema);
      }
      if (Reset != null)
        Reset(this, EventArgs.Empty);
    }

    public void Map(string sourceSchema, string targetSchema)
    {
      MappingData.SchemasMap[sourceSchema] = new List<SchemaMappingObject> { new SchemaMappingObject { Included = true, SourceSchema = sourceSchema, TargetSchema = targetSchema } };
      if (MappingChanged != null)
        MappingChanged(this, EventArgs.Empty);
    }
  }

  /// <summary>
  /// Maps source objects to target objects by name, their columns by name, and chooses the
  /// comparison key: the primary key, else the first unique key or index all of whose columns map.
  /// </summary>
  public class DataComparisonObjectMapper
  {
    public DataComparisonObjectMapper(IIocContainer container)
    {
      Container = container;
      SourceUnmappedObjects = new List<IDbObject>();
      TargetUnmappedObjects = new List<IDbObject>();
      MappedObjects = new List<DataComparisonObject>();
    }

    protected IIocContainer Container { get; private set; }

    public IOptionGroup Options { get; set; }

    public List<IDbObject> SourceUnmappedObjects { get; private set; }

    public List<IDbObject> TargetUnmappedObjects { get; private set; }

    public List<DataComparisonObject> MappedObjects { get; private set; }

    public int ProcessedObjects { get; private set; }

    protected virtual bool ShouldValidateWhenFindDbObject
    {
      get { return false; }
    }

    public void Map(IList<IDbObject> sourceObjects, IList<IDbObject> targetObjects, IOptionGroup options)
    {
      Options = options;
      SourceUnmappedObjects.Clear();
      TargetUnmappedObjects.Clear();
      MappedObjects.Clear();
      ProcessedObjects = 0;
      PerformMapping(sourceObjects, targetObjects, true);
    }

    protected void OnObjectProcessed(int count)
    {
      ProcessedObjects += count;
    }

    private StringComparison NameComparison
    {
      get { return Options != null && Options.IsOptionSupported("IgnoreCaseInNames") && Options.GetValue<bool>("IgnoreCaseInNames") ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal; }
    }

    protected virtual void PerformMapping(IList<IDbObject> sourceObjects, IList<IDbObject> targetObjects, bool markIncluded)
    {
      List<IDbObject> targets = new List<IDbObject>(targetObjects);
      foreach (IDbObject source in sourceObjects)
      {
        IDbObject target = targets.FirstOrDefault(t => string.Equals(t.Name, source.Name, NameComparison)
          && (!ShouldValidateWhenFindDbObject || t.ObjectType == source.ObjectType));
        if (target == null)
        {
          SourceUnmappedObjects.Add(source);
        }
        else
        {
          targets.Remove(target);
          DataComparisonObject comparisonObject = MapPair((IDbTable)source, (IDbTable)target);
          comparisonObject.Included = markIncluded && comparisonObject.Note == null;
          MappedObjects.Add(comparisonObject);
          OnObjectProcessed(1);
        }
        OnObjectProcessed(1);
      }
      TargetUnmappedObjects.AddRange(targets);
      OnObjectProcessed(targets.Count);
    }

    /// <summary>
    /// A source and a target compared with each other: their columns mapped by name, the key chosen.
    /// </summary>
    public DataComparisonObject MapPair(IDbTable source, IDbTable target)
    {
      DataComparisonObject comparisonObject = Container.Resolve<DataComparisonObject>();
      comparisonObject.Source = source;
      comparisonObject.Target = target;
      MapColumns(comparisonObject);
      ChooseKey(comparisonObject);
      return comparisonObject;
    }

    private void MapColumns(DataComparisonObject comparisonObject)
    {
      string optionName;
      List<IDbColumn> targets = comparisonObject.Target.Columns.Cast<IDbColumn>().Where(c => IsColumnMapable(c, out optionName)).ToList();
      foreach (IDbColumn source in comparisonObject.Source.Columns)
      {
        if (!IsColumnMapable(source, out optionName))
          continue;
        IDbColumn target = targets.FirstOrDefault(t => string.Equals(t.Name, source.Name, NameComparison));
        if (target == null)
          continue;
        ColumnComparisonObject column = Container.Resolve<ColumnComparisonObject>();
        column.Source = source;
        column.Target = target;
        comparisonObject.CompareColumns.Add(column);
      }
    }

    private void ChooseKey(DataComparisonObject comparisonObject)
    {
      foreach (IDbTable table in new[] { comparisonObject.Source, comparisonObject.Target })
      {
        DbTable dbTable = table as DbTable;
        List<DbIndex> keys = new List<DbIndex>();
        DbIndex primaryKey = null;
        if (dbTable != null && dbTable.PrimaryKey != null)
          primaryKey = table.Indexes.OfType<DbIndex>().FirstOrDefault(i => i.Name == dbTable.PrimaryKey.Name);
        foreach (DbObject dbObject in table.Indexes.OfType<DbObject>().Concat(table.Constraints.OfType<DbObject>()).ToList())
          ProcessUniqueKey(keys, dbObject, primaryKey);

        List<IList<IDbColumn>> candidates = keys.Select(k => (IList<IDbColumn>)k.Columns.Cast<IDbColumn>().ToList()).ToList();
        if (dbTable != null && dbTable.PrimaryKey != null)
          candidates.Add(dbTable.PrimaryKey.Columns.OfType<IDbColumn>().ToList());
        foreach (IList<IDbColumn> candidate in candidates)
        {
          bool source = table == comparisonObject.Source;
          List<ColumnComparisonObject> keyColumns = candidate.Select(k => comparisonObject.CompareColumns.FirstOrDefault(
            c => string.Equals((source ? c.Source : c.Target).Name, k.Name, StringComparison.Ordinal))).ToList();
          if (candidate.Count == 0 || keyColumns.Contains(null))
            continue;
          foreach (ColumnComparisonObject keyColumn in keyColumns)
            keyColumn.IsKey = true;
          // Key columns first, in key order, so both sides are read sorted on the same columns.
          List<ColumnComparisonObject> rest = comparisonObject.CompareColumns.Except(keyColumns).ToList();
          comparisonObject.CompareColumns.Clear();
          comparisonObject.CompareColumns.AddRange(keyColumns);
          comparisonObject.CompareColumns.AddRange(rest);
          return;
        }
      }
      comparisonObject.Note = "NoComparisonKey";
    }

    /// <summary>
    /// Adds a unique index to the candidate keys, the primary key's index first.
    /// </summary>
    protected virtual void ProcessUniqueKey(List<DbIndex> keys, DbObject dbObject, DbIndex primaryKey)
    {
      DbIndex index = dbObject as DbIndex;
      if (index == null || !index.Unique || keys.Contains(index))
        return;
      if (index == primaryKey)
        keys.Insert(0, index);
      else
        keys.Add(index);
    }

    protected virtual bool IsColumnMapable(IDbColumn column, out string optionName)
    {
      optionName = "IgnoreBlobColumns";
      DbColumnType type = column.DataType as DbColumnType;
      if (type != null && type.IsBlob && Options != null && Options.GetValue<bool>("IgnoreBlobColumns"))
        return false;
      optionName = "IgnoreComputedColumns";
      DbColumn dbColumn = column as DbColumn;
      if (dbColumn != null && dbColumn.IsComputed && Options != null && Options.GetValue<bool>("IgnoreComputedColumns"))
        return false;
      optionName = string.Empty;
      return true;
    }
  }
}
