/*
 * Builds the expression function list from the declarations in the PostgreSQL language service's
 * built-in scope.
 */
using Devart.DbForge;
using Devart.DbForge.LanguageService;
using Devart.DbForge.Repository.Obsolete;
using Devart.Shell;

namespace Devart.DbForge.LanguageService.PostgreSql {
	public class PgSqlFunctions :
		StatementExpressions.Functions {

		public PgSqlFunctions(IIocContainer container) {
			// The cast throws InvalidCastException if the container's language service is not a
			// PgSqlLanguageService.
			PgSqlLanguageService languageService = (PgSqlLanguageService)container.ResolveDbLanguage();
			// Searches with the wildcard "*" and 1024L, and FillFunctions loads whatever
			// declarations come back.
			IDeclarationList list = languageService.BuiltInScope.Search("*", 1024L, false);
			this.FillFunctions(list);
		}
	}
}
