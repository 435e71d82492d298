using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Devart.DbForge;
using Devart.DbForge.Compare;
using Devart.DbForge.Compare.Wizards;
using Devart.DbForge.LanguageService;
using Devart.DbForge.UI.Interfaces;
using Devart.Shell;
using Xunit;

namespace Tests
{
  // The screens of the data comparison. They need a display: run under xvfb-run.
  [Collection("Shell")]
  public class UiTests
  {
    // Behind the licence check: the shell is started directly (TestServer); the comparison
    // service's container holds the screens the module registers.
    private static IIocContainer StartShell()
    {
      TestServer.StartShell();
      return ServiceManager.GetService<IComparisonService>().Container;
    }

    private static void OnUiThread(Action action)
    {
      Exception error = null;
      Thread thread = new Thread(() =>
      {
        try { action(); }
        catch (Exception e) { error = e; }
      });
      thread.SetApartmentState(ApartmentState.STA);
      thread.Start();
      thread.Join();
      if (error != null)
        throw new Exception(error.ToString());
    }

    private static void Execute(IDataConnectionSupport support, params string[] statements)
    {
      foreach (string sql in statements)
        Devart.DbForge.Utils.QueryHelper.ExecuteReader(support, sql, reader => { });
    }

    private static IDataConnection Connect(string database)
    {
      return ServiceManager.GetService<IDataConnectionService>().AddConnection(Constants.PgSqlProviderId, TestServer.ConnectionString(database));
    }

    private static void CreatePair(string source, string target)
    {
      IDataConnectionSupport server = Connect("postgres").ConnectionSupport;
      server.Open();
      foreach (string db in new[] { source, target })
        Execute(server, "DROP DATABASE IF EXISTS " + db, "CREATE DATABASE " + db);
      server.Close();
      foreach (string db in new[] { source, target })
      {
        IDataConnectionSupport side = Connect(db).ConnectionSupport;
        side.Open();
        Execute(side, "CREATE TABLE t_key (id int PRIMARY KEY, name varchar(20))",
          db == source ? "INSERT INTO t_key VALUES (1,'a'),(2,'b'),(3,'c')" : "INSERT INTO t_key VALUES (1,'a'),(2,'B'),(4,'d')");
        side.Close();
      }
    }

    // The options page the PostgreSQL wizard registers shows the PostgreSQL options through the
    // option group's controller: computed-column ignoring is not offered.
    [Fact]
    public void OptionsPageShowsThePostgreSqlOptions()
    {
      IIocContainer container = StartShell();
      OnUiThread(() =>
      {
        using (Form wizard = (Form)container.Resolve<IDataComparisonWizard>())
        {
          wizard.Show();
          ((Devart.Shell.Wizards.Wizard)wizard).ShowPage(1);
          DataGridView grid = AllControls(((Devart.Shell.Wizards.Wizard)wizard).CurrentPage).OfType<DataGridView>().First();
          string[] options = grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[0].Value).ToArray();
          Assert.Contains("IgnoreCase", options);
          Assert.DoesNotContain("IgnoreComputedColumns", options);
          Assert.Equal("PgSqlDataComparison", ((Devart.Shell.Wizards.Wizard)wizard).CurrentPage.Name);
        }
      });
    }

    // The PostgreSQL wizard controller maps again when IgnoreSerialColumns changes, as for the
    // base's mapping options, but not for an option that only changes how values compare.
    [Fact]
    public void SerialColumnsOptionMakesTheMappingStartAgain()
    {
      IIocContainer container = StartShell();
      DataComparisonWizardController controller = container.Resolve<DataComparisonWizardController>();
      DataComparison comparison = (DataComparison)container.Resolve<IDataComparison>();
      IDataComparisonOptions before = container.Resolve<IDataComparisonOptions>(), after = container.Resolve<IDataComparisonOptions>();
      after.ComparisonOptions.SetValue("IgnoreCase", !before.ComparisonOptions.GetValue<bool>("IgnoreCase"));
      Assert.False(controller.MappingOptionsChanged(comparison, before.ComparisonOptions, after.ComparisonOptions));
      after.ComparisonOptions.SetValue("IgnoreSerialColumns", !before.ComparisonOptions.GetValue<bool>("IgnoreSerialColumns"));
      Assert.True(controller.MappingOptionsChanged(comparison, before.ComparisonOptions, after.ComparisonOptions));
    }

