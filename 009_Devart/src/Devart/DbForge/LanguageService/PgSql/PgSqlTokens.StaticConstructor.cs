/*
 * Runs BuildTokenTables once, before the PgSqlTokens class is first used.
 */
namespace Devart.DbForge.LanguageService.PgSql
{
	public partial class PgSqlTokens
	{
		static PgSqlTokens()
		{
			PgSqlTokens.BuildTokenTables();
		}
	}
}
