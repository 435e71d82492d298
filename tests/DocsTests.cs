using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Devart.Data.PostgreSql;
using Devart.DbForge;
using Devart.DbForge.Controls;
using Devart.DbForge.PostgreSql;
using Devart.Shell;
using Xunit;

namespace Tests
{
  // SQL documents of the provider: opened by the shell's document service, run by the provider's
  // executor after the parameters control asked for the values. Needs a display (xvfb-run).
  [Collection("Shell")]
  public class DocsTests
  {
    private static SqlDocument Open(string name, string text)
    {
      string path = Path.Combine(Path.GetTempPath(), "docs_" + Guid.NewGuid().ToString("N") + name);
      File.WriteAllText(path, text);
      var document = (SqlDocument)ServiceManager.Documents.CreateDocument(path, null);
      File.Delete(path);
      IDataConnectionSupport support = ServiceManager.GetContainer(Constants.PgSqlProviderId).Resolve<IDataConnectionSupport>();
      support.ConnectionString = TestServer.ConnectionString();
      document.ConnectionSupport = support;
      return document;
    }

    // Answers the parameters dialog when it shows: types the value (when given) and presses OK.
    private static Timer Answer(string value)
    {
      var timer = new Timer { Interval = 200 };
      timer.Tick += delegate
      {
        Form prompt = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Edit Parameters");
        if (prompt == null)
          return;
        timer.Stop();
        var grid = Find<DataGridView>(prompt);
        if (value != null)
        {
          grid.Rows[0].Cells[1].Value = "Int";
          grid.Rows[0].Cells[2].Value = value;
        }
        prompt.AcceptButton.PerformClick();
      };
      timer.Start();
      return timer;
    }

    private static T Find<T>(Control control) where T : Control
    {
      if (control is T)
        return (T)control;
      return control.Controls.Cast<Control>().Select(Find<T>).FirstOrDefault(c => c != null);
    }

    [Fact]
    public void DocumentRunsTwoStatementsWithAParameterAndKeepsItsValue()
    {
      TestServer.StartShell();
      SqlDocument document = Open(".sql", "SELECT CAST(:a AS int) AS x;\nSELECT CAST(:a AS int) * 2 AS y");
      Assert.IsType<PgSqlDocument>(document);
      using (Answer("21"))
        document.Execute(true);
      Assert.Empty(document.Executor.Errors);
      Assert.Equal(21, Convert.ToInt32(document.Executor.Results[0].Rows[0]["x"]));
      Assert.Equal(42, Convert.ToInt32(document.Executor.Results[1].Rows[0]["y"]));
      // The next run offers the value of this one.
      using (Answer(null))
        document.Execute(true);
      Assert.Equal(42, Convert.ToInt32(document.Executor.Results[1].Rows[0]["y"]));
      document.ConnectionSupport.Close();
    }

    [Fact]
    public void FailedStatementGoesToTheErrorListAndTheNextOneStillRuns()
    {
      TestServer.StartShell();
      SqlDocument document = Open(".QRY", "SELECT * FROM docs_no_such_table; SELECT 1 AS one");
      document.Execute(true);
      Assert.Single(document.Errors);
      Assert.Single(document.Executor.Results);
      document.ConnectionSupport.Close();
    }

    [Fact]
    public void ParametersControlGivesANewTypeItsDefaultAndEditor()
    {
      TestServer.StartShell();
      var control = (CommandParametersControl)ServiceManager.Container.Resolve<IParametersControl>();
      Assert.IsType<PgSqlCommandParametersEditor>(control);
      var flag = new PgSqlParameter { ParameterName = "flag", PgSqlType = PgSqlType.Int };
      var range = new PgSqlParameter { ParameterName = "range", PgSqlType = PgSqlType.Int };
      control.LoadParameters(new IDataParameter[] { flag, range });
      var grid = Find<DataGridView>(control);
      grid.Rows[0].Cells[1].Value = "Boolean";
      grid.Rows[1].Cells[1].Value = "DateRange";
      Assert.IsType<DataGridViewCheckBoxCell>(grid.Rows[0].Cells[2]);
      grid.Rows[1].Cells[2].Value = string.Empty;
      Assert.True(control.CheckParametersValid());
      Assert.Equal(PgSqlType.Boolean, flag.PgSqlType);
      Assert.Equal(false, flag.Value);
      // A range has no editor of its own: it is typed as text, and no text is NULL.
      Assert.Equal(PgSqlType.DateRange, range.PgSqlType);
      Assert.Equal(DBNull.Value, range.Value);
    }

    [Fact]
    public void ParametersControlRefusesAValueNotOfItsTypeAndTakesNoTextAsNull()
    {
      TestServer.StartShell();
      var control = (CommandParametersControl)ServiceManager.Container.Resolve<IParametersControl>();
      var v = new PgSqlParameter { ParameterName = "v", PgSqlType = PgSqlType.Int };
      control.LoadParameters(new IDataParameter[] { v });
      var grid = Find<DataGridView>(control);
      grid.Rows[0].Cells[1].Value = "VarBit";
      grid.Rows[0].Cells[2].Value = "10x1";
      Assert.False(control.CheckParametersValid());
      // The Int editor allows NULL (its default is 0).
      grid.Rows[0].Cells[1].Value = "Int";
      grid.Rows[0].Cells[2].Value = string.Empty;
      Assert.True(control.CheckParametersValid());
      Assert.Equal(DBNull.Value, v.Value);
    }

    [Fact]
    public void FactoryOpensSqlAndQryFilesOnly()
    {
      TestServer.StartShell();
      Assert.Throws<NotSupportedException>(() => ServiceManager.Documents.CreateDocument(Path.Combine(Path.GetTempPath(), "docs_none.txt"), null));
      IDocument document = ServiceManager.Documents.CreateDocument(Path.Combine(Path.GetTempPath(), "docs_new.sql"), null);
      Assert.Equal(string.Empty, ((SqlDocument)document).Text);
    }
  }
}
