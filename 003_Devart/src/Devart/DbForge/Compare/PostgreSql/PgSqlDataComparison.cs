using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Devart.Shell;

namespace Devart.DbForge.Compare.PostgreSql
{
  /// <summary>
  /// A data comparison of two PostgreSQL databases; its mapper maps objects within the mapped
  /// schema pairs.
  /// </summary>
  public class PgSqlDataComparison : DataComparison
  {
    public PgSqlDataComparison(IIocContainer container)
      : base(container)
    {
    }

    protected override DataComparisonObjectMapper CreateMapper()
    {
      DataComparisonObjectMapper mapper = base.CreateMapper();
      PgSqlComparisonObjectMapper pgMapper = mapper as PgSqlComparisonObjectMapper;
      if (pgMapper != null)
        pgMapper.SchemaMapping = SchemaMapping;
      return mapper;
    }
  }

  public class PgSqlDataSynchronization : DataSynchronization
  {
    public PgSqlDataSynchronization(IIocContainer container)
      : base(container)
    {
    }
  }

  public class PgSqlColumnComparisonObject : ColumnComparisonObject
  {
    public PgSqlColumnComparisonObject(IIocContainer container)
      : base(container)
    {
    }
  }

  /// <summary>
  /// The synchronization options of PostgreSQL: rules can be switched off as well.
  /// </summary>
  [OptionGroup(Name = "PgSqlDataSynchronization")]
  public class PgSqlDataSynchronizationOptionGroup : DataSynchronizationOptionGroup
  {
    [DefaultValue(false)]
    public bool DisableRules { get; set; }
  }

  /// <summary>
  /// Cache data-type codes of PostgreSQL values.
  /// </summary>
  public enum PgSqlDataType
  {
    PgSqlVarbit = 100,
    PgSqlArray,
    PgSqlTime,
    PgSqlInet,
    PgSqlMacAddr,
    PgSqlInterval,
    PgSqlInt4Range,
    PgSqlInt8Range,
    PgSqlNumRange,
    PgSqlTsRange,
    PgSqlTstzRange,
    PgSqlDateRange
  }

  public class PgSqlServerCompareCommandLineArguments : CompareCommandLineArguments
  {
  }

  public class CommandLineDescriptionProvider : ConsoleMode.Description.DescriptionProvider
  {
    public CommandLineDescriptionProvider(IIocContainer container)
      : base(container)
    {
    }
  }
}

namespace FileSynchronization
{
  using Devart.DbForge;
  using Devart.DbForge.Compare;
  using Devart.DbForge.Compare.PostgreSql;

  /// <summary>
  /// Writes the script to a file; rules are switched with the other objects when the options ask.
  /// </summary>
  public class FileRuleSynchronizationStrategy : DataFileSynchronizationStrategy
  {
    public FileRuleSynchronizationStrategy(IIocContainer container)
      : base(container)
    {
    }

    protected override void AddSwitchStatements(IList<string> statements, ICollection<IDbTable> tables, bool enable, IOptionGroup options)
    {
      Redshift.RulesSwitch.Add(Helper, statements, tables, enable, options);
    }
  }
}

namespace DirectSynchronization
{
  using Devart.DbForge;
  using Devart.DbForge.Compare;

  /// <summary>
  /// Runs the statements on the target; rules are switched with the other objects when the options
  /// ask.
  /// </summary>
  public class DirectDmlTriggerSynchronizationStrategy : DataDirectSynchronizationStrategy
  {
    public DirectDmlTriggerSynchronizationStrategy(IIocContainer container)
      : base(container)
    {
    }

    protected override void AddSwitchStatements(IList<string> statements, ICollection<IDbTable> tables, bool enable, IOptionGroup options)
    {
      Redshift.RulesSwitch.Add(Helper, statements, tables, enable, options);
    }
  }
}

namespace Redshift
{
  using Devart.DbForge;
  using Devart.DbForge.Compare;
  using Devart.DbForge.Compare.PostgreSql;

  internal static class RulesSwitch
  {
    public static void Add(DatabaseSynchronizationHelper helper, IList<string> statements, ICollection<IDbTable> tables, bool enable, IOptionGroup options)
    {
      PgSqlDatabaseSynchronizationHelper pgHelper = helper as PgSqlDatabaseSynchronizationHelper;
      if (pgHelper == null || !options.IsOptionSupported("DisableRules") || !options.GetValue<bool>("DisableRules") || tables.Count == 0)
        return;
      IList<KeyValuePair<IDbTable, IList<string>>> rules = pgHelper.EnableRules(tables, enable, options, tables.First().ServerInformation);
      if (rules != null)
        foreach (string statement in rules.SelectMany(r => r.Value))
          statements.Add(statement);
    }
  }

  /// <summary>
  /// Which object types a synchronization plan switches on this server. Every type is supported on
  /// PostgreSQL; only Amazon Redshift (a server this program does not connect to) lacks some.
  /// </summary>
  internal class RedshiftSupportChecker
  {
    private readonly DataPlanSynchronizationStrategy strategy;

    public RedshiftSupportChecker(DataPlanSynchronizationStrategy strategy)
    {
      this.strategy = strategy;
    }

    public bool IsObjectTypeSupported(string objectType)
    {
      return true;
    }
  }
}
