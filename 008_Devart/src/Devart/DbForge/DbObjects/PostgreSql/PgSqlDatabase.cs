/*
 * Models a PostgreSQL database as a node in the object tree. It classes template0 and template1 as
 * system databases, chooses the catalog query for the schema, table and view groups, and builds
 * child objects from query rows. Schema rows go from GetSchemasSql through base.GetSchemaInfo into
 * InternalCreateSchemaObjects. The generic CreateChildren walks an already positioned reader and
 * matches each row to an object through a rule the caller supplies. A rename through the Name
 * setter or InitializeFromReader keeps IsSystem in step with the name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Text;
using System.Xml;

using App.Actions;
using Devart.DbForge;
using Devart.DbForge.Data;
using Devart.DbForge.Utils;
using Devart.Shell;

namespace Devart.DbForge.DbObjects.PostgreSql
{
  public partial class PgSqlDatabase : DbDatabase, IContainerObject
  {
    private string fOwner = String.Empty;
    public PgSqlDatabase(IIocContainer container, string name, IDataConnectionSupport connectionSupport, IServerInformation serverInformation)
      : base(container, name, connectionSupport, serverInformation)
    {
      // IsSystem is set here from the initial name; after that, only the Name setter updates it.
      IsSystem = IsSystemDatabaseName(name);
    }

    /// <summary>
    /// Matching ignores case: the name is lowercased before the compare, so "Template1" counts as a
    /// system name. A null or empty name is left as is and matches none of the names.
    /// </summary>
    internal static bool IsSystemDatabaseName(string name)
    {
      if (!string.IsNullOrEmpty(name))
        name = name.ToLower();
      return (name == "template0") || (name == "template1");
    }

    public override string Name
    {
      get
      {
        return base.Name;
      }
      set
      {
        // IsSystem is recomputed only when the name really changes, so setting the same name again
        // does nothing.
        if (base.Name != value)
        {
          base.Name = value;
          IsSystem = IsSystemDatabaseName(value);
        }
      }
    }

    private DateTime dbCreateDate = DateTime.MinValue;

    [ReadOnly(true)]
    public DateTime CreateDate
    {
      get { return dbCreateDate; }
      set { dbCreateDate = value; }
    }

    public override void InitializeFromReader(IDataReader reader, bool isReaderComplex)
    {
      base.InitializeFromReader(reader, isReaderComplex);
      // This goes through the overriding Name setter, so a row named "template1" also marks the
      // object as a system database.
      Name = reader.GetString(reader.GetOrdinal("name"));
    }

    protected override string GetObjectsQuery(string groupName, SchemaType schemaType, object[] criteria, string schemaCriteria, bool isReaderComplex)
    {
      // Only the "Schema", "Table" and "View" groups have a query here, and any other group name
      // returns null. The Schema branch does not use schemaCriteria or isReaderComplex.
      switch (groupName)
      {
        case "Schema":
          return GetSchemasQuery(schemaType, criteria);
        case "Table":
          return GetTablesQuery(schemaType, criteria, schemaCriteria, isReaderComplex);
        case "View":
          return GetViewsQuery(schemaType, criteria, schemaCriteria, isReaderComplex);
      }
      return null;
    }

    private string GetSchemasQuery(SchemaType schemaType, object[] criteria)
    {
      return GetSchemasSql(schemaType, criteria, ServerInformation, Name);
    }

    /// <summary>
    /// The template has only the {0} and {1} placeholders. With name criteria, {0} and {1} get the
    /// owner criteria and its value, so only the named schemas are listed. Otherwise {0} gets the
    /// empty string and {1} gets "''", so the WHERE clause is always true and every schema is
    /// listed. string.Format ignores the extra arguments.
    /// </summary>
    public static string GetSchemasSql(SchemaType schemaType, object[] criteria, IServerInformation serverInformation, string name)
    {
      bool isNameCriteria = IsNameCriteria(criteria);
      ISchemaObjectNameConverter nameConverter = ServiceManager.GetContainer(Constants.PgSqlProviderId).Resolve<ISchemaObjectNameConverter>();

      string ownerCriteriaValue = null;
      // The name converter is passed only when the criteria are name criteria; otherwise
      // AnalyzeCriteria gets null for it.
      string ownerCriteria = AnalyzeCriteria(criteria, out ownerCriteriaValue, isNameCriteria ? nameConverter : null);
      

      string sql =
          "SELECT\r\n" +
          "  nspname AS name\r\n" +
          "FROM\r\n" +
          "  pg_namespace ns\r\n" +
          "WHERE\r\n" +
          "  '{0}' = '' OR ns.nspname IN ({1})\r\n" +
          "ORDER\r\n" +
          "  BY ns.nspname";
      if (isNameCriteria)
        return string.Format(CultureInfo.InvariantCulture, sql, ownerCriteria, ownerCriteriaValue, string.Empty, "''");
      else
        return string.Format(CultureInfo.InvariantCulture, sql, string.Empty, "''", ownerCriteria, ownerCriteriaValue);
    }

    /// <summary>
    /// Builds one child object per reader row into createParams.List. listItem is a scratch object
    /// that is refilled from each row, and ruleForSingleRow maps it to the object to keep, which
    /// may be a cached one. deserializationInit runs only on objects that get a full
    /// initialization.
    /// </summary>
    private void CreateChildren<T>(T listItem, SchemaObjectCreateParams createParams, GetObjectHandler ruleForSingleRow, DbObjectAction<T> deserializationInit)
      where T : DbObject
    {
      // dbManager stays null when caching is off and is used only inside the CacheObjects branch
      // below.
      IDbObjectManager dbManager = createParams.CacheObjects ? this.ConnectionSupport.DbObjectManager : null;
      // This is a do-while, so the reader must already be on the first row when the method is
      // called. Each pass handles one row until Read returns false.
      do
      {
        // Cancellation is checked once per row and is raised as OperationCanceledException, which
        // stops the loop partway through.
        if (createParams.AsyncOperation != null && createParams.AsyncOperation.CancelRequested)
          throw new OperationCanceledException();

        listItem.Database = this;
        // The name is cleared so that the scratch object carries only what the current row
        // supplies.
        listItem.Name = null;
        listItem.InitializeFromReader(createParams.DataReader);

        T item = (T)ruleForSingleRow(listItem, createParams.CacheObjects);
        // This is captured before any reinitialization, so the cache state set below reflects the
        // object as the rule returned it.
        bool itemIsRefreshed = item.ObjectState == DbObjectState.Refreshed;
        // A full initialization runs when the rule returned a different object from the scratch
        // item (by Equals), or when a complex reader is used and the ObjectGeneralInfo group is
        // not yet described.
        if (!listItem.Equals(item) || (createParams.IsReaderComplex && !item.IsGroupDescribed("ObjectGeneralInfo")))
        {
          if (deserializationInit != null)
            deserializationInit(item);

          ISupportTextCache supportTextCache = item as ISupportTextCache;
          if (supportTextCache != null && createParams.TextCache != null)
            supportTextCache.SetTextCache(createParams.TextCache);
          item.InitializeFromReader(createParams.DataReader, createParams.IsReaderComplex);
          if (createParams.CacheObjects)
          {
            // A refreshed object is marked Refreshed in the cache, and any other is marked
            // NativeLoaded.
            if (itemIsRefreshed)
              dbManager.SetObjectCacheState(item, CacheItemState.Refreshed);
            else
              dbManager.SetObjectCacheState(item, CacheItemState.NativeLoaded);
          }
        }

        createParams.List.Add(item);
      } while (createParams.DataReader.Read());
    }

    private void CreateSchemas(IList list, IDbCommandExtension command, bool force, SchemaType schemaType, IAsyncOperation asyncOperation)
    {
      // Null criteria make the query list every schema, and the reader is then handed on as the
      // "Schema" group.
      base.GetSchemaInfo(GetSchemasQuery(schemaType, null), command, asyncOperation, delegate(IDataReader reader)
      {
        this.InternalCreateSchemaObjects("Schema", reader, list, force, asyncOperation, false, true);
      });
    }

    private void CreateTables(IList list, IDbCommandExtension command, bool force, SchemaType schemaType, IAsyncOperation asyncOperation)
    {
      // Forwards to the overload that takes one more argument, passing false for it.
      this.CreateTables(list, command, force, schemaType, asyncOperation, false);
    }

    private delegate IDbObject ObjectReaderDelegate(XmlReader reader);

    public override IDbObject CloneTo(IDbObject destinationObject)
    {
      // destinationObject is not used: a new database is created with the same container, name,
      // connection support and server information, and then filled by CopyTo with copyOwner set to
      // true.
      PgSqlDatabase destinationDatabase = new PgSqlDatabase(Container, Name, ConnectionSupport, this.ServerInformation);
      CopyTo(destinationDatabase, true);
      return destinationDatabase;
    }

    public override void CopyTo(DbObject o, bool copyOwner)
    {
      base.CopyTo(o, copyOwner);
      PgSqlDatabase dest = (PgSqlDatabase)o;
    }

    private static string BoolToStr(string s, bool v)
    {
      // Renders a flag as "ON" or "OFF" inside the template s. For example, v = true gives
      // FormatDdl(s, "ON").
      return FormatDdl(s, v ? "ON" : "OFF");
    }

    private static void AppendDDLText(StringBuilder result, string sql)
    {
      // Null or empty pieces are skipped, so no empty batch is emitted.
      if (!string.IsNullOrEmpty(sql))
      {
        // The GO separator goes only between pieces. For example, appending "A", then "", then "B"
        // gives "A\r\nGO\r\n\r\nB".
        if (result.Length > 0)
          result.Append("\r\nGO\r\n\r\n");
        result.Append(sql);
      }
    }

    public void CreateChildren(IList list, IDbCommandExtension command, bool force, SchemaType schemaType, IAsyncOperation asyncOperation)
    {
    }

    public void ClearChildren()
    {
    }

    public void InsertChild(int index, object child)
    {
    }

    protected override string ClosedTag
    {
      get
      {
        return "Database";
      }
    }
  }
}
