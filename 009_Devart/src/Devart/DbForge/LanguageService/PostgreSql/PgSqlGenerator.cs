/*
 * Adds nothing to the base SqlGenerator; PgSqlLanguageService creates it on request.
 */
using Devart.DbForge.LanguageService.StatementExpressions;
using Devart.Shell;

namespace Devart.DbForge.LanguageService.PostgreSql {
	public class PgSqlGenerator : SqlGenerator {

		public PgSqlGenerator(IIocContainer container)
			: base(container) {
		}
	}
}
