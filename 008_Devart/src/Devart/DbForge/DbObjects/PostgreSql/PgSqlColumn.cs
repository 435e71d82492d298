/*
 * Represents a column of a PostgreSQL table or other owner, built from an XML fragment, a data
 * reader row or just a name. Reading a row fills the name, id, key, uniqueness and nullability
 * flags. For user-defined types it also fills the type's name and schema on the PgSqlColumnType
 * that CreateColumnType supplies. CloneTo places a copy under another owner.
 */
namespace Devart.DbForge.DbObjects.PostgreSql
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Text;
    using System.Xml;

    using Devart.DbForge;
    using Devart.DbForge.Data;
    using Devart.DbForge.PostgreSql;
    using Devart.Shell;

    public class PgSqlColumn : DbColumn
    {
        private bool isAutoIncrement;

        /// <summary>
        /// Reads the XML state first, then takes the database from the owner, so the owner must be
        /// non-null here.
        /// </summary>
        public PgSqlColumn(IIocContainer container, XmlReader reader, DbObject owner)
            : this(container, string.Empty, owner)
        {
            ReadXml(reader);
            this.Database = owner.Database;
        }

        public PgSqlColumn(IIocContainer container, string columnName, DbObject owner)
            : base(container, columnName, owner)
        { }

        public PgSqlColumn(IIocContainer container, IDataReader reader, DbObject owner)
            : this(container, string.Empty, owner)
        {
            this.InitializeFromReader(reader);
        }

        public override bool IsAutoIncrement
        {
            get { return isAutoIncrement; }
            set { isAutoIncrement = value; }
        }

        /// <summary>
        /// The destination becomes the new column's owner and must be a DbObject; a null
        /// destination is rejected with ArgumentException.
        /// </summary>
        public override IDbObject CloneTo(IDbObject destinationObject)
        {
            if (destinationObject == null)
            {
                throw new ArgumentException("Destination object cannot be null for nested objects.");
            }

            PgSqlColumn result = new PgSqlColumn(Container, Name, (DbObject)destinationObject);

            this.CopyTo(result, false);

            return result;
        }

        public override void CopyTo(DbObject o, bool copyOwner)
        {
            base.CopyTo(o, copyOwner);

            PgSqlColumn destination = (PgSqlColumn)o;
        }

        public override void InitializeFromReader(IDataReader reader, bool isReaderComplex)
        {
            base.InitializeFromReader(reader, isReaderComplex);

            this.Name = reader.GetString(reader.GetOrdinal("column_name"));
            ObjectId = reader.GetInt32(reader.GetOrdinal("column_id"));
            // Assumes DataType is a PgSqlColumnType, which CreateColumnType provides; any other
            // type would make this cast throw.
            PgSqlColumnType columnType = (PgSqlColumnType)this.DataType;

            // Only user-defined types get a type name and schema; for built-in types both stay as
            // they were.
            if (reader.GetBoolean(reader.GetOrdinal("is_user_defined")))
            {
                columnType.UserDefinedName = reader.GetString(reader.GetOrdinal("user_type"));
                columnType.SchemaName = reader.GetString(reader.GetOrdinal("type_schema_name"));
            }

            IsPrimary = reader.GetBoolean(reader.GetOrdinal("is_primary_key"));
            IsUnique = reader.GetBoolean(reader.GetOrdinal("is_unique"));

            Nullable = reader.GetBoolean(reader.GetOrdinal("is_nullable"));
        }

        public override string GetDdlText(IOptionGroup options, IServerInformation serverInformation)
        {
            return BuildColumnDdl(options, serverInformation, true, true);
        }

        public override string GetDropText(IOptionGroup options, IServerInformation serverInformation)
        {
            throw new NotSupportedException();
        }

        internal string BuildColumnDdl(IOptionGroup options, IServerInformation serverInformation, bool includeComputedCode, bool includeDefaultCode)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Supplies the PostgreSQL type object, built with this column's name converter, that
        /// InitializeFromReader casts DataType to.
        /// </summary>
        protected override DbColumnType CreateColumnType()
        {
            return new PgSqlColumnType(NameConverter);
        }
    }
}
