using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;

namespace Devart.Common
{
  /// <summary>
  /// Base of the provider's connection: parses the connection string through its pool manager,
  /// takes a server session from the pool on Open and gives it back on Close, and keeps the
  /// commands and readers that use it.
  /// </summary>
  public abstract class DbConnectionBase : DbConnection, Devart.DbForge.Data.IDbConnectionExtension
  {
    private readonly ConnectionPool pool;
    private string connectionString = string.Empty;
    private ConnectionStringOptionsBase options;
    private ConnectionBaseImpl innerConnection;
    private ConnectionState state = ConnectionState.Closed;
    private readonly List<WeakReference> readers = new List<WeakReference>();
    private readonly List<WeakReference> commands = new List<WeakReference>();
    private LocalFailoverManager failoverManager;
    private bool localFailover;
    private ConnectionLostEventHandler connectionLost;
    private TransactionEnlistment enlistment;

    internal DbConnectionBase(ConnectionPool pool)
    {
      this.pool = pool;
    }

    internal DbConnectionBase(DbConnectionBase connection)
      : this(connection.pool)
    {
      ConnectionString = connection.ConnectionString;
      localFailover = connection.localFailover;
      Name = connection.Name;
    }

    internal ConnectionPool GetPool()
    {
      return pool;
    }

    internal ConnectionStringOptionsBase GetOptions()
    {
      return options;
    }

    internal ConnectionBaseImpl InnerConnection
    {
      get { return innerConnection; }
    }

    internal ConnectionStringOptionsBase ConnectionOptions
    {
      get { return options; }
    }

    [DefaultValue("")]
    public override string ConnectionString
    {
      get { return connectionString; }
      set
      {
        string text = value ?? string.Empty;
        ConnectionStringOptionsBase parsed = text.Length == 0 ? null : pool.GetOptions(text);
        connectionString = text;
        options = parsed;
      }
    }

    public override string Database
    {
      get { return DatabaseInternal; }
    }

    protected abstract string DatabaseInternal { get; set; }

    public override int ConnectionTimeout
    {
      get { return ConnectionTimeoutInternal; }
    }

    protected virtual int ConnectionTimeoutInternal
    {
      get { return 15; }
    }

    [Browsable(false)]
    public override string ServerVersion
    {
      get
      {
        if (innerConnection == null)
          throw new InvalidOperationException(MessageResources.GetString("ConnMustOpen"));
        return innerConnection.ServerVersion;
      }
    }

    [Browsable(false)]
    public override ConnectionState State
    {
      get { return state; }
    }

    /// <summary>
    /// Setting Open opens the connection; setting Closed closes it.
    /// </summary>
    internal ConnectionState ConnectionStateInternal
    {
      get { return state; }
      set
      {
        if (value == ConnectionState.Open && state != ConnectionState.Open)
          Open();
        else if (value == ConnectionState.Closed && state != ConnectionState.Closed)
          Close();
      }
    }

    [DefaultValue(null)]
    public string Name { get; set; }

    [Browsable(false)]
    public object Owner { get; set; }

    public bool LocalFailover
    {
      get { return localFailover; }
      set { localFailover = value; }
    }

    public event ConnectionLostEventHandler ConnectionLost
    {
      add { connectionLost += value; }
      remove { connectionLost -= value; }
    }

    internal ILocalFailoverManager LocalFailoverManager
    {
      get
      {
        if (failoverManager == null)
          failoverManager = new LocalFailoverManager(this);
        return failoverManager;
      }
    }

    internal bool InTransactionInternal
    {
      get { return InTransaction(); }
    }

    internal bool IsConnectionLost(Exception e)
    {
      return IsConnectionLostError(e);
    }

    internal void RaiseConnectionLost(ConnectionLostEventArgs args)
    {
      ConnectionLostEventHandler handler = connectionLost;
      if (handler != null)
        handler(this, args);
    }

    internal void ReconnectInternal()
    {
      Reconnect();
    }

