using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Xml;
using Devart.DbForge.Data;
using Devart.DbForge.DbObjectModels;
using Devart.DbForge.Utils;
using Devart.Shell;

namespace Devart.DbForge.DbObjects
{
  public delegate void CreateObjectsDelegate(IList list, IDbCommandExtension command, bool force, SchemaType schemaType, IAsyncOperation asyncOperation);

  public delegate IDbObject GetObjectHandler(DbObject probe, bool cacheObjects);

  /// <summary>
  /// What a describe step hands to CreateSchemaObjects: the group, the reader on its first row and
  /// the list to fill.
  /// </summary>
  public class SchemaObjectCreateParams
  {
    public string GroupName { get; set; }

    public IDataReader DataReader { get; set; }

    public IList List { get; set; }

    public bool Force { get; set; }

    public IAsyncOperation AsyncOperation { get; set; }

    public bool RefreshObjectCollection { get; set; }

    public bool CacheObjects { get; set; }

    public bool IsReaderComplex { get; set; }

    public object TextCache { get; set; }
  }

  public class NotExistedException : Exception
  {
    public NotExistedException(string name)
      : base(string.Format(CultureInfo.CurrentCulture, "Object {0} does not exist.", name))
    {
    }
  }

  /// <summary>
  /// Base of the provider's database objects.
  /// </summary>
  public abstract class DbObject : IDbObject
  {
    private readonly IIocContainer container;
    private string name;
    private string owner;
    private string schemaName;
    private DbObject database;
    private IDataConnectionSupport connectionSupport;
    private IServerInformation serverInformation;
    private readonly HashSet<string> describedGroups = new HashSet<string>();

    protected DbObject(IIocContainer container, string name, string owner, string schema, IDataConnectionSupport connectionSupport, IServerInformation serverInformation)
    {
      this.container = container;
      this.name = name;
      this.owner = owner;
      this.schemaName = schema;
      this.connectionSupport = connectionSupport;
      this.serverInformation = serverInformation;
    }

    public IIocContainer Container
    {
      get { return container; }
    }

    public virtual string Name
    {
      get { return name; }
      set { name = value; }
    }

    /// <summary>
    /// The owning database's name for schema objects.
    /// </summary>
    public virtual string Owner
    {
      get { return database != null ? database.Name : owner; }
      set { owner = value; }
    }

    public virtual string SchemaName
    {
      get { return schemaName; }
      set { schemaName = value; }
    }

    /// <summary>
    /// Owner, schema and name, each quoted as needed and joined by dots; empty parts are left out.
    /// </summary>
    public virtual string FullName
    {
      get
      {
        List<string> parts = new List<string>();
        foreach (string part in new string[] { Owner, SchemaName, Name })
          if (!string.IsNullOrEmpty(part))
            parts.Add(part);
        ISchemaObjectNameConverter converter = NameConverter;
        return converter != null ? converter.Build(SchemaObjectNameFormat.ShortName, parts.ToArray()) : string.Join(".", parts.ToArray());
      }
    }

    /// <summary>
    /// The name quoted as a single identifier.
    /// </summary>
    public string ValidName
    {
      get
      {
        ISchemaObjectNameConverter converter = NameConverter;
        return converter != null ? converter.Build(SchemaObjectNameFormat.ShortName, Name) : Name;
      }
    }

    public DbObject Database
    {
      get { return database; }
      set { database = value; }
    }

    /// <summary>
    /// The object this one belongs to; for schema objects their database.
    /// </summary>
    public virtual DbObject OwnerObject
    {
      get { return database; }
    }

    IDbObject IDbObject.OwnerObject
    {
      get { return OwnerObject; }
    }

    public abstract string ObjectType { get; }

    public DbObjectState ObjectState { get; set; }

    public virtual bool IsNotCreated { get; set; }

    public bool IsSystem { get; set; }

    public int ObjectId { get; set; }

    public IDataConnectionSupport ConnectionSupport
    {
      get { return connectionSupport ?? (database != null ? database.ConnectionSupport : null); }
      set { connectionSupport = value; }
    }

    public IServerInformation ServerInformation
    {
      get { return serverInformation ?? (ConnectionSupport != null ? ConnectionSupport.ServerInformation : null); }
    }

    public IDbObjectModel Model { get; set; }

    protected ISchemaObjectNameConverter NameConverter
    {
      get { return container != null ? container.Resolve<ISchemaObjectNameConverter>() : null; }
    }

    #region Describe state

