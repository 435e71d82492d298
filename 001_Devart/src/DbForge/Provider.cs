using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Devart.DbForge.Data;
using Devart.Shell;

namespace Devart.DbForge
{
  /// <summary>
  /// What a provider knows about the server behind a connection: its version and the features
  /// asked for by name.
  /// </summary>
  public interface IServerInformation
  {
    string ServerVersion { get; set; }

    Guid Provider { get; }

    /// <summary>
    /// Reads the server details again from an open connection.
    /// </summary>
    void Refresh(IDbConnectionExtension connection);

    bool IsPropertySupported(string propertyName);

    object GetProperty(string propertyName);

    object GetProperty(string propertyName, params object[] args);
  }

  /// <summary>
  /// A provider's connection to one server: opens it, hands out pooled connections and commands,
  /// and lists and finds the databases there.
  /// </summary>
  public interface IDataConnectionSupport : ICloneable
  {
    Guid Provider { get; }

    string ConnectionString { get; set; }

    IServerInformation ServerInformation { get; }

    bool IsOpen { get; }

    /// <summary>
    /// The shell's data connection this support serves, if one is attached.
    /// </summary>
    object DataConnection { get; }

    /// <summary>
    /// Opens the connection on behalf of a running operation.
    /// </summary>
    void OpenFromAsyncOperation(IAsyncOperation asyncOperation);

    string Database { get; }

    IDbObjectManager DbObjectManager { get; }

    void Open();

    void Close();

    void Ping();

    IDbCommandExtension CreateCommand(string commandText);

    IDbDataTable CreateDataTable();

    string[] GetDatabaseNames(IDbCommandExtension command, bool forceUpdate);

    IDbObject FindDatabase(string databaseName, IDbCommandExtension command);

    IDbConnectionExtension LockIDbConnection();

    void UnlockIDbConnection(IDbConnection connection);

    bool IsFatalError(Exception e);

    object GetProperty(string propertyName);
  }

  /// <summary>
  /// The kinds of objects a connection support lists.
  /// </summary>
  [Flags]
  public enum DbObjectTypes
  {
    Database = 1
  }

  /// <summary>
  /// Object type names used when objects are looked up by full name.
  /// </summary>
  public static class ObjectTypeKind
  {
    public const string Database = "Database";
    public const string Column = "Column";
    public const string Index = "Index";
    public const string XmlIndex = "XmlIndex";
    public const string SpatialIndex = "SpatialIndex";
    public const string UniqueKey = "UniqueKey";
    public const string CheckConstraint = "CheckConstraint";
    public const string DefaultConstraint = "DefaultConstraint";
    public const string ForeignKey = "ForeignKey";
    public const string Trigger = "Trigger";
    public const string Parameter = "Parameter";
    public const string Statistics = "Statistics";
  }

  /// <summary>
  /// A database provider as the shell lists it.
  /// </summary>
  public interface IDatabaseProvider
  {
    Guid Id { get; }

    Guid ModuleId { get; }

    string Name { get; }
  }

  public class DatabaseProvider : IDatabaseProvider
  {
    public DatabaseProvider(Guid id, Guid moduleId, string name)
    {
      Id = id;
      ModuleId = moduleId;
      Name = name;
    }

    public Guid Id { get; private set; }

    public Guid ModuleId { get; private set; }

    public string Name { get; private set; }
  }

  /// <summary>
  /// Makes the provider's objects by name ("DataConnectionSupport", "ServerInformation", ...).
  /// </summary>
  public interface IDatabaseProviderObjectFactory
  {
    string Name { get; }

    Guid ObjectEditorFactoryId { get; }

    Guid EditorFactoryId { get; }

    Guid LanguageServiceId { get; }

    object CreateObject(string objectType);
  }

  public abstract class DatabaseProviderObjectFactory : IDatabaseProviderObjectFactory
  {
    public abstract string Name { get; }

    public abstract Guid ObjectEditorFactoryId { get; }

    public abstract Guid EditorFactoryId { get; }

    public abstract Guid LanguageServiceId { get; }

    /// <summary>
    /// Names the provider does not know give null.
    /// </summary>
    public virtual object CreateObject(string objectType)
    {
      return null;
    }

    /// <summary>
    /// Runs the maker; an object whose class is missing from the build gives null instead of
    /// stopping the caller.
    /// </summary>
    protected object Instantiate(Func<object> creator)
    {
      try
      {
        return creator();
      }
      catch (TypeLoadException e)
      {
        Tracer.WriteException(e);
        return null;
      }
    }
  }

  /// <summary>
  /// A provider's document categories; the provider registers one (nothing in the program asks it
  /// for anything yet).
  /// </summary>
  public interface ICategoryProvider
  {
  }

  /// <summary>
  /// Turns a provider's connection string into the form written on a command line.
  /// </summary>
  public abstract class ConnectableCommandLineHelper
  {
    public abstract string AdaptConnectionString(string connectionString, string databaseName, bool includeTypePassword);
  }

  /// <summary>
  /// An SQL run in the background: the text, where it runs, where errors go.
  /// </summary>
  public interface IAsyncSqlOperation
  {
    string Sql { get; set; }

    IDataConnectionSupport ConnectionSupport { get; set; }

    IErrorProvider ErrorProvider { get; set; }

    string Moniker { get; set; }

    bool IsDone { get; }

    void Cancel();

    void TryDispose();
  }

  /// <summary>
  /// Runs SQL text on a connection support.
  /// </summary>
  public interface ISqlExecutor : IAsyncSqlOperation
  {
  }
}
