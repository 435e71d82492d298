using Devart.Shell;
using Devart.Shell.LanguageService;

namespace Devart.DbForge
{
  /// <summary>
  /// The language service of a database provider.
  /// </summary>
  public interface IDbLanguageService : ILanguageService
  {
    ISchemaObjectNameConverter NameConverter { get; }

    /// <summary>
    /// A dialect object of the named kind; null when the service gives none of that kind.
    /// </summary>
    object CreateObject(string objectType);
  }

  public static class DbLanguageServiceExtensions
  {
    /// <summary>
    /// The language service registered in the container (a provider's container).
    /// </summary>
    public static IDbLanguageService ResolveDbLanguage(this IIocContainer container)
    {
      return container.Resolve<IDbLanguageService>();
    }
  }
}
