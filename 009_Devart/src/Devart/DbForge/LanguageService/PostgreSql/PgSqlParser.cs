namespace Devart.DbForge.LanguageService.PostgreSql {
	/// <summary>
	/// The PostgreSQL SQL parser registered for the dialect; nothing in the program asks it for
	/// more than being the dialect's ISqlParser.
	/// </summary>
	public class PgSqlParser : ISqlParser {
	}
}
