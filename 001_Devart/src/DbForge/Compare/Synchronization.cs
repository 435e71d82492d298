using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Devart.DbForge.Compare.Cache;
using Devart.DbForge.Data;
using Devart.DbForge.DbObjectModels;
using Devart.DbForge.DbObjectModels.Controllers;
using Devart.DbForge.DbObjects;
using Devart.Shell;

namespace Devart.DbForge.Compare
{
  public interface IStorageSynchronization
  {
    void Synchronize();
  }

  public interface IDataSynchronization : IStorageSynchronization
  {
    void Initialize(DataComparison comparisonResult, IDataComparisonOptions options, IDatabaseMetadataProvider source, IDatabaseMetadataProvider target);

    string DocumentBaseName { get; set; }

    IDataComparisonOptions Options { get; }

    DataComparison ComparisonResult { get; }

    IDatabaseMetadataProvider SourceProvider { get; }

    IDatabaseMetadataProvider TargetProvider { get; }

    /// <summary>
    /// The file a synchronization to a file writes.
    /// </summary>
    string FileName { get; set; }
  }

  /// <summary>
  /// Writes what makes the target's data equal to the source's: DELETE for the rows only in the
  /// target, UPDATE for the different rows, INSERT for the rows only in the source (as the options
  /// choose), framed by the statements that switch foreign keys, triggers, keys and checks off and
  /// on again; then the file or direct strategy writes or runs it.
  /// </summary>
  public class DataSynchronization : IDataSynchronization
  {
    public DataSynchronization(IIocContainer container)
    {
      Container = container;
    }

    public IIocContainer Container { get; private set; }

    public DataComparison ComparisonResult { get; private set; }

    public IDataComparisonOptions Options { get; private set; }

    public IDatabaseMetadataProvider SourceProvider { get; private set; }

    public IDatabaseMetadataProvider TargetProvider { get; private set; }

    public string DocumentBaseName { get; set; }

    public string FileName { get; set; }

    public bool TargetEnabledTriggers { get; set; }

    public int TargetDdlTriggersCount { get; set; }

    public void Initialize(DataComparison comparisonResult, IDataComparisonOptions options, IDatabaseMetadataProvider source, IDatabaseMetadataProvider target)
    {
      ComparisonResult = comparisonResult;
      Options = options;
      SourceProvider = source;
      TargetProvider = target;
    }

    public void Synchronize()
    {
      DataSynchronizationStrategy strategy;
      if (Options.SynchronizationOptions.SynchronizeType == SynchronizeType.ToDestination)
        strategy = Container.Resolve<DataDirectSynchronizationStrategy>();
      else
        strategy = Container.Resolve<DataFileSynchronizationStrategy>();
      if (FileName == null)
        FileName = Options.SynchronizationOptions.SynchronizationFileName;
      strategy.Run(this);
    }

    /// <summary>
    /// The objects whose rows are synchronized, referenced tables before the tables that refer to
    /// them.
    /// </summary>
    public IList<DataComparisonObject> GetSynchronizedObjects()
    {
      List<DataComparisonObject> list = ComparisonResult.Objects.Where(o => o.Included && o.CanSynchronize && o.Result != null && o.Result.HasDifferences).ToList();
      List<DataComparisonObject> ordered = new List<DataComparisonObject>();
      HashSet<DataComparisonObject> visiting = new HashSet<DataComparisonObject>();
      foreach (DataComparisonObject item in list)
        Visit(item, list, ordered, visiting);
      return ordered;
    }

    private static void Visit(DataComparisonObject item, List<DataComparisonObject> list, List<DataComparisonObject> ordered, HashSet<DataComparisonObject> visiting)
    {
      if (ordered.Contains(item) || !visiting.Add(item))
        return;
      foreach (DbForeignKey key in item.Target.Constraints.OfType<DbForeignKey>())
      {
        DataComparisonObject referenced = list.FirstOrDefault(o => o != item && Refers(key, o.Target));
        if (referenced != null)
          Visit(referenced, list, ordered, visiting);
      }
      ordered.Add(item);
    }

