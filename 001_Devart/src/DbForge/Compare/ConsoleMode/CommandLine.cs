using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Devart.DbForge.Compare.Cache;
using Devart.Shell;
using Devart.Shell.Common.OptionGroup;

namespace Devart.DbForge.Compare
{
  /// <summary>
  /// One argument of the command line: /name or /name:value.
  /// </summary>
  public interface ICommandLineOption
  {
    string Name { get; }

    string Value { get; }
  }

  public class CommandLineOption : ICommandLineOption
  {
    public CommandLineOption(string name, string value)
    {
      Name = name;
      Value = value;
    }

    public string Name { get; private set; }

    public string Value { get; private set; }

    /// <summary>
    /// "/name:value" (or "-name:value"); the value may be quoted.
    /// </summary>
    public static CommandLineOption Parse(string argument)
    {
      if (string.IsNullOrEmpty(argument) || (argument[0] != '/' && argument[0] != '-'))
        return null;
      string text = argument.Substring(1);
      int colon = text.IndexOf(':');
      if (colon < 0)
        return new CommandLineOption(text, null);
      string value = text.Substring(colon + 1);
      if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
        value = value.Substring(1, value.Length - 2);
      return new CommandLineOption(text.Substring(0, colon), value);
    }
  }

  /// <summary>
  /// Runs the compare command of the command line (registered as the shell's console-mode runner):
  /// reads the arguments and hands them to the worker of the comparison service's container.
  /// </summary>
  public class CompareCommandLineProvider : IConsoleModeRunner
  {
    public const string Command = "datacompare";

    public CompareCommandLineProvider(IIocContainer container)
    {
    }

    public TextWriter Output { get; set; }

    public TextWriter Error { get; set; }

    public int Run(string[] arguments)
    {
      TextWriter error = Error ?? Console.Error;
      Dictionary<string, ICommandLineOption> options = new Dictionary<string, ICommandLineOption>(StringComparer.OrdinalIgnoreCase);
      string bad = null;
      for (int i = 0; i < arguments.Length; i++)
      {
        CommandLineOption option = CommandLineOption.Parse(arguments[i]);
        if (option == null || (i == 0) != string.Equals(option.Name, Command, StringComparison.OrdinalIgnoreCase) || options.ContainsKey(option.Name))
        {
          bad = arguments[i];
          break;
        }
        options.Add(option.Name, option);
      }
      IComparisonService service = ServiceManager.GetService<IComparisonService>();
      if (bad != null || service == null)
      {
        error.WriteLine(bad == null ? "The data comparison is not available." : string.Format(CultureInfo.InvariantCulture, "Invalid argument: {0}", bad));
        error.WriteLine(Usage(service));
        return CompareCommandLineWorker.UsageErrorCode;
      }
      options.Remove(Command);
      CompareCommandLineWorker worker = service.Container.Resolve<CompareCommandLineWorker>(this);
      return worker.Run(options);
    }

    public string Usage(IComparisonService service)
    {
      if (service == null)
        return "Usage: /" + Command + " /source:<connection string> /target:<connection string> [options]";
      return service.Container.Resolve<ConsoleMode.Description.DescriptionProvider>().GetUsage();
    }
  }

  /// <summary>
  /// Compares the source and target the arguments name (as the saved comparison /compfile names
  /// does) with the options they set, writes the report, synchronizes to a script file (/sync:file)
  /// or directly (/sync), and returns the exit code: 0 no differences, 100 differences found, 1 an
  /// error, 64 a wrong argument.
  /// </summary>
  public class CompareCommandLineWorker
  {
    public const int NoDifferencesCode = 0;
    public const int ErrorCode = 1;
    public const int UsageErrorCode = ShellHost.UsageErrorCode;
    public const int DifferencesFoundCode = 100;

    protected ComparisonType comparisonType = ComparisonType.Data;
    protected IIocContainer factory;
    private readonly CompareCommandLineProvider provider;

    public CompareCommandLineWorker(IIocContainer container, CompareCommandLineProvider provider)
    {
      factory = container;
      this.provider = provider;
    }

    protected ReportBuilder ReportBuilder { get; private set; }

    private TextWriter Output
    {
      get { return provider.Output ?? Console.Out; }
    }

    private TextWriter Error
    {
      get { return provider.Error ?? Console.Error; }
    }

