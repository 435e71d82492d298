/*
 * Base class for PostgreSQL indexes. It reads the name, id and uniqueness from a catalog row, adds
 * an IsDisabled flag that CopyTo carries over, and gives subclasses a hook for extra per-column
 * data.
 */
using System;
using System.ComponentModel;
using System.Data;

using Devart.DbForge;
using Devart.Shell;

namespace Devart.DbForge.DbObjects.PostgreSql
{
  public abstract class PgSqlIndex : DbIndex
  {
    protected PgSqlIndex(IIocContainer container, string name, DbObject table)
      : base(container, name, table)
    {
    }

    protected PgSqlIndex(IIocContainer container, IDataReader reader, DbObject table)
      : this(container, string.Empty, table)
    {
      InitializeFromReader(reader);
    }

    [Browsable(true)]
    public override bool Unique
    {
      get { return base.Unique; }
    }

    private bool disabled;
    public bool IsDisabled
    {
      get { return disabled; }
      set { disabled = value; }
    }

    public override void CopyTo(DbObject o, bool copyOwner)
    {
      base.CopyTo(o, copyOwner);
      ((PgSqlIndex)o).disabled = disabled;
    }

    public override bool Equals(object obj)
    {
      // Equality is reference identity, so two indexes with the same name and id are still
      // different objects.
      return this == obj;
    }

    public override void InitializeFromReader(IDataReader reader, bool isReaderComplex)
    {
      base.InitializeFromReader(reader, isReaderComplex);
      // IsGeneralDescribed stays false while the row is read. If any column read throws, the index
      // is not marked as described.
      IsGeneralDescribed = false;
      Name = reader.GetString(reader.GetOrdinal("name"));
      ObjectId = reader.GetInt32(reader.GetOrdinal("index_id"));
      Unique = reader.GetBoolean(reader.GetOrdinal("is_unique"));
      IsGeneralDescribed = true;
    }

    /// <summary>
    /// Does nothing here; subclasses override it to read extra data for each column.
    /// </summary>
    protected virtual void InternalCreateColumnsAdditional(IDbColumn column, IDataReader reader)
    {
    }
  }
}
