using System;
using Devart.Shell;

namespace Devart.DbForge.Compare.Wizards.PostgreSql
{
	/// <summary>
	/// The mapping page with the Map Schemas command.
	/// </summary>
	public class PgSqlDataComparisonMappingPage : DatabaseComparisonMappingPage
	{
		public const string CmdMapOwners = "MapOwners";

		public PgSqlDataComparisonMappingPage(IWizard wizard)
			: base(wizard)
		{
			AddToolBarButton(CmdMapOwners, "Map Schemas...", delegate { if (MapOwners != null) MapOwners(this, EventArgs.Empty); });
		}

		public event EventHandler MapOwners;
	}
}
