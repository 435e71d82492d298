using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Devart.Common;
using Devart.DbForge.DbObjects;
using Devart.Shell;

namespace Devart.DbForge.Data
{
  /// <summary>
  /// A driver connection as the provider framework uses it.
  /// </summary>
  public interface IDbConnectionExtension : IDbConnection
  {
  }

  /// <summary>
  /// A driver command as the provider framework uses it.
  /// </summary>
  public interface IDbCommandExtension : IDbCommand
  {
    /// <summary>
    /// Fills Parameters from the parameter names found in CommandText.
    /// </summary>
    void CreateParameters();
  }

  public interface IDbDataAdapterExtension : IDbDataAdapter
  {
  }

  public interface IDbCommandBuilder
  {
  }

  public interface IDbScript
  {
  }

  /// <summary>
  /// A provider's SQL monitor: while active it receives the driver's trace events.
  /// </summary>
  public interface IDbMonitor
  {
    bool IsActive { get; set; }
  }

  public interface IDbDataTable
  {
    DataColumnCollection Columns { get; }
  }

  public class DbConnectionErrorEventArgs : EventArgs
  {
    public DbConnectionErrorEventArgs(Exception exception)
    {
      Exception = exception;
    }

    public Exception Exception { get; private set; }
  }

  /// <summary>
  /// Provider data kept with a data table: the connection support it came from, its database and
  /// schema table.
  /// </summary>
  public class DbDataTableInfo
  {
    public object DataConnectionSupport { get; set; }

    public string Database { get; set; }

    public DataTable Schema { get; set; }
  }

  public static class DbDataTableExtensions
  {
    private const string InfoKey = "DbDataTableInfo";

    /// <summary>
    /// The table's provider data, created on first use and kept in its extended properties.
    /// </summary>
    public static DbDataTableInfo GetInfo(this DataTable table)
    {
      DbDataTableInfo info = table.ExtendedProperties[InfoKey] as DbDataTableInfo;
      if (info == null)
      {
        info = new DbDataTableInfo();
        table.ExtendedProperties[InfoKey] = info;
      }
      return info;
    }
  }

  /// <summary>
  /// Base of a provider's connection support. It keeps one shared (nonexclusive) connection that
  /// stands for "open", and a pool of further connections that callers lock for their own work and
  /// unlock when done.
  /// </summary>
  public abstract class DataConnectionSupport : IDataConnectionSupport, IContainerObject
  {
    private readonly Guid provider;
    private string connectionString = string.Empty;
    private IServerInformation serverInformation;
    private IDbConnectionExtension nonexclusiveConnection;
    private readonly List<IDbConnectionExtension> freeConnections = new List<IDbConnectionExtension>();
    private readonly List<IDbConnectionExtension> lockedConnections = new List<IDbConnectionExtension>();
    private readonly object syncRoot = new object();
    private readonly object structureSyncRoot = new object();
    private DbObjectManager dbObjectManager;
    private bool promptForPassword = true;

    protected DataConnectionSupport(Guid provider)
    {
      this.provider = provider;
    }

    public Guid Provider
    {
      get { return provider; }
    }

    public IIocContainer Container
    {
      get { return ServiceManager.GetContainer(provider); }
    }

    public string ConnectionString
    {
      get { return connectionString; }
      set { SetConnectionString(value); }
    }

    public virtual IServerInformation ServerInformation
    {
      get { return serverInformation; }
      set { serverInformation = value; }
    }

    public virtual bool PromptForPassword
    {
      get { return promptForPassword; }
      set { promptForPassword = value; }
    }

    public object SyncRoot
    {
      get { return syncRoot; }
    }

    public object StructureSyncRoot
    {
      get { return structureSyncRoot; }
    }

    public SchemaType SchemaType { get; set; }

    public IDbObjectManager DbObjectManager
    {
      get
      {
        if (dbObjectManager == null)
          dbObjectManager = new DbObjectManager();
        return dbObjectManager;
      }
    }

    /// <summary>
    /// The shared connection made by Open; null while closed.
    /// </summary>
    public IDbConnectionExtension NonexclusiveConnection
    {
      get { return nonexclusiveConnection; }
    }

    public bool IsOpen
    {
      get { return nonexclusiveConnection != null && nonexclusiveConnection.State == ConnectionState.Open; }
    }

