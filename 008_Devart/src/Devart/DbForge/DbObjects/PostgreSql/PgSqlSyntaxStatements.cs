/*
 * Holds SQL text fragments as string constants for composing PostgreSQL script text; the class has
 * no state or methods.
 */
using Devart.DbForge;
using Devart.Shell;

namespace Devart.DbForge.DbObjects.PostgreSql {
  public class PgSqlSyntaxStatements {
    public const string Tab = "\t";
    public const string Comma = ",";
    public const string Space = " ";
    public const string As = "AS";
    public const string EndSemicolon = ";";
    public const string On = "ON";
    public const string Off = "OFF";
    public const string NewLine = "\r\n";
    public const string NewLines = "\r\n\r\n";
    public const string EmptySingleQuotes = "''";
    public const string ArraySign = "[]";
    public const string With = "WITH";
    public const string Enable = "ENABLE";
    public const string Disable = "DISABLE";
    public const string Exec = "EXEC";
    /// <summary>
    /// Built at compile time from Exec, this gives the format string "EXEC {0}", where {0} takes
    /// whatever text follows the keyword.
    /// </summary>
    public const string ExecFormat = Exec + " {0}";
  }
}
