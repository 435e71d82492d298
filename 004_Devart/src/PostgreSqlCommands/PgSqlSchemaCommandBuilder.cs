/*
 * Lets a PgSqlCommandBuilder reuse a schema table read once from a data reader.
 * LoadSchemaFromReader fills the cache, GetSchemaTable returns it while it is set, and a null
 * reader or ClearCachedSchema empties it.
 */
using System.Data;
using System.Data.Common;
using Devart.Data.PostgreSql;

namespace PostgreSqlCommands {
	internal class PgSqlSchemaCommandBuilder : PgSqlCommandBuilder {
		private DataTable cachedSchemaTable;

		public PgSqlSchemaCommandBuilder(PgSqlDataAdapter adapter)
		:base(adapter) {
		}

		protected override DataTable GetSchemaTable(DbCommand command) {
			if (SchemaTable != null)
			{
				return SchemaTable;
			}
			else
			{
				return base.GetSchemaTable(command);
			}
		}

		public void LoadSchemaFromReader(IDataReader reader) {
			if (reader == null) {
				cachedSchemaTable = null;
			} else {
				// A filled cache is kept, so later readers are ignored until it is cleared.
				if (cachedSchemaTable == null) {
					DataTable dataTable = reader.GetSchemaTable();
					if (dataTable != null) {
						// DataTable.Copy leaves the reader's own schema table unchanged.
						cachedSchemaTable = GetUpdateSchemaTable(dataTable.Copy());
					}
					schemaTable = cachedSchemaTable;
				}
			}
		}

		internal void ClearCachedSchema() {
			cachedSchemaTable = null;
		}

		public DataTable SchemaTable {
			get {
				return cachedSchemaTable;
			}
			set {
				cachedSchemaTable = value;
			}
		}
	}
}
