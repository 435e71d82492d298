using Devart.Shell;

namespace Devart.DbForge.Compare
{
	public class PgSqlComparisonReportFormatHelper : ComparisonReportFormatHelper
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PgSqlComparisonReportFormatHelper"/> class.
		/// </summary>
		/// <param name="container">The container.</param>
		public PgSqlComparisonReportFormatHelper(IIocContainer container)
			: base(container)
		{
		}

		/// <summary>
		/// Initializes this instance.
		/// </summary>
		public override void Initialize(ComparisonType comparisonType)
		{
			base.Initialize(comparisonType);

			// Adds the Statistics report to whatever the base enabled; it must run after
			// base.Initialize or it could be reset.
			base.OptionGroup.EnabledReports |= ReportType.Statistics;
		}
	}
}
