using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using Devart.DbForge.Compare.Cache;
using Devart.DbForge.Data;
using Devart.Shell;

namespace Devart.DbForge.Compare
{
  public interface IStorageComparison
  {
    IMetadataProvider SourceProvider { get; }

    IMetadataProvider TargetProvider { get; }
  }

  public interface IDataComparison : IStorageComparison
  {
    void Initialize(IDatabaseMetadataProvider source, IDatabaseMetadataProvider target, IDataComparisonOptions options);

    void Compare();

    IList<DataComparisonObject> Objects { get; }

    bool HasDifferences { get; }
  }

  /// <summary>
  /// A row on both sides whose compared values differ.
  /// </summary>
  public class RowDifference
  {
    public object[] Key { get; set; }

    public object[] SourceValues { get; set; }

    public object[] TargetValues { get; set; }

    /// <summary>
    /// The source names of the compared columns that differ.
    /// </summary>
    public IList<string> DifferentColumns { get; set; }
  }

  /// <summary>
  /// The rows of a compared object: only in the source, only in the target, different, equal.
  /// Keys and values are in the order of the object's compared columns.
  /// </summary>
  public class DataComparisonResult
  {
    public DataComparisonResult()
    {
      OnlyInSource = new List<object[]>();
      OnlyInTarget = new List<object[]>();
      Different = new List<RowDifference>();
    }

    public List<object[]> OnlyInSource { get; private set; }

    public List<object[]> OnlyInTarget { get; private set; }

    public List<RowDifference> Different { get; private set; }

    public int EqualCount { get; set; }

    /// <summary>
    /// Where each compared column's value stands in a row (rows also hold helper values, such as
    /// the length of a text column, after the value they belong to).
    /// </summary>
    public int[] ColumnPositions { get; set; }

    /// <summary>
    /// The readers' schema rows of the compared columns, in their order (one side each).
    /// </summary>
    public DataTable SourceSchema { get; set; }

    public DataTable TargetSchema { get; set; }

    /// <summary>
    /// The compared columns' values of a row.
    /// </summary>
    public object[] ColumnValues(object[] row)
    {
      return ColumnPositions.Select(p => p < 0 ? null : row[p]).ToArray();
    }

    public bool HasDifferences
    {
      get { return OnlyInSource.Count > 0 || OnlyInTarget.Count > 0 || Different.Count > 0; }
    }
  }

  /// <summary>
  /// Compares the data of two databases: describes both, maps schemas, objects and columns, then
  /// for each mapped object reads both sides ordered by the comparison key and merges the two row
  /// streams.
  /// </summary>
  public class DataComparison : IDataComparison
  {
    private readonly List<DataComparisonObject> objects = new List<DataComparisonObject>();
    private readonly List<IDbObject> sourceUnmapped = new List<IDbObject>();
    private readonly List<IDbObject> targetUnmapped = new List<IDbObject>();
    private readonly List<DataComparisonObject> customQueries = new List<DataComparisonObject>();

    public DataComparison(IIocContainer container)
    {
      Container = container;
    }

    public IIocContainer Container { get; private set; }

    public IDatabaseMetadataProvider Source { get; private set; }

    public IDatabaseMetadataProvider Target { get; private set; }

    public IMetadataProvider SourceProvider
    {
      get { return Source; }
    }

    public IMetadataProvider TargetProvider
    {
      get { return Target; }
    }

    public IDataComparisonOptions Options { get; private set; }

    public virtual ISchemaMapping SchemaMapping { get; set; }

    public bool IsRunning { get; private set; }

    public bool TargetEnabledDdlTriggers { get; set; }

    public int TargetDdlTriggersCount { get; set; }

    public IList<DataComparisonObject> Objects
    {
      get { return objects; }
    }

    /// <summary>
    /// The pairs of queries compared like tables, kept over each new mapping.
    /// </summary>
    public IList<DataComparisonObject> CustomQueries
    {
      get { return customQueries; }
    }

    public IList<IDbObject> SourceUnmappedObjects
    {
      get { return sourceUnmapped; }
    }

    public IList<IDbObject> TargetUnmappedObjects
    {
      get { return targetUnmapped; }
    }

    public bool HasDifferences
    {
      get { return objects.Any(o => o.Result != null && o.Result.HasDifferences); }
    }

    public void Initialize(IDatabaseMetadataProvider source, IDatabaseMetadataProvider target, IDataComparisonOptions options)
    {
      Source = source;
      Target = target;
      Options = options;
    }

