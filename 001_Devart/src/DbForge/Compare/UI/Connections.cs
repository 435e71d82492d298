using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Devart.Shell;

namespace Devart.DbForge
{
  /// <summary>
  /// A connection the user made: a name and the provider's connection support.
  /// </summary>
  public interface IDataConnection
  {
    string Name { get; }

    Guid Provider { get; }

    Guid Category { get; }

    IDataConnectionSupport ConnectionSupport { get; }

    void UpdateCategory(Guid categoryId);
  }

  public interface IDataConnectionService
  {
    IList<IDataConnection> Connections { get; }

    /// <summary>
    /// Adds a connection to the database on the server. With edit, the user completes its
    /// connection string first; with open, it is opened at once.
    /// </summary>
    IDataConnection CreateConnection(Guid providerId, string database, string server, bool edit, bool open);

    IDataConnection AddConnection(Guid providerId, string connectionString);

    event EventHandler ConnectionsChanged;
  }

  /// <summary>
  /// The connections of the session; each one's support comes from its provider's container.
  /// </summary>
  public class DataConnectionService : IDataConnectionService
  {
    private sealed class DataConnection : IDataConnection
    {
      public string Name { get; set; }
      public Guid Provider { get; set; }
      public Guid Category { get; private set; }
      public IDataConnectionSupport ConnectionSupport { get; set; }

      public void UpdateCategory(Guid categoryId)
      {
        Category = categoryId;
      }

      public override string ToString()
      {
        return Name;
      }
    }

    private readonly List<IDataConnection> connections = new List<IDataConnection>();

    public IList<IDataConnection> Connections
    {
      get { return connections.AsReadOnly(); }
    }

    public event EventHandler ConnectionsChanged;

    public IDataConnection CreateConnection(Guid providerId, string database, string server, bool edit, bool open)
    {
      DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
      builder["Host"] = server;
      builder["Database"] = database;
      string connectionString = builder.ConnectionString;
      if (edit && !ServiceManager.ConsoleMode)
      {
        connectionString = Controls.ConnectionStringDialog.Edit(null, connectionString);
        if (connectionString == null)
          throw new OperationCanceledException();
      }
      IDataConnection connection = AddConnection(providerId, connectionString);
      if (open)
        connection.ConnectionSupport.Open();
      return connection;
    }

    public IDataConnection AddConnection(Guid providerId, string connectionString)
    {
      IDataConnectionSupport support = ServiceManager.GetContainer(providerId).Resolve<IDataConnectionSupport>();
      support.ConnectionString = connectionString;
      DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
      object host, user;
      builder.TryGetValue("Host", out host);
      builder.TryGetValue("User Id", out user);
      string name = user == null ? Convert.ToString(host) : user + "@" + host;
      int same = connections.Count(c => c.Name == name || c.Name.StartsWith(name + " (", StringComparison.Ordinal));
      DataConnection connection = new DataConnection { Name = same == 0 ? name : name + " (" + (same + 1) + ")", Provider = providerId, ConnectionSupport = support };
      connections.Add(connection);
      if (ConnectionsChanged != null)
        ConnectionsChanged(this, EventArgs.Empty);
      return connection;
    }
  }

  /// <summary>
  /// Adds the screens' root services.
  /// </summary>
  [Devart.Shell.IocRegistration]
  internal class DataConnectionIocRegistration : IIocModuleRegistration
  {
    public void Register(IIocContainerBuilder builder)
    {
      builder.RegisterSingletone<DataConnectionService, IDataConnectionService>();
    }
  }
}
