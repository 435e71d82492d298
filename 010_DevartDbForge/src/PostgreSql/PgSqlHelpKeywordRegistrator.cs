using System.Reflection;

namespace Devart.DbForge.PostgreSql
{
  /// <summary>
  /// Registers the PostgreSQL help keywords (the constants of <see cref="HelpKeywords"/>).
  /// </summary>
  internal static class PgSqlHelpKeywordRegistrator
  {
    public static void Register()
    {
      foreach (FieldInfo field in typeof(HelpKeywords).GetFields(BindingFlags.Public | BindingFlags.Static))
        if (field.IsLiteral)
          HelpKeywordRegistry.Register((string)field.GetValue(null));
    }
  }
}
