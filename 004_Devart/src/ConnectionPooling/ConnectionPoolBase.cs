/*
 * Hands out PooledConnection objects for DbConnectionBase instances, either from a ConnectionPool
 * chosen by the connection's options or as a non-pooled connection. ResolvePool turns a connection
 * string or options into a PoolKey, then finds or adds a PoolEntry under a lock and asks it for
 * the pool. GetConnection takes a connection from that pool, or opens a non-pooled one, activates
 * it, and destroys it if activation fails. Subclasses supply connection creation, option parsing,
 * key derivation and the monitor. The poolEntries list is shared state: methods that act on every
 * entry copy it under the lock and work on the copy outside it.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Runtime.CompilerServices;
using Devart.Common;
using Devart.DbForge.Data;

namespace ConnectionPooling
{
	internal abstract class ConnectionPoolBase
	{
		/// <summary>
		/// Holds one PoolEntry per distinct PoolKey; ResolvePool only adds entries when no equal
		/// key exists, and every access locks this list.
		/// </summary>
		private readonly ArrayList poolEntries;

		protected abstract PooledConnection CreateConnection(ConnectionOptions options, object state, DbConnectionBase connection);

		protected abstract ConnectionOptions GetConnectionOptions(string connectionString, ConnectionOptions baseOptions);

		protected abstract PoolKey GetPoolKey(ConnectionOptions options);

		public abstract DbProviderFactory ProviderFactory();

		internal abstract DbMonitor Monitor();

		/// <summary>
		/// Monitor() is abstract and runs here before any derived constructor body, so an override
		/// must not depend on fields that a derived constructor sets.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected ConnectionPoolBase()
		{
			this.poolEntries = new ArrayList();
			DbMonitorHelper.TraceCreate(this.Monitor(), MonitorTracePoint.BeforeEvent, this);
			DbMonitorHelper.TraceCreate(this.Monitor(), MonitorTracePoint.AfterEvent, this);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ClearAllPools()
		{
			this.ClearPools(false);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ClearPools(bool force)
		{
			// Copying under the lock lets each entry's Clear run without holding poolEntries, so a
			// slow clear does not block ResolvePool.
			PoolEntry[] entries;
			lock (this.poolEntries)
			{
				entries = new PoolEntry[this.poolEntries.Count];
				this.poolEntries.CopyTo(entries, 0);
			}
			foreach (PoolEntry entry in entries)
			{
				entry.Clear(force);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ClearPool(DbConnectionBase connection)
		{
			Utils.CheckArgumentNull(connection, "connection");
			// A null pool means the connection is not pooled, so there is nothing to clear.
			ConnectionPool pool = connection.GetPool();
			if (pool != null)
			{
				pool.Clear();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ClearPoolByString(string connectionString)
		{
			Utils.CheckArgumentNull(connectionString, "connectionString");
			// FindPool throws if the string yields no options and returns null when no entry has a
			// matching key.
			ConnectionPool pool = this.FindPool(connectionString);
			if (pool != null)
			{
				pool.Clear();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual SessionCache CreateSessionCache(PooledConnection connection)
		{
			throw new NotSupportedException();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal PooledConnection OpenNonPooledConnection(DbConnectionBase connection, ConnectionOptions options)
		{
			if (options == null)
			{
				throw new InvalidOperationException(ErrorMessages.GetString("ConnectionStringNotInitialized"));
			}
			// Counters are initialized lazily, on the first connection whose options ask for them.
			if (options.UsePerformanceCounters() && !this.Context().CountersInitialized())
			{
				this.Context().InitializeCounters();
			}
			object monitorObject = connection;
			string connectionString = options.GetConnectionString(true);
			PooledConnection result = null;
			DbMonitorHelper.TraceConnect(this.Monitor(), MonitorTracePoint.BeforeEvent, monitorObject, connectionString, false);
			try
			{
				// A null result skips the counters and attach steps and is returned as null.
				result = this.CreateConnection(options, null, connection);
				if (result != null)
				{
					if (options.UsePerformanceCounters())
					{
						this.Context().HardConnects.Increment();
						this.Context().NonPooledConnections.Increment();
					}
					// Attach and MonitorObject are set together under the connection's lock so
					// other threads never see an owner without its monitor object.
					lock (result)
					{
						result.Attach(connection, this.Context());
						result.MonitorObject = monitorObject;
					}
				}
			}
			catch (Exception ex)
			{
				DbMonitorHelper.TraceError(this.Monitor(), ex, monitorObject);
				throw;
			}
			DbMonitorHelper.TraceConnect(this.Monitor(), MonitorTracePoint.AfterEvent, monitorObject, connectionString, false);
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal PooledConnection OpenConnectionInPool(ConnectionPool pool, ConnectionOptions options, DbConnectionBase connection)
		{
			object monitorObject = connection;
			string connectionString = options.GetConnectionString(true);
			DbMonitorHelper.TraceConnect(this.Monitor(), MonitorTracePoint.BeforeEvent, monitorObject, connectionString, true);
			PooledConnection result = null;
			try
			{
				// Same flow as OpenNonPooledConnection, except it counts a pooled connection and
				// attaches to the pool with no context object rather than to an owner.
				result = this.CreateConnection(options, null, connection);
				if (result != null)
				{
					if (options.UsePerformanceCounters())
					{
						this.Context().HardConnects.Increment();
						this.Context().PooledConnections.Increment();
					}
					lock (result)
					{
						result.AttachToPool(pool, this.Context());
						result.SetContextObject(null);
					}
					result.MonitorObject = monitorObject;
				}
			}
			catch (Exception ex)
			{
				DbMonitorHelper.TraceError(this.Monitor(), ex, monitorObject);
				throw;
			}
			DbMonitorHelper.TraceConnect(this.Monitor(), MonitorTracePoint.AfterEvent, monitorObject, connectionString, true);
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal PooledConnection GetConnection(DbConnectionBase connection)
		{
			PooledConnection result = this.FindExistingConnection(connection);
			ConnectionPool pool;
			if (result != null)
			{
				lock (result)
				{
					result.Owner = connection;
				}
				return result;
			}
			// Without a pool the connection opens directly from its own options; with a pool, a
			// null from TakeConnection is reported as a pooled open timeout.
			pool = connection.GetPool();
			if (pool == null)
			{
				result = this.OpenNonPooledConnection(connection, connection.GetOptions());
			}
			else
			{
				result = (PooledConnection)pool.TakeConnection(connection);
				if (result == null)
				{
					throw new InvalidOperationException(ErrorMessages.GetString("PooledOpenTimeout"));
				}
				lock (result)
				{
					result.AssignOwner(connection);
				}
			}
			try
			{
				result.Activate();
			}
			catch
			{
				if (pool != null)
				{
					lock (result)
					{
						pool.Release(result);
					}
				}
				result.Destroy();
				throw;
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private PooledConnection FindExistingConnection(DbConnectionBase connection)
		{
			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private ConnectionPool FindPool(string connectionString)
		{
			ConnectionOptions options = this.GetConnectionOptions(connectionString, null);
			if (options == null)
			{
				throw new InvalidOperationException(ErrorMessages.GetString("ConnectionOptionsMissing"));
			}
			PoolEntry[] entries;
			PoolKey key;
			lock (this.poolEntries)
			{
				entries = new PoolEntry[this.poolEntries.Count];
				this.poolEntries.CopyTo(entries, 0);
			}
			// The counters flag is set on the key before comparing, as ResolvePool does, so keys
			// built on both paths are configured alike.
			key = this.GetPoolKey(options);
			if (key != null)
			{
				key.SetUsePerformanceCounters(options.UsePerformanceCounters());
			}
			foreach (PoolEntry entry in entries)
			{
				if (entry.GetKey().Equals(key))
				{
					return entry.FindPool(options);
				}
			}
			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal ConnectionPool ResolvePool(string connectionString, ref ConnectionOptions options)
		{
			ConnectionOptions resolved;
			// With an empty or null string the caller's options are used as they are; if there are
			// none, there is no pool. A non-empty string is parsed on top of the given options,
			// and the result is written back through the ref parameter.
			if (connectionString == null || connectionString == "")
			{
				if (options == null)
				{
					return null;
				}
				resolved = options;
			}
			else
			{
				resolved = this.GetConnectionOptions(connectionString, options);
				if (resolved == null)
				{
					throw new InvalidOperationException(ErrorMessages.GetString("ConnectionOptionsMissing"));
				}
				options = resolved;
			}
			PoolKey key = this.GetPoolKey(resolved);
			// A null key means these options are not pooled.
			if (key == null)
			{
				return null;
			}
			key.SetUsePerformanceCounters(resolved.UsePerformanceCounters());
			PoolEntry entry = null;
			// Lookup and insertion share one lock, so two threads resolving equal keys get the
			// same PoolEntry: the first adds it, the second finds it.
			lock (this.poolEntries)
			{
				foreach (PoolEntry candidate in this.poolEntries)
				{
					if (candidate.GetKey().Equals(key))
					{
						entry = candidate;
						break;
					}
				}
				if (entry == null)
				{
					if (key.UsePerformanceCounters() && !this.Context().CountersInitialized())
					{
						this.Context().InitializeCounters();
					}
					entry = new PoolEntry(this, key);
					this.poolEntries.Add(entry);
				}
			}
			return entry.GetOrCreatePool(resolved);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal SessionCache GetSessionCache(ConnectionPool pool, PooledConnection connection)
		{
			// A cache stored on the pool is reused. Without a pool a new cache is created on every
			// call, and the base CreateSessionCache throws NotSupportedException unless it is
			// overridden.
			SessionCache cache = null;
			if (pool != null)
			{
				cache = pool.GetSessionCache();
			}
			if (cache == null)
			{
				cache = this.CreateSessionCache(connection);
				if (pool != null)
				{
					pool.SetSessionCache(cache);
				}
			}
			return cache;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected internal virtual bool IsConnectionOpen(PooledConnection connection)
		{
			return connection.State == ConnectionState.Open;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal virtual PoolContext Context()
		{
			return ProviderDefaults.DefaultContext;
		}
	}
}