    public int Run(IDictionary<string, ICommandLineOption> arguments)
    {
      CompareCommandLineArguments known = factory.Resolve<CompareCommandLineArguments>();
      IDataComparisonOptions options = factory.Resolve<IDataComparisonOptions>();
      List<OptionInfo> comparisonOptions = OptionGroupInfo.FromType(options.ComparisonOptions.GetType()).Options.ToList();
      List<OptionInfo> synchronizationOptions = OptionGroupInfo.FromType(options.SynchronizationOptions.GetType()).Options.ToList();
      foreach (ICommandLineOption argument in arguments.Values)
      {
        bool isKnown = known.Names.Contains(argument.Name, StringComparer.OrdinalIgnoreCase)
          || comparisonOptions.Concat(synchronizationOptions).Any(o => string.Equals(o.MemberInfo.Name, argument.Name, StringComparison.OrdinalIgnoreCase));
        if (!isKnown)
          return UsageError(string.Format(CultureInfo.InvariantCulture, "Unknown option: /{0}", argument.Name));
      }
      ICommandLineOption source, target, report, reportFormat, sync, compFile;
      arguments.TryGetValue(CompareCommandLineArguments.Source, out source);
      arguments.TryGetValue(CompareCommandLineArguments.Target, out target);
      arguments.TryGetValue(CompareCommandLineArguments.Report, out report);
      arguments.TryGetValue(CompareCommandLineArguments.ReportFormat, out reportFormat);
      arguments.TryGetValue(CompareCommandLineArguments.Sync, out sync);
      arguments.TryGetValue(CompareCommandLineArguments.CompFile, out compFile);
      if (source == null || string.IsNullOrEmpty(source.Value) || target == null || string.IsNullOrEmpty(target.Value))
        return UsageError("Both /source and /target connections are required.");
      ReportType reportType = ReportType.PlainText;
      if (reportFormat != null && (!Enum.GetNames(typeof(ReportType)).Contains(reportFormat.Value, StringComparer.OrdinalIgnoreCase) || !Enum.TryParse(reportFormat.Value, true, out reportType)))
        return UsageError(string.Format(CultureInfo.InvariantCulture, "Unknown report format: {0}", reportFormat.Value));
      ComparisonReportFormatHelper formatHelper = factory.Resolve<ComparisonReportFormatHelper>();
      formatHelper.Initialize(comparisonType);
      if (reportType == ReportType.None || (formatHelper.OptionGroup.EnabledReports & reportType) != reportType)
        return UsageError(string.Format(CultureInfo.InvariantCulture, "The report format {0} is not available.", reportType));
      ReportBuilder = new ReportBuilder(report == null ? null : report.Value);
      ICommandLineOption invalid = SetOptions(arguments, options, sync != null);
      if (invalid != null)
        return UsageError(string.Format(CultureInfo.InvariantCulture, "Invalid value: /{0}:{1}", invalid.Name, invalid.Value));

      try
      {
        if (sync == null)
          AnalyzeSynchronizationArguments(arguments);

        DatabaseMetadataProvider sourceProvider = CreateProvider(source.Value);
        DatabaseMetadataProvider targetProvider = CreateProvider(target.Value);
        IDataComparison comparison = factory.Resolve<IDataComparison>();
        DataCompareSerializer serializer = factory.Resolve<DataCompareSerializer>();
        if (compFile != null)
        {
          // The saved comparison (its options, custom queries, objects) on the connections given:
          // the document names the source's connection first, then the target's.
          Queue<IDataConnectionSupport> connections = new Queue<IDataConnectionSupport>(new[] { sourceProvider.ConnectionSupport, targetProvider.ConnectionSupport });
          DataComparison document = serializer.Load(compFile.Value, (connectionString, database) => connections.Dequeue());
          options = document.Options;
          SetOptions(arguments, options, sync != null);
          comparison = document;
        }
        comparison.Initialize(sourceProvider, targetProvider, options);
        Output.WriteLine("Comparing {0} with {1}...", sourceProvider.DatabaseName, targetProvider.DatabaseName);
        comparison.Compare();
        if (compFile != null)
        {
          serializer.ApplyObjects(compFile.Value, (DataComparison)comparison);
          foreach (DataComparisonObject item in comparison.Objects.Where(o => o.Included && o.Result == null))
            ((DataComparison)comparison).CompareObject(item);
        }
        foreach (DataComparisonObject item in comparison.Objects.Where(o => o.Result != null))
          Output.WriteLine("{0}: only in source {1}, only in target {2}, different {3}, identical {4}", item, item.Result.OnlyInSource.Count,
            item.Result.OnlyInTarget.Count, item.Result.Different.Count, item.Result.EqualCount);
        bool differences = comparison.HasDifferences;

        if (report != null)
        {
          AddConnectionRecords(sourceProvider, "Source", true);
          AddConnectionRecords(targetProvider, "Target", false);
          formatHelper.OptionGroup.ReportType = reportType;
          formatHelper.OptionGroup.FileName = report.Value;
          GenerateComparisonReport(formatHelper.OptionGroup, comparison);
          Output.WriteLine("Report written to {0}", report.Value);
        }

        if (sync != null && differences)
        {
          IDataSynchronization synchronization = factory.Resolve<IDataSynchronization>();
          synchronization.Initialize((DataComparison)comparison, options, sourceProvider, targetProvider);
          options.SynchronizationOptions.SynchronizeType = string.IsNullOrEmpty(sync.Value) ? SynchronizeType.ToDestination : SynchronizeType.ToFile;
          synchronization.FileName = sync.Value;
          StartSynchronize(synchronization, comparison);
          Output.WriteLine(string.IsNullOrEmpty(sync.Value) ? "The target was synchronized." : "Synchronization script written to " + sync.Value);
        }
        return differences ? DifferencesFoundCode : NoDifferencesCode;
      }
      catch (Exception e)
      {
        Error.WriteLine("Error: {0}", e.Message);
        Tracer.WriteException(e);
        return ErrorCode;
      }
    }

