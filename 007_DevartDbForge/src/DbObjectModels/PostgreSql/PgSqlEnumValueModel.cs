/*
 * One enum label, given the Column object type so that the owning enum model finds it among its
 * members.
 */
namespace Devart.DbForge.DbObjectModels.PostgreSql {
	public class PgSqlEnumValueModel : DbObjectModel {
		#region .ctor
		public PgSqlEnumValueModel(ObjectModelName name, ILocation location) :
			base(name, DbObjectType.Column, location) {
		}
		#endregion

		#region Properties

		/// <summary>
		/// Order of this label within its enum; PgSqlEnumModel.Values sorts by it.
		/// </summary>
		private int _sortPosition;
		public int SortPosition {
			get { return _sortPosition; }
			set { _sortPosition = value; }
		}
		#endregion
	}
}