    public bool IsGeneralDescribed
    {
      get { return IsGroupDescribed("ObjectGeneralInfo"); }
      set { SetGroupDescribed("ObjectGeneralInfo", value); }
    }

    public bool IsGeneralDescribedLocal { get; set; }

    public virtual bool IsGroupDescribed(string groupName)
    {
      return describedGroups.Contains(groupName);
    }

    public virtual void SetGroupDescribed(string groupName, bool value)
    {
      if (value)
        describedGroups.Add(groupName);
      else
        describedGroups.Remove(groupName);
    }

    public virtual void ResetDescribe()
    {
      describedGroups.Clear();
    }

    public virtual string[] GetSchemaInfoGroups(IOptionGroup optionGroup)
    {
      return new string[0];
    }

    /// <summary>
    /// Reads the groups not read yet (all of them with force) from the server.
    /// </summary>
    public virtual void PartialDescribe(bool force, params string[] groups)
    {
      foreach (string group in groups)
      {
        if (!force && IsGroupDescribed(group))
          continue;
        string sql = GetObjectsQuery(group, SchemaType.Source, new object[] { this }, null, false);
        if (sql != null)
        {
          List<object> list = new List<object>();
          GetSchemaInfo(sql, null, null, reader => InternalCreateSchemaObjects(group, reader, list, force, null, true, false));
        }
        SetGroupDescribed(group, true);
      }
    }

    #endregion

    #region Reader describe

    public void InitializeFromReader(IDataReader reader)
    {
      InitializeFromReader(reader, false);
    }

    public virtual void InitializeFromReader(IDataReader reader, bool isReaderComplex)
    {
      ObjectState = DbObjectState.Actual;
    }

    public virtual void InitializeFromReaderForEquals(IDataReader reader)
    {
    }

    protected virtual string GetObjectsQuery(string groupName, SchemaType schemaType, object[] criteria, string schemaCriteria, bool isReaderComplex)
    {
      return null;
    }

    protected static SchemaType GetSchemaType(SchemaType schemaType, bool isReaderComplex)
    {
      return schemaType;
    }

    /// <summary>
    /// Runs the query (on the given command, or on a locked connection) and, when it gives rows,
    /// hands the reader standing on the first row to the action.
    /// </summary>
    protected void GetSchemaInfo(string sql, IDbCommandExtension command, IAsyncOperation asyncOperation, Action<IDataReader> action)
    {
      Action<IDataReader> onRows = reader =>
      {
        if (asyncOperation != null && asyncOperation.CancelRequested)
          throw new OperationCanceledException();
        if (reader.Read())
          action(reader);
      };
      if (command != null && command.Connection != null)
      {
        using (IDataReader reader = QueryHelper.ExecuteReader(command, sql, ServerInformation))
          onRows(reader);
      }
      else
        QueryHelper.ExecuteReader(ConnectionSupport, sql, onRows);
    }

    protected void InternalCreateSchemaObjects(string groupName, IDataReader reader, IList list, bool force, IAsyncOperation asyncOperation, bool refreshObjectCollection, bool cacheObjects)
    {
      CreateSchemaObjects(new SchemaObjectCreateParams
      {
        GroupName = groupName,
        DataReader = reader,
        List = list,
        Force = force,
        AsyncOperation = asyncOperation,
        RefreshObjectCollection = refreshObjectCollection,
        CacheObjects = cacheObjects
      });
    }

    protected virtual void CreateSchemaObjects(SchemaObjectCreateParams createParams)
    {
      throw new NotSupportedException(createParams.GroupName);
    }

    /// <summary>
    /// True when the criteria are object names (strings), not objects.
    /// </summary>
    protected static bool IsNameCriteria(object[] criteria)
    {
      if (criteria == null || criteria.Length == 0)
        return false;
      foreach (object criterion in criteria)
        if (!(criterion is string))
          return false;
      return true;
    }

    /// <summary>
    /// Turns name criteria into an SQL list of string literals (value) and returns a non-empty
    /// marker; without name criteria the marker is empty and the list is ''.
    /// </summary>
    protected static string AnalyzeCriteria(object[] criteria, out string criteriaValue, ISchemaObjectNameConverter converter)
    {
      criteriaValue = "''";
      if (!IsNameCriteria(criteria))
        return string.Empty;
      List<string> literals = new List<string>();
      foreach (string criterion in criteria)
      {
        string value = converter != null ? converter.ClearQuotes(criterion) : criterion;
        literals.Add("'" + value.Replace("'", "''") + "'");
      }
      criteriaValue = string.Join(", ", literals.ToArray());
      return "names";
    }

