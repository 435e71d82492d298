using System.Collections.Generic;
using System.Linq;
using System.Text;
using Devart.Shell;
using Devart.Shell.Common.OptionGroup;

namespace Devart.DbForge.Compare
{
  /// <summary>
  /// The arguments of the compare command besides the option groups' options.
  /// </summary>
  public class CompareCommandLineArguments
  {
    public const string Source = "source";
    public const string Target = "target";
    public const string Report = "report";
    public const string ReportFormat = "reportformat";
    public const string Sync = "sync";
    public const string CompFile = "compfile";

    public virtual IList<string> Names
    {
      get { return new[] { Source, Target, Report, ReportFormat, Sync, CompFile }; }
    }
  }

  /// <summary>
  /// Registers the console-mode runner of the compare command in the root container.
  /// </summary>
  [IocRegistration]
  public class CompareIocRegistration : IIocModuleRegistration
  {
    public void Register(IIocContainerBuilder builder)
    {
      if (ServiceManager.Features.IsAvailable("DataComparerCommandLine"))
        builder.RegisterSingletone<CompareCommandLineProvider, IConsoleModeRunner>();
    }
  }
}

namespace Devart.DbForge.Compare.ConsoleMode.Description
{
  /// <summary>
  /// The usage text of the compare command: its arguments and the options of the comparison and
  /// synchronization option groups.
  /// </summary>
  public class DescriptionProvider
  {
    public DescriptionProvider(IIocContainer container)
    {
      Container = container;
    }

    protected IIocContainer Container { get; private set; }

    public virtual string GetUsage()
    {
      IDataComparisonOptions options = Container.Resolve<IDataComparisonOptions>();
      StringBuilder builder = new StringBuilder();
      builder.AppendLine("Usage: /" + CompareCommandLineProvider.Command + " /source:<connection string> /target:<connection string> [/compfile:<file.dcomp>] [/report:<file> [/reportformat:PlainText|Txt|Html]] [/sync[:<script file>]] [/<option>:Yes|No|<value> ...]");
      builder.AppendLine("  /sync:<file> writes a synchronization script; /sync alone synchronizes the target.");
      builder.AppendLine("  /compfile:<file.dcomp> compares as the saved comparison does, on the source and target given.");
      builder.AppendLine("Comparison options: " + string.Join(", ", OptionGroupInfo.FromType(options.ComparisonOptions.GetType()).Options.Select(o => o.MemberInfo.Name)));
      builder.AppendLine("Synchronization options: " + string.Join(", ", OptionGroupInfo.FromType(options.SynchronizationOptions.GetType()).Options.Select(o => o.MemberInfo.Name)));
      builder.Append("Exit codes: 0 no differences, 100 differences found, 1 error, 64 wrong arguments.");
      return builder.ToString();
    }
  }
}
