using System.Collections.Generic;

namespace Support
{
  /// <summary>
  /// Records which feature levels of the driver were used in this process (1: a connection was
  /// opened, 2: an alerter was started), so one-time preparations run once.
  /// </summary>
  internal static class LevelFilter
  {
    private static readonly HashSet<int> used = new HashSet<int>();

    public static bool IsEnabled(int level)
    {
      lock (used)
        return used.Contains(level);
    }

    public static void Notify(int level)
    {
      lock (used)
        used.Add(level);
    }
  }
}
