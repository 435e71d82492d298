/*
 * Reads database metadata by running a list of describe queries and passing every row of each
 * result set to that query's read callback. Load takes the connection and database name from the
 * options, creates fresh DescribeData whose query source is the subclass's GetQueries, runs
 * DoDescribe and returns the DescribeData object list. DoDescribe opens the connection if needed,
 * gets the queries for the current server, walks the result sets through the executor from
 * CreateExecutor, reports progress and checks a cancel flag between steps. Database errors are
 * collected and thrown together after cleanup, and the connection is closed only if this run
 * opened it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text;
using Devart.DbForge.Repository;
using Devart.Shell;
using Devart.Shell.Common;

namespace Devart.DbForge.DbObjectModels.Describe
{
    /// <summary>
    /// A describe progress event handler.
    /// </summary>
    public delegate void DescribeProgressEventHandler(bool inProgress, string label, int amountCompleted, int total);

    ///<summary>
    ///Represents an object mapper.
    ///</summary>
    public abstract class ServerObjectsDescriber : IObjectMapper
    {
        protected DescribeData describeData;
        private IDataConnectionSupport connectionSupport;
        private string databaseName;

        /// <summary>
        /// Set by Cancel; cleared by CheckCanceled when it throws, and at the end of a DoDescribe
        /// run that throws no reader error.
        /// </summary>
        private bool needCancel = false;
        /// <summary>
        /// True only while DoDescribe closes a connection it opened itself.
        /// </summary>
        private bool allowClosingDataConnection = false;

        private DescribeProgressEventHandler progress;

        /// <summary>
        /// Prefers the name of the Database root model once the running describe has registered
        /// one; otherwise, and always after Load ends (describeData is null then), it falls back to
        /// the name taken from the connection.
        /// </summary>
        protected string DatabaseName
        {
            get
            {
                IDbObjectModel model = null;
                if (describeData == null || (model = describeData.GetRootObject(DbObjectType.Database)) == null)
                    return databaseName;
                return model.Name;
            }
        }

        /// <summary>
        /// Returns false only during DoDescribe's own closing of the connection.
        /// </summary>
        public bool NeedCancelOnConnectionClosing
        {
            get
            {
                return !allowClosingDataConnection;
            }
        }

        public bool IsAsync
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// A describe progress event handler.
        /// </summary>
        public event DescribeProgressEventHandler Progress
        {
            add { progress += value; }
            remove { progress -= value; }
        }

        /// <summary>
        /// Returns true, the value of the assignment; the request takes effect at the next
        /// CheckCanceled, which runs before each query and before each row is handed to a callback.
        /// </summary>
        public bool Cancel()
        {
            return needCancel = true;
        }

        ///<summary>
        ///Loads the database structure.
        ///</summary>
        public IList<IDbObjectModel> Load(IPropertiesCache cache, RepositoryOptions options, IProgress progress = null)
        {
            ServerObjectSourceConnection connectionSource = options.Connection as ServerObjectSourceConnection;

            connectionSupport = connectionSource.ConnectionSupport;
            databaseName = connectionSource.DatabaseName;

            describeData = new DescribeData(new GetQueriesDelagate(GetQueries));
            try
            {
                DoDescribe(null);
                return describeData.Objects;
            }
            catch (ShellConnectionClosingException)
            {
            }
            finally
            {
                // Clear nulls Objects inside DescribeData, but the list already chosen as the
                // return value keeps its contents for the caller.
                describeData.Clear();
                describeData = null;
            }

            // Reached only after a ShellConnectionClosingException was swallowed, so the caller
            // gets an empty list rather than partial results.
            return new List<IDbObjectModel>();
        }

        protected abstract DescribeQueryExecutor CreateExecutor(IList<DescribeObjectsQuery> queries, IDataConnectionSupport connectionSupport);
        protected abstract IList<DescribeObjectsQuery> GetQueries(IServerInformation serverInformation);

        /// <summary>
        /// The connection the running describe reads from.
        /// </summary>
        protected IDataConnectionSupport ConnectionSupport
        {
            get { return connectionSupport; }
        }

        /// <summary>
        /// Specifies a server info.
        /// </summary>
        protected virtual IServerInformation ServerInformation
        {
            get
            {
                return connectionSupport.ServerInformation;
            }
        }

        /// <summary>
        /// A DbException while reading one result set is recorded and reading goes on with the next
        /// one, so a single failing query does not stop the others.
        /// </summary>
        protected virtual void DoDescribe(IAsyncOperation asyncOperation)
        {
            if (describeData == null)
                throw new ArgumentNullException("Describe data can't be null");

            StringBuilder errorMessage = new StringBuilder(1024);
            int curQueryIndex = 0;

            IDataReader reader = null;
            DescribeQueryExecutor executor = null;
            // Records whether this run opened the connection, so the final cleanup closes only
            // what it opened.
            bool needClose = !connectionSupport.IsOpen;

            try
            {
                if (needClose)
                {
                    if (asyncOperation != null)
                        connectionSupport.OpenFromAsyncOperation(asyncOperation);
                    else
                        connectionSupport.Open();
                }

                IList<DescribeObjectsQuery> queries = describeData.GetQueriesMethod(ServerInformation);
                // An empty or null list ends the run at once; the finally block still reports
                // progress as finished and resets the cancel flag.
                if (queries == null || queries.Count == 0)
                    return;
                executor = CreateExecutor(queries, connectionSupport);
                // With three queries, progress goes (0 of 3), then (1 of 3) and (2 of 3) after
                // each finished query; index 3 is not reported, and the finally block ends with
                // (false, null, 0, 0).
                OnProgressChanged(true, queries[curQueryIndex].Description, curQueryIndex, queries.Count);

                this.CheckCanceled();

                reader = executor.MoveFirst();
                for (;;)
                {
                    DescribeObjectsQuery query = queries[curQueryIndex];

                    this.CheckCanceled();
                    // Called once per result set, after the cancellation check and before any of
                    // its rows are read.
                    this.PreExecQuery(curQueryIndex);

                    try
                    {
                        while (reader.Read())
                        {
                            this.CheckCanceled();
                            query.ReadMetaDataMethod(reader, this.ServerInformation);
                        }
                    }
                    catch (DbException e)
                    {
                        PrepareReaderException(errorMessage, e, curQueryIndex);
                    }
                    catch (Exception)
                    {
                        // If the connection is no longer open, the original exception is replaced
                        // by ShellConnectionClosingException, which Load swallows.
                        RethrowShellConnectionClosingException();
                        throw;
                    }
                    finally
                    {
                        // Closes the current result set's reader whether reading succeeded or
                        // failed.
                        reader.Close();
                    }

                    curQueryIndex++;

                    if (curQueryIndex < queries.Count)
                        OnProgressChanged(true, queries[curQueryIndex].Description, curQueryIndex, queries.Count);

                    this.CheckCanceled();

                    reader = executor.MoveNext();

                    if (reader == null)
                        return;
                }
            }
            catch (DbException e)
            {
                // Errors from starting or advancing the executor are recorded against the current
                // query index; the finally block then throws them.
                PrepareReaderException(errorMessage, e, curQueryIndex);
                return;
            }
            catch (Exception)
            {
                RethrowShellConnectionClosingException();
                throw;
            }
            finally
            {
                this.OnProgressChanged(false);

                if (executor != null)
                    executor.Dispose();

                // Closes only when this run opened the connection, it is still open and
                // DataConnection is null.
                if (needClose && connectionSupport.DataConnection == null && connectionSupport.IsOpen)
                {
                    allowClosingDataConnection = true;
                    try
                    {
                        connectionSupport.Close();
                    }
                    finally
                    {
                        allowClosingDataConnection = false;
                    }
                }

                // Throws DbReaderException if any errors were collected; in that case needCancel
                // is not reset.
                ThrowReaderError(errorMessage);

                needCancel = false;
            }
        }

        /// <summary>
        /// A DBNull value yields defaultValue; any other value is converted with the invariant
        /// culture, so an Int64 of 5 read as int gives 5, and the string "1.5" read as double gives
        /// 1.5 on any locale.
        /// </summary>
        protected T GetValue<T>(IDataReader reader, string columnName, T defaultValue)
        {
            int index = reader.GetOrdinal(columnName);
            if (reader.IsDBNull(index))
                return defaultValue;
            return (T)Convert.ChangeType(reader.GetValue(index), typeof(T), CultureInfo.InvariantCulture);
        }

        protected void OnProgressChanged(bool inProgress)
        {
            OnProgressChanged(inProgress, null, 0, 0);
        }

        protected void OnProgressChanged(bool inProgress, string label, int amountCompleted, int total)
        {
            if (progress != null)
                progress(inProgress, label, amountCompleted, total);
        }

        /// <summary>
        /// This method is called after when all metadata are read for current query.
        /// </summary>
        protected virtual void PreExecQuery(int queryIndex)
        {
        }

        /// <summary>
        /// Clears the flag before throwing, so one Cancel call stops only one run.
        /// </summary>
        private void CheckCanceled()
        {
            if (needCancel)
            {
                needCancel = false;
                throw new OperationCanceledException();
            }
        }

        private void RethrowShellConnectionClosingException()
        {
            if (!connectionSupport.IsOpen)
                throw new ShellConnectionClosingException();
        }

        private void ThrowReaderError(StringBuilder errorMessage)
        {
            if (errorMessage != null && errorMessage.Length > 0)
                throw new DbReaderException(errorMessage.ToString(), null);
        }

        /// <summary>
        /// The default ignores queryIndex and appends only the message, one line per error.
        /// </summary>
        protected virtual void PrepareReaderException(StringBuilder errorMessage, DbException ex, int queryIndex)
        {
            errorMessage.AppendLine(ex.Message);
        }
    }
}
