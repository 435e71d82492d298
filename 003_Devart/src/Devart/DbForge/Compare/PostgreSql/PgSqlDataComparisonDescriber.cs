namespace Devart.DbForge.Compare.PostgreSql
{
	/// <summary>
	/// Registered by the module; nothing in the program resolves it.
	/// </summary>
	public class PgSqlDataComparisonDescriber : DataComparisonDescriber
	{
	}
}