    /// <summary>
    /// Sets the options the arguments give (the synchronization options only with /sync); returns
    /// the argument whose value its option does not take, null when all are taken.
    /// </summary>
    private ICommandLineOption SetOptions(IDictionary<string, ICommandLineOption> arguments, IDataComparisonOptions options, bool synchronize)
    {
      IOptionGroup[] groups = synchronize ? new IOptionGroup[] { options.ComparisonOptions, options.SynchronizationOptions } : new IOptionGroup[] { options.ComparisonOptions };
      foreach (IOptionGroup group in groups)
        foreach (OptionInfo info in OptionGroupInfo.FromType(group.GetType()).Options)
        {
          ICommandLineOption argument = Find(arguments, info);
          try
          {
            if (argument != null)
              SetOptionValue(group, info, argument);
          }
          catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
          {
            return argument;
          }
        }
      return null;
    }

    private static ICommandLineOption Find(IDictionary<string, ICommandLineOption> arguments, OptionInfo info)
    {
      ICommandLineOption argument;
      return arguments.TryGetValue(info.MemberInfo.Name, out argument) ? argument : null;
    }

    private int UsageError(string message)
    {
      Error.WriteLine(message);
      Error.WriteLine(factory.Resolve<ConsoleMode.Description.DescriptionProvider>().GetUsage());
      return UsageErrorCode;
    }

    private DatabaseMetadataProvider CreateProvider(string connectionString)
    {
      IDataConnectionSupport connectionSupport = factory.Resolve<IDataConnectionSupport>();
      connectionSupport.ConnectionString = connectionString;
      DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
      object database;
      builder.TryGetValue("Database", out database);
      return factory.Resolve<DatabaseMetadataProvider>(Convert.ToString(database, CultureInfo.InvariantCulture), connectionSupport);
    }

    /// <summary>
    /// Adds the source's or target's connection to the report header.
    /// </summary>
    protected virtual void AddConnectionRecords(DatabaseMetadataProvider source, string sourcePrefix, bool isSource)
    {
      ReportBuilder.AddRecord("MainHeader", sourcePrefix, CompareSR.CmdLineDatabase, "=", source.DatabaseName);
    }

    /// <summary>
    /// Called without a synchronization: the synchronization options given do not apply.
    /// </summary>
    protected virtual void AnalyzeSynchronizationArguments(IDictionary<string, ICommandLineOption> arguments)
    {
    }

    protected virtual void StartSynchronize(IStorageSynchronization synchronization, IStorageComparison comparison)
    {
      synchronization.Synchronize();
    }

    protected virtual void SetOptionValue(IOptionGroup optionGroup, OptionInfo optionInfo, ICommandLineOption optionField)
    {
      optionGroup.SetValue(optionInfo.MemberInfo.Name, GetOptionValueByArgument(optionField));
    }

    /// <summary>
    /// /name and /name:yes (true, on) give true, /name:no (false, off) false; other values are
    /// given as text.
    /// </summary>
    protected object GetOptionValueByArgument(ICommandLineOption optionField)
    {
      string value = optionField.Value;
      if (string.IsNullOrEmpty(value))
        return true;
      switch (value.ToLowerInvariant())
      {
        case "yes":
        case "true":
        case "on":
          return true;
        case "no":
        case "false":
        case "off":
          return false;
        default:
          return value;
      }
    }

    protected virtual void GenerateComparisonReport(ComparisonReportOptionGroup reportOptions, IStorageComparison comparison)
    {
      ReportBuilder.RenderReport(new DataComparisonReportRenderer(reportOptions, (DataComparison)comparison, factory.Resolve<IDataSerializer>(), factory.Resolve<IDmlGenerator>()));
    }
  }
}

namespace Devart.DbForge.Compare.ConsoleMode
{
  public class CompareCommandLineParameters
  {
    public ComparisonType ComparisonType { get; set; }

    /// <summary>
    /// The connections of its source and target are written when no connection string is given.
    /// </summary>
    public IDataSynchronization Synchronization { get; set; }

    public string SourceConnectionString { get; set; }

    public string TargetConnectionString { get; set; }

