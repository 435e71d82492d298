/*
 * Specializes the data comparison view for PostgreSQL. It closes custom-query providers when the
 * control is disposed, and traces exceptions before the base handles them. It limits reports to
 * HTML, Excel and PDF and picks a renderer per type. It formats offset-time and double cells in
 * the grid. Before creating a missing connection, it asks the user.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using Devart.DbForge;
using Devart.DbForge.Compare;
using Devart.Shell;
using Devart.Shell.Common;
using Devart.Shell.Common.Document;

namespace PostgreSqlComparisonControls
{
	class PgSqlDataComparisonControl : DataComparisonControl
	{
		public PgSqlDataComparisonControl(IIocContainer container)
			: base(container)
		{
		}

		protected override void Dispose(bool disposing)
		{ 
			// Only custom-query providers are closed, and only on explicit disposal. Each side is
			// null-checked on its own because either provider may be absent.
			if (disposing && Comparison != null)
			{
				if (Comparison.SourceProvider != null && Comparison.SourceProvider.Type == StorageTypes.CustomQuery)
					Comparison.SourceProvider.Close();
				if (Comparison.TargetProvider != null && Comparison.TargetProvider.Type == StorageTypes.CustomQuery)
					Comparison.TargetProvider.Close();
			}
			base.Dispose(disposing);
		}

		protected override bool HandleException(object context, Exception ex)
		{
			Tracer.WriteException(ex);
			return base.HandleException(context, ex);
		}

		protected override ComparisonReportOptionGroup CraeteComaprisonReportOptions()
		{
			ComparisonReportOptionGroup options = base.CraeteComaprisonReportOptions();
			// Overwrites whatever report set the base enabled with exactly these three types.
			options.EnabledReports = ReportType.Html | ReportType.Excel | ReportType.Pdf;
			return options;
		}

		protected override IReportRenderer CreateRenderer(ComparisonReportOptionGroup options)
		{
			switch (options.ReportType)
			{
				// Excel gets the summary renderer, while HTML and PDF share the detail renderer.
				// Both read the comparison through the container's data serializer and DML
				// generator.
				case ReportType.Excel:
					return new DataComparisonReportRenderer(options, (DataComparison)Comparison, Container.Resolve<Devart.DbForge.Compare.Cache.IDataSerializer>(), Container.Resolve<IDmlGenerator>());
				case ReportType.Html:
				case ReportType.Pdf:
					return new DataComparisonDetailReportRenderer(options, (DataComparison)Comparison, Container.Resolve<Devart.DbForge.Compare.Cache.IDataSerializer>(), Container.Resolve<IDmlGenerator>());
				default:
					return base.CreateRenderer(options);
			}
		}

		protected override void ConfigureGridViewDisplayText(DevExpress.XtraGrid.Views.Base.CustomColumnDisplayTextEventArgs e)
		{
			Type type = e.Column.ColumnType;
			Object value = e.Value;

			// Offset values are shown as a time of day plus an offset, not as a full date.
			if (type == typeof(DateTimeOffset) && !value.Equals(DBNull.Value))
			{
				e.DisplayText = GetTimeOffsetAsString((DateTimeOffset)value);
			}

			// Doubles are formatted by the DML generator's own conversion, so the grid text
			// matches generated scripts.
			if (type == typeof(double) && !value.Equals(DBNull.Value))
				e.DisplayText = Devart.DbForge.DbObjectModels.Controllers.PostgreSql.PgSqlDmlGenerator.ConvertDoubleToString((double)value);
		}

		protected override IDataConnectionSupport CreateConnection(Guid providerId, string server, string database, Guid categoryId)
		{
			if (Document != null)
			{
				Tracer.WriteInfoLine("{0} (ComparisonControl): Creating connection.", Document.Name);
			}

			// If the user declines, an OperationCanceledException is thrown instead of returning a
			// value.
			if (ServiceManager.Messages.AskQuestion(this, string.Format(CultureInfo.InvariantCulture, DbStringsRes.ConnectionNotFoundCreate, server, database)))
			{
				IDataConnection con = ServiceManager.GetService<IDataConnectionService>().CreateConnection(providerId, database, server, false, false);
				// The new connection is placed in the requested category before its connection
				// support is handed back.
				con.UpdateCategory(categoryId);
				return con.ConnectionSupport;
			}
			throw new OperationCanceledException();
		}

		private static string GetTimeOffsetAsString(DateTimeOffset timeOffset)
		{
			StringBuilder sb = new StringBuilder();

			// A value on day 2 prints as 24:00:00, which TimeOfDay cannot express because it would
			// show 00:00:00.
			if (timeOffset.Day == 2)
				sb.Append("24:00:00");
			else
				sb.Append(timeOffset.TimeOfDay.ToString());

			TimeSpan offset = timeOffset.Offset;

			// A zero offset adds nothing. Otherwise a sign and zero-padded hours and minutes
			// follow: an offset of -5:30 gives " -05:30", and +3 hours gives " +03:00".
			if (Math.Abs(offset.TotalMinutes) > 0)
			{
				sb.AppendFormat(" {0}", offset.TotalMinutes > 0 ? "+" : "-");

				if (Math.Abs(offset.Hours) < 10)
					sb.Append("0");
				sb.Append(Math.Abs(offset.Hours)).Append(":");
				if (Math.Abs(offset.Minutes) < 10)
					sb.Append("0");
				sb.Append(Math.Abs(offset.Minutes));
			}

			return sb.ToString();
		}
	}
}
