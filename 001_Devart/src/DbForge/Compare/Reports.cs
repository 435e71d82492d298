using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using Devart.DbForge.Compare.Cache;
using Devart.DbForge.DbObjectModels.Controllers;

namespace Devart.DbForge.Compare
{
  public interface IReportRenderer
  {
    void Render(ReportBuilder builder, TextWriter writer);
  }

  /// <summary>
  /// Collects the records of a report (per section, e.g. "MainHeader", "Error") and writes the
  /// report file with a renderer.
  /// </summary>
  public class ReportBuilder
  {
    private readonly List<KeyValuePair<string, string[]>> records = new List<KeyValuePair<string, string[]>>();

    public ReportBuilder(string fileName)
    {
      FileName = fileName;
    }

    public string FileName { get; set; }

    public void AddRecord(string section, params object[] values)
    {
      records.Add(new KeyValuePair<string, string[]>(section, values.Select(v => Convert.ToString(v, CultureInfo.CurrentCulture)).ToArray()));
    }

    public IEnumerable<string[]> GetRecords(string section)
    {
      return records.Where(r => r.Key == section).Select(r => r.Value);
    }

    /// <summary>
    /// Writes the report file; nothing is written without a renderer.
    /// </summary>
    public void RenderReport(IReportRenderer renderer)
    {
      if (renderer == null || string.IsNullOrEmpty(FileName))
        return;
      using (StreamWriter writer = new StreamWriter(FileName, false))
        renderer.Render(this, writer);
    }
  }

  /// <summary>
  /// What the data renderers share: the comparison's objects and their counts.
  /// </summary>
  public abstract class DataComparisonRendererBase : IReportRenderer
  {
    protected DataComparisonRendererBase(ComparisonReportOptionGroup options, DataComparison comparison, IDataSerializer serializer, IDmlGenerator dmlGenerator)
    {
      Options = options;
      Comparison = comparison;
      Serializer = serializer;
      DmlGenerator = dmlGenerator;
    }

    protected ComparisonReportOptionGroup Options { get; private set; }

    protected DataComparison Comparison { get; private set; }

    protected IDataSerializer Serializer { get; private set; }

    protected IDmlGenerator DmlGenerator { get; private set; }

    public abstract void Render(ReportBuilder builder, TextWriter writer);

    protected static string Name(DataComparisonObject item)
    {
      return item.GetObjectFullName(GetFullNamePurpose.Report, item.Source, null, null);
    }

    protected IEnumerable<DataComparisonObject> Compared
    {
      get { return Comparison.Objects.Where(o => o.Result != null); }
    }

    protected static IEnumerable<string> Header(ReportBuilder builder)
    {
      return builder.GetRecords("MainHeader").Select(r => string.Join(" ", r));
    }

    protected string Value(object value)
    {
      if (value == null || value is DBNull)
        return "NULL";
      byte[] bytes = value as byte[];
      if (bytes != null)
        return "0x" + BitConverter.ToString(bytes).Replace("-", string.Empty);
      // As PostgreSQL prints a timestamp: its fraction of a second up to microseconds, if any.
      if (value is DateTime)
        return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.FFFFFF", CultureInfo.InvariantCulture);
      return Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    protected string Row(object[] values)
    {
      return string.Join(", ", values.Select(Value));
    }
  }

  /// <summary>
  /// The summary: per object the rows only in the source, only in the target, different and
  /// identical, and the totals.
  /// </summary>
  public class DataComparisonReportRenderer : DataComparisonRendererBase
  {
    public DataComparisonReportRenderer(ComparisonReportOptionGroup options, DataComparison comparison, IDataSerializer serializer, IDmlGenerator dmlGenerator)
      : base(options, comparison, serializer, dmlGenerator)
    {
    }

    public override void Render(ReportBuilder builder, TextWriter writer)
    {
      writer.WriteLine("Data comparison report");
      foreach (string line in Header(builder))
        writer.WriteLine(line);
      writer.WriteLine();
      writer.WriteLine("{0,-50} {1,10} {2,10} {3,10} {4,10}", "Object", "Only in source", "Only in target", "Different", "Identical");
      foreach (DataComparisonObject item in Compared)
        writer.WriteLine("{0,-50} {1,10} {2,10} {3,10} {4,10}", Name(item), item.Result.OnlyInSource.Count, item.Result.OnlyInTarget.Count, item.Result.Different.Count, item.Result.EqualCount);
      writer.WriteLine("{0,-50} {1,10} {2,10} {3,10} {4,10}", "Total", Compared.Sum(o => o.Result.OnlyInSource.Count), Compared.Sum(o => o.Result.OnlyInTarget.Count),
        Compared.Sum(o => o.Result.Different.Count), Compared.Sum(o => o.Result.EqualCount));
      foreach (DataComparisonObject item in Comparison.Objects.Where(o => o.Result == null))
        writer.WriteLine("Not compared: {0} ({1})", Name(item), item.Note ?? "Excluded");
      foreach (IDbObject item in Comparison.SourceUnmappedObjects)
        writer.WriteLine("Only in source: {0}", item.FullName);
      foreach (IDbObject item in Comparison.TargetUnmappedObjects)
        writer.WriteLine("Only in target: {0}", item.FullName);
      foreach (string[] error in builder.GetRecords("Error"))
        writer.WriteLine(string.Join(" ", error));
    }
  }