    /// <summary>
    /// The database of the open connection, else the one the connection string names.
    /// </summary>
    public string Database
    {
      get
      {
        if (nonexclusiveConnection != null)
          return nonexclusiveConnection.Database;
        System.Data.Common.DbConnectionStringBuilder builder = new System.Data.Common.DbConnectionStringBuilder();
        builder.ConnectionString = connectionString;
        object value;
        return builder.TryGetValue("database", out value) ? (string)value : string.Empty;
      }
    }

    /// <summary>
    /// The name shown for this connection, e.g. database.host:port.
    /// </summary>
    public string DefaultName
    {
      get { return GetDefaultNameInternal(); }
    }

    protected virtual void SetConnectionString(string newConnectionString)
    {
      if (connectionString == newConnectionString)
        return;
      Close();
      connectionString = newConnectionString ?? string.Empty;
    }

    public object DataConnection { get; set; }

    public void OpenFromAsyncOperation(IAsyncOperation asyncOperation)
    {
      Open();
    }

    public virtual void Open()
    {
      lock (syncRoot)
      {
        if (IsOpen)
          return;
        IDbConnectionExtension connection = CreateIDbConnection();
        connection.Open();
        nonexclusiveConnection = connection;
        ServerInformation.Refresh(connection);
      }
    }

    public virtual void Close()
    {
      lock (syncRoot)
      {
        foreach (IDbConnectionExtension connection in freeConnections)
          connection.Dispose();
        freeConnections.Clear();
        foreach (IDbConnectionExtension connection in lockedConnections)
          connection.Dispose();
        lockedConnections.Clear();
        if (nonexclusiveConnection != null)
        {
          nonexclusiveConnection.Close();
          nonexclusiveConnection = null;
        }
      }
    }

    /// <summary>
    /// Hands out an open connection of the caller's own: a free pooled one, or a new one.
    /// </summary>
    public IDbConnectionExtension LockIDbConnection()
    {
      Open();
      lock (syncRoot)
      {
        IDbConnectionExtension connection = null;
        while (freeConnections.Count > 0 && connection == null)
        {
          connection = freeConnections[freeConnections.Count - 1];
          freeConnections.RemoveAt(freeConnections.Count - 1);
          if (connection.State != ConnectionState.Open)
          {
            connection.Dispose();
            connection = null;
          }
        }
        if (connection == null)
        {
          connection = CreateIDbConnection();
          connection.Open();
        }
        lockedConnections.Add(connection);
        return connection;
      }
    }

    /// <summary>
    /// Gives a locked connection back: after the unlocking hook it goes to the free pool when still
    /// open, and is dropped otherwise.
    /// </summary>
    public void UnlockIDbConnection(IDbConnection connection)
    {
      if (connection == null)
        return;
      OnIDbConnectionUnlocking(connection, true);
      IDbConnectionExtension extension = connection as IDbConnectionExtension;
      lock (syncRoot)
      {
        if (!lockedConnections.Remove(extension))
          return;
        if (connection.State == ConnectionState.Open)
        {
          freeConnections.Add(extension);
          return;
        }
      }
      connection.Dispose();
    }

    /// <summary>
    /// Takes the connection out of the pool for good and closes it.
    /// </summary>
    public void RemoveIDbConnection(IDbConnection connection)
    {
      lock (syncRoot)
      {
        lockedConnections.Remove(connection as IDbConnectionExtension);
        freeConnections.Remove(connection as IDbConnectionExtension);
      }
      connection.Dispose();
    }

    /// <summary>
    /// Runs before a locked connection goes back to the pool: switches it back to the support's
    /// database when needed.
    /// </summary>
    protected virtual void OnIDbConnectionUnlocking(IDbConnection connection, bool restoreDatabase)
    {
      if (connection.State == ConnectionState.Open && IsDatabaseRestoreNeeded(connection, restoreDatabase))
        connection.ChangeDatabase(Database);
    }

    protected virtual bool IsDatabaseRestoreNeeded(IDbConnection connection, bool restoreDatabase)
    {
      return restoreDatabase && !string.IsNullOrEmpty(Database)
        && !string.Equals(connection.Database, Database, StringComparison.Ordinal);
    }

    /// <summary>
    /// Switches a connection, or the shared one when null, to another database.
    /// </summary>
    public void ChangeDatabase(IDbConnection connection, string databaseName)
    {
      ChangeDatabaseInternal(connection, databaseName);
    }

