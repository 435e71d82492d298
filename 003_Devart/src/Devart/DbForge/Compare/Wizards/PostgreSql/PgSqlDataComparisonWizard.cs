using System;
using Devart.DbForge.PostgreSql;
using Devart.Shell;

namespace Devart.DbForge.Compare.Wizards.PostgreSql
{
	/// <summary>
	/// The new data comparison wizard for PostgreSQL databases.
	/// </summary>
	public class PgSqlDataComparisonWizard : DataComparisonWizard
	{
		public PgSqlDataComparisonWizard(IIocContainer container)
			: base(container)
		{
			Provider = Constants.PgSqlProviderId;
			ValidateLicense();
		}

		protected override Type OptionsPage
		{
			get { return typeof(PgSqlDataComparisonOptionsPage); }
		}

		protected override Type MappingPage
		{
			get { return typeof(PgSqlDataComparisonMappingPage); }
		}
	}
}
