/*
 * Holds result-set column names shared by the metadata factories. CreateObjectModelHelper passes
 * them to GetOrdinal, so each one must match the column alias the metadata query returns.
 */
namespace Devart.DbForge.Compare.PostgreSql {
    public class PgMetadataCommonColumns {
        public const string Name = "object_name";
        public const string SchemaName = "schema_name";
        public const string TableName = "table_name";
        public const string ViewName = "view_name";
        public const string OwnerName = "owner_name";
        public const string TableSpace = "tablespace";
        public const string Enabled = "enabled";
        public const string Definition = "definition";
        /// <summary>
        /// Keep these spellings as they are: each must equal the reader's column name exactly, or
        /// GetOrdinal fails.
        /// </summary>
        public const string Defferable = "defferable";
        public const string Deffered = "deffered";
        public const string ColumnNumbers = "column_numbers";
    }
}
