/*
 * PgSqlServerObjectsMapper plugs in an executor that runs each describe query as its own command
 * instead of one batch. PgSqlDescribeQueryExecutor reuses a single command, setting its text to
 * the next query on each MoveNext and returning a new reader, or null once the queries run out.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Devart.DbForge.DbObjectModels.Describe;

namespace Devart.DbForge.DbObjectModels.PostgreSql.Describe
{
    public abstract class PgSqlServerObjectsMapper : ServerObjectsDescriber
    {
        protected override DescribeQueryExecutor CreateExecutor(IList<DescribeObjectsQuery> queries, IDataConnectionSupport connectionSupport)
        {
            return new PgSqlDescribeQueryExecutor(queries, connectionSupport);
        }
    }


    public class PgSqlDescribeQueryExecutor : DescribeQueryExecutor
    {
        private IEnumerator<DescribeObjectsQuery> queryEnumerator;

        public PgSqlDescribeQueryExecutor(IList<DescribeObjectsQuery> queries, IDataConnectionSupport connectionSupport)
            : base(queries, connectionSupport)
        {
            // The enumerator is taken once here, so each query runs at most once per executor.
            queryEnumerator = queries.GetEnumerator();
        }

        public override IDataReader MoveFirst()
        {
            InitializeConnection();
            // The command starts with empty text; MoveNext sets the real text before each
            // execution.
            command = CreateCommand(String.Empty);
            // The first query runs through the same path as the rest; an empty list returns null
            // at once.
            return this.MoveNext();
        }

        public override IDataReader MoveNext()
        {
            if (queryEnumerator.MoveNext())
            {
                command.CommandText = queryEnumerator.Current.Text;
                return dataReader = command.ExecuteReader();
            }
            return null;
        }
    }
}
