using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Devart.DbForge;
using Devart.DbForge.Compare;
using Devart.DbForge.Data;
using Devart.Shell;
using Devart.Shell.Common.OptionGroup;
using Xunit;

namespace Tests
{
  public class CompareTests
  {
    private class Product : IProductInfo
    {
      public string GetString(ProductInfoString type) { return string.Empty; }
      public Version Version { get { return new Version(1, 0); } }
      public BuildType BuildType { get { return BuildType.Release; } }
      public Icon Icon { get { return null; } }
      public Image GetImage(ProductImage imageType) { return null; }
    }

    private static string ConnectionString(string database)
    {
      return string.Format("Host={0};Port={1};User Id={2};Password={3};Database={4}",
        Environment.GetEnvironmentVariable("PGTEST_HOST") ?? "127.0.0.1", Environment.GetEnvironmentVariable("PGTEST_PORT") ?? "54320",
        Environment.GetEnvironmentVariable("PGTEST_USER") ?? "postgres", Environment.GetEnvironmentVariable("PGTEST_PASSWORD") ?? "devpass", database);
    }

    // Behind the licence check: the shell is started directly, without a window or a command.
    private static IIocContainer StartShell()
    {
      new ShellHost(new ShellInitParameters(new Product())).Initialize(true);
      return ServiceManager.GetService<IComparisonService>().Container;
    }

    private static IDataConnectionSupport Open(string database)
    {
      IDataConnectionSupport support = ServiceManager.Container.Resolve<IDataConnectionSupport>();
      support.ConnectionString = ConnectionString(database);
      support.Open();
      return support;
    }

    private static void Execute(IDataConnectionSupport support, params string[] statements)
    {
      foreach (string sql in statements)
        ((DataConnectionSupport)support).ExecuteNonQuery(sql);
    }

    // Source and target: t_key differs (5 only in source, 6 only in target, 2 and 3 different,
    // 1 and 4 equal); t_nokey has no key; child refers to parent, whose rows are only in the source;
    // t_ts, keyed by a timestamp, has a row only in each side, the source's with binary data.
    private static void CreatePair(string source, string target)
    {
      IDataConnectionSupport server = Open("postgres");
      foreach (string db in new[] { source, target })
        Execute(server, "DROP DATABASE IF EXISTS " + db, "CREATE DATABASE " + db);
      server.Close();
      string[] common =
      {
        "CREATE TABLE t_key (id int PRIMARY KEY, name text, qty int)",
        "CREATE TABLE t_nokey (a int, b text)",
        "CREATE TABLE t_ts (ts timestamp PRIMARY KEY, data bytea)",
        "CREATE TABLE parent (id int PRIMARY KEY, name varchar(20))",
        "CREATE TABLE child (id int PRIMARY KEY, parent_id int REFERENCES parent(id))",
        "INSERT INTO t_nokey VALUES (1, 'x')"
      };
      IDataConnectionSupport src = Open(source);
      Execute(src, common);
      Execute(src, "INSERT INTO t_key VALUES (1,'a',1),(2,'b',2),(3,'c',3),(4,'d',4),(5,'e',5)",
        "INSERT INTO parent VALUES (1,'p1'),(2,'p2')", "INSERT INTO child VALUES (10,1),(11,2)", "INSERT INTO t_ts VALUES ('2024-01-04', '\\x0102')");
      src.Close();
      IDataConnectionSupport tgt = Open(target);
      Execute(tgt, common);
      Execute(tgt, "INSERT INTO t_key VALUES (1,'a',1),(2,'B',2),(3,'C',30),(4,'d',4),(6,'f',6)", "INSERT INTO t_ts VALUES ('2024-01-03 10:00:00.5')");
      tgt.Close();
    }

    private static DataComparison Compare(IIocContainer container, string source, string target, IDataComparisonOptions options = null)
    {
      options = options ?? container.Resolve<IDataComparisonOptions>();
      IDataComparison comparison = container.Resolve<IDataComparison>();
      comparison.Initialize(container.Resolve<DatabaseMetadataProvider>(source, Open(source)), container.Resolve<DatabaseMetadataProvider>(target, Open(target)), options);
      comparison.Compare();
      return (DataComparison)comparison;
    }

