using System;
using System.Collections.Generic;
using System.Data.Common;
using Devart.DbForge.Data;
using Devart.Shell;

namespace Devart.DbForge
{
  /// <summary>
  /// Base of a database provider's module. At setup it makes the provider's SQL monitor and error
  /// handler and registers its help keywords; with the main window it registers its command
  /// handlers. The provider's document factory is registered by the shell through its attribute.
  /// </summary>
  public abstract class DatabaseProviderModule : ModuleBase
  {
    private readonly Guid providerId;

    protected DatabaseProviderModule(Guid providerId)
    {
      this.providerId = providerId;
    }

    protected abstract Guid LanguageServiceId { get; }

    protected abstract Guid ModuleId { get; }

    protected abstract Guid ProviderId { get; }

    protected abstract Guid EditorFactoryId { get; }

    /// <summary>
    /// The provider's SQL monitor, made at setup.
    /// </summary>
    public IDbMonitor Monitor { get; private set; }

    /// <summary>
    /// The provider's error handler, made at setup.
    /// </summary>
    public ProviderErrorHandler ErrorHandler { get; private set; }

    protected override IIocContainer Container
    {
      get { return ServiceManager.GetContainer(providerId); }
    }

    public override void Setup()
    {
      Monitor = CreateSqlMonitor();
      ErrorHandler = CreateErrorHandler();
      RegisterHelpKeywords();
    }

    public override void InitializeCommands()
    {
      RegisterCommandHandlers();
    }

    protected abstract IDocumentFactory CreateEditorFactory();

    protected abstract IDbMonitor CreateSqlMonitor();

    protected virtual bool IsCommandAllowed(string commandName, string commandGroup)
    {
      return true;
    }

    protected virtual void RegisterCommandHandlers()
    {
    }

    protected virtual void RegisterHelpKeywords()
    {
    }

    protected virtual ProviderErrorHandler CreateErrorHandler()
    {
      return new ProviderErrorHandler(this);
    }
  }

  /// <summary>
  /// Turns a provider's exceptions into the messages shown to the user.
  /// </summary>
  public class ProviderErrorHandler
  {
    public ProviderErrorHandler(object databaseProviderModule)
    {
      DatabaseProviderModule = databaseProviderModule;
    }

    public object DatabaseProviderModule { get; private set; }

    public virtual string GetCustomMessage(Exception ex)
    {
      return ex.Message;
    }

    /// <summary>
    /// An exception that is reported as a message, not as a fault of the program.
    /// </summary>
    public virtual bool IsMessageException(object sender, Exception ex)
    {
      return ex is MessageException || ex is DbException;
    }
  }

  /// <summary>
  /// The help keywords the providers register.
  /// </summary>
  public static class HelpKeywordRegistry
  {
    private static readonly HashSet<string> keywords = new HashSet<string>();

    public static void Register(string keyword)
    {
      keywords.Add(keyword);
    }

    public static bool IsRegistered(string keyword)
    {
      return keywords.Contains(keyword);
    }
  }
}
