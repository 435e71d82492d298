using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading;
using Devart.DbForge.Data;

namespace Devart.Common
{
  /// <summary>
  /// Sizes and timing of one pool, as the provider reads them off the connection options.
  /// </summary>
  internal sealed class ConnectionOptionsInfo
  {
    public ConnectionOptionsInfo(bool enlist, int minPoolSize, int maxPoolSize, int connectionTimeout, int connectionLifetime, bool usePerformanceCounters, bool validateOnTake)
    {
      Enlist = enlist;
      MinPoolSize = minPoolSize;
      MaxPoolSize = maxPoolSize;
      ConnectionTimeout = connectionTimeout;
      ConnectionLifetime = connectionLifetime;
      UsePerformanceCounters = usePerformanceCounters;
      ValidateOnTake = validateOnTake;
    }

    public bool Enlist { get; private set; }
    public int MinPoolSize { get; private set; }
    public int MaxPoolSize { get; private set; }
    public int ConnectionTimeout { get; private set; }
    public int ConnectionLifetime { get; private set; }
    public bool UsePerformanceCounters { get; private set; }
    public bool ValidateOnTake { get; private set; }
  }

  internal abstract class ConnectionInfoBase
  {
  }

  /// <summary>
  /// What the adapter layer learns about a server session.
  /// </summary>
  internal sealed class ConnectionInfo : ConnectionInfoBase
  {
    public ConnectionInfo(string serverVersion, string serverVersionNormalized)
    {
      ServerVersion = serverVersion;
      ServerVersionNormalized = serverVersionNormalized;
    }

    public string ServerVersion { get; private set; }
    public string ServerVersionNormalized { get; private set; }
  }

  /// <summary>
  /// Manager of the pools of one provider: one pool per distinct set of connection options.
  /// Opening takes an idle session that still answers (or makes a new one while the pool is
  /// below its maximum, else waits up to the connection timeout); closing gives it back, or
  /// drops it when pooling is off, it is broken or it outlived its lifetime.
  /// </summary>
  internal abstract class ConnectionPool
  {
    private readonly Dictionary<string, ConnectionStringOptionsBase> optionsCache = new Dictionary<string, ConnectionStringOptionsBase>();
    private readonly Dictionary<ConnectionStringOptionsBase, Pool> pools = new Dictionary<ConnectionStringOptionsBase, Pool>();

    private sealed class Pool
    {
      public ConnectionOptionsInfo Info;
      public readonly Stack<ConnectionBaseImpl> Idle = new Stack<ConnectionBaseImpl>();
      public int Count;
    }

    protected abstract ConnectionStringOptionsBase CreateOptions(string optionsString, ConnectionStringOptionsBase parent);

    protected abstract ConnectionOptionsInfo CreateConnectionInfo(ConnectionStringOptionsBase connectionOptions);

    public abstract DbProviderFactory GetProviderFactory();

    protected abstract ConnectionInfoBase CreateAdapterInfo(ConnectionBaseImpl connection);

    protected abstract ConnectionBaseImpl CreateConnection(ConnectionStringOptionsBase connectionOptions, object providerFactory, DbConnectionBase externalConnection);

    internal abstract DbMonitor GetMonitor();

    protected internal abstract bool IsPooled(ConnectionBaseImpl connection);

    internal ConnectionStringOptionsBase GetOptions(string connectionString)
    {
      lock (optionsCache)
      {
        ConnectionStringOptionsBase options;
        if (!optionsCache.TryGetValue(connectionString, out options))
        {
          options = CreateOptions(connectionString, null);
          optionsCache[connectionString] = options;
        }
        return options;
      }
    }

    private Pool GetPool(ConnectionStringOptionsBase options, bool create)
    {
      lock (pools)
      {
        Pool pool;
        if (!pools.TryGetValue(options, out pool) && create)
        {
          ConnectionOptionsInfo info = CreateConnectionInfo(options);
          if (info == null)
            return null;
          pool = new Pool();
          pool.Info = info;
          pools[options] = pool;
        }
        return pool;
      }
    }

