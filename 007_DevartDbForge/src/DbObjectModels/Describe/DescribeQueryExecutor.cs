/*
 * Runs a list of describe queries as one batched command and hands back one result set at a time.
 * InitializeConnection locks a connection and joins the query texts into one script; MoveFirst
 * must come first, since it builds the script and the command that MoveNext later advances
 * through. MoveNext returns null after the last result set. Dispose closes the reader and returns
 * the locked connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Devart.DbForge.Data;

namespace Devart.DbForge.DbObjectModels.Describe
{
    public abstract class DescribeQueryExecutor : IDisposable
    {
        protected string script;
        protected IDataConnectionSupport connectionSupport;
        protected IDataReader dataReader;
        protected IDbConnection connection;
        protected IDbCommandExtension command;
        protected IList<DescribeObjectsQuery> queries;
        
        
        public DescribeQueryExecutor(IList<DescribeObjectsQuery> queries, IDataConnectionSupport connectionSupport)
        {
            this.queries = queries;
            this.connectionSupport = connectionSupport;
        }

        protected virtual void InitializeConnection()
        {
            connection = connectionSupport.LockIDbConnection();
            // Each query text is followed by two line breaks, so "SELECT 1" and "SELECT 2" become
            // "SELECT 1", a blank line, "SELECT 2", a blank line.
            StringBuilder strBuilder = new StringBuilder();
            foreach (DescribeObjectsQuery query in queries)
                strBuilder.Append(query.Text).AppendLine().AppendLine();
            script = strBuilder.ToString();
        }

        public virtual IDataReader MoveFirst()
        {
            InitializeConnection();
            command = CreateCommand(script);
            return dataReader = command.ExecuteReader();
        }

        public virtual IDataReader MoveNext()
        {
            // A null result is the signal that stops the read loop in
            // ServerObjectsDescriber.DoDescribe.
            if (!dataReader.NextResult())
                return null;
            return dataReader;
        }

        protected IDbCommandExtension CreateCommand(string commandText)
        {
            IDbCommandExtension result = connectionSupport.CreateCommand(commandText);
            result.Connection = connection;
            return result;
        }

        public virtual void Dispose()
        {
            if (dataReader != null && !dataReader.IsClosed)
                dataReader.Close();
            // The connection is unlocked only if InitializeConnection ran and locked it.
            if (connection != null)
                connectionSupport.UnlockIDbConnection(connection);
        }
    }
}
