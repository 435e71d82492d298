/*
 * Runs PostgreSQL scripts on top of the shared SqlExecutor base and adapts parameter handling,
 * cancellation and error reporting to PgSqlCommand and PgSqlConnection. CollectParameters splits
 * the command text into statements through Script, gathers parameters from each eligible
 * statement, and then puts the full script text back on the command. TuneParameters later uses the
 * same token check, CanCollectParameters, to choose between unprepared execution with recreated
 * parameters and execution with no parameters. GetErrorPosition turns a server error message into
 * a line, column and highlight width in the script text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Devart.Common;
using Devart.Data.PostgreSql;
using Devart.DbForge;
using Devart.DbForge.Data;

namespace Devart.DbForge.PostgreSql
{
  public class PgSqlExecutor : SqlExecutor
  {
    public PgSqlExecutor()
      : 
      base()
    {
      // paramCommand is a PgSqlCommand, so parameter objects built from it are PgSqlParameter
      // instances, which the casts in CollectParameters and SetupParameterSettings rely on.
      paramCommand = new PgSqlCommand();
      StatementInfo.DistinctDmlStatus = false;
    }

    #region Protected methods

    protected override Guid EditorFactoryId
    {
      get { return Constants.PgSqlDocumentFactoryGuid;  }
    }

    #endregion

    #region Internal methods

    /// <summary>
    /// The base method is called once per eligible statement, with CommandText temporarily set to
    /// that statement's text. Its autoParameters and the command's parameters are gathered across
    /// all the calls. For "select :a; select :a, :b" the gathered command parameters are a and b,
    /// each kept from the first statement that names it, compared by ordinal name.
    /// </summary>
    protected override void CollectParameters(IDbCommandExtension command, ArrayList previousParams)
    {
      List<PgSqlParameter> preloadedParams = new List<PgSqlParameter>();
      this.Script.ScriptText = command.CommandText;
      ArrayList collectedParams = new ArrayList();

      foreach (ISqlStatement stmt in this.Script.Statements)
      {
        // A statement rejected by CanCollectParameters adds nothing to either list.
        if (CanCollectParameters(stmt.Text))
        {
          command.CommandText = stmt.Text;
          base.CollectParameters(command, previousParams);
          collectedParams.AddRange(autoParameters);

          foreach (PgSqlParameter par in command.Parameters)
          {
            if (preloadedParams.Where(p => String.Equals(p.ParameterName, par.ParameterName, StringComparison.Ordinal)).FirstOrDefault() == null)
              preloadedParams.Add(par);
          }
        }
      }
      // autoParameters keeps only the merged per-name list, not whatever the last base call left
      // in it.
      autoParameters.Clear();
      // One parameter per name: the first statement that names it keeps its parameter object.
      autoParameters.AddRange(collectedParams.Cast<IDataParameter>().GroupBy(p => p.ParameterName).Select(g => g.First()).ToList());
      // This runs when the script has several statements or nothing was gathered. For a single
      // statement that has parameters, the parameters left by the base call are kept as they are.
      if (this.Script.Statements.Count > 1 || preloadedParams.Count == 0)
        //avoid duplication for non-multiple command execution
      {
        command.Parameters.Clear();
        for (int i = 0; i < preloadedParams.Count; i++)
        {
          command.Parameters.Add(preloadedParams[i]);
        }
      }
      //rollback changes
      command.CommandText = this.Script.ScriptText;
    }

    /// <summary>
    /// Applies only when the current statement is not an insert, update or delete and
    /// CanCollectParameters accepts the command text. In that case the command rebuilds its
    /// parameters from the text, and each supplied parameter with a matching name replaces its slot
    /// as a clone. Unprepared execution is switched on only if at least one parameter results.
    /// </summary>
    protected override void TuneParameters(IDataParameterCollection parameters)
    {
      // Create parameters for Unprepared or Explicted Prepared statemnts.
      if (statementInfo.SqlStatement.StatementType != SqlStatementType.Insert &&
        statementInfo.SqlStatement.StatementType != SqlStatementType.Update &&
        statementInfo.SqlStatement.StatementType != SqlStatementType.Delete &&
        CanCollectParameters(command.CommandText))
      {
        command.CreateParameters();
        foreach (IDbDataParameter parameter in parameters)
        {
          int paramIndex = command.Parameters.IndexOf(parameter.ParameterName);
          // IndexOf returns -1 for a supplied name that the command text does not use, so that
          // parameter is skipped.
          if (paramIndex > -1)
            command.Parameters[paramIndex] = ((ICloneable)parameter).Clone();
        }
        PgSqlCommand cmd = (PgSqlCommand)command;
        cmd.UnpreparedExecute = command.Parameters.Count > 0;
        cmd.ParameterCheck = false;
      }
      else
      {
        // Create parameters are not allowed for prepared insert/update/delete statements or when statement has no parameters.
        command.Parameters.Clear();
        PgSqlCommand cmd = (PgSqlCommand)command;
        cmd.UnpreparedExecute = false;
        cmd.ParameterCheck = false;
      }
    }

    /// <summary>
    /// When the connection is open, the transaction is rolled back before the running command is
    /// cancelled and the base cancel logic runs.
    /// </summary>
    protected override void DoCancel()
    {
      if (ConnectionSupport.IsOpen && command.Connection != null)
      {
        ((PgSqlConnection)command.Connection).Rollback();
      }
      command.Cancel();
      base.DoCancel();
    }

    protected override Lexer GetLexer(string text)
    {
      // The lexer is set to accept nested comments and backslash escapes. CanCollectParameters
      // also uses this lexer.
      return new Lexer(text, PgSqlLexem.symbols, PgSqlLexem.keywords, LexerBehavior.NestedComments | LexerBehavior.BackSlash);
    }

    /// <summary>
    /// Copies the cached PgSqlType, Size and Value onto the parameter. A null on either side makes
    /// this a no-op, and the casts require both objects to be PgSqlParameter.
    /// </summary>
    protected override void SetupParameterSettings(IDataParameter parameter, IDataParameter cacheParameter)
    {
      if (parameter == null || cacheParameter == null)
        return;

      PgSqlParameter pgSqlParameter = (PgSqlParameter)parameter;
      PgSqlParameter pgSqlCacheParameter = (PgSqlParameter)cacheParameter;
      pgSqlParameter.PgSqlType = pgSqlCacheParameter.PgSqlType;
      pgSqlParameter.Size = pgSqlCacheParameter.Size;
      parameter.Value = cacheParameter.Value;
    }

    /// <summary>
    /// All outputs start at zero, and script.Statements must hold at least one statement. The raw
    /// position found in the script text is then passed to ErrorLineCorrection together with the
    /// first statement.
    /// </summary>
    internal void GetErrorPosition(DbScript script, string errorMessage, out int errorLine, out int errorPosition, out int errorWidth,
      bool isDbException)
    {
      errorLine = errorPosition = errorWidth = 0;      
      
      StatementInfo stmtInfo = new StatementInfo()
      {
        StatementText = script.ScriptText,
        SqlStatement = script.Statements[0]
      };
      FindErrorPosition(script.ScriptText, errorMessage, ref errorLine, ref errorPosition, ref errorWidth);

      ErrorLineCorrection(ref errorLine, ref errorPosition, stmtInfo, isDbException );
    }

    /// <summary>
    /// The quoted fragment lies between the first and last occurrence of a single quote, or
    /// otherwise of a double quote. For the message: column "foo" does not exist, the fragment is
    /// foo. Tokens on line errorLine + 1 are compared with it, ignoring case.
    /// </summary>
    static private void FindErrorPosition(string scriptText, string errorMessage, ref int errorLine, ref int errorPosition, ref int errorWidth)
    {
      //find substring delimited with  ' or "
      string subString = string.Empty;
      string delimiters = "'\"";
      for (int i = 0; i < delimiters.Length; i++)
      {
        int start = errorMessage.IndexOf(delimiters[i]);
        int end = -1;
        if (start >= 0)
        {
          end = errorMessage.LastIndexOf(delimiters[i]);
          if (start < end)
          {
            start++;
            subString = errorMessage.Substring(start, end - start);
            break;
          }
        }
      }

            int count = 0;
            int startPos = -1;
            Lexer lexer = new Lexer(GetTextFromLine(scriptText, errorLine + 1), PgSqlLexem.symbols, PgSqlLexem.keywords, LexerBehavior.NestedComments | LexerBehavior.BackSlash);
      while (lexer.GetNextToken().Type != TokenType.EOF)
      {
        if (startPos < 0)
        {
          startPos = lexer.Current.StartPosition;
        }

        if (string.Compare(lexer.Current.ToString(), subString, StringComparison.InvariantCultureIgnoreCase) == 0)
        {
          errorPosition = lexer.Current.StartPosition;
          count++;
          // If the fragment matches a second token, the highlight runs from the line's first token
          // to the end of that line text.
          if (count > 1)
          {
            errorPosition = startPos < 0 ? 0 : startPos;
            errorWidth = lexer.Text.Length - errorPosition;
            break;
          }
        }
      }
      // Any token match on the line settles the position. Otherwise the whole script is searched
      // for the fragment as a whole word.
      if (count > 0)
        return;

      //if no any lexem was recognized - search  given substring in the line
      lexer.Text = scriptText;
      int searchStart = lexer.GetNextToken().StartPosition;
      errorWidth = 0;
      if (!String.IsNullOrEmpty(subString))
      {
        int pos;
        int startPosSubstr = -1;
        count = 0;
        // A hit counts only when no letter or digit touches either end, so "id" inside "uid" is
        // rejected. The loop's increment moves past the last hit.
        for (pos = searchStart; pos < scriptText.Length - 1; pos++)
        {          
          pos = scriptText.IndexOf(subString, pos, StringComparison.Ordinal);
          if (pos < 0)
      {
        break;
      }
      
          bool isWord = true;           
          if (pos > 0 && Char.IsLetterOrDigit(scriptText[pos - 1]))//check left word delimiter
          {
            isWord = false;
      }
          int end = pos + subString.Length - 1;
          if (isWord && end + 1 < scriptText.Length && Char.IsLetterOrDigit(scriptText[end + 1]))
          {
            isWord = false; //Check rigth word delimiter                          
          }    
          if (isWord)
          {
            if (count == 0)
              startPosSubstr = pos;
            count++;                    
          }
          // A second whole-word hit makes the highlight run from the first hit to the end of the
          // script.
          if (count > 1)
          {
            errorWidth = lexer.Text.Length - startPosSubstr;           
            break;            
          }          
        }
        if (startPosSubstr >= 0)
          searchStart = startPosSubstr;

        if (searchStart >= 0)
        {
          int line = 0;
          int column = 0;
          //find start text line 
          for (int i = 0; i < searchStart; i++)
          {
            if (scriptText[i] == '\n')
            {
              line++;
              column = 0;                    
            }
            else 
              column ++;          
          }        

          // The position is used only if it is not above the current errorLine.
          if (line >= errorLine)
          {
            string[] lines = scriptText.Split('\n');
            errorLine = line;
            // With zero hits or several hits, the column becomes the count of leading whitespace
            // on that line, and the width covers the rest of the line. With exactly one hit, the
            // exact column is kept and the width stays 0.
            if (count != 1)
            {
              //calculate decrease in the line length
              int spaces;
              for (spaces = 0; spaces < column; spaces++)
              {
                if (!char.IsWhiteSpace(lines[errorLine][spaces]))
                  break;
              }
              column = spaces;
              errorWidth = lines[errorLine].Length - spaces;
            }
            errorPosition = column;
          }
        }
      }
    }

    /// <summary>
    /// Return the single line of text split from given with given \n chars
    /// </summary>
    static private string GetTextFromLine(string text, int line)
    {
      int lineStart = -1;
      for (int j = 1; j < line; j++)
      {
        lineStart = text.IndexOf('\n', lineStart + 1);
      }
      if (lineStart < text.Length - 1)
        lineStart++;
      int end = lineStart < text.Length ? text.IndexOf('\n', lineStart) : text.Length - 1;
      if (end < 0) end = text.Length - 1;
      return text.Substring(lineStart, end - lineStart + 1);        
    }

    // if command contains any statements with parameters
    private bool CanCollectParameters(string text)
    {
      // Returns false as soon as a token with id 250 or 398 appears. It returns true otherwise,
      // including for empty text.
      Lexer lexer = GetLexer(text);
      Token token = lexer.GetNextToken();
      bool collect = true;
      while (token.Type != TokenType.EOF)
      {
        if (token.Id == 250)
        {
          collect = false;
          break;
        }

        if (token.Id == 398)
        {
          collect = false;
          break;
        }
        token = lexer.GetNextToken();
      }
      return collect;
    }
    #endregion
  }
}