    /// <summary>
    /// True when the foreign key refers to the table: by the referenced table's name, or, when the
    /// key has none, by the table its model's target (the referenced key) belongs to.
    /// </summary>
    internal static bool Refers(DbForeignKey key, IDbTable table)
    {
      string name = key.ReferencedTableName;
      string schema = key.ReferencedTableSchema;
      ForeignKeyModel model = key.Model as ForeignKeyModel;
      if (string.IsNullOrEmpty(name) && model != null && model.Target != null)
      {
        IDbObjectModel target = model.Target.Object;
        while (target != null && target.Type != DbObjectType.Table && target.Parent != null)
          target = target.Parent.Object;
        if (target == null || target.Type != DbObjectType.Table)
          return false;
        name = target.Name;
        schema = target.Parent != null && target.Parent.Object != null ? target.Parent.Object.Name : null;
      }
      return table.Name == name && (string.IsNullOrEmpty(schema) || ((DbObject)table).SchemaName == schema);
    }

    /// <summary>
    /// The DML statements (without terminators): deletes in reverse dependency order, then updates,
    /// then inserts in dependency order.
    /// </summary>
    public IList<string> GenerateDml(IList<DataComparisonObject> objects)
    {
      DataSynchronizationOptionGroup options = Options.SynchronizationOptions;
      IDmlGenerator generator = Container.Resolve<IDmlGenerator>();
      IDmlGeneratorHelper helper = Container.Resolve<IDmlGeneratorHelper>();
      List<string> deletes = new List<string>();
      List<string> updates = new List<string>();
      List<string> inserts = new List<string>();
      foreach (DataComparisonObject item in objects)
      {
        DataComparisonResult result = item.Result;
        List<ColumnComparisonObject> columns = item.CompareColumns.Where(c => c.Included).ToList();
        int keyCount = columns.TakeWhile(c => c.IsKey).Count();
        DmlParameters parameters = helper.CreateDmlParameters(item.Target);
        List<string> tableDeletes = new List<string>();
        if (options.DeleteRecords && result.OnlyInTarget.Count > 0)
        {
          // The keys written are the target's, read again like the source's values below.
          HashSet<DataComparison.RowKey> onlyInTarget = KeysOf(result, result.OnlyInTarget, keyCount);
          ReadRows(item, false, keyCount, (key, values) =>
          {
            if (onlyInTarget.Contains(key))
              tableDeletes.Add(generator.GenerateDelete(parameters, columns.Take(keyCount).Select((c, i) => Column(helper, c, true, false, values[i])).ToList()));
          });
        }
        deletes.InsertRange(0, tableDeletes);

        if (!options.InsertRecords && !options.UpdateRecords)
          continue;
        // The values written are the source's values, read again for the rows concerned.
        Dictionary<DataComparison.RowKey, RowDifference> different = result.Different.ToDictionary(d => KeyOf(d.Key), d => d);
        HashSet<DataComparison.RowKey> onlyInSource = KeysOf(result, result.OnlyInSource, keyCount);
        ReadRows(item, true, keyCount, (key, values) =>
        {
          RowDifference difference;
          if (options.InsertRecords && onlyInSource.Contains(key))
            inserts.Add(generator.GenerateInsert(parameters, columns.Select((c, i) => Column(helper, c, false, false, values[i])).ToList()));
          else if (options.UpdateRecords && different.TryGetValue(key, out difference))
          {
            List<DmlColumnInfo> set = new List<DmlColumnInfo>();
            for (int i = keyCount; i < columns.Count; i++)
              if (difference.DifferentColumns.Contains(columns[i].Source.Name))
                set.Add(Column(helper, columns[i], false, false, values[i]));
            if (set.Count == 0)
              return;
            set.AddRange(columns.Take(keyCount).Select((c, i) => Column(helper, c, true, false, values[i])));
            updates.Add(generator.GenerateUpdate(parameters, set));
          }
        });
      }
      return deletes.Concat(updates).Concat(inserts).ToList();
    }

    /// <summary>
    /// Reads the mapped columns of one side row by row: the key of each row and its values as the
    /// driver's own types, which the generator formats (timestamps, times, ...).
    /// </summary>
    private void ReadRows(DataComparisonObject item, bool isSource, int keyCount, Action<DataComparison.RowKey, object[]> action)
    {
      string sql = Container.Resolve<IDataComparisonHelper>().GenerateDataSelect(item, isSource, ComparisonResult.Options.ComparisonOptions);
      DataComparison.Read((isSource ? item.Source : item.Target).ConnectionSupport, sql, reader =>
      {
        object[] keyValues = new object[reader.FieldCount];
        object[] values = new object[reader.FieldCount];
        while (reader.Read())
        {
          reader.GetValues(keyValues);
          reader.GetProviderSpecificValues(values);
          // The driver leaves a blob at its end; the generator reads it from where it stands.
          foreach (Stream blob in values.OfType<Stream>())
            blob.Position = 0;
          action(KeyOf(keyValues.Take(keyCount).ToArray()), values);
        }
      });
    }