    private static DataComparisonObject Find(DataComparison comparison, string table)
    {
      return comparison.Objects.Single(o => o.Source.Name == table);
    }

    [Fact]
    public void ComparisonFindsTheRowsAndTheReportHoldsTheCounts()
    {
      IIocContainer container = StartShell();
      CreatePair("compare_cmp_src", "compare_cmp_tgt");
      DataComparison comparison = Compare(container, "compare_cmp_src", "compare_cmp_tgt");

      DataComparisonResult result = Find(comparison, "t_key").Result;
      Assert.Equal(new object[] { 5 }, result.OnlyInSource.Select(r => r[0]).ToArray());
      Assert.Equal(new object[] { 6 }, result.OnlyInTarget.Select(r => r[0]).ToArray());
      // The text column brings a helper value (its length) into each row: the columns' values skip it.
      Assert.Equal(new object[] { 5, "e", 5 }, result.ColumnValues(result.OnlyInSource[0]));
      Assert.Equal(new object[] { 2, 3 }, result.Different.Select(d => d.Key[0]).ToArray());
      Assert.Equal(new[] { "name" }, result.Different[0].DifferentColumns);
      Assert.Equal(new[] { "name", "qty" }, result.Different[1].DifferentColumns);
      Assert.Equal(2, result.EqualCount);
      DataComparisonObject noKey = Find(comparison, "t_nokey");
      Assert.Null(noKey.Result);
      Assert.False(noKey.Included);

      string file = Path.GetTempFileName();
      ReportBuilder builder = new ReportBuilder(file);
      ComparisonReportOptionGroup reportOptions = new ComparisonReportOptionGroup();
      builder.RenderReport(new DataComparisonReportRenderer(reportOptions, comparison, container.Resolve<Devart.DbForge.Compare.Cache.IDataSerializer>(), container.Resolve<IDmlGenerator>()));
      string line = File.ReadAllLines(file).Single(l => l.Contains("t_key"));
      Assert.Equal(new[] { "1", "1", "2", "2" }, line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Skip(1).ToArray());
      Assert.Contains(File.ReadAllLines(file), l => l.StartsWith("Not compared:") && l.Contains("t_nokey"));
    }

    // A differing row shows its values on both sides; a timestamp keeps its fraction.
    [Fact]
    public void HtmlReportShowsBothSidesAndFullTimestamps()
    {
      IIocContainer container = StartShell();
      CreatePair("compare_html_src", "compare_html_tgt");
      DataComparison comparison = Compare(container, "compare_html_src", "compare_html_tgt");
      string file = Path.GetTempFileName();
      new ReportBuilder(file).RenderReport(new DataComparisonDetailReportRenderer(new ComparisonReportOptionGroup(), comparison,
        container.Resolve<Devart.DbForge.Compare.Cache.IDataSerializer>(), container.Resolve<IDmlGenerator>()));
      string html = File.ReadAllText(file);
      Assert.Contains("<td>2</td><td>b</td><td>2</td>", html);
      Assert.Contains("<td>2</td><td>B</td><td>2</td>", html);
      Assert.Contains("<td>2024-01-03 10:00:00.5</td>", html);
    }

    // A pair of queries is compared like a table, on the key the column mapping gives it.
    [Fact]
    public void CustomQueriesAreComparedOnTheKeyChosen()
    {
      IIocContainer container = StartShell();
      CreatePair("compare_cq_src", "compare_cq_tgt");
      DataComparison comparison = Compare(container, "compare_cq_src", "compare_cq_tgt");
      DataComparisonObject query = comparison.AddCustomQuery("q", "SELECT id, upper(name) AS name FROM t_key WHERE id < 5", "SELECT id, name FROM t_key");
      Assert.Equal(new[] { "id", "name" }, query.CompareColumns.Select(c => c.Source.Name).ToArray());
      Assert.False(query.Included);

      query.CompareColumns[0].IsKey = true;
      query.MapColumns(query.CompareColumns.ToList());
      query.Included = true;
      comparison.Compare();
      DataComparisonResult result = comparison.Objects.Single(o => o.Source.ObjectType == "CustomQuery").Result;
      Assert.Empty(result.OnlyInSource);
      Assert.Equal(new object[] { 6 }, result.OnlyInTarget.Select(r => r[0]).ToArray());
      Assert.Equal(new object[] { 1, 4 }, result.Different.Select(d => d.Key[0]).ToArray());
      Assert.Equal(2, result.EqualCount);
    }

