/*
 * Models a PostgreSQL check constraint on a table. A reader row supplies its name, id, condition
 * text and system-named flag, an optional column, and its replication and enabled flags, and
 * GetDdlText builds the DDL from the condition. CloneTo creates a constraint on another table, and
 * CopyTo carries the flags and columns across. The column collection is created lazily against the
 * owning table and is shared by both Columns members. The container members are empty, so the
 * constraint reports no children.
 */
namespace Devart.DbForge.DbObjects.PostgreSql
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Text;

    using Devart.DbForge;
    using Devart.DbForge.Data;
    using Devart.DbForge.DbObjectModels.PostgreSql;
    using Devart.DbForge.DbObjectModels;
    using Devart.DbForge.PostgreSql;
    using Devart.DbForge.Utils;
    using Devart.Shell;

    public partial class PgSqlCheckConstraint
        : DbCheckConstraint,
          IDbSystemNamedObject,
          IDbColumnsContainer,
          IContainerObject
    {
        #region Fields

        private bool isNotForReplication;
        /// <summary>
        /// Constraints count as enabled until a reader row with is_disabled set says otherwise.
        /// </summary>
        private bool enabled = true;
        private bool isSystemNamed;
        /// <summary>
        /// Created lazily by the explicit Columns getter, so it stays null until Columns is first
        /// read.
        /// </summary>
        private DbColumnCollection columns;

        #endregion

        #region Constructors

        public PgSqlCheckConstraint(IIocContainer container, string name, IDbTable table)
            : base(container, name, table)
        { }

        /// <summary>
        /// Starts with an empty name, which IsSystemNamed treats as system-named, until the reader
        /// row supplies the real one.
        /// </summary>
        public PgSqlCheckConstraint(IIocContainer container, IDataReader reader, IDbTable table)
            : this(container, string.Empty, table)
        {
            this.InitializeFromReader(reader);
        }

        #endregion

        #region Properties

        public virtual bool IsNotForReplication
        {
            get { return this.isNotForReplication; }
            set { this.isNotForReplication = value; }
        }

        public virtual bool Enabled
        {
            get { return this.enabled; }
            set { this.enabled = value; }
        }

        /// <summary>
        /// Only nested use is supported: the destination must be a table, or the IDbTable cast
        /// throws. The constructor makes that table the new constraint's owner, which is why CopyTo
        /// is called with copyOwner false.
        /// </summary>
        public override IDbObject CloneTo(IDbObject destinationObject)
        {
            if (destinationObject == null)
            {
                throw new ArgumentException("Destination object cannot be null for nested objects.");
            }

            PgSqlCheckConstraint result = new PgSqlCheckConstraint(this.Container, this.Name, (IDbTable)destinationObject);

            this.CopyTo(result, false);

            return result;
        }

        public override void CopyTo(DbObject o, bool copyOwner)
        {
            base.CopyTo(o, copyOwner);
            PgSqlCheckConstraint destination = (PgSqlCheckConstraint)o;

            destination.isNotForReplication = this.isNotForReplication;
            destination.enabled = this.enabled;

            // Reads the property, not the field, so a source with an empty name gives a
            // destination flagged as system-named even when the field is false.
            destination.isSystemNamed = this.IsSystemNamed;
            // Passes the raw field, which is null if Columns was never read, together with the
            // destination owner's column container.
            CopyToColumns(this.columns, destination, destination.OwnerObject as IDbColumnsContainer);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override void InitializeFromReader(IDataReader reader, bool isReaderComplex)
        {
            base.InitializeFromReader(reader, isReaderComplex);

            // The flag stays false while the fields are filled and is set true only after every
            // read succeeds, so an exception partway leaves it false.
            this.IsGeneralDescribed = false;

            this.Name = reader.GetString(reader.GetOrdinal("name"));
            this.ObjectId = reader.GetInt32(reader.GetOrdinal("object_id"));
            // When check_definition cannot be read, the current condition, or an empty string, is
            // passed as the fallback.
            this.Condition = SafeGetValue(reader, "check_definition", this.Condition ?? string.Empty);
            this.IsSystemNamed = reader.GetBoolean(reader.GetOrdinal("is_system_named"));

            IDbTable table = this.OwnerObject as IDbTable;

            PgSqlColumn column = null;
            // ck_column_id may be null. When present, it is looked up by id among the owning
            // table's columns, which requires the owner to implement IDbColumnsContainer. A miss
            // leaves Columns unchanged, so each call adds at most one column.
            int columnIndex = reader.GetOrdinal("ck_column_id");
            if (!reader.IsDBNull(columnIndex))
                column = (PgSqlColumn)((IDbColumnsContainer)table).Columns.GetItemById(reader.GetInt32(columnIndex));
            if (column != null)
                this.Columns.Add(column);

            ReadExtraOptions(reader);

            this.IsGeneralDescribed = true;
        }

        public override string GetDdlText(IOptionGroup options, IServerInformation serverInformation)
        {
            return GetCheckDdlText(Condition, options, serverInformation);
        }

        /// <summary>
        /// Virtual so subclasses can read other option columns. Enabled is the inverse of
        /// is_disabled: a row with is_disabled true gives Enabled false.
        /// </summary>
        protected virtual void ReadExtraOptions(IDataReader reader)
        {
            this.isNotForReplication = reader.GetBoolean(reader.GetOrdinal("is_not_for_replication"));

            this.enabled = !reader.GetBoolean(reader.GetOrdinal("is_disabled"));
        }

        #endregion

        #region IDbSystemNamedObject Members

        public bool IsSystemNamed
        {
            get
            {
                // An empty or null name counts as system-named whatever the stored flag says. For
                // example, a constraint built by the reader constructor reports true before its
                // name is read.
                return this.isSystemNamed || string.IsNullOrEmpty(this.Name);
            }
            set
            {
                this.isSystemNamed = value;
            }
        }

        #endregion

        #region IDbColumnsContainer Members

        [Browsable(false)]
        IDbColumnCollection IDbColumnsContainer.Columns
        {
            get
            {
                // The collection is tied to the owner as an IContainerObject, so an owner that is
                // not one gives the collection a null owner.
                if (this.columns == null)
                {
                    this.columns = new DbColumnCollection(this.OwnerObject as IContainerObject, null);
                }
                return this.columns;
            }
        }

        /// <summary>
        /// Hidden from property grids by Browsable(false) and forwarded to the explicit
        /// implementation, so both views share one collection.
        /// </summary>
        [Browsable(false)]
        public override IDbObjectCollection Columns
        {
            get { return ((IDbColumnsContainer)this).Columns; }
        }

        #endregion

        #region IContainerObject Members

        public void CreateChildren(IList list, IDbCommandExtension command, bool force,
            SchemaType schemaType, IAsyncOperation asyncOperation)
        {
        }

        public void ClearChildren()
        {
        }

        public void InsertChild(int index, object child)
        {
        }

        #endregion
    }
}
