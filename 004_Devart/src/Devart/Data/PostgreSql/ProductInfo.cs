namespace Devart.Data.PostgreSql
{
	/// <summary>
	/// Being constants, these values are copied into referencing assemblies when they compile.
	/// </summary>
	public class ProductInfo
	{
		/// <summary>
		/// The version of the PgSqlData assemblies.
		/// </summary>
		public const string Version = "6.1.149.0";
		/// <summary>
		/// The version of the product.
		/// </summary>
		public const string Product = "dotConnect for PostgreSQL";
	}
}