    internal bool HasOpenReader
    {
      get
      {
        lock (readers)
        {
          readers.RemoveAll(r => !r.IsAlive);
          foreach (WeakReference r in readers)
          {
            DbDataReader reader = r.Target as DbDataReader;
            if (reader != null && !reader.IsClosed)
              return true;
          }
          return false;
        }
      }
    }

    /// <summary>
    /// Takes a session for the current options from the pool, then runs the initialization
    /// command of the connection string, if any.
    /// </summary>
    public override void Open()
    {
      if (state == ConnectionState.Open)
        return;
      if (options == null)
        throw new InvalidOperationException(MessageResources.GetString("ConnectionStringNotInitialized"));
      ConnectionState old = state;
      state = ConnectionState.Connecting;
      try
      {
        innerConnection = enlistment != null ? enlistment.Inner : pool.Open(this, options);
      }
      catch
      {
        state = old;
        throw;
      }
      state = ConnectionState.Open;
      OnStateChange(new StateChangeEventArgs(old, ConnectionState.Open));
      if (!Utils.IsEmpty(options.GetInitializationCommand()))
      {
        using (DbCommand command = CreateInitializationCommand())
          command.ExecuteNonQuery();
      }
      if (enlistment == null && options.Enlist && System.Transactions.Transaction.Current != null)
        EnlistTransaction(System.Transactions.Transaction.Current);
    }

    /// <summary>
    /// Runs the connection's work in a local transaction that commits or rolls back with the
    /// given one; the session stays with it until it ends, even if the connection closes first.
    /// </summary>
    public override void EnlistTransaction(System.Transactions.Transaction transaction)
    {
      if (transaction == null || (enlistment != null && enlistment.Transaction == transaction))
        return;
      if (enlistment != null)
        throw new InvalidOperationException(MessageResources.GetString("TransactionAlreadyStarted"));
      IsolationLevel level = (IsolationLevel)Enum.Parse(typeof(IsolationLevel), transaction.IsolationLevel.ToString());
      DbTransaction local = BeginDbTransaction(level);
      TransactionEnlistment e = new TransactionEnlistment(this, transaction, local);
      try
      {
        transaction.EnlistVolatile(e, System.Transactions.EnlistmentOptions.None);
      }
      catch
      {
        local.Rollback();
        throw;
      }
      enlistment = e;
    }

    private sealed class TransactionEnlistment : System.Transactions.ISinglePhaseNotification
    {
      private readonly DbConnectionBase owner;
      private readonly DbTransaction local;
      public readonly ConnectionBaseImpl Inner;
      public readonly System.Transactions.Transaction Transaction;

      public TransactionEnlistment(DbConnectionBase owner, System.Transactions.Transaction transaction, DbTransaction local)
      {
        this.owner = owner;
        this.local = local;
        Inner = owner.innerConnection;
        Transaction = transaction;
      }

      /// <summary>
      /// Commits or rolls back the local transaction; a connection closed meanwhile gets its
      /// session back for that and then gives it to the pool.
      /// </summary>
      private void End(bool commit)
      {
        if (owner.enlistment != this)
          throw new InvalidOperationException(MessageResources.GetString("ConnMustOpen"));
        owner.enlistment = null;
        bool closed = owner.state == ConnectionState.Closed;
        if (closed)
        {
          owner.innerConnection = Inner;
          owner.state = ConnectionState.Open;
        }
        try
        {
          if (commit)
            local.Commit();
          else
            local.Rollback();
        }
        finally
        {
          if (closed)
          {
            owner.innerConnection = null;
            owner.state = ConnectionState.Closed;
            owner.pool.Release(owner, Inner);
          }
        }
      }

      public void Prepare(System.Transactions.PreparingEnlistment preparingEnlistment)
      {
        preparingEnlistment.Prepared();
      }

      public void Commit(System.Transactions.Enlistment e)
      {
        try { End(true); }
        finally { e.Done(); }
      }

