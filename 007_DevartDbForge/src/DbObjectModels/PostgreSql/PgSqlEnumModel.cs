/*
 * Models a PostgreSQL enum as a user data type flagged enum, whose labels are stored as
 * Column-typed members.
 */
using System.Collections.Generic;
using Devart.DbForge.DbObjectModels;
using System.Linq;

namespace Devart.DbForge.DbObjectModels.PostgreSql {
	public class PgSqlEnumModel : PgSqlDataTypeModel {
		#region .ctor
		public PgSqlEnumModel(ObjectModelName name, ILocation location) :
			base(name, DbObjectType.UserDataType, location) {
			this.IsEnum = true;
		}
		#endregion

		#region Properties

		public IEnumerable<PgSqlEnumValueModel> Values {
			get {
				// Returns a fresh array sorted by SortPosition; OrderBy is stable, so labels with
				// equal positions keep member order.
				return (from v in Members.GetMembersOfType(DbObjectType.Column).Cast<PgSqlEnumValueModel>() orderby v.SortPosition select v).ToArray();
			}
		}
		#endregion
	}
}
