/*
 * Represents a PostgreSQL unique or primary key constraint, created from XML, from names, or from
 * a metadata data-reader row. A row supplies the name, the object id and a flag marking a
 * system-generated name. The key's columns are read from a reader of column rows. Each one is
 * matched to a column of the owning table, or stood in for by a virtual column when no match
 * exists. The key can also clone itself into another table and produce the ALTER TABLE … DROP
 * CONSTRAINT text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Data;
using System.ComponentModel;
using System.Text;
using Devart;
using Devart.Shell;
using Devart.DbForge;
using Devart.DbForge.Data;
using Devart.DbForge.Utils;

namespace Devart.DbForge.DbObjects.PostgreSql
{
  public class PgSqlUniqueKey : DbUniqueKey, IDbSystemNamedObject
  {
    public PgSqlUniqueKey(IIocContainer container, XmlReader reader, DbObject table)
      : this(container, string.Empty, false, table)
    {
      ReadXml(reader);
    }

    public PgSqlUniqueKey(IIocContainer container, string name, bool isPrimary, DbObject table)
      : base(container, name, isPrimary, table)
    {
    }
    public PgSqlUniqueKey(IIocContainer container, IDataReader reader, bool isPrimary, DbObject table)
      : this(container, string.Empty, isPrimary, table)
    {
      InitializeFromReader(reader);
    }

    #region Properties
    /// <summary>
    /// Set from the "is_system_named" column or copied from another key; IsSystemNamed adds the
    /// empty-name rule on top of it.
    /// </summary>
    private bool _isSystemNamed;

    private DbObjectCollection _extendedProperties;
    [Browsable(false)]
    public DbObjectCollection ExtendedProperties
    {
      get
      {
        // Created on first access, so keys that never use extended properties carry no collection.
        if (_extendedProperties == null)
          _extendedProperties = new DbObjectCollection(this, string.Empty, null);
        return _extendedProperties;
      }
    }
    #endregion

    #region ICloneable implementation and object-overloaded methods
    public override bool Equals(object obj)
    {
      // Equality is reference identity, so two keys with the same name and columns are still
      // unequal.
      return ReferenceEquals(this, obj);
    }

    public override int GetHashCode()
    {
      return base.GetHashCode();
    }

    public override IDbObject CloneTo(IDbObject destinationObject)
    {
      // A key cannot stand alone, so a destination table is required. The copy is attached to it,
      // and CopyTo runs with copyOwner false.
      if (destinationObject == null)
        throw new ArgumentException("Destination object cannot be null for nested objects.");

      PgSqlUniqueKey obj = new PgSqlUniqueKey(Container, Name, IsPrimary, (DbObject)destinationObject);
      CopyTo(obj, false);
      return obj;
    }

    public override void CopyTo(DbObject o, bool copyOwner)
    {
      base.CopyTo(o, copyOwner);
      ((PgSqlUniqueKey)o)._isSystemNamed = IsSystemNamed;
    }

    #endregion

    public override void InitializeFromReader(IDataReader reader, bool isReaderComplex)
    {
      base.InitializeFromReader(reader, isReaderComplex);

      // The row must have "name", "object_id" and "is_system_named" columns; GetOrdinal throws
      // IndexOutOfRangeException if one is missing.
      Name = reader.GetString(reader.GetOrdinal("name"));
      ObjectId = reader.GetInt32(reader.GetOrdinal("object_id"));
      _isSystemNamed = reader.GetBoolean(reader.GetOrdinal("is_system_named"));

      IsGeneralDescribed = true;
    }
    #region IDbObject
    public override string GetDropText(IOptionGroup options, IServerInformation serverInformation)
    {
      // For table public.t and key k this yields roughly "ALTER TABLE public.t\r\n  DROP
      // CONSTRAINT k".
      return FormatDdl("ALTER TABLE {0}" +
                        "\r\n  DROP CONSTRAINT {1}",
                        OwnerObject.FullName,
                        ValidName);
    }

    protected override string GetOwnerPath()
    {
      return Shell.GlossaryRes.Keys;
    }
    #endregion

    #region DbUniqueKey implementation
    protected override void InternalCreateColumns(SchemaObjectCreateParams createParams)
    {
      IDataReader reader = createParams.DataReader;
      IAsyncOperation operation = createParams.AsyncOperation;
      IList list = createParams.List;
      if (reader != null)
      {
        IDbTable ownerTable = (IDbTable)OwnerObject;
        // A do-while is used because the reader must already be on the first row; that row is
        // processed before Read is called. Cancellation is checked once per row.
        do
        {
          if (operation != null)
          {
            if (operation.CancelRequested)
              throw new OperationCanceledException();
          }
          string columnName = reader.GetString(reader.GetOrdinal("column_name"));
          DbColumn col = (DbColumn)ownerTable.Columns[columnName];
          // When the table has no column of that name, a virtual PgSqlColumn stands in for it.
          // That column is added only to the key's list, not to the table's Columns.
          if (col == null)
          {
            col = new PgSqlColumn(Container, columnName, OwnerObject);
            col.IsVirtual = true;
          }
          list.Add(col);
        }
        while (reader.Read());
      }
    }
    #endregion

    #region IDbSystemNamedObject Members

    public bool IsSystemNamed
    {
      get
      {
        // A null or empty Name counts as system-named even when the stored flag is false.
        return _isSystemNamed || string.IsNullOrEmpty(Name);
      }
      set
      {
        _isSystemNamed = value;
      }
    }
    #endregion
  }
}
