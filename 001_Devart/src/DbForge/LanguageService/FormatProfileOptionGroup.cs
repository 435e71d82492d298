using Devart.Shell;

namespace Devart.DbForge.LanguageService
{
  /// <summary>
  /// The option group of a dialect's SQL format profiles, bound to the dialect's container.
  /// </summary>
  public class FormatProfileOptionGroup : OptionGroup
  {
    private readonly IIocContainer container;

    public FormatProfileOptionGroup(IIocContainer container)
    {
      this.container = container;
    }
  }
}
