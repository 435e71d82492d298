using System;

namespace Devart.Common
{
  /// <summary>
  /// What a failover handler asks for after a lost connection: retry the operation or raise the error.
  /// </summary>
  public enum RetryMode
  {
    Demand,
    Raise,
    Retry
  }

  /// <summary>
  /// Why a connection was found lost.
  /// </summary>
  public enum ConnectionLostCause
  {
    Demand,
    Reconnect,
    Reading,
    Execute
  }

  public class ConnectionLostEventArgs : EventArgs
  {
    public ConnectionLostEventArgs(ConnectionLostCause cause, RetryMode retryMode, Exception exception)
    {
      Cause = cause;
      RetryMode = retryMode;
      Exception = exception;
    }

    public ConnectionLostCause Cause { get; private set; }
    public Exception Exception { get; private set; }
    public RetryMode RetryMode { get; set; }
  }

  public delegate void ConnectionLostEventHandler(object sender, ConnectionLostEventArgs e);

  /// <summary>
  /// Scope of a failover-aware operation, and the hook that decides what follows a failure.
  /// </summary>
  public interface ILocalFailoverManager
  {
    IDisposable StartUse();
    IDisposable StartUse(bool transactionStart);
    RetryMode DoLocalFailoverEvent(object sender, ConnectionLostCause cause, RetryMode mode, Exception e);
  }

  /// <summary>
  /// Local failover of one connection. When failover is on and the error lost the connection
  /// outside any transaction, the ConnectionLost handlers may ask for a retry: the connection is
  /// then reopened and the operation repeated; otherwise the error is raised.
  /// </summary>
  internal sealed class LocalFailoverManager : ILocalFailoverManager
  {
    private readonly DbConnectionBase connection;
    private int depth;

    public LocalFailoverManager(DbConnectionBase connection)
    {
      this.connection = connection;
    }

    public IDisposable StartUse()
    {
      return StartUse(false);
    }

    public IDisposable StartUse(bool transactionStart)
    {
      depth++;
      return new Scope(this);
    }

    public RetryMode DoLocalFailoverEvent(object sender, ConnectionLostCause cause, RetryMode mode, Exception e)
    {
      if (!connection.LocalFailover || depth > 1 || !connection.IsConnectionLost(e) || connection.InTransactionInternal)
        return RetryMode.Raise;
      ConnectionLostEventArgs args = new ConnectionLostEventArgs(cause, mode, e);
      connection.RaiseConnectionLost(args);
      if (args.RetryMode == RetryMode.Raise)
        return RetryMode.Raise;
      connection.ReconnectInternal();
      return args.RetryMode;
    }

    private sealed class Scope : IDisposable
    {
      private LocalFailoverManager owner;

      public Scope(LocalFailoverManager owner)
      {
        this.owner = owner;
      }

      public void Dispose()
      {
        if (owner != null)
        {
          owner.depth--;
          owner = null;
        }
      }
    }
  }
}
