using System;
using System.ComponentModel;
using Devart.Shell;

namespace Devart.DbForge.Compare
{
  /// <summary>
  /// What a data comparison maps and how it compares values.
  /// </summary>
  [OptionGroup(Name = "DataComparison")]
  public class DataComparisonOptionGroup : OptionGroup
  {
    [DefaultValue(false)]
    public virtual bool IgnoreBlobColumns { get; set; }

    [DefaultValue(true)]
    public bool HideSystemSchemas { get; set; }

    /// <summary>
    /// Tables, views and columns are matched by name regardless of case.
    /// </summary>
    [DefaultValue(true)]
    public bool IgnoreCaseInNames { get; set; }

    /// <summary>
    /// Character values that differ only in case are equal.
    /// </summary>
    [DefaultValue(false)]
    public bool IgnoreCase { get; set; }

    [DefaultValue(false)]
    public bool IgnoreLeadingSpaces { get; set; }

    [DefaultValue(false)]
    public bool IgnoreTrailingSpaces { get; set; }

    [DefaultValue(false)]
    public bool RoundFloatTypes { get; set; }

    [DefaultValue(2)]
    public int RoundFloatTypesUpTo { get; set; }

    [DefaultValue(true)]
    public bool IgnoreComputedColumns { get; set; }

    [DefaultValue(true)]
    public bool CompareViews { get; set; }
  }

  public class DataComparisonOptionGroupController : OptionGroupController
  {
  }

  public enum SynchronizeType
  {
    ToFile,
    ToDestination
  }

  /// <summary>
  /// What a data synchronization writes and what it switches off around the DML.
  /// </summary>
  [OptionGroup(Name = "DataSynchronization")]
  public class DataSynchronizationOptionGroup : OptionGroup
  {
    [DefaultValue(SynchronizeType.ToFile)]
    public SynchronizeType SynchronizeType { get; set; }

    /// <summary>
    /// The script file of a synchronization to a file.
    /// </summary>
    public string SynchronizationFileName { get; set; }

    [DefaultValue(true)]
    public bool InsertRecords { get; set; }

    [DefaultValue(true)]
    public bool UpdateRecords { get; set; }

    [DefaultValue(true)]
    public bool DeleteRecords { get; set; }

    [DefaultValue(false)]
    public bool DisableDmlTriggers { get; set; }

    // On by default: rows of tables that reference each other are deleted, updated and inserted
    // in an order the keys would refuse.
    [DefaultValue(true)]
    public bool DisableForeignKeys { get; set; }

    [DefaultValue(false)]
    public bool DropKeys { get; set; }

    [DefaultValue(false)]
    public bool DisableCheckConstraints { get; set; }

    [DefaultValue(true)]
    public bool UseTransaction { get; set; }
  }

  [Flags]
  public enum ReportType
  {
    None = 0,
    PlainText = 1,
    Txt = 2,
    Html = 4,
    Excel = 8,
    Pdf = 16,
    Statistics = 32,
    DataDifferences = 64,
    HtmlReport = 128,
    Synchronize = 256
  }

  [OptionGroup(Name = "ComparisonReport")]
  public class ComparisonReportOptionGroup : OptionGroup
  {
    [DefaultValue(ReportType.PlainText)]
    public ReportType ReportType { get; set; }

    [DefaultValue(ReportType.PlainText | ReportType.Txt | ReportType.Html)]
    public ReportType EnabledReports { get; set; }

    public string FileName { get; set; }
  }

  public interface IDataComparisonOptions
  {
    DataComparisonOptionGroup ComparisonOptions { get; }

    DataSynchronizationOptionGroup SynchronizationOptions { get; }
  }

  /// <summary>
  /// The comparison and synchronization options of one comparison, as the provider's container
  /// makes them; as an option group, an option is read from (and written to) the group that has it.
  /// </summary>
  public class DataComparisonOptions : IDataComparisonOptions, IOptionGroup
  {
    public DataComparisonOptions(IIocContainer container)
    {
      ComparisonOptions = container.Resolve<DataComparisonOptionGroup>();
      SynchronizationOptions = container.Resolve<DataSynchronizationOptionGroup>();
    }

    public DataComparisonOptionGroup ComparisonOptions { get; private set; }

    public DataSynchronizationOptionGroup SynchronizationOptions { get; private set; }

    private IOptionGroup GroupOf(string optionName)
    {
      return ComparisonOptions.IsOptionSupported(optionName) ? (IOptionGroup)ComparisonOptions : SynchronizationOptions;
    }

    public object GetValue(string optionName)
    {
      return GroupOf(optionName).GetValue(optionName);
    }

    public T GetValue<T>(string optionName)
    {
      return GroupOf(optionName).GetValue<T>(optionName);
    }

    public void SetValue(string optionName, object value)
    {
      GroupOf(optionName).SetValue(optionName, value);
    }

    public bool IsOptionSupported(string optionName)
    {
      return ComparisonOptions.IsOptionSupported(optionName) || SynchronizationOptions.IsOptionSupported(optionName);
    }

    public T GetDefaultValue<T>(string optionName)
    {
      return GroupOf(optionName).GetDefaultValue<T>(optionName);
    }
  }

  public class ComparisonReportFormatHelper
  {
    public ComparisonReportFormatHelper(IIocContainer container)
    {
      Container = container;
      OptionGroup = new ComparisonReportOptionGroup();
    }

    protected IIocContainer Container { get; private set; }

    public ComparisonReportOptionGroup OptionGroup { get; private set; }

    public virtual void Initialize(ComparisonType comparisonType)
    {
      OptionGroup.EnabledReports = ReportType.PlainText | ReportType.Txt | ReportType.Html;
    }
  }
}
