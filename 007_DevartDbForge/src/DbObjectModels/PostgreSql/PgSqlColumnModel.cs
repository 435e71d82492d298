/*
 * Column model for PostgreSQL that adds a serialized ordinal position and a stricter validity rule
 * for user data type references.
 */
using Devart.DbForge.DbObjectModels;
using Devart.DbForge.DbObjectModels.Serialize;

namespace Devart.DbForge.DbObjectModels.PostgreSql {
	public class PgSqlColumnModel : ColumnModel {
		public PgSqlColumnModel(ObjectModelName modelName, ILocation location) :
			base(modelName, location) {
		}

		#region Properties

		private int _position = 0;
		[SnapshotSerializable]
		public int Position {
			get { return _position; }
			set { _position = value; }
		}
		#endregion

		/// <summary>
		/// A user data type reference counts as valid only once it points at an object; every other
		/// reference type falls back to the base rule.
		/// </summary>
		protected override bool IsReferenceValid(IDbObjectReference reference) {
			if (reference.Type == DbObjectType.UserDataType)
				return reference.Object != null;
			return base.IsReferenceValid(reference);
		}
	}
}
