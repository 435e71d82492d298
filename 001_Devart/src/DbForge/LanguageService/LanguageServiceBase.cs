using System;
using System.IO;
using Devart.DbForge.Repository.Obsolete;
using Devart.Shell;
using Devart.Shell.LanguageService;

namespace Devart.DbForge.LanguageService
{
  /// <summary>
  /// The database objects a SQL text refers to.
  /// </summary>
  public class DbObjectsInfo
  {
  }

  /// <summary>
  /// Base of the dialects' language services: the dialect's objects come from the container the
  /// service is made in.
  /// </summary>
  public abstract class LanguageServiceBase : IDbLanguageService
  {
    private readonly IIocContainer container;

    protected LanguageServiceBase(IIocContainer container)
    {
      this.container = container;
    }

    public abstract Guid Id { get; }

    public abstract string Name { get; }

    /// <summary>The namespace of the dialect's classes.</summary>
    protected abstract string Namespace { get; }

    public abstract Guid RoutineDebuggerId { get; }

    public abstract void GetDatabaseObjects(TextReader reader, DbObjectsInfo info);

    public virtual object CreateObject(string objectType)
    {
      return null;
    }

    public abstract ICodeSource CreateSource();

    public ISchemaObjectNameConverter NameConverter
    {
      get { return container.Resolve<ISchemaObjectNameConverter>(); }
    }

    /// <summary>
    /// The built-in objects of the dialect (from its syntax schema file).
    /// </summary>
    public IDeclarationList BuiltInScope
    {
      get { return container.Resolve<ISyntaxSchema>().Declarations; }
    }
  }

  /// <summary>
  /// The module of a dialect's language service, bound to its provider.
  /// </summary>
  public abstract class LanguageServiceModule : ModuleBase
  {
    private readonly Guid providerId;

    protected LanguageServiceModule(Guid providerId)
    {
      this.providerId = providerId;
    }

    /// <summary>The provider's container, where the service's objects are resolved.</summary>
    protected override IIocContainer Container
    {
      get { return ServiceManager.GetContainer(providerId); }
    }
  }
}
