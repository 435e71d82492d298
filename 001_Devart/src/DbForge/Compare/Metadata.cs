using System;
using System.Collections.Generic;
using System.Linq;
using Devart.DbForge.DbObjectModels;
using Devart.DbForge.Interfaces;
using Devart.DbForge.Repository;
using Devart.DbForge.Repository.Describe;
using Devart.Shell;

namespace Devart.DbForge.Compare
{
  public enum ComparisonType
  {
    Data,
    Scheme,
    DataSynchronization
  }

  public enum StorageTypes
  {
    Database,
    CustomQuery,
    DatabaseView
  }

  public enum GetFullNamePurpose
  {
    DocumentTitle,
    Report,
    Script
  }

  /// <summary>
  /// The comparison services of a provider; the services live in the child container keyed by the
  /// service class's GUID.
  /// </summary>
  public interface IComparisonService
  {
    IIocContainer Container { get; }
  }

  public class ComparisonService : IComparisonService
  {
    private readonly IIocContainer parent;

    public ComparisonService(IIocContainer container)
    {
      parent = container;
    }

    public IIocContainer Container
    {
      get { return parent[GetType().GUID]; }
    }
  }

  /// <summary>
  /// One side (source or target) of a comparison.
  /// </summary>
  public interface IMetadataProvider
  {
    string Name { get; }

    StorageTypes Type { get; }

    bool IsValid { get; }

    IServerInformation ServerInformation { get; }

    void Close();
  }

  public interface IDatabaseMetadataProvider : IMetadataProvider
  {
    IDataConnectionSupport ConnectionSupport { get; }

    string DatabaseName { get; }
  }

  public interface ISchemaMetadataProvider
  {
    IDictionary<string, string> GetSchemas(bool forceUpdate);

    bool CancelSchemasDecribe();
  }

  /// <summary>
  /// A database on a connection.
  /// </summary>
  public class DatabaseMetadataProvider : IDatabaseMetadataProvider
  {
    protected IDataConnectionSupport connectionSupport;
    protected string schemaName;

    public DatabaseMetadataProvider()
    {
    }

    public DatabaseMetadataProvider(string databaseName, IDataConnectionSupport connectionSupport)
    {
      schemaName = databaseName;
      this.connectionSupport = connectionSupport;
    }

    public virtual string Name
    {
      get { return schemaName; }
    }

    public string DatabaseName
    {
      get { return schemaName; }
    }

    public virtual StorageTypes Type
    {
      get { return StorageTypes.Database; }
    }

    public bool IsValid
    {
      get { return connectionSupport != null && !string.IsNullOrEmpty(connectionSupport.ConnectionString); }
    }

    public IDataConnectionSupport ConnectionSupport
    {
      get { return connectionSupport; }
    }

    public IServerInformation ServerInformation
    {
      get { return connectionSupport.ServerInformation; }
    }

    public void Close()
    {
      if (connectionSupport != null)
        connectionSupport.Close();
    }
  }

  /// <summary>
  /// Lists the tables and views of a database as database objects, with their columns, keys and
  /// models: the provider's describer reads the models, its transformer makes the objects.
  /// </summary>
  public interface IDbObjectsMetadataProvider
  {
    IList<IDbObject> GetObjects(IDatabaseMetadataProvider provider);
  }

  public class DbObjectsMetadataProvider : IDbObjectsMetadataProvider
  {
    private readonly IIocContainer container;

    public DbObjectsMetadataProvider(IIocContainer container)
    {
      this.container = container;
    }

    public IList<IDbObject> GetObjects(IDatabaseMetadataProvider provider)
    {
      IDataConnectionSupport connection = provider.ConnectionSupport;
      connection.Open();
      // The models of the database, their references bound, as the repository describes them.
      ObjectRepository repository = container.Resolve<ServerExecutor>(connection).Describe(container.Resolve<IObjectMapper>(), provider.DatabaseName);
      container.Resolve<IDbObjectBinder>(repository, repository.Get("Database[" + provider.DatabaseName + "]")).Bind();
      IDbObjectTransformer transformer = container.Resolve<IDbObjectTransformer>();
      List<IDbObject> result = new List<IDbObject>();
      foreach (IDbObjectModel model in repository.Models.Where(m => m.Type == DbObjectType.Table || m.Type == DbObjectType.View))
      {
        DbObjects.DbObject dbObject = (DbObjects.DbObject)transformer.ToDbObjectFromModel(container, model, connection.ServerInformation);
        dbObject.ConnectionSupport = connection;
        result.Add(dbObject);
      }
      return result;
    }
  }

  public interface ISchemaMappingProvider
  {
    ISchemaMapping SchemaMapping { get; }
  }

  /// <summary>
  /// Provider details a comparison shows: the server name of a side, the title of a comparison.
  /// </summary>
  public class CompareProviderSpecifics
  {
    public CompareProviderSpecifics(IIocContainer container)
    {
      Container = container;
    }

    protected IIocContainer Container { get; private set; }

    public virtual string GetServerName(IMetadataProvider metadataProvider)
    {
      return metadataProvider == null ? null : metadataProvider.Name;
    }

    protected virtual string GetServerPart(IStorageComparison comparison)
    {
      return string.Empty;
    }

    public string GetComparisonTitle(IStorageComparison comparison)
    {
      return comparison.SourceProvider.Name + " vs " + comparison.TargetProvider.Name + GetServerPart(comparison);
    }
  }

  /// <summary>
  /// Checks a WHERE filter of a compared object by running each query template
  /// ({0} the object, {1} the filter) on its connection.
  /// </summary>
  public class WhereExpressionValidator
  {
    public WhereExpressionValidator()
    {
      QueryTemplates = new List<string>();
    }

    public IList<string> QueryTemplates { get; private set; }

    /// <summary>
    /// Null when the filter is valid, else the server's message.
    /// </summary>
    public string Validate(IDataConnectionSupport connection, string objectName, string filter)
    {
      try
      {
        foreach (string template in QueryTemplates)
          Utils.QueryHelper.ExecuteReader(connection, string.Format(template, objectName, filter), reader => { while (reader.Read()) { } });
        return null;
      }
      catch (Exception e)
      {
        return e.Message;
      }
    }
  }
}