    internal ConnectionBaseImpl Open(DbConnectionBase owner, ConnectionStringOptionsBase options)
    {
      Pool pool = GetPool(options, true);
      ConnectionBaseImpl connection = null;
      if (pool != null)
        connection = Take(pool);
      if (connection == null)
      {
        DbMonitorHelper monitor = GetMonitor() as DbMonitorHelper;
        string connectionString = monitor != null ? options.ToDisplayString(true) : null;
        DbMonitorHelper.OnConnect(monitor, MonitorTracePoint.BeforeEvent, owner, connectionString);
        try
        {
          connection = CreateConnection(options, GetProviderFactory(), owner);
        }
        catch (Exception e)
        {
          DbMonitorHelper.OnError(monitor, e, owner);
          if (pool != null)
            lock (pool) { pool.Count--; Monitor.PulseAll(pool); }
          throw;
        }
        DbMonitorHelper.OnConnect(monitor, MonitorTracePoint.AfterEvent, owner, connectionString);
      }
      connection.Pool = this;
      connection.Attach(owner);
      return connection;
    }

    /// <summary>
    /// An idle session that still answers, or null when a new one may be made (counted in).
    /// </summary>
    private ConnectionBaseImpl Take(Pool pool)
    {
      DateTime deadline = DateTime.UtcNow.AddSeconds(pool.Info.ConnectionTimeout > 0 ? pool.Info.ConnectionTimeout : 15);
      lock (pool)
      {
        while (true)
        {
          while (pool.Idle.Count > 0)
          {
            ConnectionBaseImpl candidate = pool.Idle.Pop();
            bool alive;
            try
            {
              alive = !candidate.IsClosed && (!pool.Info.ValidateOnTake || IsPooled(candidate));
            }
            catch
            {
              alive = false;
            }
            if (alive)
              return candidate;
            pool.Count--;
            Drop(candidate);
          }
          if (pool.Count < pool.Info.MaxPoolSize)
          {
            pool.Count++;
            return null;
          }
          TimeSpan wait = deadline - DateTime.UtcNow;
          if (wait <= TimeSpan.Zero)
            throw new InvalidOperationException(MessageResources.GetString("PoolTimeout"));
          Monitor.Wait(pool, wait);
        }
      }
    }

    internal void Release(DbConnectionBase owner, ConnectionBaseImpl connection)
    {
      try
      {
        connection.Detach();
      }
      catch
      {
        connection.CloseInternals();
      }
      Pool pool = GetPool(connection.ConnectionOptions, false);
      if (pool == null)
      {
        Drop(connection);
        return;
      }
      int lifetime = pool.Info.ConnectionLifetime;
      bool expired = lifetime > 0 && (DateTime.UtcNow - connection.Created).TotalSeconds > lifetime;
      lock (pool)
      {
        if (connection.IsClosed || expired)
        {
          pool.Count--;
          Drop(connection);
        }
        else
          pool.Idle.Push(connection);
        Monitor.PulseAll(pool);
      }
    }

    private static void Drop(ConnectionBaseImpl connection)
    {
      try
      {
        connection.Dispose();
      }
      catch
      {
      }
    }

    /// <summary>
    /// Closes the idle sessions of every pool. Forced also forgets the pools, so sessions in use
    /// are dropped when they come back.
    /// </summary>
    public void PruneConnections(bool forced)
    {
      List<Pool> all;
      lock (pools)
      {
        all = new List<Pool>(pools.Values);
        if (forced)
          pools.Clear();
      }
      foreach (Pool pool in all)
        ClearIdle(pool);
    }

    /// <summary>
    /// Closes the idle sessions of the pool the connection belongs to.
    /// </summary>
    public void PruneConnection(DbConnectionBase connection)
    {
      if (connection == null || connection.ConnectionOptions == null)
        return;
      Pool pool = GetPool(connection.ConnectionOptions, false);
      if (pool != null)
        ClearIdle(pool);
    }

    private static void ClearIdle(Pool pool)
    {
      lock (pool)
      {
        while (pool.Idle.Count > 0)
        {
          pool.Count--;
          Drop(pool.Idle.Pop());
        }
        Monitor.PulseAll(pool);
      }
    }
  }
}