    // A filter is checked on the server before it is used: one the server rejects gives its message.
    [Fact]
    public void WhereFilterIsCheckedOnTheServer()
    {
      WhereExpressionValidator validator = StartShell().Resolve<WhereExpressionValidator>();
      IDataConnectionSupport connection = Open("postgres");
      Assert.Null(validator.Validate(connection, "pg_class", "relname <> 'x'"));
      Assert.Contains("nosuch", validator.Validate(connection, "pg_class", "nosuch <> 'x'"));
      Assert.NotNull(validator.Validate(connection, "pg_class", "relpages + 1"));
    }

    [Fact]
    public void ScriptRunOnTheTargetMakesItEqualToTheSource()
    {
      IIocContainer container = StartShell();
      CreatePair("compare_scr_src", "compare_scr_tgt");
      IDataComparisonOptions options = container.Resolve<IDataComparisonOptions>();
      DataComparison comparison = Compare(container, "compare_scr_src", "compare_scr_tgt", options);
      IDataSynchronization synchronization = container.Resolve<IDataSynchronization>();
      synchronization.Initialize(comparison, options, (IDatabaseMetadataProvider)comparison.SourceProvider, (IDatabaseMetadataProvider)comparison.TargetProvider);
      synchronization.FileName = Path.GetTempFileName();
      synchronization.Synchronize();

      // The whole script goes to the server in one command, as a script runner sends it.
      Execute(Open("compare_scr_tgt"), File.ReadAllText(synchronization.FileName));
      Assert.False(Compare(container, "compare_scr_src", "compare_scr_tgt").HasDifferences);
    }

    // Databases <name>_src and <name>_tgt, each made by its statements.
    private static void CreatePair(string name, string source, string target)
    {
      IDataConnectionSupport server = Open("postgres");
      foreach (string db in new[] { name + "_src", name + "_tgt" })
        Execute(server, "DROP DATABASE IF EXISTS " + db, "CREATE DATABASE " + db);
      server.Close();
      foreach (string[] db in new[] { new[] { name + "_src", source }, new[] { name + "_tgt", target } })
      {
        IDataConnectionSupport support = Open(db[0]);
        Execute(support, db[1]);
        support.Close();
      }
    }

    // Writes the synchronization script of <name>_src to <name>_tgt, runs it on the target and compares again.
    private static bool SyncByScriptLeavesDifferences(IIocContainer container, string name)
    {
      IDataComparisonOptions options = container.Resolve<IDataComparisonOptions>();
      DataComparison comparison = Compare(container, name + "_src", name + "_tgt", options);
      IDataSynchronization synchronization = container.Resolve<IDataSynchronization>();
      synchronization.Initialize(comparison, options, (IDatabaseMetadataProvider)comparison.SourceProvider, (IDatabaseMetadataProvider)comparison.TargetProvider);
      synchronization.FileName = Path.GetTempFileName();
      synchronization.Synchronize();
      Execute(Open(name + "_tgt"), File.ReadAllText(synchronization.FileName));
      return Compare(container, name + "_src", name + "_tgt").HasDifferences;
    }

    // A column of another type in the target is read as the target's type; IgnoreSerialColumns leaves a serial column out.
    [Fact]
    public void DifferingColumnTypesAreComparedAndSerialColumnsLeftOut()
    {
      IIocContainer container = StartShell();
      CreatePair("compare_types", "CREATE TABLE t (id int PRIMARY KEY, a int, v varchar(10), s serial); INSERT INTO t VALUES (1, 1, 'x', 1), (2, 2, 'y', 2)",
        "CREATE TABLE t (id int PRIMARY KEY, a bigint, v varchar(20), s serial); INSERT INTO t VALUES (1, 1, 'x', 5), (2, 3, 'y', 6)");
      IDataComparisonOptions options = container.Resolve<IDataComparisonOptions>();
      options.ComparisonOptions.SetValue("IgnoreSerialColumns", true);
      DataComparisonObject t = Find(Compare(container, "compare_types_src", "compare_types_tgt", options), "t");
      Assert.Equal(new[] { "id", "a", "v" }, t.CompareColumns.Select(c => c.Source.Name).ToArray());
      Assert.Equal(new[] { "a" }, t.Result.Different.Single().DifferentColumns);
    }

