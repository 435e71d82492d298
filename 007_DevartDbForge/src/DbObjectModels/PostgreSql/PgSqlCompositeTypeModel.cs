/*
 * Represents a PostgreSQL composite type as a user data type flagged composite, whose fields are
 * its Column-typed members.
 */
using System.Linq;
using Devart.DbForge.DbObjectModels;

namespace Devart.DbForge.DbObjectModels.PostgreSql {
	public class PgSqlCompositeTypeModel : PgSqlDataTypeModel {
		#region .ctor
		public PgSqlCompositeTypeModel(ObjectModelName name, ILocation location) :
			base(name, DbObjectType.UserDataType, location) {
			this.IsComposite = true;
		}
		#endregion
        #region Properties

		public System.Collections.Generic.IList<IColumnModel> Columns {
            get {
                // Builds a new list on each read, so changing it does not change Members; the cast
                // throws if a Column member is not an IColumnModel.
                return Members.GetMembersOfType(DbObjectType.Column).Cast<IColumnModel>().ToList();
            }
        }
        #endregion
    }
}