    // A connection that fails (a wrong password) keeps the wizard on the source and target page.
    [Fact]
    public void WizardStaysOnTheConnectionPageAfterAConnectionError()
    {
      IIocContainer container = StartShell();
      IDataConnection wrong = ServiceManager.GetService<IDataConnectionService>().AddConnection(Constants.PgSqlProviderId, TestServer.ConnectionString("postgres", "wrong"));
      OnUiThread(() =>
      {
        DataComparisonWizard wizard = ShowWizard(container, wrong, "postgres", Connect("postgres"), "postgres");
        AllControls(wizard).OfType<Button>().First(b => b.Text == "&Next >").PerformClick();
        Assert.IsAssignableFrom<DatabaseComparisonDestinationForm>(wizard.CurrentPage);
      });
    }

    private static System.Collections.Generic.IEnumerable<Control> AllControls(Control parent)
    {
      foreach (Control child in parent.Controls)
      {
        yield return child;
        foreach (Control grandChild in AllControls(child))
          yield return grandChild;
      }
    }

    // File > Open of a .sql file: the SQL document's text view shows the text as the provider's
    // CodeColorizer colours it line by line (a block comment and a dollar-quoted string go on over
    // lines), and colours it again when the text changes, also where a pasted line repeats the
    // line it lands on.
    [Fact]
    public void SqlDocumentColoursItsTextWithTheProvidersColorizer()
    {
      StartShell();
      string path = Path.Combine(Path.GetTempPath(), "ui_colours.sql");
      File.WriteAllText(path, "SELECT \"Name\", count(*) -- all\nFROM t /* a /* b\n*/ */ WHERE x >= $fn$ 'y\n$fn$;\n");
      var document = (Devart.DbForge.Controls.SqlDocument)ServiceManager.Documents.CreateDocument(path, null);
      File.Delete(path);
      OnUiThread(() =>
      {
        using (MainWindow window = new MainWindow(new TestProduct()))
        {
          window.ShowDocument(document);
          window.Show();
          RichTextBox box = AllControls(window).OfType<RichTextBox>().Single();
          CodeColorizer colorizer = ServiceManager.GetContainer(Constants.PgSqlProviderId).Resolve<CodeColorizer>();
          // As opened, then with a copy of the second line pasted in front of it, then with "/*"
          // typed at the start of the second line.
          foreach (string edit in new[] { "", box.Lines[1] + "\n", "/*" })
          {
            box.Select(box.GetFirstCharIndexFromLine(1), 0);
            box.SelectedText = edit;
            var state = new Devart.Shell.Parsing.LexerState();
            for (int line = 0; line < box.Lines.Length; line++)
              foreach (var token in colorizer.Colorize(box.Lines[line], state))
                for (int i = 0; i < token.Key.Text.Length; i++)
                {
                  box.Select(box.GetFirstCharIndexFromLine(line) + token.Key.Start + i, 1);
                  Assert.Equal(token.Value.ToArgb(), box.SelectionColor.ToArgb());
                }
          }
        }
      });
    }

    private static DataComparisonWizard ShowWizard(IIocContainer container, IDataConnection source, string sourceDatabase, IDataConnection target, string targetDatabase)
    {
      DataComparisonWizard wizard = (DataComparisonWizard)container.Resolve<IDataComparisonWizard>();
      wizard.Show();
      DatabaseComparisonDestinationForm page = (DatabaseComparisonDestinationForm)wizard.CurrentPage;
      page.SourceTarget.SourceDestination.SetProperty(DestinationProperty.Connection, source);
      page.SourceTarget.SourceDestination.SetProperty(DestinationProperty.Database, sourceDatabase);
      page.SourceTarget.TargetDestination.SetProperty(DestinationProperty.Connection, target);
      page.SourceTarget.TargetDestination.SetProperty(DestinationProperty.Database, targetDatabase);
      return wizard;
    }

    // Clicks a toolbar command of the mapping page on the object of the list named; the dialog it
    // opens is filled in and closed with OK once it shows.
    private static void RunDialog<T>(DatabaseComparisonMappingPage page, string command, string objectName, Action<T> fill) where T : Form
    {
      ListView list = AllControls(page).OfType<ListView>().First();
      foreach (ListViewItem item in list.Items)
        item.Selected = item.Text.Contains(objectName);
      OnceShown<T>(form =>
      {
        fill(form);
        ((Button)form.AcceptButton).PerformClick();
      });
      AllControls(page).OfType<ToolStrip>().First().Items[command].PerformClick();
    }

    // Once a dialog of the type shows, it is handed to the action.
    private static void OnceShown<T>(Action<T> action) where T : Form
    {
      EventHandler idle = null;
      idle = (sender, e) =>
      {
        T form = Application.OpenForms.OfType<T>().FirstOrDefault();
        if (form == null)
          return;
        Application.Idle -= idle;
        action(form);
      };
      Application.Idle += idle;
    }