    [Fact]
    public void GeneratedColumnsAreLeftOutOfTheSync()
    {
      IIocContainer container = StartShell();
      string table = "CREATE TABLE t (id int PRIMARY KEY, a int, g int GENERATED ALWAYS AS (a * 2) STORED); ";
      CreatePair("compare_generated", table + "INSERT INTO t (id, a) VALUES (1, 1), (2, 2)", table + "INSERT INTO t (id, a) VALUES (1, 5), (3, 3)");
      Assert.False(SyncByScriptLeavesDifferences(container, "compare_generated"));
    }

    [Fact]
    public void LeadingAndTrailingSpacesOfTextAreIgnored()
    {
      IIocContainer container = StartShell();
      CreatePair("compare_spaces", "CREATE TABLE t (id int PRIMARY KEY, s text); INSERT INTO t VALUES (1, '  lead'), (2, 'trail  ')",
        "CREATE TABLE t (id int PRIMARY KEY, s text); INSERT INTO t VALUES (1, 'lead'), (2, 'trail')");
      IDataComparisonOptions options = container.Resolve<IDataComparisonOptions>();
      options.ComparisonOptions.IgnoreLeadingSpaces = true;
      options.ComparisonOptions.IgnoreTrailingSpaces = true;
      Assert.False(Compare(container, "compare_spaces_src", "compare_spaces_tgt", options).HasDifferences);
    }

    [Fact]
    public void DomainValueWithAQuoteAndJsonWithEscapesAreSynchronized()
    {
      IIocContainer container = StartShell();
      string table = "CREATE DOMAIN dtext AS text; CREATE TABLE t (id int PRIMARY KEY, d dtext, j json); ";
      CreatePair("compare_domain", table + "INSERT INTO t VALUES (1, 'it''s', E'{\"a\":\t\"x\\\\ny\"}'), (2, 'x', null)", table + "INSERT INTO t VALUES (1, 'its', '{}')");
      Assert.False(SyncByScriptLeavesDifferences(container, "compare_domain"));
    }

    [Fact]
    public void DirectSyncMakesTheTargetEqualAndKeepsTheForeignKey()
    {
      IIocContainer container = StartShell();
      CreatePair("compare_dir_src", "compare_dir_tgt");
      IDataComparisonOptions options = container.Resolve<IDataComparisonOptions>();
      options.SynchronizationOptions.SynchronizeType = SynchronizeType.ToDestination;
      options.SynchronizationOptions.DisableForeignKeys = true;
      DataComparison comparison = Compare(container, "compare_dir_src", "compare_dir_tgt", options);
      IDataSynchronization synchronization = container.Resolve<IDataSynchronization>();
      synchronization.Initialize(comparison, options, (IDatabaseMetadataProvider)comparison.SourceProvider, (IDatabaseMetadataProvider)comparison.TargetProvider);
      synchronization.Synchronize();

      Assert.False(Compare(container, "compare_dir_src", "compare_dir_tgt").HasDifferences);
      int keys = 0;
      Devart.DbForge.Utils.QueryHelper.ExecuteReader(Open("compare_dir_tgt"), "SELECT count(*) FROM pg_constraint WHERE contype = 'f' AND conrelid = 'child'::regclass", r => { r.Read(); keys = Convert.ToInt32(r.GetValue(0)); });
      Assert.Equal(1, keys);
    }

    private static int RunConsole(params string[] arguments)
    {
      using (ShellHost shell = new ShellHost(new ShellInitParameters(new Product())))
        return shell.Start(arguments);
    }

    [Fact]
    public void ConsoleModeReportsDifferencesAndSynchronizes()
    {
      CreatePair("compare_cli_src", "compare_cli_tgt");
      string report = Path.GetTempFileName(), script = Path.GetTempFileName();
      string source = "/source:" + ConnectionString("compare_cli_src"), target = "/target:" + ConnectionString("compare_cli_tgt");

      Assert.Equal(CompareCommandLineWorker.DifferencesFoundCode, RunConsole("/datacompare", source, target, "/report:" + report, "/reportformat:Html", "/sync:" + script));
      Assert.Matches("t_key(&quot;)?</td><td>1</td><td>1</td><td>2</td><td>2</td>", File.ReadAllText(report));
      Assert.Contains("INSERT INTO", File.ReadAllText(script));
      Assert.Equal(CompareCommandLineWorker.DifferencesFoundCode, RunConsole("/datacompare", source, target, "/sync"));
      Assert.Equal(CompareCommandLineWorker.NoDifferencesCode, RunConsole("/datacompare", source, target));
    }