    protected virtual void ChangeDatabaseInternal(IDbConnection connection, string databaseName)
    {
      (connection ?? nonexclusiveConnection).ChangeDatabase(databaseName);
    }

    public virtual IDbCommandExtension TuneCommand(IDbCommandExtension command)
    {
      return command;
    }

    /// <summary>
    /// Runs one statement on a locked connection.
    /// </summary>
    public int ExecuteNonQuery(string sql)
    {
      IDbConnectionExtension connection = LockIDbConnection();
      try
      {
        IDbCommandExtension command = CreateCommand(sql);
        command.Connection = connection;
        return command.ExecuteNonQuery();
      }
      finally
      {
        UnlockIDbConnection(connection);
      }
    }

    /// <summary>
    /// Handler of the driver's ConnectionLost event: the driver's retry stands, except for a
    /// command whose statement must not run twice (see CanReexecute), which raises the error.
    /// </summary>
    protected void connection_Failover(object sender, ConnectionLostEventArgs e)
    {
      IDbCommand command = sender as IDbCommand;
      if (command != null && !CanReexecute(command.CommandText))
        e.RetryMode = RetryMode.Raise;
    }

    protected virtual bool CanReexecute(string statement)
    {
      return false;
    }

    /// <summary>
    /// Handler of a data table's FillError: the error is traced and the fill stops.
    /// </summary>
    protected void ProcessTableFillError(object sender, FillErrorEventArgs e)
    {
      Tracer.WriteException(e.Errors);
      e.Continue = false;
    }

    public virtual bool IsFatalError(Exception e)
    {
      return false;
    }

    protected virtual bool IsFatalError(DbConnectionErrorEventArgs e)
    {
      return IsFatalError(e.Exception);
    }

    protected virtual bool IsServerConnectionSupported(IServerInformation serverInformation)
    {
      return true;
    }

    public virtual object GetProperty(string propertyName)
    {
      return null;
    }

    public virtual object GetProperty(string propertyName, params object[] args)
    {
      return GetProperty(propertyName);
    }

    public virtual Dictionary<string, string> GetSecurityInfo()
    {
      return new Dictionary<string, string>();
    }

    protected virtual void OverrideConnectionOptions(System.Data.Common.DbConnectionStringBuilder connectionStringBuilder)
    {
    }

    /// <summary>
    /// The connection string for another database on the same server; the base keeps the string.
    /// </summary>
    protected virtual string CreateConnectionStringForDatabase(string database, string connectionString)
    {
      return connectionString;
    }

    protected virtual string GetDefaultNameInternal()
    {
      return Database;
    }

    public virtual bool LoginEquivalentTo(string connectionString)
    {
      return string.Equals(this.connectionString, connectionString, StringComparison.Ordinal);
    }

    public abstract object Clone();

    /// <summary>
    /// Copies the settings (not the connections) to another support.
    /// </summary>
    public virtual void CopyTo(DataConnectionSupport destination)
    {
      destination.ConnectionString = connectionString;
      destination.promptForPassword = promptForPassword;
      destination.SchemaType = SchemaType;
    }

    public abstract IDbConnectionExtension CreateIDbConnection();

    public abstract IDbCommandExtension CreateCommand(string commandText);

    public abstract IDbDataAdapterExtension CreateDataAdapter();

    public abstract IDbScript CreateScript(string scriptText);

    public abstract IDbCommandBuilder CreateCommandBuilder();

    public abstract IDbDataTable CreateDataTable();

    public abstract DataSet CreateDataSet();

    public abstract void Ping();

    public abstract string[] GetDatabaseNames(IDbCommandExtension command, bool forceUpdate);

    public abstract IDbObject FindDatabase(string databaseName, IDbCommandExtension command);

    public abstract IDbObject CreateObjectByType(string fullName, bool cacheObject, bool describe, bool throwError, string parentType, params string[] types);

    public abstract IDbObject DescribeDatabaseObject(string name, bool throwError, params string[] types);

    public abstract void CreateChildren(IList list, IDbCommandExtension command, bool force, SchemaType schemaType, IAsyncOperation asyncOperation);

    public abstract void ClearChildren();

    public void InsertChild(int index, object child)
    {
      DoInsertChild(index, child);
    }

    protected abstract void DoInsertChild(int index, object child);
  }
}
