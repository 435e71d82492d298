using System;
using System.Collections.Generic;

namespace Devart.Shell
{
  /// <summary>
  /// The shell's services, reached from everywhere: the root container, the containers of the
  /// providers (children of the root), the features and the common UI services.
  /// </summary>
  public static class ServiceManager
  {
    private static IocContainer container = new IocContainer();
    private static FeaturesContainer features = new FeaturesContainer();
    private static readonly Dictionary<Guid, IIocContainer> containers = new Dictionary<Guid, IIocContainer>();

    /// <summary>
    /// Starts over with an empty root container and no features (the shell calls it at start).
    /// </summary>
    internal static void Reset()
    {
      lock (containers)
      {
        container = new IocContainer();
        features = new FeaturesContainer();
        containers.Clear();
      }
    }

    /// <summary>
    /// True when the shell runs a command line rather than the main window.
    /// </summary>
    public static bool ConsoleMode { get; internal set; }

    /// <summary>
    /// The root container; every [IocRegistration] of the program is registered here.
    /// </summary>
    public static IIocContainer Container
    {
      get { return container; }
    }

    internal static IocContainer RootContainer
    {
      get { return container; }
    }

    public static IFeaturesContainer Features
    {
      get { return features; }
    }

    internal static FeaturesContainer FeatureSet
    {
      get { return features; }
    }

    /// <summary>
    /// The container of a provider (or of any other id): a child of the root container, made on
    /// first use. It resolves what it lacks from the root.
    /// </summary>
    public static IIocContainer GetContainer(Guid id)
    {
      lock (containers)
      {
        IIocContainer result;
        if (!containers.TryGetValue(id, out result))
        {
          result = new IocContainer(container);
          containers.Add(id, result);
        }
        return result;
      }
    }

    /// <summary>
    /// A service registered in the root container; null when there is none.
    /// </summary>
    public static T GetService<T>() where T : class
    {
      return container.TryResolve<T>();
    }

    public static IVisualStyleService VisualStyle
    {
      get { return GetService<IVisualStyleService>(); }
    }

    public static IMessageService Messages
    {
      get { return GetService<IMessageService>(); }
    }

    public static IOptionsService Options
    {
      get { return GetService<IOptionsService>(); }
    }

    public static IWaitService Wait
    {
      get { return GetService<IWaitService>(); }
    }

    public static IOutputService Output
    {
      get { return GetService<IOutputService>(); }
    }

    public static IImageService Images
    {
      get { return GetService<IImageService>(); }
    }

    public static IDocumentService Documents
    {
      get { return GetService<IDocumentService>(); }
    }

    public static ICommands Commands
    {
      get { return GetService<ICommands>(); }
    }

    public static ICommandBars CommandBars
    {
      get { return GetService<ICommandBars>(); }
    }

    public static void TraceException(object sender, Exception exception)
    {
      Tracer.WriteException(exception);
    }

    /// <summary>
    /// Traces the exception and, unless an error handler suppresses it, tells the user.
    /// </summary>
    public static void HandleException(object sender, Exception exception)
    {
      Tracer.WriteException(exception);
      ErrorReportService reports = GetService<IErrorReportService>() as ErrorReportService;
      if (reports != null && reports.ShouldSuppress(sender, exception))
        return;
      IMessageService messages = Messages;
      if (messages != null)
        messages.ShowError(sender as System.Windows.Forms.IWin32Window, exception.Message);
    }
  }
}