    // A command line as the program's generator writes it runs in console mode as it is.
    [Fact]
    public void GeneratedCommandLineRuns()
    {
      CreatePair("compare_gen_src", "compare_gen_tgt");
      IIocContainer container = StartShell();
      IDataComparisonOptions options = container.Resolve<IDataComparisonOptions>();
      IDataComparisonOptions defaults = container.Resolve<IDataComparisonOptions>();
      options.ComparisonOptions.IgnoreCase = true;
      options.SynchronizationOptions.DisableForeignKeys = true;
      IDataSynchronization synchronization = container.Resolve<IDataSynchronization>();
      synchronization.Initialize(null, options, container.Resolve<DatabaseMetadataProvider>("compare_gen_src", Open("compare_gen_src")),
        container.Resolve<DatabaseMetadataProvider>("compare_gen_tgt", Open("compare_gen_tgt")));
      var parameters = new Devart.DbForge.Compare.ConsoleMode.CompareCommandLineParameters
      {
        ComparisonType = ComparisonType.DataSynchronization,
        Synchronization = synchronization,
        ComparisonOptions = options.ComparisonOptions,
        DefaultComparisonOptions = defaults.ComparisonOptions,
        SynchronizationOptions = options.SynchronizationOptions,
        DefaultSynchronizationOptions = defaults.SynchronizationOptions,
        SynchronizeType = SynchronizeType.ToDestination
      };
      string line = new Devart.DbForge.Compare.CommadLineSettingsEditor.ComparisonCmdEditorBuilder(container, parameters).Build();
      Assert.Contains("/IgnoreCase:Yes", line);
      // Case is ignored, so only rows 5, 6 and 3 differ; the direct sync fixes them.
      Assert.Equal(CompareCommandLineWorker.DifferencesFoundCode, RunConsole(Split(line).ToArray()));
      Assert.Equal(CompareCommandLineWorker.NoDifferencesCode, RunConsole("/datacompare", "/source:" + ConnectionString("compare_gen_src"), "/target:" + ConnectionString("compare_gen_tgt"), "/IgnoreCase:Yes"));
    }

    internal static List<string> Split(string line)
    {
      return System.Text.RegularExpressions.Regex.Matches(line, "(?:[^\\s\"]|\"[^\"]*\")+").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Value).ToList();
    }

    // The command line of a saved document compares as the document does: here with its filter.
    [Fact]
    public void GeneratedCommandLineComparesAsTheSavedDocument()
    {
      CreatePair("compare_doc_src", "compare_doc_tgt");
      IIocContainer container = StartShell();
      DataComparison comparison = Compare(container, "compare_doc_src", "compare_doc_tgt");
      Find(comparison, "t_key").Filter = "id <> 3";
      string dcomp = Path.Combine(Path.GetTempPath(), "compare_doc.dcomp"), report = Path.GetTempFileName();
      container.Resolve<DataCompareSerializer>().Save(comparison, dcomp);
      var parameters = new Devart.DbForge.Compare.ConsoleMode.CompareCommandLineParameters
      {
        SourceConnectionString = ConnectionString("compare_doc_src"),
        TargetConnectionString = ConnectionString("compare_doc_tgt"),
        CompFile = dcomp
      };
      List<string> arguments = Split(new Devart.DbForge.Compare.CommadLineSettingsEditor.ComparisonCmdEditorBuilder(container, parameters).Build());
      arguments.Add("/report:" + report);
      Assert.Equal(CompareCommandLineWorker.DifferencesFoundCode, RunConsole(arguments.ToArray()));
      string counts = File.ReadAllLines(report).Single(l => l.Contains("t_key"));
      Assert.Equal(new[] { "1", "1", "1", "2" }, counts.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Skip(1).ToArray());
    }

