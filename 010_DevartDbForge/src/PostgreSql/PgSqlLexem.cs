using System;
using System.Collections;

namespace Devart.DbForge.PostgreSql
{
  /// <summary>
  /// The token tables the provider's lexers use. Only the ids the provider reads are listed:
  /// PgSqlExecutor collects no parameters from a statement holding keyword 250 or 398, the two
  /// statements whose bodies are routine code (CREATE FUNCTION / CREATE PROCEDURE), where a colon
  /// is the body's own syntax and not a parameter mark.
  /// </summary>
  internal static class PgSqlLexem
  {
    public static readonly Hashtable symbols = CreateSymbols();

    public static readonly Hashtable keywords = CreateKeywords();

    private static Hashtable CreateSymbols()
    {
      Hashtable result = new Hashtable();
      string[] list = { "::", ":=", "<=", ">=", "<>", "!=", "||", "=>", "(", ")", ",", ";", ".", ":", "=", "<", ">", "+", "-", "*", "/", "%", "^", "[", "]" };
      for (int i = 0; i < list.Length; i++)
        result.Add(list[i], i + 1);
      return result;
    }

    private static Hashtable CreateKeywords()
    {
      Hashtable result = new Hashtable(StringComparer.OrdinalIgnoreCase);
      result.Add("FUNCTION", 250);
      result.Add("PROCEDURE", 398);
      return result;
    }
  }
}
