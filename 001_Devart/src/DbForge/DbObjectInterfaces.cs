using System;
using System.Collections;
using System.Data;
using Devart.DbForge.Data;
using Devart.DbForge.DbObjectModels;
using Devart.Shell;

namespace Devart.DbForge
{
  /// <summary>
  /// Fictive: made by a cache lookup and not read from the server yet.
  /// </summary>
  public enum DbObjectState
  {
    Fictive,
    Actual,
    Refreshed
  }

  public enum CacheItemState
  {
    Actual,
    Refreshing,
    Refreshed,
    NativeLoaded
  }

  /// <summary>
  /// A database object (database, schema, table, column, key ...) of a provider.
  /// </summary>
  public interface IDbObject
  {
    string Name { get; set; }

    string FullName { get; }

    string Owner { get; }

    IDbObject OwnerObject { get; }

    string ObjectType { get; }

    DbObjectState ObjectState { get; }

    bool IsNotCreated { get; set; }

    IDataConnectionSupport ConnectionSupport { get; }

    IServerInformation ServerInformation { get; }

    IDbObjectModel Model { get; }

    void PartialDescribe(bool force, params string[] groups);

    IDbObject CloneTo(IDbObject destinationObject);
  }

  /// <summary>
  /// An object that lists its child collections or children (a database, a table ...).
  /// </summary>
  public interface IContainerObject
  {
    void CreateChildren(IList list, IDbCommandExtension command, bool force, SchemaType schemaType, IAsyncOperation asyncOperation);

    void ClearChildren();

    void InsertChild(int index, object child);
  }

  public interface IDbObjectCollection : IList
  {
    new IDbObject this[int index] { get; }

    bool Filled { get; set; }

    int IndexOf(string name);

    void CreateChildren(IList list, IDbCommandExtension command, bool force, SchemaType schemaType, IAsyncOperation asyncOperation);
  }

  public interface IDbColumnCollection : IDbObjectCollection
  {
    IDbColumn this[string name] { get; }

    IDbColumn GetItemById(int id);
  }

  public interface IDbColumnsContainer
  {
    IDbColumnCollection Columns { get; }
  }

  public interface IDbColumnType : ICloneable
  {
    string Name { get; set; }

    int Length { get; set; }

    int? Precision { get; set; }

    int? Scale { get; set; }

    DataTypeModel Model { get; }

    bool IsBlob { get; }

    /// <summary>
    /// The type as written in DDL, e.g. character varying(50).
    /// </summary>
    string GetTypeString();
  }

  public interface IDbColumn : IDbObject
  {
    IDbColumnType DataType { get; }

    bool IsVirtual { get; set; }
  }

  public interface IDbTable : IDbObject, IDbColumnsContainer
  {
    IDbObjectCollection Constraints { get; }

    IDbObjectCollection Indexes { get; }
  }

  public interface IDbView : IDbTable
  {
  }

  public interface IDbIndex : IDbObject
  {
    bool Unique { get; }
  }

  public interface IDbConstraint : IDbObject
  {
    IDbObjectCollection Columns { get; }
  }

  public interface IDbForeignKey : IDbConstraint
  {
  }

  public interface ISupportTextCache
  {
    void SetTextCache(object textCache);
  }

  /// <summary>
  /// Keeps one object per full name and type, so lookups of the same object give the same instance.
  /// </summary>
  public interface IDbObjectManager
  {
    IDbObject GetObject(string fullName, Type type, params object[] constructorArguments);

    void SetObjectCacheState(IDbObject dbObject, CacheItemState state);
  }
}
