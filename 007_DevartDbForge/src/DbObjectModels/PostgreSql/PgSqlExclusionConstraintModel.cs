/*
 * Models a PostgreSQL exclusion constraint as a source object of type ExclusionConstraint. It
 * carries deferral flags, a target index reference and a column list. The target index and the
 * columns are both read from the inherited references collection. Its definition text is the
 * inherited DefinitionText, exposed again through IPgSqlConstraintPropertyProvider.
 */
using System.Collections.Generic;
using System.Linq;
using Devart.DbForge.DbObjectModels.Serialize;

namespace Devart.DbForge.DbObjectModels.PostgreSql {
		public class PgSqlExclusionConstraintModel : SourceObjectModel, IPgSqlConstraintPropertyProvider {
		#region .ctor

		public PgSqlExclusionConstraintModel(ObjectModelName modelName, ILocation location) :
			base(modelName, DbObjectType.ExclusionConstraint, location) {
		}
		#endregion


		#region Properties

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
		
		public IEnumerable<IDbObjectReference> Columns {
			// Only resolved references whose description is exactly "TargetColumns" are kept,
			// re-evaluated on each enumeration.
			get { return references.Where(reference => reference.Object != null && string.Equals(reference.Description, "TargetColumns")); }
		}

		public IDbObjectReference TargetIndex {
			get { return references["Index"]; }
			set { references["Index"] = value; }
		}
		#endregion

		#region IPgSqlConstraintPropertyProvider
		/// <summary>
		/// Explicit implementation that forwards to the inherited DefinitionText, so code holding
		/// the interface reads and writes the same stored value.
		/// </summary>
		string IPgSqlConstraintPropertyProvider.DefinitionText {
			get { return this.DefinitionText; }
			set { this.DefinitionText = value; }
		}
		#endregion
	}
}
