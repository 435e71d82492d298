/*
 * Declares PgMetadataTableColumns, an empty class with no members or behavior.
 */
namespace Devart.DbForge.Compare.PostgreSql {
    public class PgMetadataTableColumns {
    }
}