    public IOptionGroup DefaultComparisonOptions { get; set; }

    public IOptionGroup ComparisonOptions { get; set; }

    public IOptionGroup DefaultSynchronizationOptions { get; set; }

    public IOptionGroup SynchronizationOptions { get; set; }

    public string SyncFile { get; set; }

    public SynchronizeType SynchronizeType { get; set; }

    public string CompFile { get; set; }

    public ComparisonReportFormatHelper ReportFormatHelper { get; set; }
  }

}

namespace Devart.DbForge.Compare
{
  using Devart.DbForge.Compare.ConsoleMode;

  /// <summary>
  /// Writes the command line of a comparison (and synchronization) that console mode runs: the
  /// connections, the saved comparison, the options that differ from their defaults, the report and
  /// the synchronization.
  /// </summary>
  public class CompareCommandLineGenerator
  {
    public CompareCommandLineGenerator(IIocContainer conatiner, CompareCommandLineParameters parameters)
    {
      Container = conatiner;
      Parameters = parameters;
    }

    protected IIocContainer Container { get; private set; }

    public CompareCommandLineParameters Parameters { get; private set; }

    public IServerInformation ServerInformation { get; set; }

    protected virtual bool NeedToAppendOption(ComparisonType comparisonType, string option, IOptionGroup options, IServerInformation serverInformation)
    {
      return options.IsOptionSupported(option);
    }

    public string Generate()
    {
      StringBuilder builder = new StringBuilder("/" + CompareCommandLineProvider.Command);
      IDataSynchronization synchronization = Parameters.Synchronization;
      Append(builder, CompareCommandLineArguments.Source, Parameters.SourceConnectionString ?? synchronization.SourceProvider.ConnectionSupport.ConnectionString);
      Append(builder, CompareCommandLineArguments.Target, Parameters.TargetConnectionString ?? synchronization.TargetProvider.ConnectionSupport.ConnectionString);
      if (!string.IsNullOrEmpty(Parameters.CompFile))
        Append(builder, CompareCommandLineArguments.CompFile, Parameters.CompFile);
      AppendOptions(builder, Parameters.ComparisonOptions, Parameters.DefaultComparisonOptions);
      ComparisonReportFormatHelper report = Parameters.ReportFormatHelper;
      if (report != null && !string.IsNullOrEmpty(report.OptionGroup.FileName))
      {
        Append(builder, CompareCommandLineArguments.Report, report.OptionGroup.FileName);
        Append(builder, CompareCommandLineArguments.ReportFormat, report.OptionGroup.ReportType.ToString());
      }
      if (synchronization != null)
      {
        AppendOptions(builder, Parameters.SynchronizationOptions, Parameters.DefaultSynchronizationOptions);
        if (Parameters.SynchronizeType == SynchronizeType.ToDestination)
          builder.Append(" /" + CompareCommandLineArguments.Sync);
        else
          Append(builder, CompareCommandLineArguments.Sync, Parameters.SyncFile);
      }
      return builder.ToString();
    }

    private void AppendOptions(StringBuilder builder, IOptionGroup options, IOptionGroup defaults)
    {
      if (options == null)
        return;
      foreach (OptionInfo info in OptionGroupInfo.FromType(options.GetType()).Options)
      {
        string name = info.MemberInfo.Name;
        if (name == "SynchronizeType" || name == "SynchronizationFileName" || !NeedToAppendOption(Parameters.ComparisonType, name, options, ServerInformation))
          continue;
        object value = options.GetValue(name);
        if (defaults != null && Equals(value, defaults.GetValue(name)))
          continue;
        Append(builder, name, value is bool ? ((bool)value ? "Yes" : "No") : Convert.ToString(value, CultureInfo.InvariantCulture));
      }
    }

    private static void Append(StringBuilder builder, string name, string value)
    {
      builder.Append(" /").Append(name).Append(':');
      if (value != null && value.IndexOfAny(new[] { ' ', ';', '"' }) >= 0)
        builder.Append('"').Append(value.Replace("\"", "\\\"")).Append('"');
      else
        builder.Append(value);
    }
  }
}

namespace Devart.DbForge.Compare.CommadLineSettingsEditor
{
  using Devart.DbForge.Compare.ConsoleMode;

  /// <summary>
  /// Gives the command-line settings editor the command line of a comparison, written by the
  /// provider's generator.
  /// </summary>
  public class ComparisonCmdEditorBuilder
  {
    public ComparisonCmdEditorBuilder(IIocContainer container, CompareCommandLineParameters parameters)
    {
      Container = container;
      Parameters = parameters;
    }

    protected IIocContainer Container { get; private set; }

    public CompareCommandLineParameters Parameters { get; private set; }

    public virtual string Build()
    {
      return Container.Resolve<CompareCommandLineGenerator>(Parameters).Generate();
    }
  }
}
