/*
 * Data comparison options page for PostgreSQL that stores its options under the id
 * "PgSqlDataComparison".
 */
using Devart.DbForge.Wizards;
using Devart.Shell;

namespace Devart.DbForge.Compare.Wizards.PostgreSql
{
	public class PgSqlDataComparisonOptionsPage : DataComparisonOptionsPage
	{
		public PgSqlDataComparisonOptionsPage(IWizard wizard)
			: base(wizard)
		{
		}

		protected override string OptionsId
		{
			get
			{
				return "PgSqlDataComparison";
			}
		}
	}
}