    [Fact]
    public void ConsoleModeRejectsAMisspeltOption()
    {
      string source = "/source:" + ConnectionString("compare_cli_src"), target = "/target:" + ConnectionString("compare_cli_tgt");
      Assert.Equal(CompareCommandLineWorker.UsageErrorCode, RunConsole("/datacompare", source, target, "/IgnoreCse:Yes"));
      Assert.Equal(CompareCommandLineWorker.UsageErrorCode, RunConsole("/datacompare", source, target, "/reportformat:Htm", "/report:x.htm"));
      Assert.Equal(CompareCommandLineWorker.UsageErrorCode, RunConsole("/datacompre", source, target));
    }

    // A value its option does not take, or a report format given as a number, is refused before
    // connecting: the databases named don't exist.
    [Fact]
    public void ConsoleModeRejectsABadValueBeforeConnecting()
    {
      string source = "/source:" + ConnectionString("compare_none_src"), target = "/target:" + ConnectionString("compare_none_tgt");
      Assert.Equal(CompareCommandLineWorker.UsageErrorCode, RunConsole("/datacompare", source, target, "/IgnoreCase:maybe"));
      Assert.Equal(CompareCommandLineWorker.UsageErrorCode, RunConsole("/datacompare", source, target, "/report:x.txt", "/reportformat:0"));
    }

    private static System.Data.Common.DbDataReader Rows(params object[][] rows)
    {
      System.Data.DataTable table = new System.Data.DataTable();
      table.Columns.Add("k", typeof(string));
      table.Columns.Add("v", typeof(int));
      foreach (object[] row in rows)
        table.Rows.Add(row);
      return table.CreateDataReader();
    }

    // The server may order text keys by a collation that differs from ordinal order; rows are still
    // matched by key, and each unmatched row is reported once.
    [Fact]
    public void MergeMatchesRowsWhateverTheKeyOrder()
    {
      System.Data.Common.DbDataReader source = Rows(new object[] { "a", 1 }, new object[] { "B", 2 }, new object[] { "c", 3 }, new object[] { "d", 4 });
      System.Data.Common.DbDataReader target = Rows(new object[] { "B", 2 }, new object[] { "a", 9 }, new object[] { "c", 3 }, new object[] { "e", 5 });
      Devart.DbForge.Compare.Cache.CacheBuilder cache = new Devart.DbForge.Compare.Cache.CacheBuilder();
      Devart.DbForge.Compare.Cache.RecordSchema schema;
      var info = cache.Build(source.GetSchemaTable(), target.GetSchemaTable(), out schema);
      var sourceRecords = new Devart.DbForge.Compare.Cache.RecordsReader();
      sourceRecords.Initialize(info, schema);
      var targetRecords = new Devart.DbForge.Compare.Cache.RecordsReader();
      targetRecords.Initialize(info, schema);
      List<string> seen = new List<string>();
      DataComparison.Merge(sourceRecords, source, targetRecords, target, new[] { 0 }, (s, t) =>
        seen.Add((s == null ? "-" : s.Values[0] + "" + s.Values[1]) + "/" + (t == null ? "-" : t.Values[0] + "" + t.Values[1])));
      seen.Sort(StringComparer.Ordinal);
      Assert.Equal(new[] { "-/e5", "B2/B2", "a1/a9", "c3/c3", "d4/-" }, seen);
    }

    private class Runner : global::Compare.CommandLine.ComparisonCommandRunner
    {
      public Runner(IIocContainer container) : base(container, null) { }

      public void Set(IOptionGroup group, string name, string value)
      {
        SetOptionValue(group, OptionGroupInfo.FromType(group.GetType()).Options.Single(o => o.MemberInfo.Name == name), new CommandLineOption(name, value));
      }
    }

    [Fact]
    public void DropKeysLocksDisableForeignKeysOn()
    {
      IIocContainer container = StartShell();
      IOptionGroup options = container.Resolve<IDataComparisonOptions>().SynchronizationOptions;
      Runner runner = new Runner(container);
      runner.Set(options, "DropKeys", "Yes");
      runner.Set(options, "DisableForeignKeys", "No");
      Assert.True(options.GetValue<bool>("DropKeys"));
      Assert.True(options.GetValue<bool>("DisableForeignKeys"));
    }
  }
}
