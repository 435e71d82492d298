/*
 * Models a PostgreSQL rule as a source object whose Target is the reference stored under the key
 * "TargetObject".
 */
namespace Devart.DbForge.DbObjectModels.PostgreSql {
	public class PgSqlRuleModel : SourceObjectModel {
		public PgSqlRuleModel(ObjectModelName modelName, ILocation location) : base(modelName, DbObjectType.Rule, location) { }

		public IDbObjectReference Target {
			get { return references["TargetObject"]; }
			set { references["TargetObject"] = value; }
		}
	}
}
