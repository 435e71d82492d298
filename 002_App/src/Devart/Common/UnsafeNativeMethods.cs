using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Devart.Common
{
  /// <summary>
  /// The Windows calls the licence code ends or blocks the program through. Under Mono on Linux
  /// kernel32/user32 do not exist; TerminateProcess then still ends the process, with
  /// Environment.Exit, so a refused licence stops the program there too.
  /// </summary>
  internal static class UnsafeNativeMethods
  {
    [DllImport("kernel32.dll", EntryPoint = "TerminateProcess", SetLastError = true)]
    private static extern bool NativeTerminateProcess(IntPtr process, uint exitCode);

    [DllImport("kernel32.dll", EntryPoint = "GetCurrentProcess")]
    private static extern IntPtr NativeGetCurrentProcess();

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    internal static extern int GetModuleFileName(IntPtr module, StringBuilder fileName, int size);

    [DllImport("user32.dll")]
    internal static extern bool EnableWindow(IntPtr window, bool enable);

    internal static bool TerminateProcess(IntPtr process, uint exitCode)
    {
      try
      {
        return NativeTerminateProcess(process, exitCode);
      }
      catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
      {
        Environment.Exit((int)exitCode);
        return true;
      }
    }

    /// <summary>
    /// The pseudo handle -1 stands for the current process, as kernel32 returns it.
    /// </summary>
    internal static IntPtr GetCurrentProcess()
    {
      try
      {
        return NativeGetCurrentProcess();
      }
      catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
      {
        return new IntPtr(-1);
      }
    }
  }
}
