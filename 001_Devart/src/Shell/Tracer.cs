using System;
using System.Diagnostics;
using System.Globalization;

namespace Devart.Shell
{
  /// <summary>
  /// Writes the shell's trace lines to System.Diagnostics.Trace.
  /// </summary>
  public static class Tracer
  {
    public static void WriteException(Exception exception)
    {
      if (exception != null)
        Trace.WriteLine(exception.ToString(), "Exception");
    }

    public static void WriteInfoLine(string format, params object[] args)
    {
      Trace.WriteLine(args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args), "Info");
    }
  }
}
