using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Devart.DbForge.DbObjectModels
{
    /// <summary>
    /// A query compared like a table: its text and the columns of its result.
    /// </summary>
    public class DbCustomQueryModel : DbObjectModel
    {
        public DbCustomQueryModel(ObjectModelName name, ServerLocation location)
            : base(name, DbObjectType.CustomQuery, location)
        {
        }

        public string DefinitionText { get; set; }

        public IList<IColumnModel> Columns
        {
            get { return Members.GetMembersOfType(DbObjectType.Column).Cast<IColumnModel>().ToList(); }
        }

        /// <summary>
        /// The text that stands for the query in a FROM clause.
        /// </summary>
        public virtual string GetQuery()
        {
            return DefinitionText;
        }
    }
}

namespace Devart.DbForge.DbObjectModels.Controllers
{
    /// <summary>
    /// Fills a custom query model with the columns of the query's result, read from the schema table
    /// the server gives for the query.
    /// </summary>
    public abstract class DbCustomQueryModelDescriber
    {
        public void Describe(DbCustomQueryModel query)
        {
            IDataConnectionSupport connectionSupport = ((IServerLocation)query.Location).Connection;
            IDbConnection connection = connectionSupport.LockIDbConnection();
            try
            {
                using (IDbCommand command = connectionSupport.CreateCommand(query.DefinitionText))
                {
                    command.Connection = connection;
                    using (IDataReader reader = command.ExecuteReader(CommandBehavior.SchemaOnly))
                        InitializeFromSchemaTable(query, reader.GetSchemaTable());
                }
            }
            finally
            {
                connectionSupport.UnlockIDbConnection(connection);
            }
        }

        protected abstract void InitializeFromSchemaTable(DbCustomQueryModel query, DataTable schemaTable);
    }
}
