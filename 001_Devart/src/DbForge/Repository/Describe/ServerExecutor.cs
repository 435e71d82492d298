using System.Collections.Generic;
using Devart.Shell;

namespace Devart.DbForge.Repository.Describe
{
    /// <summary>
    /// Runs a describe for the repository on a server connection.
    /// </summary>
    public abstract class ServerExecutor
    {
        protected ServerExecutor(IDataConnectionSupport connection)
            : this(connection, null, false)
        {
        }

        protected ServerExecutor(IDataConnectionSupport connection, IErrorHandler errorHandler, bool ownsConnection)
        {
            Connection = connection;
            ErrorHandler = errorHandler;
            OwnsConnection = ownsConnection;
        }

        public IDataConnectionSupport Connection { get; private set; }

        public IErrorHandler ErrorHandler { get; private set; }

        public bool OwnsConnection { get; private set; }

        /// <summary>
        /// Loads the objects of the database through the mapper and returns them in a repository.
        /// </summary>
        public ObjectRepository Describe(IObjectMapper mapper, string databaseName)
        {
            IList<IDbObjectModel> models = mapper.Load(null, new RepositoryOptions(new ServerObjectSourceConnection(Connection, databaseName)));
            return new ObjectRepository(models);
        }
    }
}
