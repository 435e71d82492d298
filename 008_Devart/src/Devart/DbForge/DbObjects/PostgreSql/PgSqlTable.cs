/*
 * Represents a PostgreSQL table that can be built from an XML element, a metadata data-reader
 * record, or plain names. Static helpers read child elements (indexes, constraints, columns,
 * strings) from XML and append them to caller-supplied lists. Factory methods create new columns,
 * indexes and constraints with default names. When schema children are loaded, index loading is
 * routed into constraint loading, and the child list then holds triggers in place of constraints.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using Devart;
using Devart.Shell;
using Devart.DbForge;
using Devart.DbForge.Data;
using Devart.DbForge.Utils;
using System.Xml;

namespace Devart.DbForge.DbObjects.PostgreSql
{
  public partial class PgSqlTable: DbTable
  {
    /// <summary>
    /// The owner's name becomes the table's owner string, and the owner's server information is
    /// reused. Database is assigned before ReadXml, so the table is already linked to its owner
    /// while the XML is read.
    /// </summary>
    public PgSqlTable(IIocContainer container, XmlReader reader, DbObject owner)
      : this(container, string.Empty, owner.Name, string.Empty, null, owner.ServerInformation)
    {
      Database = owner;
      ReadXml(reader);
    }

    /// <summary>
    /// Every index element becomes a PgSqlRelationalIndex; its "type" attribute does not choose the
    /// class.
    /// </summary>
    public static void DeserializeIndex(
      IIocContainer container, XmlReader reader, IList list, DbObject owner)
    {
      string objectType = reader.GetAttribute("type");

      PgSqlIndex obj = new PgSqlRelationalIndex(container, string.Empty, owner);
      obj.ReadXml(reader);
      list.Add(obj);
    }

    public static void DeserializeConstraint(
      IIocContainer container, XmlReader reader, IList list, IDbTable owner)
    {
      string objectType = reader.GetAttribute("type");
      // An element with a missing or empty "type" is skipped, and nothing is added to the list.
      if (string.IsNullOrEmpty(objectType))
        return;

      DbObject obj;
      switch (objectType)
      {
        case "CheckConstraint":
          obj = new PgSqlCheckConstraint(container, string.Empty, owner);
          break;
        case "ForeignKey":
          // The "as" cast passes null if the owner is an IDbTable other than PgSqlTable.
          obj = new PgSqlForeignKey(container, string.Empty, owner as PgSqlTable);
          break;
        case "UniqueKey":
          // This cast throws InvalidCastException if the owner is not a DbObject.
          obj = new PgSqlUniqueKey(container, string.Empty, false, (DbObject)owner);
          break;
        default:
          // An unrecognised type throws, so no partially read object reaches the list.
          throw new ArgumentException("Object isn't supported");
      }
      obj.ReadXml(reader);
      list.Add(obj);
    }

    public static void DeserializeColumnObject(
      IIocContainer container, XmlReader reader, IList list, DbObject owner)
    {
      // The column reads its own XML inside its constructor.
      PgSqlColumn obj = new PgSqlColumn(container, reader, owner);
      list.Add(obj);
    }

    public static void DeserializeStringListItem(XmlReader reader, IList<string> list)
    {
      list.Add(XmlSerializationHelper.ReadField(reader));
    }

    public PgSqlTable(IIocContainer container, string name, string owner, string schema,
      IDataConnectionSupport connectionSupport, IServerInformation serverInformation)
      : base(container, name, owner, schema, connectionSupport, serverInformation)
    { }

    /// <summary>
    /// Initializes a new instance of the PgSqlTable class from the given IDataReader.
    /// </summary>
    /// <param name="container">The current IOC container.</param>
    /// <param name="reader">The given IDataReader pointing at the describing record.</param>
    /// <param name="connectionSupport">An IDataConnectionSupport implementation.</param>
    public PgSqlTable(IIocContainer container, IDataReader reader, IDataConnectionSupport connectionSupport)
      : this(container, string.Empty, string.Empty, string.Empty, connectionSupport, connectionSupport.ServerInformation)
    {
      InitializeFromReader(reader);
    }

    #region Properties
    #region IDbObject
    [ReadOnly(true)]
    public DateTime CreateDate { get; set; }

    [ReadOnly(true)]
    public DateTime ModifyDate { get; set; }
    #endregion

    private bool _isEnabled;
    public bool IsEnabled
    {
      get { return _isEnabled; }
    }
    #endregion

    #region Public
    public override IDbColumn CreateColumn()
    {
      // The name is made unique among the existing Columns from the base "column". The length is
      // then set to the data type's default length.
      DbColumn obj = new PgSqlColumn(Container, DbObjectCollection.GetDefaultObjectName(Columns, "column"), this);
      obj.Length = obj.DataType.DefaultLength;
      return obj;
    }

    public override IDbObject CreateIndex(string type)
    {
      // Only a null or empty type is supported. The index name is based on "IDX_" plus the table
      // name (e.g. base IDX_orders for a table named orders), made unique among Indexes.
      if (string.IsNullOrEmpty(type))
      {
        return new PgSqlRelationalIndex(Container, DbObjectCollection.GetDefaultObjectName(Indexes, true, "IDX_" + Name), this);
      } 		
      throw new NotSupportedException(String.Format(CultureInfo.CurrentCulture,  
        DbErrorsRes.ObjectEditorFactory_NotSupported,
        new object[] { type }));
    }

    public override void DeletePrimaryKey()
    {
      // Any index with the primary key's name is removed first, then the base class drops the key
      // itself.
      if (PrimaryKey != null)
      {
        DeleteIndex(PrimaryKey.Name);
      }
      base.DeletePrimaryKey();
    }
    
    public override IDbConstraint CreateConstraint(string type)
    {
        // The names passed here ("KEY", "FK", "CK") are initial names. A null or unrecognised type
        // falls through to a check constraint.
        switch (type)
        {
          case "UniqueKey":
            return new PgSqlUniqueKey(Container, "KEY", false, this);
          case "Primary":
            // A table can hold only one primary key, so a second "Primary" request throws
            // MessageException.
            if (PrimaryKey != null)
            {
              throw new MessageException(DbErrorsRes.PrimaryKeyAlreadyExists);
            }
            return new PgSqlUniqueKey(Container, "KEY", true, this);
          case "ForeignKey":
            return new PgSqlForeignKey(Container, "FK", this);
          default:
            return new PgSqlCheckConstraint(Container, "CK", this);
        }
    }
    #region ICloneable
    public override IDbObject CloneTo(IDbObject destinationObject)
    {
      // destinationObject is not used. The clone is a new table with the same name, owner, schema
      // and connection, filled by CopyTo with copyOwner true.
      PgSqlTable ret = new PgSqlTable(Container, Name, Owner, SchemaName, ConnectionSupport, ServerInformation);
      CopyTo(ret, true);
      return ret;
    }

    public override void CopyTo(DbObject o, bool copyOwner)
    {
      // The base class copies the shared state; _isEnabled is copied here. The cast throws if o is
      // not a PgSqlTable.
      base.CopyTo(o, copyOwner);
      ((PgSqlTable)o)._isEnabled = _isEnabled;
    }
    #endregion

    #region IDbObject
    public override string GetDdlText(IOptionGroup options, IServerInformation serverInformation)
    {
      // Returns only a name, not a CREATE statement: the model's full name when a Model exists,
      // otherwise Name.
      if (Model == null)
        return Name;
        
      return Model.FullName;
    }
    #endregion

    #region DbTable
    protected override void CreateIndexes(IList list, IDbCommandExtension command,
      bool force, SchemaType schemaType, IAsyncOperation asyncOperation)
    {
      // Indexes are loaded through constraint loading, so they are read from the same query
      // results.
      CreateConstraints(list, command, force, schemaType, asyncOperation);
    }

    public override void CreateChildren(IList list, IDbCommandExtension command,
      bool force, SchemaType schemaType, IAsyncOperation asyncOperation)
    {
      base.CreateChildren(list, command, force, schemaType, asyncOperation);

      int index = list.IndexOf(Constraints);
      // The Constraints collection is taken out of the child list, and Triggers is appended at the
      // end.
      list.Remove(Constraints);
      list.Add(Triggers);
    }

    protected override void CreateTriggers(IList list, IDbCommandExtension command,
        bool force, SchemaType schemaType, IAsyncOperation asyncOperation)
    {
      // Runs the trigger query for this table, and each result row is turned into a "Trigger"
      // object in list.
      GetSchemaInfo(GetTriggersSql(GetSchemaType(schemaType, false), new object[] { this }, false), command, asyncOperation,
        delegate(IDataReader reader) { InternalCreateSchemaObjects("Trigger", reader, list, force, asyncOperation, false, true); });
    }

    /// <summary>
    /// Joins each column's DDL with a comma, a line break and a two-space indent; for columns a and
    /// b that gives "a-ddl,\r\n  b-ddl". Columns are sorted first only when the
    /// "SortColumnsAndConstraints" option is true (default false).
    /// </summary>
    private string GetColumnPartsStr(DbColumnCollection cols, IOptionGroup options, IServerInformation serverInformation,
      bool doFormat)
    {
      StringBuilder ret = new StringBuilder();
      ICollection cc = cols;
      if ((bool)GetOptionValue(options, "SortColumnsAndConstraints", false))
        cc = DbForgeUtils.CreateSortedCollection(cols);

      foreach (PgSqlColumn c in cc)
      {
        if (ret.Length > 0)
          ret.Append(",\r\n  ");
        ret.Append(c.BuildColumnDdl(options, serverInformation, doFormat, true));
      }
      return ret.ToString();
    }
    #endregion
    #endregion
  }
}
