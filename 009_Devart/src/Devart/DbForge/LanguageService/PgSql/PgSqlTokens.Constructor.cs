/*
 * Gives the partial token class a public constructor that takes no arguments.
 */
namespace Devart.DbForge.LanguageService.PgSql {
	public partial class PgSqlTokens {
		public PgSqlTokens() { }
	}
}
