using Devart.Shell;

namespace Devart.DbForge.Compare.PostgreSql
{
	/// <summary>
	/// Saves and opens PostgreSQL data comparison documents (.dcomp).
	/// </summary>
	public class PgSqlDataCompareSerializer : DataCompareSerializer
	{
		public PgSqlDataCompareSerializer(IIocContainer container)
			: base(container)
		{
		}
	}
}
