/*
 * Models a PostgreSQL foreign key owned by a table. Its fields come from one catalog row in
 * InitializeFromReader, and its column pairs come from InternalCreateColumns, which keeps the
 * local columns and ReferencedColumns aligned by position. CloneTo and CopyTo carry over the state
 * specific to PostgreSQL. The key can build the qualified referenced table name and a
 * comma-separated list of either side's columns for DDL.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;

using Devart.DbForge;
using Devart.Shell;

namespace Devart.DbForge.DbObjects.PostgreSql
{
  public class PgSqlForeignKey : DbForeignKey, IDbSystemNamedObject
  {
    public const string DefaultRule = "NO ACTION";

    private DbObjectCollection foreignColumns;

    public PgSqlForeignKey(IIocContainer container, string name, PgSqlTable table)
      : base(container, name, table)
    {
      // New keys start enabled, with both rules set to "NO ACTION" and the referenced schema
      // defaulting to the schema of the owning table.
      enabled = true;
      DeleteRule = UpdateRule = DefaultRule;
      ReferencedTableSchema = table.SchemaName;
    }

    public PgSqlForeignKey(IIocContainer container, IDataReader reader, PgSqlTable table)
      : this(container, string.Empty, table)
    {
      // The name starts empty and is then taken from the row, so IsSystemNamed is true until
      // InitializeFromReader sets it.
      InitializeFromReader(reader);
    }

    [Browsable(true)]
    public override string ReferencedTableSchema
    {
      get { return base.ReferencedTableSchema; }
      set { base.ReferencedTableSchema = value; }
    }

    private bool enabled;
    public override bool Enabled
    {
      get { return enabled; }
      set { enabled = value; }
    }

    private bool isNotForReplication;
    public bool IsNotForReplication
    {
      get { return isNotForReplication; }
      set { isNotForReplication = value; }
    }

    public override IDbObject CloneTo(IDbObject destinationObject)
    {
      // A foreign key cannot exist without a table, so the destination must be the target table. A
      // destination that is not a PgSqlTable fails at the cast.
      if (destinationObject == null)
        throw new ArgumentException("Destination object cannot be null for nested objects.");
      PgSqlForeignKey cloneFK = new PgSqlForeignKey(Container, this.Name, (PgSqlTable)destinationObject);

      CopyTo(cloneFK, false);
      return cloneFK;
    }

    public override void CopyTo(DbObject o, bool copyOwner)
    {
      base.CopyTo(o, copyOwner);
      PgSqlForeignKey dest = (PgSqlForeignKey)o;
      dest.isNotForReplication = this.isNotForReplication;
      dest.enabled = this.enabled;
      // This reads the IsSystemNamed property rather than the field, so a source with an empty
      // name produces a copy whose flag is stored as true.
      dest.isSystemNamed = this.IsSystemNamed;
    }

    public override int GetHashCode()
    {
      return base.GetHashCode();
    }

    private bool isSystemNamed;

    public override void InitializeFromReader(IDataReader reader, bool isReaderComplex)
    {
      base.InitializeFromReader(reader, isReaderComplex);

      ObjectId = reader.GetInt32(reader.GetOrdinal("object_id"));

      Name = reader.GetString(reader.GetOrdinal("name"));
      ReferencedTableName = reader.GetString(reader.GetOrdinal("referenced_table"));
      ReferencedTableSchema = reader.GetString(reader.GetOrdinal("referenced_schema"));
      isSystemNamed = reader.GetBoolean(reader.GetOrdinal("is_system_named"));

      // Underscores become spaces so the catalog values match the form of DefaultRule. For
      // example, "SET_NULL" becomes "SET NULL".
      DeleteRule = reader.GetString(reader.GetOrdinal("delete_referential_action_desc")).Replace('_', ' ');
      UpdateRule = reader.GetString(reader.GetOrdinal("update_referential_action_desc")).Replace('_', ' ');

      // A missing referenced_constraint value falls back to the empty string.
      ReferencedConstraint = DbObject.SafeGetValue<string>(reader, "referenced_constraint", string.Empty);
      isNotForReplication = reader.GetBoolean(reader.GetOrdinal("is_not_for_replication"));
      // The catalog reports the key as disabled, so the value is inverted to give Enabled.
      enabled = !reader.GetBoolean(reader.GetOrdinal("is_disabled"));
      IsGeneralDescribed = true;
    }

    public string BuildReferencedTableClause(IOptionGroup options)
    {
      List<string> names = new List<string>();
      // The schema prefix is added when no options are given, and otherwise according to the
      // "UseSubSchemaNamePrefix" option. For example, schema "public" and table "orders" become
      // the names ["public", "orders"], which the converter joins in short-name form.
      if (options == null || (bool)DbObject.GetOptionValue(options, "UseSubSchemaNamePrefix", true))
        names.Add(ReferencedTableSchema);
      names.Add(ReferencedTableName);

      return ServiceManager.Container.Resolve<ISchemaObjectNameConverter>().Build(SchemaObjectNameFormat.ShortName, names.ToArray());
    }

    internal string FormatReferencedColumns(bool referencedColumns)
    {
      // true lists the referenced column names, and false lists this key's own columns. Both are
      // formatted through NameConverter.
      if (referencedColumns)
        return DbColumnCollection.Format(ReferencedColumns, ", ", NameConverter);
      else
        return DbObjectCollection.Format(columns, ", ", true, null, null, NameConverter);
    }

    protected override string GetOwnerPath()
    {
      return GlossaryRes.Keys;
    }

    protected override void InternalCreateColumns(SchemaObjectCreateParams createParams)
    {
      // The list is cleared first so that reloading does not add duplicates. This happens even
      // when the reader is null.
      ReferencedColumns.Clear();
      IDataReader reader = createParams.DataReader;
      IAsyncOperation asyncOperation = createParams.AsyncOperation;
      IList list = createParams.List;
      if (reader != null)
      {
        IDbTable table = (IDbTable)OwnerObject;
        // This is a do-while, so the reader must already be on the first row. Each row adds one
        // local column and one referenced name, so index i in list pairs with index i in
        // ReferencedColumns.
        do
        {
          if (asyncOperation != null && asyncOperation.CancelRequested)
            throw new OperationCanceledException();

          string columnName = reader.GetString(reader.GetOrdinal("column_name"));
          IDbColumn column = table.Columns[columnName];
          // A column not found on the owning table is replaced by a new virtual PgSqlColumn, so
          // the pairing stays intact.
          if (column == null)
          {
            column = new PgSqlColumn(Container, columnName, OwnerObject);
            column.IsVirtual = true;
          }
          list.Add(column);

          columnName = reader.GetString(reader.GetOrdinal("ref_column_name"));
          ReferencedColumns.Add(columnName);
        } while (reader.Read());
      }
    }

    public bool IsSystemNamed
    {
      // A null or empty name also counts as system-named, whatever the stored flag says.
      get { return isSystemNamed || string.IsNullOrEmpty(Name); }
      set { isSystemNamed = value; }
    }
  }
}
