using System.Collections.Generic;
using Devart.Shell.Common;
using Devart.Shell.LanguageService;

namespace Devart.DbForge.LanguageService
{
  /// <summary>
  /// The code source of a SQL editor: its options and the commands it handles.
  /// </summary>
  public class Source : ICodeSource
  {
    private readonly ILanguageService languageService;
    private CommandTargetHelper commandTarget;

    public Source(ILanguageService languageService)
    {
      this.languageService = languageService;
      Options = SourceOptions.DbCommandTarget | SourceOptions.EnableOutlining;
    }

    public SourceOptions Options { get; set; }

    public ILanguageService LanguageService
    {
      get { return languageService; }
    }

    /// <summary>
    /// The commands of the source, registered on first use.
    /// </summary>
    public CommandTargetHelper CommandTarget
    {
      get
      {
        if (commandTarget == null)
        {
          commandTarget = new CommandTargetHelper();
          RegisterHandlers(commandTarget);
        }
        return commandTarget;
      }
    }

    protected virtual void RegisterHandlers(CommandTargetHelper helper)
    {
    }
  }

  /// <summary>
  /// Where a property of an object stands in its source.
  /// </summary>
  public class PropertyOffset
  {
  }

  /// <summary>
  /// Compares SQL sources and finds parts in them.
  /// </summary>
  public interface ISourceHelper
  {
    bool Compare(string source1, string source2, ICompareSettings compareSettings);

    string SimplifyExpression(string addedCode, bool wrapAnonymousStatement, bool emulateBitConstants);

    IEnumerable<PropertyOffset> GetSourceOffsets(DbObjectType objectType, string source);

    int[] GetSourceOffsets(string source, string delimiter);
  }
}