    // The mapping page's dialogs: a custom query keyed in the column mapping, and a filter, are
    // compared on Finish; the .dcomp keeps them, and so does a refresh.
    [Fact]
    public void MappingDialogsAddACustomQueryAndAFilter()
    {
      IIocContainer container = StartShell();
      CreatePair("ui_map_src", "ui_map_tgt");
      string dcomp = Path.Combine(Path.GetTempPath(), "ui_map.dcomp");
      OnUiThread(() =>
      {
        DataComparisonWizard wizard = ShowWizard(container, Connect("ui_map_src"), "ui_map_src", Connect("ui_map_tgt"), "ui_map_tgt");
        Button next = AllControls(wizard).OfType<Button>().First(b => b.Text == "&Next >");
        next.PerformClick();
        next.PerformClick();
        DatabaseComparisonMappingPage page = (DatabaseComparisonMappingPage)wizard.CurrentPage;
        RunDialog<CustomQueriesMappingForm>(page, DatabaseComparisonMappingPage.CmdCustomQuery, "t_key", form =>
        {
          foreach (CustomQueryEditControl query in AllControls(form).OfType<CustomQueryEditControl>())
            query.QueryText = "SELECT id, upper(name) AS name FROM t_key";
        });
        RunDialog<DataComparisonCustomColumnMappingForm>(page, DatabaseComparisonMappingPage.CmdColumnMapping, "CustomQuery1", form =>
          AllControls(form).OfType<DataGridView>().First().Rows[0].Cells[2].Value = true);
        RunDialog<FilterForm>(page, DatabaseComparisonMappingPage.CmdFilter, "t_key", form =>
          AllControls(form).OfType<TextBox>().First().Text = "id <> 3");
        Assert.True(wizard.Finish());

        DataComparisonDocument document = new DataComparisonDocument(container, Constants.PgSqlProviderId);
        document.Open(wizard.Comparison);
        document.ComparisonControl.Save(dcomp);
        DataComparisonControl control = ((DataComparisonDocument)ServiceManager.Documents.CreateDocument(dcomp, null)).ComparisonControl;
        control.Recompare();
        DataComparison reopened = control.Comparison;
        foreach (DataComparison comparison in new[] { wizard.Comparison, reopened })
        {
          DataComparisonResult query = comparison.Objects.Single(o => o.Source.Name == "CustomQuery1").Result;
          Assert.Equal(new object[] { 3 }, query.OnlyInSource.Select(r => r[0]).ToArray());
          Assert.Equal(2, query.EqualCount);
          Assert.Empty(comparison.Objects.Single(o => o.Source.Name == "t_key").Result.OnlyInSource);
        }
      });
    }

    // The result grids show every compared column, each value in the text of the cell editor the
    // PostgreSQL table adapter picks for the column.
    [Fact]
    public void ResultGridsShowEveryColumnThroughTheProviderEditors()
    {
      IIocContainer container = StartShell();
      CreatePair("ui_val_src", "ui_val_tgt");
      foreach (string db in new[] { "ui_val_src", "ui_val_tgt" })
      {
        IDataConnectionSupport side = Connect(db).ConnectionSupport;
        side.Open();
        Execute(side, "CREATE TABLE vals (id int PRIMARY KEY, b bit(4), by bytea, d date, ts timestamp)");
        if (db == "ui_val_src")
          Execute(side, "INSERT INTO vals VALUES (1, B'1010', '\\xdeadbeef', '2024-02-29', '2024-02-29 13:14:15.123456')");
        side.Close();
      }
      OnUiThread(() =>
      {
        DataComparisonWizard wizard = ShowWizard(container, Connect("ui_val_src"), "ui_val_src", Connect("ui_val_tgt"), "ui_val_tgt");
        Assert.True(wizard.Finish());
        DataComparisonDocument document = new DataComparisonDocument(container, Constants.PgSqlProviderId);
        document.Open(wizard.Comparison);
        using (Form form = new Form())
        {
          form.Controls.Add(document.ComparisonControl);
          form.Show();
          DataGridView[] grids = AllControls(form).OfType<DataGridView>().ToArray();
          DataGridView objects = grids.Single(g => !(g.Parent is TabPage));
          objects.CurrentCell = objects.Rows.Cast<DataGridViewRow>().Single(r => ((string)r.Cells[0].Value).EndsWith("vals")).Cells[0];
          DataGridView onlyInSource = grids.Single(g => g.Parent.Text == "Only in source");
          Assert.Equal(new object[] { "1", "1010", "\\xdeadbeef", "2024-02-29", "2024-02-29 13:14:15.123456" },
            onlyInSource.Rows[0].Cells.Cast<DataGridViewCell>().Select(c => c.FormattedValue).ToArray());
        }
      });
    }

