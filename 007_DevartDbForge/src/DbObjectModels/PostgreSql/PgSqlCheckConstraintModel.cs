/*
 * Models a PostgreSQL check constraint on top of the base check constraint model, adding deferral
 * flags, a system-named flag, a target index reference, a column list and definition text. The
 * flags live in plain fields. TargetIndex and Columns read the inherited references collection.
 * DefinitionText is kept in the inherited Properties bag under the key DefinitionTextProperty and
 * is marked for snapshot serialization.
 */
using System.Collections.Generic;
using System.Linq;
using Devart.DbForge.DbObjectModels;
using Devart.DbForge.DbObjectModels.Serialize;

namespace Devart.DbForge.DbObjectModels.PostgreSql {
	public class PgSqlCheckConstraintModel : CheckConstraintModel, IDbSystemNamedObject, IPgSqlConstraintPropertyProvider {
		/// <summary>
		/// Key for DefinitionText in the Properties bag; the getter and setter both go through it.
		/// </summary>
		public const byte DefinitionTextProperty = 3;

		#region .ctor

		public PgSqlCheckConstraintModel(ObjectModelName modelName, ILocation location)
			: base(modelName, location) {
		}
		#endregion

		#region Properties

		private bool _isSystemNamed;
		public bool IsSystemNamed {
			get { return _isSystemNamed; }
			set { _isSystemNamed = value; }
		}
		
		private bool _deferrable;
		public bool Deferrable {
			get { return _deferrable; }
			set { _deferrable = value; }
		}
		
		private bool _deferred;
		public bool Deferred {
			get { return _deferred; }
			set { _deferred = value; }
		}
		
		public IDbObjectReference TargetIndex {
			get { return references["Index"]; }
			set { references["Index"] = value; }
		}
		
		public IEnumerable<IDbObjectReference> Columns {
			// Re-evaluated on each enumeration; unresolved references (null Object) are skipped,
			// and the "TargetColumns" match is ordinal and case-sensitive.
			get { return references.Where(reference => reference.Object != null && string.Equals(reference.Description, "TargetColumns")); }
		}

		[SnapshotSerializable]
		public string DefinitionText {
			get { return Properties.GetProperty<string>(DefinitionTextProperty); }
			set { Properties.SetProperty(DefinitionTextProperty, value); }
		}
		#endregion
	}
}