    private static HashSet<DataComparison.RowKey> KeysOf(DataComparisonResult result, IEnumerable<object[]> rows, int keyCount)
    {
      return new HashSet<DataComparison.RowKey>(rows.Select(r => KeyOf(result.ColumnValues(r).Take(keyCount).ToArray())));
    }

    private static DataComparison.RowKey KeyOf(object[] key)
    {
      Record record = new Record(key.Length);
      key.CopyTo(record.Values, 0);
      return new DataComparison.RowKey(record, Enumerable.Range(0, key.Length).ToArray());
    }

    private DmlColumnInfo Column(IDmlGeneratorHelper helper, ColumnComparisonObject column, bool isConditional, bool forSource, object value)
    {
      IDbColumn target = column.Target;
      return helper.CreateDmlColumnInfo(forSource, target.Model.ModelName.ValidName, target.DataType, target.DataType, new List<object> { value }, isConditional, false, true, Options.SynchronizationOptions);
    }

    /// <summary>
    /// The target tables synchronized, with the comparison key columns of each.
    /// </summary>
    public IDictionary<IDbTable, IList<IDbColumn>> GetKeyColumnsMap(IList<DataComparisonObject> objects)
    {
      Dictionary<IDbTable, IList<IDbColumn>> map = new Dictionary<IDbTable, IList<IDbColumn>>();
      foreach (DataComparisonObject item in objects)
        map[item.Target] = item.KeyColumns.Select(c => c.Target).ToList();
      return map;
    }
  }

  /// <summary>
  /// Writes or runs a synchronization: the statements that switch objects off, the DML, the
  /// statements that switch them on again.
  /// </summary>
  public abstract class DataSynchronizationStrategy
  {
    protected DataSynchronizationStrategy(IIocContainer container)
    {
      Container = container;
    }

    protected IIocContainer Container { get; private set; }

    protected DatabaseSynchronizationHelper Helper
    {
      get { return Container.Resolve<DatabaseSynchronizationHelper>(); }
    }

    public void Run(DataSynchronization synchronization)
    {
      IList<DataComparisonObject> objects = synchronization.GetSynchronizedObjects();
      IDictionary<IDbTable, IList<IDbColumn>> keyMap = synchronization.GetKeyColumnsMap(objects);
      List<string> disable = GetSwitchStatements(synchronization, keyMap, false);
      IList<string> dml = synchronization.GenerateDml(objects);
      List<string> enable = GetSwitchStatements(synchronization, keyMap, true);
      enable.Reverse();
      Plan = CreatePlan(synchronization, keyMap);
      Execute(synchronization, NotEmpty(disable), NotEmpty(dml), NotEmpty(enable));
    }

    private static IList<string> NotEmpty(IEnumerable<string> statements)
    {
      return statements.Where(s => !string.IsNullOrEmpty(s)).ToList();
    }

    /// <summary>
    /// The action plan of the last run.
    /// </summary>
    public DataPlanSynchronizationStrategy Plan { get; private set; }

    private DataPlanSynchronizationStrategy CreatePlan(DataSynchronization synchronization, IDictionary<IDbTable, IList<IDbColumn>> keyMap)
    {
      DataSynchronizationOptionGroup options = synchronization.Options.SynchronizationOptions;
      List<string> types = new List<string>();
      if (options.DisableForeignKeys)
        types.Add("ForeignKey");
      if (options.DisableDmlTriggers)
        types.Add("Trigger");
      if (options.DropKeys)
        types.Add("Key");
      if (options.DisableCheckConstraints)
        types.Add("CheckConstraint");
      if (options.IsOptionSupported("DisableRules") && options.GetValue<bool>("DisableRules"))
        types.Add("Rule");
      DataPlanSynchronizationStrategy plan = Container.Resolve<DataPlanSynchronizationStrategy>();
      plan.Initialize(Container.Resolve<IDataSerializer>());
      foreach (string type in types)
        plan.DisableObjects(type, keyMap);
      types.Reverse();
      foreach (string type in types)
        plan.EnableObjects(type, keyMap);
      return plan;
    }

    /// <summary>
    /// Writes or runs the statements that switch objects off, the DML, and those that switch them on.
    /// </summary>
    protected abstract void Execute(DataSynchronization synchronization, IList<string> disable, IList<string> dml, IList<string> enable);

