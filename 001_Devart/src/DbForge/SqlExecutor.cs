using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Threading;
using Devart.DbForge.Data;
using Devart.Shell;

namespace Devart.DbForge
{
  public enum SqlStatementType
  {
    Unknown,
    Select,
    Insert,
    Update,
    Delete,
    Other
  }

  public interface ISqlStatement
  {
    string Text { get; }

    SqlStatementType StatementType { get; }

    /// <summary>
    /// Where the statement starts in its script.
    /// </summary>
    int StartPosition { get; }
  }

  /// <summary>
  /// The statement being run and the text it came from.
  /// </summary>
  public class StatementInfo
  {
    /// <summary>
    /// When true, consecutive statements of the same DML kind report one status together.
    /// </summary>
    public static bool DistinctDmlStatus { get; set; }

    public string StatementText { get; set; }

    public ISqlStatement SqlStatement { get; set; }
  }

  /// <summary>
  /// An SQL script split into statements at the semicolons outside strings, comments and quoted
  /// names.
  /// </summary>
  public class DbScript
  {
    private class Statement : ISqlStatement
    {
      public string Text { get; set; }

      public SqlStatementType StatementType { get; set; }

      public int StartPosition { get; set; }
    }

    private readonly Func<string, Lexer> createLexer;
    private string scriptText = string.Empty;
    private List<ISqlStatement> statements = new List<ISqlStatement>();

    public DbScript(Func<string, Lexer> createLexer)
    {
      this.createLexer = createLexer;
    }

    public string ScriptText
    {
      get { return scriptText; }
      set
      {
        scriptText = value ?? string.Empty;
        statements = Split(scriptText);
      }
    }

    public IList<ISqlStatement> Statements
    {
      get { return statements; }
    }

    private List<ISqlStatement> Split(string text)
    {
      List<ISqlStatement> result = new List<ISqlStatement>();
      Lexer lexer = createLexer(text);
      int start = -1;
      Token first = null;
      Token token;
      do
      {
        token = lexer.GetNextToken();
        bool end = token.Type == TokenType.EOF || (token.Type == TokenType.Symbol && token.Text == ";");
        if (end)
        {
          if (start >= 0)
            result.Add(new Statement
            {
              Text = text.Substring(start, token.StartPosition - start).TrimEnd(),
              StatementType = GetStatementType(first),
              StartPosition = start
            });
          start = -1;
          first = null;
        }
        else if (start < 0 && token.Type != TokenType.Whitespace && token.Type != TokenType.Comment)
        {
          start = token.StartPosition;
          first = token;
        }
      }
      while (token.Type != TokenType.EOF);
      return result;
    }

    private static SqlStatementType GetStatementType(Token first)
    {
      if (first == null || first.Type != TokenType.Identifier)
        return SqlStatementType.Unknown;
      switch (first.Text.ToUpperInvariant())
      {
        case "SELECT":
        case "WITH":
        case "VALUES":
        case "TABLE":
          return SqlStatementType.Select;
        case "INSERT":
          return SqlStatementType.Insert;
        case "UPDATE":
          return SqlStatementType.Update;
        case "DELETE":
          return SqlStatementType.Delete;
      }
      return SqlStatementType.Other;
    }
  }

  /// <summary>
  /// Runs an SQL script statement by statement on a connection of the connection support, with
  /// the parameters the statements name. Row sets are kept in Results; errors go to the error
  /// provider (and stop the run when StopOnError is set).
  /// </summary>
  public abstract class SqlExecutor : ISqlExecutor, IPropertyProvider
  {
    protected ArrayList autoParameters = new ArrayList();
    protected IDbCommandExtension command;
    protected StatementInfo statementInfo;
    /// <summary>
    /// Holds the parameters (with their values) collected for the whole script.
    /// </summary>
    protected IDbCommand paramCommand;
    private DbScript script;
    private volatile bool cancelRequested;
    /// <summary>
    /// Held while a statement runs and while the run ends, so DoCancel never uses the connection
    /// at the same time as the running statement.
    /// </summary>
    private readonly object statementLock = new object();
    private readonly List<DataTable> results = new List<DataTable>();

    protected SqlExecutor()
    {
      IsDone = true;
      ShowErrorMessages = true;
    }

    public string Sql { get; set; }

    public IDataConnectionSupport ConnectionSupport { get; set; }

    public IErrorProvider ErrorProvider { get; set; }

    public string Moniker { get; set; }

    public bool IsDone { get; private set; }

    public bool ShowErrorMessages { get; set; }

    public bool StopOnError { get; set; }

    /// <summary>
    /// The rows of the statements that gave rows, in order.
    /// </summary>
    public IList<DataTable> Results
    {
      get { return results; }
    }

    /// <summary>
    /// Rows inserted, updated or deleted by the run.
    /// </summary>
    public int RecordsAffected { get; private set; }

    /// <summary>
    /// The errors of the run (also handed to the error provider).
    /// </summary>
    public IList<Exception> Errors { get; private set; }

    /// <summary>
    /// The parameters the script names, with their values; set values here before Start.
    /// </summary>
    public ArrayList Parameters
    {
      get { return autoParameters; }
    }

    protected DbScript Script
    {
      get
      {
        if (script == null)
          script = new DbScript(GetLexer);
        return script;
      }
    }

    protected abstract Guid EditorFactoryId { get; }

    protected abstract Lexer GetLexer(string text);

    /// <summary>
    /// Runs the script; with wait the call returns when it is done, else it runs on a thread.
    /// </summary>
    public void Start(bool wait)
    {
      if (!IsDone)
        throw new InvalidOperationException("The executor is already running.");
      IsDone = false;
      cancelRequested = false;
      if (wait)
        Execute();
      else
        new Thread(Execute) { IsBackground = true }.Start();
    }

