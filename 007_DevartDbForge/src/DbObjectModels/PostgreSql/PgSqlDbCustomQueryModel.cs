/*
 * Presents a custom query's definition text as a derived table aliased t.
 */
using Devart.DbForge.DbObjectModels;

namespace Devart.DbForge.DbObjectModels.PostgreSql {
	public class PgSqlDbCustomQueryModel : DbCustomQueryModel {
		public PgSqlDbCustomQueryModel(ObjectModelName name, ServerLocation location)
			: base(name, location) {
		}

		public override string GetQuery() {
			// For example, DefinitionText "SELECT 1" yields "(SELECT 1) t", which can follow FROM.
			return string.Format("({0}) t", DefinitionText);
		}
	}
}
