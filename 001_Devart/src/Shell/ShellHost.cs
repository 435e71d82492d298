using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Devart.Shell
{
  /// <summary>
  /// Runs a command line in console mode. A part that owns the command line registers one in the
  /// root container; the shell hands it the arguments and exits with the code it returns.
  /// </summary>
  public interface IConsoleModeRunner
  {
    int Run(string[] arguments);
  }

  /// <summary>
  /// Starts the program: features, shell services, the parts' [IocRegistration] classes, option
  /// groups, document factories and [Module] classes; then the main window, or console mode when the command line
  /// holds a command.
  /// </summary>
  public sealed class ShellHost : IDisposable
  {
    /// <summary>Exit code of a command line nothing can run.</summary>
    public const int UsageErrorCode = 64;

    private readonly ShellInitParameters parameters;
    private readonly List<ModuleBase> modules = new List<ModuleBase>();
    private MainWindow mainWindow;
    private bool disposed;

    public ShellHost(ShellInitParameters parameters)
    {
      if (parameters == null)
        throw new ArgumentNullException("parameters");
      this.parameters = parameters;
    }

    public IProductInfo ProductInfo
    {
      get { return parameters.ProductInfo; }
    }

    /// <summary>
    /// The main window while it is shown; null in console mode.
    /// </summary>
    public Form MainWindow
    {
      get { return mainWindow; }
    }

    /// <summary>
    /// Starts with the process's command line and leaves the result in Environment.ExitCode.
    /// </summary>
    public int Start()
    {
      int code = Start(Environment.GetCommandLineArgs().Skip(1).ToArray());
      Environment.ExitCode = code;
      return code;
    }

    /// <summary>
    /// Starts with the given arguments (the command line without the program name): with none,
    /// shows the main window until it is closed and returns 0; otherwise runs console mode and
    /// returns its exit code.
    /// </summary>
    public int Start(string[] arguments)
    {
      if (disposed)
        throw new ObjectDisposedException(GetType().Name);
      bool console = arguments != null && arguments.Length > 0;

      Initialize(console);
      if (console)
        return RunConsole(arguments);

      Application.EnableVisualStyles();
      foreach (ModuleBase module in modules)
        module.InitializeCommands();
      foreach (ModuleBase module in modules)
        module.Attach();

      Application.ThreadException += OnThreadException;
      try
      {
        using (mainWindow = new MainWindow(ProductInfo))
        {
          Application.Run(mainWindow);
        }
      }
      finally
      {
        mainWindow = null;
        Application.ThreadException -= OnThreadException;
      }
      return 0;
    }

    /// <summary>
    /// An exception the window's event handlers let through goes to the error handling of the
    /// shell instead of ending the program.
    /// </summary>
    private static void OnThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
    {
      ServiceManager.HandleException(sender, e.Exception);
    }

    /// <summary>
    /// What Start does before it shows the window or runs the command: features, services,
    /// registrations, option groups, document factories, modules set up. Called alone, it starts
    /// the shell without a window or a command.
    /// </summary>
    public void Initialize(bool console)
    {
      modules.Clear();
      ServiceManager.Reset();
      ServiceManager.ConsoleMode = console;

      FeaturesContainer features = ServiceManager.FeatureSet;
      features.LoadFromSettings();
      FeatureRegistry.FeatureRegistrar.RegisterFeatures(features);

      IocContainer root = ServiceManager.RootContainer;
      root.RegisterInstance<IProductInfo>(ProductInfo);
      root.RegisterSingletone<ErrorReportService, IErrorReportService>();
      root.RegisterSingletone<VisualStyleService, IVisualStyleService>();
      root.RegisterSingletone<MessageService, IMessageService>();
      root.RegisterSingletone<WaitService, IWaitService>();
      root.RegisterSingletone<OutputService, IOutputService>();
      root.RegisterSingletone<ImageService, IImageService>();
      OptionsService options = new OptionsService();
      root.RegisterInstance<IOptionsService>(options);
      DocumentService documents = new DocumentService();
      root.RegisterInstance<IDocumentService>(documents);

      Type[] types = GetProgramTypes();
      foreach (Type type in types.Where(t => t.IsDefined(typeof(IocRegistrationAttribute), false)))
        ((IIocModuleRegistration)Activator.CreateInstance(type, true)).Register(root);

      foreach (Type type in types)
      {
        OptionGroupAttribute group = (OptionGroupAttribute)Attribute.GetCustomAttribute(type, typeof(OptionGroupAttribute), false);
        if (group != null && group.Name != null)
          options.AddGroupType(group.Name, type);
        DocumentFactoryAttribute factory = (DocumentFactoryAttribute)Attribute.GetCustomAttribute(type, typeof(DocumentFactoryAttribute), false);
        if (factory != null && IsAvailable(factory.Feature))
          documents.AddFactory((IDocumentFactory)Activator.CreateInstance(type, true));
      }

      foreach (Type type in types)
      {
        ModuleAttribute attribute = (ModuleAttribute)Attribute.GetCustomAttribute(type, typeof(ModuleAttribute), false);
        if (attribute == null || (attribute.Console && !console) || !IsAvailable(attribute.Feature))
          continue;
        modules.Add((ModuleBase)Activator.CreateInstance(type, true));
      }
      foreach (ModuleBase module in modules)
        module.Setup();
    }

    private static bool IsAvailable(string feature)
    {
      return string.IsNullOrEmpty(feature) || ServiceManager.Features.IsAvailable(feature);
    }

    /// <summary>
    /// The program's classes (the shell and the parts are one assembly), in name order.
    /// </summary>
    private static Type[] GetProgramTypes()
    {
      Type[] types;
      try
      {
        types = typeof(ShellHost).Assembly.GetTypes();
      }
      catch (ReflectionTypeLoadException e)
      {
        // Classes built on libraries this runtime lacks (WPF under Mono) cannot be loaded; the
        // others still can.
        foreach (Exception loaderException in e.LoaderExceptions)
          Tracer.WriteException(loaderException);
        types = e.Types.Where(t => t != null).ToArray();
      }
      return types
        .Where(t => t.IsClass && !t.IsAbstract)
        .OrderBy(t => t.FullName, StringComparer.Ordinal)
        .ToArray();
    }

    private static int RunConsole(string[] arguments)
    {
      IConsoleModeRunner runner = ServiceManager.GetService<IConsoleModeRunner>();
      if (runner == null)
      {
        Console.Error.WriteLine("Unknown command line: {0}", string.Join(" ", arguments));
        Console.Error.WriteLine("Run the program without arguments to open the main window.");
        return UsageErrorCode;
      }
      return runner.Run(arguments);
    }

    public void Dispose()
    {
      if (disposed)
        return;
      disposed = true;
      if (mainWindow != null)
        mainWindow.Dispose();
      modules.Clear();
    }
  }
}
