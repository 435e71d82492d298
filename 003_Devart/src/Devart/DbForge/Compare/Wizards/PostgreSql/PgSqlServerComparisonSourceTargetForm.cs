using Devart.DbForge.Compare.PostgreSql;
using Devart.DbForge.PostgreSql;
using Devart.Shell;

namespace Devart.DbForge.Compare.Wizards.PostgreSql
{
	/// <summary>
	/// The source and target page for PostgreSQL databases.
	/// </summary>
	public class PgSqlServerComparisonSourceTargetForm : DatabaseComparisonDestinationForm
	{
		public PgSqlServerComparisonSourceTargetForm(IWizard wizard)
			: base(wizard)
		{
		}

		protected override SourceTargetControl CreateSourceTargetControl()
		{
			return new PgSqlSourceTargetControl(StorageTypes.Database, Constants.PgSqlProviderId, true);
		}
	}
}
