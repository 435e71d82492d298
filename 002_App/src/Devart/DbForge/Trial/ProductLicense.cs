namespace Devart.DbForge.Trial
{
  /// <summary>
  /// How an expired trial ends the program: true ends the process at once, false (the default)
  /// cancels the start, which Main ends quietly.
  /// </summary>
  internal static class ProductLicense
  {
    internal static bool TerminateProcess;
  }
}
