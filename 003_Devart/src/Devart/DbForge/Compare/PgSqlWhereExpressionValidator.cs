/*
 * Adds PostgreSQL query templates for the base validator, with the table in {0} and the WHERE
 * expression in {1}.
 */
namespace Devart.DbForge.Compare
{
	public sealed class PgSqlWhereExpressionValidator : WhereExpressionValidator
	{
		public PgSqlWhereExpressionValidator()
			: base()
		{
			this.QueryTemplates.Add("SELECT * FROM {0} WHERE {1} LIMIT 0");
			this.QueryTemplates.Add("SELECT *, CASE WHEN ({1}) THEN 1 ELSE 0 END as Match FROM {0} LIMIT 1");
		}
	}
}
