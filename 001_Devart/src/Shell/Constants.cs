using System;

namespace Devart.Shell
{
  /// <summary>
  /// Internal to this assembly; named apart from Devart.DbForge.Constants, which files that import
  /// both namespaces call Constants.
  /// </summary>
  internal static class ShellConstants
  {
    public static readonly Guid ModuleIdDataEditorPgSql = new Guid("{EECD22A7-2577-4E63-A193-D4ACD15C258B}");
  }
}
