/*
 * Extends the base comparison control for PostgreSQL data comparison. On disposal it closes any
 * view-backed source and target providers. It logs exceptions before passing them to the base
 * handler, limits report types and builds a renderer for each one, and formats DateTimeOffset and
 * double grid cells. It also asks the user before creating a connection that was not found. Each
 * renderer gets the current Comparison cast to DataComparison, plus a serializer and a DML
 * generator resolved from the container.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using System.Collections;
using DevExpress.XtraGrid.Views.Base;
using Devart.Data.PostgreSql;
using Devart.DbForge;
using Devart.DbForge.Compare;
using Devart.DbForge.Compare.Cache;
using Devart.DbForge.DbObjectModels.Controllers.PostgreSql;
using Devart.Shell;
using Devart.Shell.Common;


namespace DataComparisonViews
{
  internal class DataComparisonPanel : DataComparisonControl
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public DataComparisonPanel(IIocContainer container)
      :
      base(container)
    {
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void Dispose(bool disposing)
    {
      // Only providers whose type is DatabaseView are closed here, and only on an explicit
      // dispose. Other storage types are left to base.Dispose.
      if (disposing && this.Comparison != null)
      {
        if (this.Comparison.SourceProvider != null && this.Comparison.SourceProvider.Type == StorageTypes.DatabaseView)
          this.Comparison.SourceProvider.Close();
        if (this.Comparison.TargetProvider != null && this.Comparison.TargetProvider.Type == StorageTypes.DatabaseView)
          this.Comparison.TargetProvider.Close();
      }
      base.Dispose(disposing);
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override bool HandleException(object sender, Exception exception)
    {
      Tracer.WriteException(exception);
      return base.HandleException(sender, exception);
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override ComparisonReportOptionGroup CraeteComaprisonReportOptions()
    {
      ComparisonReportOptionGroup options = base.CraeteComaprisonReportOptions();
      // Replaces the base set with three report flags, and each of them has its own case in
      // CreateRenderer.
      options.EnabledReports = ReportType.DataDifferences | ReportType.HtmlReport | ReportType.Synchronize;
      return options;
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override IReportRenderer CreateRenderer(ComparisonReportOptionGroup options)
    {
      // Each handled case casts Comparison to DataComparison, so a data comparison must be loaded
      // when a report is built. Any other report type falls back to the base renderer.
      switch (options.ReportType)
      {
      case ReportType.HtmlReport:
        return new DataComparisonSummaryRenderer(options, (DataComparison)this.Comparison, this.Container.Resolve<IDataSerializer>(new object[0]), this.Container.Resolve<IDmlGenerator>(new object[0]));
      case ReportType.DataDifferences:
        return new DataDifferenceRenderer(options, (DataComparison)this.Comparison, this.Container.Resolve<IDataSerializer>(new object[0]), this.Container.Resolve<IDmlGenerator>(new object[0]));
      case ReportType.Synchronize:
        return new DataSynchronizationRenderer(options, (DataComparison)this.Comparison, this.Container.Resolve<IDataSerializer>(new object[0]), this.Container.Resolve<IDmlGenerator>(new object[0]));
      default:
        return base.CreateRenderer(options);
      }
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void ConfigureGridViewDisplayText(CustomColumnDisplayTextEventArgs e)
    {
      Type columnType = e.Column.ColumnType;
      object value = e.Value;
      // Cells holding DBNull keep the default display text. Only non-null DateTimeOffset and
      // double values are rewritten.
      if (columnType == typeof (DateTimeOffset) && !value.Equals(DBNull.Value))
        e.DisplayText = FormatTimeWithOffset((DateTimeOffset)value);
      // Doubles are shown through the same conversion routine that PgSqlDmlGenerator exposes.
      if (columnType == typeof (double) && !value.Equals(DBNull.Value))
        e.DisplayText = PgSqlDmlGenerator.ConvertDoubleToString((double)value);
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override IDataConnectionSupport CreateConnection(Guid providerId, string connectionName, string connectionString, Guid categoryId)
    {
      if (this.Document != null)
        Tracer.WriteInfoLine("{0} (ComparisonControl): Creating connection.", ((Devart.Shell.Common.Document.Document)this.Document).Name);
      // If the user declines, OperationCanceledException is thrown, so the caller never receives a
      // connection support object.
      if (ServiceManager.Messages.AskQuestion(this, string.Format(System.Globalization.CultureInfo.InvariantCulture, Devart.DbForge.DbStringsRes.ConnectionNotFoundCreate, connectionName, connectionString)))
      {
        IDataConnection connection = ServiceManager.GetService<IDataConnectionService>().CreateConnection(providerId, connectionString, connectionName, false, false);
        // The new connection is placed in the category the caller asked for before its support
        // object is returned.
        connection.UpdateCategory(categoryId);
        return connection.ConnectionSupport;
      }
      throw new OperationCanceledException();
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string FormatTimeWithOffset(DateTimeOffset value)
    {
      StringBuilder builder = new StringBuilder();
      // Any value whose Day is 2 prints "24:00:00" whatever its time of day. Every other day
      // prints TimeOfDay.
      if (value.Day == 2)
      {
        builder.Append("24:00:00");
      }
      else
      {
        builder.Append(value.TimeOfDay.ToString());
      }
      TimeSpan offset = value.Offset;
      // A zero offset appends nothing. For 13:45:00 at offset -5:30, TotalMinutes is -330, so the
      // sign is "-". The hours become 5, padded to "05", and the minutes become 30, giving
      // "13:45:00 -05:30".
      if (Math.Abs(offset.TotalMinutes) > 0)
      {
        builder.AppendFormat(" {0}", offset.TotalMinutes > 0 ? "+" : "-");
        if (Math.Abs(offset.Hours) < 10)
        {
          builder.Append("0");
        }
        builder.Append(Math.Abs(offset.Hours)).Append(":");
        if (Math.Abs(offset.Minutes) < 10)
        {
          builder.Append("0");
        }
        builder.Append(Math.Abs(offset.Minutes));
      }
      return builder.ToString();
    }
  }
}