    public void Compare()
    {
      IsRunning = true;
      try
      {
        IDbObjectsMetadataProvider metadata = Container.Resolve<IDbObjectsMetadataProvider>();
        IList<IDbObject> sourceObjects = Filter(metadata.GetObjects(Source));
        IList<IDbObject> targetObjects = Filter(metadata.GetObjects(Target));
        if (SchemaMapping == null)
        {
          SchemaMapping mapping = new SchemaMapping();
          mapping.MapByName(SchemaNames(sourceObjects), SchemaNames(targetObjects));
          SchemaMapping = mapping;
        }

        DataComparisonObjectMapper mapper = CreateMapper();
        mapper.Map(sourceObjects, targetObjects, Options.ComparisonOptions);
        objects.Clear();
        objects.AddRange(mapper.MappedObjects);
        objects.AddRange(customQueries);
        sourceUnmapped.Clear();
        sourceUnmapped.AddRange(mapper.SourceUnmappedObjects);
        targetUnmapped.Clear();
        targetUnmapped.AddRange(mapper.TargetUnmappedObjects);

        foreach (DataComparisonObject comparisonObject in objects.Where(o => o.Included))
          CompareObject(comparisonObject);
      }
      finally
      {
        IsRunning = false;
      }
    }

    /// <summary>
    /// Adds a pair of queries compared like tables, the source query run on the source connection
    /// and the target query on the target's, their result columns mapped by name. A query has no
    /// keys of its own: the comparison key is chosen in the column mapping.
    /// </summary>
    public DataComparisonObject AddCustomQuery(string name, string sourceSql, string targetSql)
    {
      DataComparisonObjectMapper mapper = CreateMapper();
      mapper.Options = Options.ComparisonOptions;
      DataComparisonObject item = mapper.MapPair(CreateCustomQuery(name, sourceSql, Source.ConnectionSupport), CreateCustomQuery(name, targetSql, Target.ConnectionSupport));
      item.Included = item.Note == null;
      customQueries.Add(item);
      objects.Add(item);
      return item;
    }

    public void RemoveCustomQuery(DataComparisonObject item)
    {
      customQueries.Remove(item);
      objects.Remove(item);
    }

    private IDbTable CreateCustomQuery(string name, string sql, IDataConnectionSupport connection)
    {
      DbCustomQuery query = Container.Resolve<DbCustomQuery>();
      query.Name = name;
      query.Sql = sql;
      query.ConnectionSupport = connection;
      connection.Open();
      query.Describe();
      return query;
    }

    private IList<IDbObject> Filter(IList<IDbObject> list)
    {
      bool views = Options.ComparisonOptions.CompareViews;
      return list.Where(o => o.ObjectType == "Table" || (views && o.ObjectType == "View")).ToList();
    }

    private static IEnumerable<string> SchemaNames(IEnumerable<IDbObject> list)
    {
      return list.OfType<DbObjects.DbObject>().Select(o => o.SchemaName).Distinct().ToList();
    }

    protected virtual DataComparisonObjectMapper CreateMapper()
    {
      return Container.Resolve<DataComparisonObjectMapper>();
    }

    /// <summary>
    /// Reads both sides of the object and records its result.
    /// </summary>
    public void CompareObject(DataComparisonObject comparisonObject)
    {
      IOptionGroup options = Options.ComparisonOptions;
      IDataComparisonHelper helper = Container.Resolve<IDataComparisonHelper>();
      bool[] sourceIdentifiers, targetIdentifiers;
      string sourceSql = helper.GenerateSelect(comparisonObject, true, options, out sourceIdentifiers);
      string targetSql = helper.GenerateSelect(comparisonObject, false, options, out targetIdentifiers);
      if (sourceIdentifiers.Length != targetIdentifiers.Length)
        throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "The source and target selects of {0} have different columns.", comparisonObject));

      // The compared column of each selected value: a helper value belongs to the column before it.
      int[] compareColumnOf = new int[targetIdentifiers.Length];
      int current = -1;
      for (int i = 0; i < targetIdentifiers.Length; i++)
      {
        if (!targetIdentifiers[i])
          current++;
        compareColumnOf[i] = current;
      }
      List<ColumnComparisonObject> included = comparisonObject.CompareColumns.Where(c => c.Included).ToList();
      int keyCount = included.TakeWhile(c => c.IsKey).Count();

