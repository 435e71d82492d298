using System;
using System.Data;
using System.Data.Common;
using Devart.Common;
using Devart.DbForge.Data;

namespace Devart.Data.PostgreSql
{
  /// <summary>
  /// A transaction on a PostgreSQL connection: BEGIN with the isolation level on creation,
  /// then COMMIT or ROLLBACK, with named savepoints in between.
  /// </summary>
  public sealed class PgSqlTransaction : DbTransaction
  {
    private PgSqlConnection connection;
    private readonly IsolationLevel isolationLevel;

    internal PgSqlTransaction(PgSqlConnection connection, IsolationLevel isolationLevel)
    {
      if (connection.Transaction != null)
        throw new InvalidOperationException(MessageResources.GetString("TransactionAlreadyStarted"));
      this.connection = connection;
      this.isolationLevel = isolationLevel == IsolationLevel.Unspecified ? IsolationLevel.ReadCommitted : isolationLevel;
      PgSqlMonitor.TraceBeginTransaction(MonitorTracePoint.BeforeEvent, connection);
      Execute("BEGIN ISOLATION LEVEL " + IsolationLevelText(this.isolationLevel));
      PgSqlMonitor.TraceBeginTransaction(MonitorTracePoint.AfterEvent, connection);
      connection.Transaction = this;
    }

    private static string IsolationLevelText(IsolationLevel level)
    {
      switch (level)
      {
        case IsolationLevel.ReadUncommitted:
          return "READ UNCOMMITTED";
        case IsolationLevel.ReadCommitted:
          return "READ COMMITTED";
        case IsolationLevel.RepeatableRead:
        case IsolationLevel.Snapshot:
          return "REPEATABLE READ";
        case IsolationLevel.Serializable:
          return "SERIALIZABLE";
        default:
          throw new ArgumentException(MessageResources.GetString("InvalidIsolationLevel", level));
      }
    }

    private void Execute(string sql)
    {
      using (PgSqlCommand command = new PgSqlCommand(sql, connection))
      {
        command.UnpreparedExecute = true;
        command.CommandTimeout = 0;
        command.ExecuteNonQuery();
      }
    }

    private PgSqlConnection CheckActive()
    {
      if (connection == null || connection.Transaction != this)
        throw new InvalidOperationException(MessageResources.GetString("TransactionCompleted"));
      return connection;
    }

    public new PgSqlConnection Connection
    {
      get { return connection; }
    }

    protected override DbConnection DbConnection
    {
      get { return connection; }
    }

    public override IsolationLevel IsolationLevel
    {
      get { return isolationLevel; }
    }

    public override void Commit()
    {
      CheckActive().Commit();
      connection = null;
    }

    public override void Rollback()
    {
      CheckActive().Rollback();
      connection = null;
    }

    private static string SavepointName(string name)
    {
      if (Utils.IsEmpty(name))
        throw new ArgumentException(MessageResources.GetString("SavepointNameInvalid"));
      return PgSqlUtils.QuoteIfNeed(name);
    }

    /// <summary>
    /// Sets a savepoint the transaction can later roll back to.
    /// </summary>
    public void Save(string savepointName)
    {
      CheckActive();
      Execute("SAVEPOINT " + SavepointName(savepointName));
    }

    /// <summary>
    /// Undoes the work done since the savepoint; the transaction stays open.
    /// </summary>
    public void Rollback(string savepointName)
    {
      CheckActive();
      Execute("ROLLBACK TO SAVEPOINT " + SavepointName(savepointName));
    }

    /// <summary>
    /// Forgets the savepoint, keeping the work done since.
    /// </summary>
    public void Release(string savepointName)
    {
      CheckActive();
      Execute("RELEASE SAVEPOINT " + SavepointName(savepointName));
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && connection != null && connection.Transaction == this && connection.State == ConnectionState.Open)
      {
        try
        {
          Rollback();
        }
        catch
        {
        }
      }
      base.Dispose(disposing);
    }
  }
}
