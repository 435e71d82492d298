/*
 * Extends the base trigger model with a PostgreSQL fire mode, a constraint-trigger flag and two
 * deferral flags. Only the constraint-trigger and deferral flags are marked for snapshot
 * serialization.
 */
using Devart.DbForge.DbObjectModels.Serialize;

namespace Devart.DbForge.DbObjectModels.PostgreSql {
	public class PgSqlTriggerModel : TriggerModel {

		#region .ctor
		public PgSqlTriggerModel(ObjectModelName modelName, ILocation location) : base(modelName, location) {
		}
		#endregion

		#region Properties

		private TriggerFireMode _fireMode;
		/// <summary>
		/// Hides the base FireMode with new, so only access through this type reaches it. Setting
		/// it keeps Enabled in step: Disabled sets Enabled to false, and any other mode sets it to
		/// true.
		/// </summary>
		public new TriggerFireMode FireMode {
			get { return _fireMode; }
			set {
				_fireMode = value;
				this.Enabled = _fireMode != TriggerFireMode.Disabled;
			}
		}
		
		private bool _isConstraintTrigger;
		[SnapshotSerializable]
		public bool IsConstraintTrigger {
			get { return _isConstraintTrigger; }
			set { _isConstraintTrigger = value; }
		}
		
		private bool _deferrable;
		[SnapshotSerializable]
		public bool Deferrable {
			get { return _deferrable; }
			set { _deferrable = value; }
		}
		
		private bool _initialyDeferred;
		[SnapshotSerializable]
		public bool InitialyDeferred {
			get { return _initialyDeferred; }
			set { _initialyDeferred = value; }
		}
		#endregion
	}
}