    /// <summary>
    /// The column's value, or the default when the reader has no such column or the value is null.
    /// </summary>
    public static T SafeGetValue<T>(IDataReader reader, string columnName, T defaultValue)
    {
      for (int i = 0; i < reader.FieldCount; i++)
        if (string.Equals(reader.GetName(i), columnName, StringComparison.OrdinalIgnoreCase))
          return reader.IsDBNull(i) ? defaultValue : (T)reader.GetValue(i);
      return defaultValue;
    }

    #endregion

    #region Model describe

    public void InitializeFromModel(IDbObjectModel model)
    {
      Model = model;
      Name = model.Name;
      InitializeFromModelInternal(model);
    }

    protected virtual void InitializeFromModelInternal(IDbObjectModel model)
    {
    }

    /// <summary>
    /// Marks an object built from a model as read.
    /// </summary>
    public void FinishModelDescribe()
    {
      ObjectState = DbObjectState.Actual;
      IsGeneralDescribed = true;
    }

    #endregion

    #region Copy, DDL, XML

    public abstract IDbObject CloneTo(IDbObject destinationObject);

    public virtual void CopyTo(DbObject o, bool copyOwner)
    {
      o.name = name;
      o.schemaName = schemaName;
      if (copyOwner)
      {
        o.owner = owner;
        o.database = database;
      }
      o.connectionSupport = connectionSupport;
      o.serverInformation = serverInformation;
      o.ObjectState = ObjectState;
      o.IsNotCreated = IsNotCreated;
      o.IsSystem = IsSystem;
      o.ObjectId = ObjectId;
      o.Model = Model;
      o.describedGroups.Clear();
      o.describedGroups.UnionWith(describedGroups);
    }

    public virtual string GetDdlText(IOptionGroup options, IServerInformation serverInformation)
    {
      throw new NotSupportedException();
    }

    public virtual string GetDropText(IOptionGroup options, IServerInformation serverInformation)
    {
      throw new NotSupportedException();
    }

    protected virtual string GetOwnerPath()
    {
      return string.Empty;
    }

    public virtual DbObject GetSubObject(string objectName, string objectType)
    {
      return null;
    }

    protected static string FormatDdl(string format, params object[] args)
    {
      return string.Format(CultureInfo.InvariantCulture, format, args);
    }

    public static object GetOptionValue(IOptionGroup options, string name, object defaultValue)
    {
      if (options == null || !options.IsOptionSupported(name))
        return defaultValue;
      return options.GetValue(name) ?? defaultValue;
    }

    /// <summary>
    /// Reads the object's name from its element and moves past the element.
    /// </summary>
    public virtual void ReadXml(XmlReader reader)
    {
      string value = reader.GetAttribute("name");
      if (value != null)
        Name = value;
      reader.Skip();
    }

    #endregion

    public override string ToString()
    {
      return FullName;
    }
  }

  /// <summary>
  /// Reads a field element of a saved object.
  /// </summary>
  public static class XmlSerializationHelper
  {
    public static string ReadField(XmlReader reader)
    {
      return reader.ReadElementContentAsString();
    }
  }

  /// <summary>
  /// The cache behind IDataConnectionSupport.DbObjectManager.
  /// </summary>
  public class DbObjectManager : IDbObjectManager
  {
    private readonly Dictionary<string, IDbObject> objects = new Dictionary<string, IDbObject>();

    /// <summary>
    /// The cached object, or a new (fictive) one made with the constructor arguments and cached.
    /// </summary>
    public IDbObject GetObject(string fullName, Type type, params object[] constructorArguments)
    {
      string key = type.FullName + ":" + fullName;
      lock (objects)
      {
        IDbObject result;
        if (!objects.TryGetValue(key, out result))
        {
          result = (IDbObject)Activator.CreateInstance(type, constructorArguments);
          ((DbObject)result).ObjectState = DbObjectState.Fictive;
          objects.Add(key, result);
        }
        return result;
      }
    }

    /// <summary>
    /// A cached object read from the server is no longer fictive.
    /// </summary>
    public void SetObjectCacheState(IDbObject dbObject, CacheItemState state)
    {
      DbObject item = dbObject as DbObject;
      if (item != null)
        item.ObjectState = state == CacheItemState.Refreshed ? DbObjectState.Refreshed : DbObjectState.Actual;
    }
  }
}
