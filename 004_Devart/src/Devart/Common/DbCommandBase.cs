using System;
using System.ComponentModel;
using System.Data;
using System.Data.Common;

namespace Devart.Common
{
  /// <summary>
  /// Base of the provider's command. Executing builds the SQL once per run (CreateSql: the text,
  /// the call of a stored procedure or the table of TableDirect), lets the provider prepare it
  /// (InternalPrepare) and execute it into a reader (InternalExecute). An explicitly prepared
  /// statement is kept until Unprepare; one prepared only for a run is released by the provider.
  /// </summary>
  public abstract class DbCommandBase : DbCommand, Devart.DbForge.Data.IDbCommandExtension
  {
    private string commandText = string.Empty;
    private int commandTimeout = 30;
    private CommandType commandType = CommandType.Text;
    private UpdateRowSource updatedRowSource = UpdateRowSource.Both;
    private bool designTimeVisible = true;
    private bool parameterCheck;
    private string sql;
    private IDisposable stmt;
    private bool isPrepared;
    private string[] parameterPrefixes;

    protected DbCommandBase()
    {
    }

    [DefaultValue("")]
    public override string CommandText
    {
      get { return commandText; }
      set
      {
        if (commandText != value)
        {
          PropertyChanging();
          commandText = value ?? string.Empty;
        }
      }
    }

    [DefaultValue(30)]
    public override int CommandTimeout
    {
      get { return commandTimeout; }
      set
      {
        if (value < 0)
          throw new ArgumentException(MessageResources.GetString("InvalidConnectionOptionValue", "CommandTimeout"));
        commandTimeout = value;
      }
    }

    [DefaultValue(CommandType.Text)]
    public override CommandType CommandType
    {
      get { return commandType; }
      set
      {
        if (commandType != value)
        {
          PropertyChanging();
          commandType = value;
        }
      }
    }

    [DefaultValue(UpdateRowSource.Both)]
    public override UpdateRowSource UpdatedRowSource
    {
      get { return updatedRowSource; }
      set { updatedRowSource = value; }
    }

    [DefaultValue(true)]
    [Browsable(false)]
    public override bool DesignTimeVisible
    {
      get { return designTimeVisible; }
      set { designTimeVisible = value; }
    }

    /// <summary>
    /// When on, the parameters are taken from the SQL text or the procedure's signature.
    /// </summary>
    [DefaultValue(false)]
    public bool ParameterCheck
    {
      get { return parameterCheck; }
      set
      {
        if (parameterCheck != value)
        {
          PropertyChanging();
          parameterCheck = value;
        }
      }
    }

    protected void SetParameterCheck(bool value)
    {
      parameterCheck = value;
    }

    protected string[] ParameterPrefixes
    {
      get { return parameterPrefixes; }
      set { parameterPrefixes = value; }
    }

    /// <summary>
    /// The SQL that runs, built on first use after a change.
    /// </summary>
    protected string Sql
    {
      get
      {
        if (sql == null)
          sql = CreateSql();
        return sql;
      }
      set { sql = value; }
    }

    protected IDisposable Stmt
    {
      get { return stmt; }
    }

    [Browsable(false)]
    public bool IsPrepared
    {
      get { return isPrepared; }
    }

    protected abstract bool FetchAllInternal { get; set; }

    protected abstract ILocalFailoverManager LocalFailoverManager { get; }

    protected abstract IDisposable InternalPrepare(bool implicitPrepare, int startRecord, int maxRecords);

    protected abstract DbDataReader InternalExecute(CommandBehavior behavior, IDisposable stmt, int startRecord, int maxRecords);

    protected virtual string CreateSql()
    {
      switch (commandType)
      {
        case CommandType.StoredProcedure:
          return CreateStoredProcSql(commandText);
        case CommandType.TableDirect:
          return "SELECT * FROM " + commandText;
        default:
          if (parameterCheck)
            ParseSqlParameters(commandText);
          return commandText;
      }
    }

    protected virtual void ParseSqlParameters(string sql)
    {
    }

    protected virtual string CreateStoredProcSql(string name)
    {
      return name;
    }

    protected virtual void DescribeProcedure(string name)
    {
    }

    protected virtual void ClearParameters()
    {
      DbParameterCollection.Clear();
    }

