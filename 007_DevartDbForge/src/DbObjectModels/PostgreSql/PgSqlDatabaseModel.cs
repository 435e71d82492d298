/*
 * Holds PostgreSQL database-level settings on top of the base database model, each as a plain
 * field with a get/set property and no serialization attribute. Only the connection limit gets a
 * starting value in the constructor; every other setting keeps its type's default until set.
 */
using Devart.DbForge;
using Devart.DbForge.DbObjectModels;
using Devart.DbForge.DbObjectModels.Serialize;

namespace Devart.DbForge.DbObjectModels.PostgreSql {
	public class PgSqlDatabaseModel : DatabaseModel {

		#region .ctor
		public PgSqlDatabaseModel(ObjectModelName modelName, ILocation location) :
			base(modelName, location) {
			// Starts at -1 rather than the int default of 0; in PostgreSQL a connection limit of
			// -1 means no limit, while 0 would allow no connections.
			this.ConnectionLimit = -1;
		}
		#endregion

		#region Properties

		private string _owner;
		public string Owner {
			get { return _owner; }
			set { _owner = value; }
		}
		
		private bool _template;
		public bool Template {
			get { return _template; }
			set { _template = value; }
		}
		
		private bool _encoding;
		public bool Encoding {
			get { return _encoding; }
			set { _encoding = value; }
		}
		
		private string _collationOrder;
		public string CollationOrder {
			get { return _collationOrder; }
			set { _collationOrder = value; }
		}
		
		private string _characterClassification;
		public string CharacterClassification {
			get { return _characterClassification; }
			set { _characterClassification = value; }
		}
		
		private string _tableSpace;
		public string TableSpace {
			get { return _tableSpace; }
			set { _tableSpace = value; }
		}
		
		private int _connectionLimit;
		public int ConnectionLimit {
			get { return _connectionLimit; }
			set { _connectionLimit = value; }
		}
		#endregion
	}
}
