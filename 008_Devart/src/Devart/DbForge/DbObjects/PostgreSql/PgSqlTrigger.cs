/*
 * Represents a PostgreSQL trigger on a table and adds constraint-trigger, deferrable,
 * initially-deferred and disabled flags whose setters are internal to the assembly. A trigger can
 * be built from explicit names or from a model and its table. CopyTo carries all four flags across
 * after the base state.
 */
namespace Devart.DbForge.DbObjects.PostgreSql
{
    using Devart.DbForge;
    using Devart.Shell;

    public class PgSqlTrigger : DbTrigger
    {
        private bool isConstraintTrigger;
        private bool deferrable;
        private bool initialyDeferred;
        private bool isDisabled;

        public PgSqlTrigger(IIocContainer container, string name, string database, string schema, string tableName, IDataConnectionSupport connectionSupport, IServerInformation serverInformation)
            : base(container, name, database, schema, tableName, string.Empty, connectionSupport, serverInformation)
        { }

        /// <summary>
        /// The database comes from the Database part of the model's name and the schema is left
        /// empty. The table name, connection support and server information come from the table
        /// object.
        /// </summary>
        internal PgSqlTrigger(IIocContainer container, IDbObjectModel model, IDbObject table)
            : base(container, model.Name, model.ModelName.Parts["Database"], string.Empty, table.Name, string.Empty,
                    table.ConnectionSupport, table.ServerInformation)
        { }

        public bool IsConstraintTrigger
        {
            get { return this.isConstraintTrigger; }
            internal set { this.isConstraintTrigger = value; }
        }

        public bool Deferrable
        {
            get { return this.deferrable; }
            internal set { this.deferrable = value; }
        }

        public bool InitialyDeferred
        {
            get { return this.initialyDeferred; }
            internal set { this.initialyDeferred = value; }
        }

        public bool IsDisabled
        {
            get { return this.isDisabled; }
            internal set { this.isDisabled = value; }
        }

        /// <summary>
        /// Unlike the column and check constraint clones, this ignores the destination argument.
        /// The clone is rebuilt from this trigger's own names and keeps the owner because copyOwner
        /// is true.
        /// </summary>
        public override IDbObject CloneTo(IDbObject destinationObject)
        {
            PgSqlTrigger result = new PgSqlTrigger(Container, Name, TableOwner, SchemaName,
                                    TableName, ConnectionSupport, ServerInformation);
            CopyTo(result, true);
            return result;
        }

        public override void CopyTo(DbObject o, bool copyOwner)
        {
            base.CopyTo(o, copyOwner);
            PgSqlTrigger trigger = (PgSqlTrigger)o;
            trigger.isConstraintTrigger = this.isConstraintTrigger;
            trigger.deferrable = this.deferrable;
            trigger.initialyDeferred = this.initialyDeferred;
            trigger.isDisabled = this.isDisabled;
        }
    }
}
