/*
 * Wraps a custom SQL query as a PostgreSQL comparison source. The query text is bordered as a
 * derived table, new columns are PostgreSQL columns owned by the query, and a clone is rebuilt
 * from the name, SQL and connection before the remaining state is copied.
 */
using Devart.DbForge;
using Devart.Shell;

namespace Devart.DbForge.Compare.PostgreSql
{
	public class PgDbCustomQuery : DbForge.DbCustomQuery
	{
		public PgDbCustomQuery(IIocContainer container)
			: base(container)
		{
		}

		private PgDbCustomQuery(IIocContainer container, string name, string sourceText, IDataConnectionSupport connectionSupport)
			: base(container, name, sourceText, connectionSupport)
		{
		}

		public override string BorderedSourceText
		{
			// Wraps the query text as a derived table with alias t. For example, SELECT 1 becomes
			// (SELECT 1) t.
			get { return string.Format("({0}) t", SourceTextInternal); }
		}

		#region CreateColumn

		public override IDbColumn CreateColumn()
		{
			return new DbObjects.PostgreSql.PgSqlColumn(Container, string.Empty, this);
		}

		#endregion
		#region CloneTo

		public override IDbObject CloneTo(IDbObject destinationObject)
		{
			PgDbCustomQuery clone = new PgDbCustomQuery(Container, Name, Sql, ConnectionSupport);
			CopyTo(clone, false);
			return clone;
		}

		#endregion CloneTo
	}
}