    // The whole path: the wizard compares two databases, the document shows the result (a
    // screenshot is kept) and writes an HTML report, the .dcomp is saved and opened again, the
    // synchronization wizard, with Delete records unticked, writes a script file without DELETE,
    // and so does its saved command line, run in console mode.
    [Fact]
    public void WizardDocumentAndSynchronizationWorkOnTwoDatabases()
    {
      IIocContainer container = StartShell();
      CreatePair("ui_cmp_src", "ui_cmp_tgt");
      IDataConnection source = Connect("ui_cmp_src"), target = Connect("ui_cmp_tgt");
      string dcomp = Path.Combine(Path.GetTempPath(), "ui_cmp.dcomp");
      string script = Path.Combine(Path.GetTempPath(), "ui_cmp_sync.sql");
      File.Delete(script);
      string line = null;
      OnUiThread(() =>
      {
        DataComparisonWizard wizard = ShowWizard(container, source, "ui_cmp_src", target, "ui_cmp_tgt");
        Assert.True(wizard.Finish());
        DataComparisonResult result = wizard.Comparison.Objects.Single(o => o.Source.Name == "t_key").Result;
        Assert.Equal(new object[] { 3 }, result.OnlyInSource.Select(r => r[0]).ToArray());
        Assert.Equal(new object[] { 4 }, result.OnlyInTarget.Select(r => r[0]).ToArray());
        Assert.Equal(new object[] { 2 }, result.Different.Select(d => d.Key[0]).ToArray());

        DataComparisonDocument document = new DataComparisonDocument(container, Constants.PgSqlProviderId);
        document.Open(wizard.Comparison);
        using (Form form = new Form { Size = new Size(900, 600) })
        {
          form.Controls.Add(document.ComparisonControl);
          form.Show();
          Application.DoEvents();
          form.Refresh();
          using (Bitmap shot = new Bitmap(form.Width, form.Height))
          {
            using (Graphics graphics = Graphics.FromImage(shot))
              graphics.CopyFromScreen(form.Location, Point.Empty, form.Size);
            shot.Save(Path.Combine(Path.GetTempPath(), "ui_cmp_document.png"));
          }
          document.ComparisonControl.Save(dcomp);
          string report = Path.Combine(Path.GetTempPath(), "ui_cmp_report.html");
          document.ComparisonControl.WriteReport(new ComparisonReportOptionGroup { ReportType = ReportType.Html, FileName = report });
          Assert.StartsWith("<!DOCTYPE html>", File.ReadAllText(report));

          DataComparisonDocument reopened = (DataComparisonDocument)ServiceManager.Documents.CreateDocument(dcomp, null);
          Assert.Equal("ui_cmp.dcomp", reopened.Name);
          Assert.Equal(1, reopened.ComparisonControl.Comparison.Objects.Single(o => o.Source.Name == "t_key").Result.Different.Count);

          using (DatabaseSynchronizationWizard<DataComparisonObject> sync = container.Resolve<DatabaseSynchronizationWizard<DataComparisonObject>>())
          {
            sync.Initialize(reopened.ComparisonControl.Comparison, reopened.Name, dcomp);
            sync.Options.SynchronizationOptions.SynchronizeType = SynchronizeType.ToFile;
            sync.Options.SetValue("SynchronizationFileName", script);
            sync.Options.SynchronizationOptions.DeleteRecords = false;
            sync.Show();
            OnceShown<Devart.DbForge.Wizards.CmdSettingsEditorForm>(form =>
            {
              line = form.CommandLine;
              form.Close();
            });
            sync.SaveAsCommandLine();
            Assert.True(sync.Finish());
          }
        }
      });
      string sql = File.ReadAllText(script);
      Assert.DoesNotContain("DELETE", sql);
      Assert.Contains("INSERT", sql);
      Assert.Contains("UPDATE", sql);
      Assert.Contains("/DeleteRecords:No", line);
      File.Delete(script);
      using (ShellHost shell = new ShellHost(new ShellInitParameters(new TestProduct())))
        Assert.Equal(CompareCommandLineWorker.DifferencesFoundCode, shell.Start(CompareTests.Split(line).ToArray()));
      sql = File.ReadAllText(script);
      Assert.DoesNotContain("DELETE", sql);
      Assert.Contains("INSERT", sql);
    }
  }
}
