/*
 * Extends the base foreign key model with PostgreSQL deferral flags, a target index reference and
 * definition text. The definition text is kept in the Properties bag under key 2, and it is marked
 * for snapshot serialization along with the deferral flags.
 */
using System.Collections.Generic;
using Devart.DbForge.DbObjectModels;
using Devart.DbForge.DbObjectModels.Serialize;

namespace Devart.DbForge.DbObjectModels.PostgreSql {
	public class PgSqlForeignKeyModel : ForeignKeyModel, IPgSqlConstraintPropertyProvider {
		public const byte DefinitionTextProperty = 2;

		#region .ctor

		public PgSqlForeignKeyModel(ObjectModelName modelName, ILocation location)
			: base(modelName, location) {
		}
		#endregion

		#region Properties

		[SnapshotSerializable]
		public bool Deferrable { get; set; }
		
		[SnapshotSerializable]
		public bool Deferred { get; set; }
		
		public IDbObjectReference TargetIndex {
			get { return references["Index"]; }
			set { references["Index"] = value; }
		}
		
		public IEnumerable<IDbObjectReference> Columns {
			// Delegates to the inherited GetOwnColumns instead of filtering references as the
			// check and exclusion constraint models do.
			get { return GetOwnColumns(); }
		}

		[SnapshotSerializable]
		public string DefinitionText {
			get { return Properties.GetProperty<string>(DefinitionTextProperty); }
			set { Properties.SetProperty(DefinitionTextProperty, value); }
		}
		#endregion
	}
}
