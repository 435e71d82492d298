using System;
using System.Collections.Generic;

namespace Devart.Shell.Common
{
  /// <summary>
  /// The command handlers of a command target, by command name and group.
  /// </summary>
  public class CommandTargetHelper
  {
    private readonly Dictionary<string, EventHandler> handlers = new Dictionary<string, EventHandler>(StringComparer.Ordinal);

    private static string Key(string name, string group)
    {
      return group + "." + name;
    }

    public void RegisterCommandHandler(string name, string group, EventHandler handler)
    {
      EventHandler existing;
      handlers.TryGetValue(Key(name, group), out existing);
      handlers[Key(name, group)] = existing + handler;
    }

    /// <summary>
    /// Removes every handler of the command.
    /// </summary>
    public void UnregisterCommandHandlers(string name, string group)
    {
      handlers.Remove(Key(name, group));
    }
  }
}
