using System;
using System.Collections.Generic;
using Devart.DbForge.Data;

namespace Devart.Data.PostgreSql
{
  /// <summary>
  /// A script of several SQL statements separated by semicolons (semicolons inside strings,
  /// dollar-quoted bodies, quoted names and comments do not separate). Execute runs them in order
  /// on the connection and stops at the first error.
  /// </summary>
  public class PgSqlScript : IDbScript
  {
    public PgSqlScript(string scriptText, PgSqlConnection connection)
    {
      ScriptText = scriptText;
      Connection = connection;
    }

    public string ScriptText { get; set; }

    public PgSqlConnection Connection { get; set; }

    /// <summary>
    /// The statements of the script, without their separators.
    /// </summary>
    public IList<string> Statements
    {
      get
      {
        List<string> statements = new List<string>();
        string text = ScriptText ?? string.Empty;
        PgSqlLexer lexer = new PgSqlLexer(text, TokenizerSettings.Default, TokenizerSettings.Keywords, PgSqlParseOptions.None);
        int start = 0;
        PgSqlToken token;
        do
        {
          token = lexer.GetNextToken();
          if (token.Type == PgSqlTokenType.Eof || (token.Type == PgSqlTokenType.Delimiter && token.Id == PgSqlLexer.SemicolonId))
          {
            string statement = text.Substring(start, token.StartPosition - start).Trim();
            if (statement.Length > 0)
              statements.Add(statement);
            start = token.EndPosition;
          }
        }
        while (token.Type != PgSqlTokenType.Eof);
        return statements;
      }
    }

    /// <summary>
    /// Runs every statement; returns the total number of rows they affected.
    /// </summary>
    public int Execute()
    {
      if (Connection == null)
        throw new InvalidOperationException(Devart.Common.MessageResources.GetString("ConnectionNotSet"));
      int affected = 0;
      foreach (string statement in Statements)
      {
        using (PgSqlCommand command = new PgSqlCommand(statement, Connection))
        {
          command.UnpreparedExecute = true;
          int count = command.ExecuteNonQuery();
          if (count > 0)
            affected += count;
        }
      }
      return affected;
    }
  }
}
