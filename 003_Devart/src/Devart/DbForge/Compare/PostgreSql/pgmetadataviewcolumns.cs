/*
 * Declares PgMetadataViewColumns, an empty class with no members or behavior.
 */
namespace Devart.DbForge.Compare.PostgreSql {
    public class PgMetadataViewColumns {
    }
}
