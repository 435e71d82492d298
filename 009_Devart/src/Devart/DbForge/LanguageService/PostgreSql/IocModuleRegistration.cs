/*
 * Maps the PostgreSQL language-service implementations onto the interfaces they serve in the IoC
 * container builder. The syntax schema, name converter, source helper, language service and lexer
 * go in through RegisterSingletone, while operators, functions, colorizer, parser and token buffer
 * go in through Register. TokenBuffer is registered twice, under its own type and as
 * ITokenSourceProvider, which PgSqlSourceHelper resolves when it compares sources.
 */
using Devart.DbForge;
using Devart.DbForge.LanguageService;
using Devart.Shell;
using SourceHelpers;

namespace Devart.DbForge.LanguageService.PostgreSql {
	[IocRegistration()]
	public class IocModuleRegistration : IIocModuleRegistration {
		public void  Register(IIocContainerBuilder builder) {
			builder.RegisterSingletone<PgSqlSyntaxSchema, ISyntaxSchema>();
			builder.RegisterSingletone<PgSqlNameConverter, ISchemaObjectNameConverter>();
			builder.RegisterSingletone<PgSqlSourceHelper, ISourceHelper>();
			builder.RegisterSingletone<PgSqlLanguageService, IDbLanguageService>();
			builder.Register<PgSqlOperators, StatementExpressions.Operators>();
			builder.Register<PgSqlFunctions, StatementExpressions.Functions>();
			builder.RegisterSingletone<PgSqlLexer, ISingleLineLexer>();
			builder.Register<CodeColorizer, CodeColorizer>();
			builder.Register<PgSqlParser, ISqlParser>();
			builder.Register<TokenBuffer, TokenBuffer>();
			builder.Register<TokenBuffer, ITokenSourceProvider>();
		}
	}
}