    private List<string> GetSwitchStatements(DataSynchronization synchronization, IDictionary<IDbTable, IList<IDbColumn>> keyMap, bool enable)
    {
      DataSynchronizationOptionGroup options = synchronization.Options.SynchronizationOptions;
      DatabaseSynchronizationHelper helper = Helper;
      List<string> result = new List<string>();
      List<IDbTable> tables = keyMap.Keys.ToList();
      // Foreign keys are switched off first and on last.
      if (options.DisableForeignKeys && !enable)
        result.AddRange(helper.EnableForeignKeys(ForeignKeys(synchronization, tables), false, options));
      if (options.DisableDmlTriggers)
      {
        IList<KeyValuePair<IDbTable, IList<string>>> triggers = helper.EnableDmlTriggers(tables, enable, options);
        if (triggers != null)
          result.AddRange(triggers.SelectMany(t => t.Value));
      }
      if (options.DropKeys)
        result.AddRange(helper.EnableKeys(keyMap, enable, options).SelectMany(t => t.Value));
      if (options.DisableCheckConstraints)
        result.AddRange(helper.EnableCheckConstraints(tables, enable, options).SelectMany(t => t.Value));
      AddSwitchStatements(result, tables, enable, options);
      if (options.DisableForeignKeys && enable)
      {
        List<string> keys = helper.EnableForeignKeys(ForeignKeys(synchronization, tables), true, options).ToList();
        keys.Reverse();
        result.InsertRange(0, keys);
      }
      return result;
    }

    /// <summary>
    /// Provider statements switched with the others (rules ...).
    /// </summary>
    protected virtual void AddSwitchStatements(IList<string> statements, ICollection<IDbTable> tables, bool enable, IOptionGroup options)
    {
    }

    /// <summary>
    /// The target's foreign keys of the synchronized tables and those that refer to them.
    /// </summary>
    private static IList<IDbForeignKey> ForeignKeys(DataSynchronization synchronization, IList<IDbTable> tables)
    {
      List<IDbForeignKey> result = new List<IDbForeignKey>();
      foreach (DataComparisonObject item in synchronization.ComparisonResult.Objects)
      {
        foreach (DbForeignKey key in item.Target.Constraints.OfType<DbForeignKey>())
        {
          bool refers = tables.Any(t => DataSynchronization.Refers(key, t));
          if ((tables.Contains(item.Target) || refers) && !result.Contains(key))
            result.Add(key);
        }
      }
      return result;
    }

    /// <summary>
    /// The statements as a script, written by the provider's script builder: a header with the action
    /// plan, then the statements in a transaction when the options ask.
    /// </summary>
    public string GetScript(DataSynchronization synchronization, IList<string> disable, IList<string> dml, IList<string> enable)
    {
      IScriptBuilder builder = Container.Resolve<IScriptBuilder>();
      builder.Output = new StringWriter(CultureInfo.InvariantCulture);
      builder.ProcessComment(string.Format(CultureInfo.InvariantCulture, "Synchronization script: {0} -> {1}", synchronization.SourceProvider.DatabaseName, synchronization.TargetProvider.DatabaseName));
      if (Plan != null)
        foreach (ActionPlanGroup group in Plan.Groups)
        {
          builder.ProcessComment(string.Format(CultureInfo.InvariantCulture, "{0} ({1})", group.Text, group.Count));
          foreach (string item in group.Items)
            builder.ProcessComment("  " + item);
        }
      bool transaction = synchronization.Options.SynchronizationOptions.UseTransaction;
      if (transaction)
        builder.StartTransaction();
      string begin = Helper.BeginCommit();
      if (!string.IsNullOrEmpty(begin))
        builder.ProcessCustomStatement(begin);
      foreach (string statement in disable)
        builder.ProcessDdlStatement(statement);
      foreach (string statement in dml)
        builder.ProcessDmlStatement(statement);
      foreach (string statement in enable)
        builder.ProcessDdlStatement(statement);
      string end = Helper.EndCommit();
      if (!string.IsNullOrEmpty(end))
        builder.ProcessCustomStatement(end);
      if (transaction)
        builder.Commit();
      return builder.Output.ToString();
    }
  }

  /// <summary>
  /// Writes the synchronization script to the synchronization's file.
  /// </summary>
  public class DataFileSynchronizationStrategy : DataSynchronizationStrategy
  {
    public DataFileSynchronizationStrategy(IIocContainer container)
      : base(container)
    {
    }

