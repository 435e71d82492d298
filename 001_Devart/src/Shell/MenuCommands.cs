using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Devart.Shell
{
  /// <summary>
  /// The commands the modules put into the main window's menus (each a menu and a text), with the
  /// handler that runs each.
  /// </summary>
  public class MenuCommands : ICommands
  {
    public sealed class Command
    {
      public string Menu { get; internal set; }
      public string Text { get; internal set; }
      public EventHandler Handler { get; internal set; }
    }

    private readonly List<Command> commands = new List<Command>();

    public IList<Command> Commands
    {
      get { return commands.AsReadOnly(); }
    }

    public void Add(string menu, string text)
    {
      if (!commands.Any(c => c.Text == text))
        commands.Add(new Command { Menu = menu, Text = text });
    }

    public void SetHandler(string text, EventHandler handler)
    {
      Command command = commands.FirstOrDefault(c => c.Text == text);
      if (command != null)
        command.Handler = handler;
    }

    /// <summary>
    /// Shows the document in the main window.
    /// </summary>
    public static void ShowDocument(IDocumentView view)
    {
      MainWindow window = Application.OpenForms.OfType<MainWindow>().FirstOrDefault();
      if (window != null)
        window.ShowDocument(view);
    }
  }

  [IocRegistration]
  internal class MenuCommandsIocRegistration : IIocModuleRegistration
  {
    public void Register(IIocContainerBuilder builder)
    {
      builder.RegisterSingletone<MenuCommands, ICommands>();
    }
  }
}