    /// <summary>
    /// Takes the parameters afresh from the procedure's signature or the SQL text.
    /// </summary>
    public void CreateParameters()
    {
      if (commandType == CommandType.StoredProcedure)
        DescribeProcedure(commandText);
      else
        ParseSqlParameters(commandText);
    }

    /// <summary>
    /// Hook for a parameter the command has just created.
    /// </summary>
    protected virtual void SaveParameter(DbParameter parameter)
    {
    }

    /// <summary>
    /// Called before a property that shapes the statement changes: a prepared statement no longer
    /// fits and is released.
    /// </summary>
    protected void PropertyChanging()
    {
      if (isPrepared)
        Unprepare();
      sql = null;
    }

    protected virtual void AddCommand()
    {
    }

    protected virtual void RemoveCommand()
    {
    }

    protected virtual void AddDataReader(DbDataReader reader)
    {
    }

    private void CheckReady()
    {
      if (DbConnection == null)
        throw new InvalidOperationException(MessageResources.GetString("ConnectionNotSet"));
      if (DbConnection.State != ConnectionState.Open)
        throw new InvalidOperationException(MessageResources.GetString("ConnMustOpen"));
      if (Utils.IsEmpty(commandText))
        throw new InvalidOperationException(MessageResources.GetString("CommandTextNotSet"));
    }

    public override void Prepare()
    {
      CheckReady();
      if (isPrepared)
        Unprepare();
      sql = null;
      stmt = InternalPrepare(false, 0, 0);
      isPrepared = true;
      AddCommand();
    }

    protected virtual void Unprepare()
    {
      IDisposable old = stmt;
      stmt = null;
      sql = null;
      if (isPrepared)
      {
        isPrepared = false;
        if (DbConnection != null)
          RemoveCommand();
      }
      if (old != null)
        old.Dispose();
    }

    protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
    {
      return ExecutePageReader(behavior, 0, 0);
    }

    /// <summary>
    /// Runs the command and returns the rows from startRecord on, at most maxRecords of them
    /// (0 = all). A lost connection may be retried when local failover asks for it.
    /// </summary>
    public DbDataReader ExecutePageReader(CommandBehavior behavior, int startRecord, int maxRecords)
    {
      CheckReady();
      using (LocalFailoverManager.StartUse())
      {
        while (true)
        {
          try
          {
            DbDataReader reader;
            if (isPrepared && startRecord == 0 && maxRecords == 0)
              reader = InternalExecute(behavior, stmt, startRecord, maxRecords);
            else
            {
              if (!isPrepared)
                sql = null;
              reader = InternalExecute(behavior, InternalPrepare(true, startRecord, maxRecords), startRecord, maxRecords);
            }
            AddDataReader(reader);
            return reader;
          }
          catch (Exception e)
          {
            if (LocalFailoverManager.DoLocalFailoverEvent(this, ConnectionLostCause.Execute, RetryMode.Raise, e) == RetryMode.Raise)
              throw;
          }
        }
      }
    }

    public override int ExecuteNonQuery()
    {
      using (DbDataReader reader = ExecuteDbDataReader(CommandBehavior.Default))
      {
        while (reader.NextResult())
        {
        }
        reader.Close();
        return reader.RecordsAffected;
      }
    }

    public override object ExecuteScalar()
    {
      using (DbDataReader reader = ExecuteDbDataReader(CommandBehavior.Default))
      {
        if (reader.Read() && reader.FieldCount > 0)
          return reader.GetValue(0);
        return null;
      }
    }

    public IAsyncResult BeginExecuteReader(CommandBehavior behavior, AsyncCallback callback, object state)
    {
      Func<CommandBehavior, DbDataReader> run = ExecuteDbDataReader;
      return run.BeginInvoke(behavior, callback, state);
    }

    public DbDataReader EndExecuteReader(IAsyncResult result)
    {
      Func<CommandBehavior, DbDataReader> run = (Func<CommandBehavior, DbDataReader>)((System.Runtime.Remoting.Messaging.AsyncResult)result).AsyncDelegate;
      return run.EndInvoke(result);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && isPrepared)
      {
        try
        {
          Unprepare();
        }
        catch
        {
        }
      }
      base.Dispose(disposing);
    }
  }
}
