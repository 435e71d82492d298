using System;

namespace Devart.Shell
{
  /// <summary>
  /// Internal to this assembly; shares its name with Devart.DbForge.Constants.
  /// </summary>
  internal static class Constants
  {
    public static readonly Guid ModuleIdDataEditorPgSql = new Guid("{EECD22A7-2577-4E63-A193-D4ACD15C258B}");
  }
}
