/*
 * Models a PostgreSQL function as a source object of type Function, adding nothing to the base
 * model.
 */
namespace Devart.DbForge.DbObjectModels.PostgreSql {
	public class PgSqlFunctionModel : SourceObjectModel {
		#region .ctor
		public PgSqlFunctionModel(ObjectModelName modelName, ILocation location) :
			base(modelName, DbObjectType.Function, location) {
		}
		#endregion
	}
}