  /// <summary>
  /// The summary and then the rows of each difference as text.
  /// </summary>
  public class DataComparisonScriptReportRenderer : DataComparisonRendererBase
  {
    public DataComparisonScriptReportRenderer(ComparisonReportOptionGroup options, DataComparison comparison, IDataSerializer serializer, IDmlGenerator dmlGenerator)
      : base(options, comparison, serializer, dmlGenerator)
    {
    }

    public override void Render(ReportBuilder builder, TextWriter writer)
    {
      new DataComparisonReportRenderer(Options, Comparison, Serializer, DmlGenerator).Render(builder, writer);
      foreach (DataComparisonObject item in Compared.Where(o => o.Result.HasDifferences))
      {
        writer.WriteLine();
        writer.WriteLine("-- {0} ({1})", Name(item), string.Join(", ", item.CompareColumns.Where(c => c.Included).Select(c => c.Source.Name)));
        foreach (object[] row in item.Result.OnlyInSource)
          writer.WriteLine("-- only in source: {0}", Row(item.Result.ColumnValues(row)));
        foreach (object[] row in item.Result.OnlyInTarget)
          writer.WriteLine("-- only in target: {0}", Row(item.Result.ColumnValues(row)));
        foreach (RowDifference row in item.Result.Different)
          writer.WriteLine("-- different ({0}): {1} | {2}", string.Join(", ", row.DifferentColumns), Row(item.Result.ColumnValues(row.SourceValues)), Row(item.Result.ColumnValues(row.TargetValues)));
      }
    }
  }

  /// <summary>
  /// The summary and the differences as an HTML page.
  /// </summary>
  public class DataComparisonDetailReportRenderer : DataComparisonRendererBase
  {
    public DataComparisonDetailReportRenderer(ComparisonReportOptionGroup options, DataComparison comparison, IDataSerializer serializer, IDmlGenerator dmlGenerator)
      : base(options, comparison, serializer, dmlGenerator)
    {
    }

    private static string H(string text)
    {
      return WebUtility.HtmlEncode(text);
    }

    public override void Render(ReportBuilder builder, TextWriter writer)
    {
      writer.WriteLine("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Data comparison report</title></head><body>");
      writer.WriteLine("<h1>Data comparison report</h1>");
      foreach (string line in Header(builder))
        writer.WriteLine("<p>{0}</p>", H(line));
      writer.WriteLine("<table border=\"1\"><tr><th>Object</th><th>Only in source</th><th>Only in target</th><th>Different</th><th>Identical</th></tr>");
      foreach (DataComparisonObject item in Compared)
        writer.WriteLine("<tr><td>{0}</td><td>{1}</td><td>{2}</td><td>{3}</td><td>{4}</td></tr>", H(Name(item)), item.Result.OnlyInSource.Count, item.Result.OnlyInTarget.Count, item.Result.Different.Count, item.Result.EqualCount);
      writer.WriteLine("</table>");
      foreach (DataComparisonObject item in Comparison.Objects.Where(o => o.Result == null))
        writer.WriteLine("<p>Not compared: {0} ({1})</p>", H(Name(item)), H(item.Note ?? "Excluded"));
      foreach (DataComparisonObject item in Compared.Where(o => o.Result.HasDifferences))
      {
        List<string> columns = item.CompareColumns.Where(c => c.Included).Select(c => c.Source.Name).ToList();
        writer.WriteLine("<h2>{0}</h2><table border=\"1\"><tr><th>Row</th><th>{1}</th></tr>", H(Name(item)), string.Join("</th><th>", columns.Select(H)));
        foreach (object[] row in item.Result.OnlyInSource)
          writer.WriteLine("<tr><td>Only in source</td><td>{0}</td></tr>", string.Join("</td><td>", item.Result.ColumnValues(row).Select(v => H(Value(v)))));
        foreach (object[] row in item.Result.OnlyInTarget)
          writer.WriteLine("<tr><td>Only in target</td><td>{0}</td></tr>", string.Join("</td><td>", item.Result.ColumnValues(row).Select(v => H(Value(v)))));
        foreach (RowDifference row in item.Result.Different)
        {
          writer.WriteLine("<tr><td>Different: {0} (source)</td><td>{1}</td></tr>", H(string.Join(", ", row.DifferentColumns)), string.Join("</td><td>", item.Result.ColumnValues(row.SourceValues).Select(v => H(Value(v)))));
          writer.WriteLine("<tr><td>Different: {0} (target)</td><td>{1}</td></tr>", H(string.Join(", ", row.DifferentColumns)), string.Join("</td><td>", item.Result.ColumnValues(row.TargetValues).Select(v => H(Value(v)))));
        }
        writer.WriteLine("</table>");
      }
      foreach (string[] error in builder.GetRecords("Error"))
        writer.WriteLine("<p>{0}</p>", H(string.Join(" ", error)));
      writer.WriteLine("</body></html>");
    }
  }
}