    /// <summary>
    /// Stops the running statement and the run; DoCancel runs once the statement has stopped and
    /// while the run still holds its connection.
    /// </summary>
    public void Cancel()
    {
      cancelRequested = true;
      IDbCommandExtension running = command;
      if (IsDone || running == null)
        return;
      running.Cancel();
      lock (statementLock)
      {
        if (!IsDone)
          DoCancel();
      }
    }

    public void TryDispose()
    {
      if (IsDone && command != null)
      {
        command.Dispose();
        command = null;
      }
    }

    private void Execute()
    {
      results.Clear();
      RecordsAffected = 0;
      Errors = new List<Exception>();
      IDbConnectionExtension connection = null;
      try
      {
        connection = ConnectionSupport.LockIDbConnection();
        command = ConnectionSupport.CreateCommand(Sql);
        command.Connection = connection;
        ArrayList previousParams = new ArrayList(autoParameters);
        autoParameters.Clear();
        CollectParameters(command, previousParams);
        paramCommand.Parameters.Clear();
        foreach (IDataParameter parameter in autoParameters)
          paramCommand.Parameters.Add(((ICloneable)parameter).Clone());
        Script.ScriptText = Sql;
        foreach (ISqlStatement statement in Script.Statements)
        {
          if (cancelRequested)
            break;
          statementInfo = new StatementInfo { StatementText = Sql, SqlStatement = statement };
          // The statement gets its parameters afresh from the collected ones.
          command.CommandText = statement.Text;
          command.Parameters.Clear();
          TuneParameters(paramCommand.Parameters);
          bool succeeded;
          lock (statementLock)
            succeeded = ExecuteStatement();
          if (!succeeded && StopOnError)
            break;
        }
      }
      catch (Exception e)
      {
        ReportError(e);
      }
      finally
      {
        lock (statementLock)
        {
          if (connection != null)
            ConnectionSupport.UnlockIDbConnection(connection);
          IsDone = true;
        }
      }
    }

    private bool ExecuteStatement()
    {
      try
      {
        using (IDataReader reader = command.ExecuteReader())
        {
          do
          {
            if (reader.FieldCount > 0)
            {
              DataTable table = new DataTable();
              table.Load(reader);
              results.Add(table);
              if (reader.IsClosed)
                break;
            }
          }
          while (reader.NextResult());
          if (reader.RecordsAffected > 0)
            RecordsAffected += reader.RecordsAffected;
        }
        return true;
      }
      catch (DbException e)
      {
        if (cancelRequested)
          return false;
        ReportError(e);
        return false;
      }
    }

    private void ReportError(Exception e)
    {
      Tracer.WriteException(e);
      Errors.Add(e);
      if (ErrorProvider != null)
        ErrorProvider.AddError(ErrorCategory.Error, e.Message, Moniker, statementInfo);
    }

    /// <summary>
    /// Lets the driver find the parameters the command text names; values of the previous run's
    /// parameters of the same names are kept.
    /// </summary>
    protected virtual void CollectParameters(IDbCommandExtension command, ArrayList previousParams)
    {
      command.CreateParameters();
      foreach (IDataParameter parameter in command.Parameters)
      {
        foreach (IDataParameter previous in previousParams)
          if (string.Equals(previous.ParameterName, parameter.ParameterName, StringComparison.Ordinal))
          {
            SetupParameterSettings(parameter, previous);
            break;
          }
        autoParameters.Add(parameter);
      }
    }

    /// <summary>
    /// Sets the current statement's parameters from the collected ones.
    /// </summary>
    protected virtual void TuneParameters(IDataParameterCollection parameters)
    {
    }

    protected virtual void SetupParameterSettings(IDataParameter parameter, IDataParameter cacheParameter)
    {
      if (parameter != null && cacheParameter != null)
        parameter.Value = cacheParameter.Value;
    }

    protected virtual void DoCancel()
    {
    }

    /// <summary>
    /// Turns an error position within the statement into one within the whole text.
    /// </summary>
    protected void ErrorLineCorrection(ref int errorLine, ref int errorPosition, StatementInfo info, bool isDbException)
    {
      if (info == null || info.SqlStatement == null || string.IsNullOrEmpty(info.StatementText))
        return;
      int start = Math.Min(info.SqlStatement.StartPosition, info.StatementText.Length);
      int line = 0;
      int lineStart = 0;
      for (int i = 0; i < start; i++)
        if (info.StatementText[i] == '\n')
        {
          line++;
          lineStart = i + 1;
        }
      if (errorLine == 0)
        errorPosition += start - lineStart;
      errorLine += line;
    }

    #region IPropertyProvider

    public bool IsPropertySupported(string propertyName)
    {
      return propertyName == "ShowErrorMessages" || propertyName == "PropertyStopOnError";
    }

    public object GetProperty(string propertyName)
    {
      switch (propertyName)
      {
        case "ShowErrorMessages":
          return ShowErrorMessages;
        case "PropertyStopOnError":
          return StopOnError;
      }
      throw new NotSupportedException(propertyName);
    }

    public object GetProperty(string propertyName, params object[] args)
    {
      return GetProperty(propertyName);
    }

    public void SetProperty(string propertyName, object value)
    {
      switch (propertyName)
      {
        case "ShowErrorMessages":
          ShowErrorMessages = (bool)value;
          break;
        case "PropertyStopOnError":
          StopOnError = (bool)value;
          break;
        default:
          throw new NotSupportedException(propertyName);
      }
    }

    #endregion
  }
}
