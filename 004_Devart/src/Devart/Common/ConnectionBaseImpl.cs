using System;
using System.Data;
using System.Data.Common;

namespace Devart.Common
{
  /// <summary>
  /// One physical server session. While an outer connection uses it, InternalConnection names
  /// that outer connection; in the pool it is null.
  /// </summary>
  internal abstract class ConnectionBaseImpl : IDisposable
  {
    protected ConnectionStringOptionsBase connectionOptions;
    protected DbConnectionBase internalConnection;
    private ConnectionPool pool;
    private DateTime created = DateTime.UtcNow;
    private bool closed;
    private int openReaders;

    public DbConnectionBase InternalConnection
    {
      get { return internalConnection; }
    }

    public ConnectionStringOptionsBase ConnectionOptions
    {
      get { return connectionOptions; }
    }

    public abstract string ServerVersion { get; }

    public abstract string ServerVersionNormalized { get; }

    public virtual ConnectionState State
    {
      get { return closed ? ConnectionState.Closed : ConnectionState.Open; }
    }

    internal DateTime Created
    {
      get { return created; }
    }

    internal ConnectionPool Pool
    {
      get { return pool; }
      set { pool = value; }
    }

    internal bool IsClosed
    {
      get { return closed; }
    }

    /// <summary>
    /// Whether a pooled session may be handed out again after a failure.
    /// </summary>
    protected virtual bool ShouldRetry
    {
      get { return false; }
    }

    public abstract DbTransaction BeginTransaction(IsolationLevel isolationLevel);

    /// <summary>
    /// The object a notice is delivered through; it tells whether a reader is in progress.
    /// </summary>
    public ConnectionBaseImpl GetOwner()
    {
      return this;
    }

    public bool IsReading()
    {
      return openReaders > 0;
    }

    internal void ReaderOpened()
    {
      openReaders++;
    }

    internal void ReaderClosed()
    {
      if (openReaders > 0)
        openReaders--;
    }

    internal void Attach(DbConnectionBase owner)
    {
      internalConnection = owner;
      openReaders = 0;
      OnOpened();
    }

    internal void Detach()
    {
      try
      {
        OnClosing();
      }
      finally
      {
        internalConnection = null;
        openReaders = 0;
        OnReset();
      }
    }

    protected virtual void OnOpened()
    {
    }

    protected virtual void OnClosing()
    {
    }

    protected virtual void OnReset()
    {
    }

    protected virtual void OnEventRaised(object context)
    {
    }

    /// <summary>
    /// Marks the session unusable; the pool drops it instead of handing it out again.
    /// </summary>
    public void CloseInternals()
    {
      closed = true;
    }

    /// <summary>
    /// Tells the outer connection that the session is gone, so it reports itself closed.
    /// </summary>
    protected void RaiseCloseConnection()
    {
      DbConnectionBase owner = internalConnection;
      if (owner != null)
        owner.OnInnerConnectionLost();
    }

    public void Dispose()
    {
      closed = true;
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
    }
  }
}
