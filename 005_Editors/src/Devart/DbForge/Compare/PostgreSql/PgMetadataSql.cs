/*
 * Builds PostgreSQL SQL text for metadata reads: schema filters on pg_namespace aliased ns,
 * templates that check user filters and queries, and a query that lists schemas.
 */
using System.Text;
using Devart.DbForge;

namespace Devart.DbForge.Compare.PostgreSql
{
	public static class PgMetadataSql
	{
		public static string GetCommonSchemasFilter()
		{
			StringBuilder sb = new StringBuilder();
			// Each {0} becomes ns.nspname; unlike GetSchemaFilter, this also drops system catalogs
			// and information_schema.
			sb.AppendFormat("{0} NOT IN ('pg_catalog', 'pg_internal', 'information_schema') AND {0} NOT LIKE 'pg_temp%' AND {0} NOT LIKE 'pg_toast%'", "ns.nspname");
			sb.Append(" AND has_schema_privilege(ns.nspname, 'usage')");
			return sb.ToString();
		}

		public static string GetSchemaFilter()
		{
			StringBuilder sb = new StringBuilder();
			// Keeps pg_catalog and information_schema, dropping only temp and toast schemas.
			sb.Append("ns.nspname NOT LIKE 'pg_temp%' AND ns.nspname NOT LIKE 'pg_toast%'");
			sb.Append(" AND has_schema_privilege(ns.nspname, 'usage')");
			return sb.ToString();
		}

		/// <summary>
		/// LIMIT 0 has the server check condition {1} against table {0} without returning rows.
		/// </summary>
		public const string FilterSyntaxCheck = "SELECT * FROM {0} WHERE {1} LIMIT 0";

		public const string FilterTypeConversionCheck = "SELECT *, CASE WHEN ({1}) THEN 1 ELSE 0 END as Match FROM {0} LIMIT 1";

		/// <summary>
		/// Since 1 = 2 is never true, the wrapped query is checked but yields no rows.
		/// </summary>
		public const string CustomQueryValidation = "SELECT t.* FROM ({0}) t WHERE (1 = 2)";

		public const string SystemDatabase = "postgres";

		/// <summary>
		/// The schemas of the database a user can use, one row each, in a column object_name.
		/// </summary>
		public static string GetQuerySchema(IServerInformation serverInformation)
		{
			return "SELECT ns.nspname AS object_name FROM pg_catalog.pg_namespace ns WHERE " + GetSchemaFilter() + " ORDER BY 1";
		}
	}
}