      public void Rollback(System.Transactions.Enlistment e)
      {
        try { End(false); }
        catch { }
        e.Done();
      }

      public void InDoubt(System.Transactions.Enlistment e)
      {
        Rollback(e);
      }

      public void SinglePhaseCommit(System.Transactions.SinglePhaseEnlistment e)
      {
        try
        {
          End(true);
        }
        catch (Exception ex)
        {
          e.Aborted(ex);
          return;
        }
        e.Committed();
      }
    }

    /// <summary>
    /// Closes the readers, rolls back a transaction still open and gives the session back.
    /// </summary>
    public override void Close()
    {
      if (state == ConnectionState.Closed)
        return;
      ConnectionBaseImpl inner = innerConnection;
      if (enlistment != null && (inner == null || inner.IsClosed))
        enlistment = null;
      try
      {
        CloseReaders();
        if (enlistment == null && inner != null && !inner.IsClosed && InTransaction())
        {
          try
          {
            BeginDbTransaction(IsolationLevel.Unspecified).Rollback();
          }
          catch
          {
            inner.CloseInternals();
          }
        }
      }
      finally
      {
        innerConnection = null;
        state = ConnectionState.Closed;
        if (inner != null && enlistment == null)
          pool.Release(this, inner);
        OnStateChange(new StateChangeEventArgs(ConnectionState.Open, ConnectionState.Closed));
      }
    }

    /// <summary>
    /// The session broke: the connection reports itself closed and the session leaves the pool.
    /// </summary>
    internal void OnInnerConnectionLost()
    {
      ConnectionBaseImpl inner = innerConnection;
      if (inner == null)
        return;
      inner.CloseInternals();
      innerConnection = null;
      enlistment = null;
      state = ConnectionState.Closed;
      pool.Release(this, inner);
      OnStateChange(new StateChangeEventArgs(ConnectionState.Open, ConnectionState.Closed));
    }

    private void CloseReaders()
    {
      List<WeakReference> copy;
      lock (readers)
      {
        copy = new List<WeakReference>(readers);
        readers.Clear();
      }
      foreach (WeakReference r in copy)
      {
        DbDataReader reader = r.Target as DbDataReader;
        if (reader != null && !reader.IsClosed)
          reader.Close();
      }
    }

    protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
    {
      if (innerConnection == null)
        throw new InvalidOperationException(MessageResources.GetString("ConnMustOpen"));
      return innerConnection.BeginTransaction(isolationLevel);
    }

    protected override DbCommand CreateDbCommand()
    {
      DbCommand command = DbProviderFactory.CreateCommand();
      command.Connection = this;
      return command;
    }

    protected abstract DbCommand CreateInitializationCommand();

    protected internal abstract bool InTransaction();

    protected virtual bool IsConnectionLostError(Exception e)
    {
      return false;
    }

    protected virtual void Reconnect()
    {
      Close();
      Open();
    }

    protected virtual void DoErrorEvent(Exception ex)
    {
    }

    internal void AddCommand(DbCommand command)
    {
      lock (commands)
      {
        commands.RemoveAll(r => !r.IsAlive);
        commands.Add(new WeakReference(command));
      }
    }

    internal void RemoveCommand(DbCommand command)
    {
      lock (commands)
        commands.RemoveAll(r => !r.IsAlive || r.Target == command);
    }

    internal void AddDataReader(DbDataReader reader)
    {
      lock (readers)
      {
        readers.RemoveAll(r => !r.IsAlive);
        readers.Add(new WeakReference(reader));
      }
      if (innerConnection != null)
        innerConnection.ReaderOpened();
    }

    internal void RemoveReader(DbDataReader reader)
    {
      bool removed;
      lock (readers)
        removed = readers.RemoveAll(r => r.Target == reader) > 0;
      if (removed && innerConnection != null)
        innerConnection.ReaderClosed();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
        Close();
      base.Dispose(disposing);
    }
  }
}