      DataComparisonResult result = new DataComparisonResult();
      ReadBoth(comparisonObject, sourceSql, targetSql, (sourceReader, targetReader) =>
      {
        ICacheBuilder cacheBuilder = Container.Resolve<ICacheBuilder>();
        RecordSchema schema;
        DataTable sourceSchema = sourceReader.GetSchemaTable(), targetSchema = targetReader.GetSchemaTable();
        ColumnsInfo columnsInfo = cacheBuilder.Build(sourceSchema, targetSchema, out schema);
        RecordsReader sourceRecords = Container.Resolve<RecordsReader>();
        sourceRecords.Initialize(columnsInfo, schema);
        RecordsReader targetRecords = Container.Resolve<RecordsReader>();
        targetRecords.Initialize(columnsInfo, schema);

        // Cache positions of each column's value; the key values are the first ones.
        result.ColumnPositions = Enumerable.Range(0, included.Count)
          .Select(k => Array.FindIndex(schema.DataRowIndexes, r => compareColumnOf[r] == k && !targetIdentifiers[r])).ToArray();
        result.SourceSchema = ColumnSchema(sourceSchema, schema, result.ColumnPositions);
        result.TargetSchema = ColumnSchema(targetSchema, schema, result.ColumnPositions);
        int[] keyPositions = result.ColumnPositions.Take(keyCount).ToArray();
        bool ignoreCase = options.IsOptionSupported("IgnoreCase") && options.GetValue<bool>("IgnoreCase");
        Merge(sourceRecords, sourceReader, targetRecords, targetReader, keyPositions, (source, target) =>
        {
          if (source == null)
          {
            result.OnlyInTarget.Add(target.Values);
            return;
          }
          if (target == null)
          {
            result.OnlyInSource.Add(source.Values);
            return;
          }
          List<string> different = new List<string>();
          // Only the columns' own values are compared, not the helper values read with them.
          for (int k = 0; k < result.ColumnPositions.Length; k++)
          {
            int p = result.ColumnPositions[k];
            if (p < 0 || ValuesEqual(source.Values[p], target.Values[p], ignoreCase))
              continue;
            different.Add(included[k].Source.Name);
          }
          if (different.Count == 0)
            result.EqualCount++;
          else
            result.Different.Add(new RowDifference { Key = keyPositions.Select(p => source.Values[p]).ToArray(), SourceValues = source.Values, TargetValues = target.Values, DifferentColumns = different });
        });
      });
      comparisonObject.Result = result;
    }

    /// <summary>
    /// The reader's schema rows of the values at these record positions (an empty row where there is none).
    /// </summary>
    private static DataTable ColumnSchema(DataTable readerSchema, RecordSchema schema, int[] positions)
    {
      DataTable table = readerSchema.Clone();
      foreach (int position in positions)
      {
        if (position < 0)
          table.Rows.Add(table.NewRow());
        else
          table.ImportRow(readerSchema.Rows[schema.DataRowIndexes[position]]);
      }
      return table;
    }

    /// <summary>
    /// Runs the two selects at once, each on its side's connection.
    /// </summary>
    internal static void ReadBoth(DataComparisonObject comparisonObject, string sourceSql, string targetSql, Action<DbDataReader, DbDataReader> action)
    {
      Read(comparisonObject.Source.ConnectionSupport, sourceSql, sourceReader =>
        Read(comparisonObject.Target.ConnectionSupport, targetSql, targetReader => action(sourceReader, targetReader)));
    }

    internal static void Read(IDataConnectionSupport connectionSupport, string sql, Action<DbDataReader> action)
    {
      connectionSupport.Open();
      IDbConnectionExtension connection = connectionSupport.LockIDbConnection();
      try
      {
        IDbCommandExtension command = connectionSupport.CreateCommand(sql);
        command.Connection = connection;
        using (DbDataReader reader = (DbDataReader)command.ExecuteReader())
          action(reader);
      }
      finally
      {
        connectionSupport.UnlockIDbConnection(connection);
      }
    }

    /// <summary>
    /// Merges two row streams sorted by key: equal keys are matched at once; a row whose key is
    /// smaller waits, in case the other side's order differs, and is matched when that key turns up
    /// on the other side. The rows still waiting at the end are on one side only (handler gets null
    /// for the missing side).
    /// </summary>
    internal static void Merge(RecordsReader sourceRecords, DbDataReader sourceReader, RecordsReader targetRecords, DbDataReader targetReader, int[] keyPositions, Action<Record, Record> handler)
    {
      Dictionary<RowKey, Record> waitingSource = new Dictionary<RowKey, Record>();
      Dictionary<RowKey, Record> waitingTarget = new Dictionary<RowKey, Record>();
      List<RowKey> sourceOrder = new List<RowKey>();
      List<RowKey> targetOrder = new List<RowKey>();
      Record source = sourceRecords.Read(sourceReader);
      Record target = targetRecords.Read(targetReader);
      while (source != null || target != null)
      {
        RowKey sourceKey = source == null ? null : new RowKey(source, keyPositions);
        RowKey targetKey = target == null ? null : new RowKey(target, keyPositions);
        int order = source == null ? 1 : target == null ? -1 : RowKey.Compare(sourceKey, targetKey);
        if (order == 0)
        {
          handler(source, target);
          source = sourceRecords.Read(sourceReader);
          target = targetRecords.Read(targetReader);
        }
        else if (order < 0)
        {
          Record other;
          if (waitingTarget.TryGetValue(sourceKey, out other))
          {
            waitingTarget.Remove(sourceKey);
            handler(source, other);
          }
          else
          {
            waitingSource[sourceKey] = source;
            sourceOrder.Add(sourceKey);
          }
          source = sourceRecords.Read(sourceReader);
        }
        else
        {
          Record other;
          if (waitingSource.TryGetValue(targetKey, out other))
          {
            waitingSource.Remove(targetKey);
            handler(other, target);
          }
          else
          {
            waitingTarget[targetKey] = target;
            targetOrder.Add(targetKey);
          }
          target = targetRecords.Read(targetReader);
        }
      }
      foreach (RowKey key in sourceOrder.Where(waitingSource.ContainsKey))
        handler(waitingSource[key], null);
      foreach (RowKey key in targetOrder.Where(waitingTarget.ContainsKey))
        handler(null, waitingTarget[key]);
    }

    internal static bool ValuesEqual(object x, object y, bool ignoreCase)
    {
      bool xNull = x == null || x is DBNull;
      bool yNull = y == null || y is DBNull;
      if (xNull || yNull)
        return xNull && yNull;
      string xs = x as string, ys = y as string;
      if (xs != null && ys != null)
        return string.Equals(xs, ys, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
      return RowKey.CompareValues(x, y) == 0;
    }

    /// <summary>
    /// The key values of a row, equal and ordered by value (numbers by number, text ordinal,
    /// binary by bytes).
    /// </summary>
    internal sealed class RowKey : IEquatable<RowKey>
    {
      private readonly object[] values;

      public RowKey(Record record, int[] positions)
      {
        values = positions.Select(p => record.Values[p]).ToArray();
      }

      public static int Compare(RowKey x, RowKey y)
      {
        for (int i = 0; i < x.values.Length; i++)
        {
          int result = CompareValues(x.values[i], y.values[i]);
          if (result != 0)
            return result;
        }
        return 0;
      }

      public static int CompareValues(object x, object y)
      {
        bool xNull = x == null || x is DBNull;
        bool yNull = y == null || y is DBNull;
        if (xNull || yNull)
          return xNull == yNull ? 0 : xNull ? 1 : -1;
        if (IsNumber(x) && IsNumber(y))
        {
          if (x is double || x is float || y is double || y is float)
            return Convert.ToDouble(x, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(y, CultureInfo.InvariantCulture));
          return Convert.ToDecimal(x, CultureInfo.InvariantCulture).CompareTo(Convert.ToDecimal(y, CultureInfo.InvariantCulture));
        }
        string xs = x as string, ys = y as string;
        if (xs != null && ys != null)
          return string.CompareOrdinal(xs, ys);
        byte[] xb = x as byte[], yb = y as byte[];
        if (xb != null && yb != null)
        {
          for (int i = 0; i < Math.Min(xb.Length, yb.Length); i++)
            if (xb[i] != yb[i])
              return xb[i].CompareTo(yb[i]);
          return xb.Length.CompareTo(yb.Length);
        }
        BitArray xa = x as BitArray, ya = y as BitArray;
        if (xa != null && ya != null)
          return string.CompareOrdinal(BitsToString(xa), BitsToString(ya));
        if (x.GetType() == y.GetType() && x is IComparable)
          return ((IComparable)x).CompareTo(y);
        if (x.Equals(y))
          return 0;
        return string.CompareOrdinal(Convert.ToString(x, CultureInfo.InvariantCulture), Convert.ToString(y, CultureInfo.InvariantCulture));
      }

      private static string BitsToString(BitArray bits)
      {
        char[] chars = new char[bits.Count];
        for (int i = 0; i < bits.Count; i++)
          chars[i] = bits[i] ? '1' : '0';
        return new string(chars);
      }

      private static bool IsNumber(object value)
      {
        return value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint
          || value is long || value is ulong || value is float || value is double || value is decimal;
      }

      public bool Equals(RowKey other)
      {
        return other != null && Compare(this, other) == 0;
      }

      public override bool Equals(object obj)
      {
        return Equals(obj as RowKey);
      }

      public override int GetHashCode()
      {
        int hash = 17;
        foreach (object value in values)
        {
          object normal = value is DBNull ? null : IsNumber(value) && !(value is double || value is float) ? (object)Convert.ToDecimal(value, CultureInfo.InvariantCulture) : value;
          int h = normal == null ? 0 : normal is byte[] ? ((byte[])normal).Length : normal is BitArray ? ((BitArray)normal).Count : normal.GetHashCode();
          hash = hash * 31 + h;
        }
        return hash;
      }
    }
  }
}