    protected override void Execute(DataSynchronization synchronization, IList<string> disable, IList<string> dml, IList<string> enable)
    {
      File.WriteAllText(synchronization.FileName, GetScript(synchronization, disable, dml, enable));
    }
  }

  /// <summary>
  /// Runs the synchronization statements on the target, in one transaction when the options ask.
  /// </summary>
  public class DataDirectSynchronizationStrategy : DataSynchronizationStrategy
  {
    public DataDirectSynchronizationStrategy(IIocContainer container)
      : base(container)
    {
    }

    protected override void Execute(DataSynchronization synchronization, IList<string> disable, IList<string> dml, IList<string> enable)
    {
      IEnumerable<string> statements = disable.Concat(dml).Concat(enable);
      IDataConnectionSupport connectionSupport = synchronization.TargetProvider.ConnectionSupport;
      connectionSupport.Open();
      IDbConnectionExtension connection = connectionSupport.LockIDbConnection();
      try
      {
        IDbTransaction transaction = synchronization.Options.SynchronizationOptions.UseTransaction ? connection.BeginTransaction() : null;
        try
        {
          foreach (string statement in statements)
          {
            IDbCommandExtension command = connectionSupport.CreateCommand(statement);
            command.Connection = connection;
            command.Transaction = transaction;
            command.ExecuteNonQuery();
          }
          if (transaction != null)
            transaction.Commit();
        }
        catch
        {
          if (transaction != null)
            transaction.Rollback();
          throw;
        }
      }
      finally
      {
        connectionSupport.UnlockIDbConnection(connection);
      }
    }
  }

  /// <summary>
  /// The statements that switch triggers, keys, foreign keys and checks off and on around a
  /// synchronization; a provider writes them.
  /// </summary>
  public class DatabaseSynchronizationHelper
  {
    public DatabaseSynchronizationHelper(IIocContainer container)
    {
      Container = container;
    }

    protected IIocContainer Container { get; private set; }

    public virtual string GenerateCreateBackupPath(string path, IOptionGroup options, IServerInformation serverInformation)
    {
      return string.Empty;
    }

    public virtual string GenerateBackup(string databaseName, string path, IOptionGroup options, IServerInformation serverInformation)
    {
      return string.Empty;
    }

    /// <summary>
    /// Statements a provider writes at the start and end of the script besides the script
    /// builder's transaction frame; none by default.
    /// </summary>
    public virtual string BeginCommit()
    {
      return string.Empty;
    }

    public virtual string EndCommit()
    {
      return string.Empty;
    }

    public virtual string Rollback()
    {
      return string.Empty;
    }

    public virtual IList<KeyValuePair<IDbTable, IList<string>>> EnableDmlTriggers(ICollection<IDbTable> processingObjects, bool enable, IOptionGroup options)
    {
      return null;
    }

    public virtual IDictionary<IDbTable, IList<string>> EnableCheckConstraints(ICollection<IDbTable> processingObjects, bool enable, IOptionGroup options)
    {
      return new Dictionary<IDbTable, IList<string>>();
    }

    public virtual IDictionary<IDbTable, IList<string>> EnableKeys(IDictionary<IDbTable, IList<IDbColumn>> tableKeyColumnsMap, bool enable, IOptionGroup options)
    {
      return new Dictionary<IDbTable, IList<string>>();
    }

    public IList<string> EnableForeignKeys(IEnumerable<IDbForeignKey> foreignKeys, bool enable, IOptionGroup options)
    {
      List<string> statements = new List<string>();
      foreach (IDbForeignKey foreignKey in foreignKeys)
        GetFKText(statements, foreignKey, enable, options);
      return statements;
    }

    protected virtual void GetFKText(IList<string> statements, IDbForeignKey foreignKey, bool enabled, IOptionGroup options)
    {
    }

    /// <summary>
    /// A unique index may be dropped unless it is the key the rows are matched on (its columns
    /// are exactly the processed columns).
    /// </summary>
    public static bool CanDisableKey(IDbIndex index, IList<IDbColumn> processedColumns)
    {
      DbIndex dbIndex = index as DbIndex;
      if (dbIndex == null || !dbIndex.Unique)
        return false;
      HashSet<string> columns = new HashSet<string>(dbIndex.Columns.Cast<IDbColumn>().Select(c => c.Name));
      return !columns.SetEquals(processedColumns.Select(c => c.Name));
    }
  }
}
