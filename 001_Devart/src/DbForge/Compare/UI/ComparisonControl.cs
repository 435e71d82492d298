using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Devart.DbForge.Compare.Wizards;
using Devart.DbForge.Data;
using Devart.DbForge.DataEditor;
using Devart.Shell;
using Devart.Shell.Common.Document;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;

namespace Devart.Shell.Common.Document
{
  /// <summary>
  /// A document of the shell: its name (the title) and the file it is saved in.
  /// </summary>
  public class Document
  {
    public string Name { get; set; }

    public string FileName { get; set; }
  }
}

namespace Devart.DbForge.Compare
{
  /// <summary>
  /// The view of a comparison document.
  /// </summary>
  public class ComparisonControl<T> : UserControl
  {
    public ComparisonControl(IIocContainer container)
    {
      Container = container;
    }

    protected IIocContainer Container { get; private set; }

    public IStorageComparison Comparison { get; set; }

    public Document Document { get; set; }

    /// <summary>
    /// Shows the error; true when it is handled.
    /// </summary>
    protected virtual bool HandleException(object context, Exception ex)
    {
      ServiceManager.HandleException(context, ex);
      return true;
    }

    /// <summary>
    /// A connection for a server and database the document names but no connection has.
    /// </summary>
    protected virtual IDataConnectionSupport CreateConnection(Guid providerId, string server, string database, Guid categoryId)
    {
      IDataConnection connection = ServiceManager.GetService<IDataConnectionService>().CreateConnection(providerId, database, server, true, false);
      connection.UpdateCategory(categoryId);
      return connection.ConnectionSupport;
    }

    /// <summary>
    /// The connection with this connection string; a new one (made by CreateConnection) when the
    /// connection service has none.
    /// </summary>
    public IDataConnectionSupport FindConnection(Guid providerId, string connectionString, string database)
    {
      IDataConnectionService service = ServiceManager.GetService<IDataConnectionService>();
      DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
      IDataConnection connection = service.Connections.FirstOrDefault(c => c.Provider == providerId && builder.EquivalentTo(new DbConnectionStringBuilder { ConnectionString = c.ConnectionSupport.ConnectionString }));
      if (connection != null)
        return connection.ConnectionSupport;
      object host;
      builder.TryGetValue("Host", out host);
      IDataConnectionSupport support = CreateConnection(providerId, Convert.ToString(host), database, Guid.Empty);
      support.ConnectionString = connectionString;
      return support;
    }
  }

  /// <summary>
  /// The results of a data comparison: the objects with their counts and, for the selected object,
  /// the rows only in the source, only in the target and different. Its toolbar saves the document,
  /// compares again, synchronizes and writes a report.
  /// </summary>
  public class DataComparisonControl : ComparisonControl<DataComparisonObject>
  {
    private readonly ToolStrip toolBar = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };
    private readonly DataGridView objects = NewGrid();
    private readonly TabControl details = new TabControl { Dock = DockStyle.Fill };
    private readonly DataGridView onlyInSource = NewGrid(), onlyInTarget = NewGrid(), different = NewGrid();
    private readonly SplitContainer split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };

    public DataComparisonControl(IIocContainer container)
      : base(container)
    {
      split.Panel1.Controls.Add(objects);
      split.Panel2.Controls.Add(details);
      AddTab("Only in source", onlyInSource);
      AddTab("Only in target", onlyInTarget);
      AddTab("Different", different);
      Controls.Add(split);
      Controls.Add(toolBar);
      AddButton("Save", delegate { Save(null); });
      AddButton("Save As...", delegate { SaveAs(); });
      AddButton("Refresh", delegate { Run(Recompare); });
      AddButton("Synchronize...", delegate { Run(() => Synchronize(FindForm())); });
      AddButton("Report...", delegate { Run(Report); });
      objects.SelectionChanged += delegate { ShowSelected(); };
      foreach (DataGridView grid in new[] { onlyInSource, onlyInTarget, different })
      {
        grid.AutoGenerateColumns = false;
        grid.CellFormatting += OnCellFormatting;
      }
    }

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);
      split.SplitterDistance = Math.Max(split.Panel1MinSize, split.Height / 3);
    }

    public new DataComparison Comparison
    {
      get { return (DataComparison)base.Comparison; }
      set { base.Comparison = value; }
    }

    private static DataGridView NewGrid()
    {
      return new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false };
    }

    private void AddTab(string text, Control control)
    {
      TabPage page = new TabPage(text);
      page.Controls.Add(control);
      details.TabPages.Add(page);
    }

    private void AddButton(string text, EventHandler handler)
    {
      ToolStripButton button = new ToolStripButton(text);
      button.Click += handler;
      toolBar.Items.Add(button);
    }

    private void Run(Action action)
    {
      try
      {
        action();
      }
      catch (OperationCanceledException)
      {
      }
      catch (Exception e)
      {
        HandleException(this, e);
      }
    }

    /// <summary>
    /// Shows the comparison's results.
    /// </summary>
    public void ShowResults()
    {
      DataTable table = new DataTable();
      table.Columns.Add("Source");
      table.Columns.Add("Target");
      table.Columns.Add("Only in source", typeof(int));
      table.Columns.Add("Only in target", typeof(int));
      table.Columns.Add("Different", typeof(int));
      table.Columns.Add("Identical", typeof(int));
      foreach (DataComparisonObject item in Comparison.Objects.Where(o => o.Result != null))
        table.Rows.Add(Name(item, item.Source), Name(item, item.Target), item.Result.OnlyInSource.Count, item.Result.OnlyInTarget.Count, item.Result.Different.Count, item.Result.EqualCount);
      objects.DataSource = table;
      ShowSelected();
    }

    private static string Name(DataComparisonObject item, IDbObject dbObject)
    {
      return item.GetObjectFullName(GetFullNamePurpose.DocumentTitle, dbObject, null, null);
    }

    public DataComparisonObject SelectedObject
    {
      get
      {
        List<DataComparisonObject> compared = Comparison.Objects.Where(o => o.Result != null).ToList();
        int index = objects.CurrentRow == null ? 0 : objects.CurrentRow.Index;
        return index < compared.Count ? compared[index] : null;
      }
    }

    private void ShowSelected()
    {
      DataComparisonObject item = SelectedObject;
      if (item == null)
      {
        foreach (DataGridView grid in new[] { onlyInSource, onlyInTarget, different })
          Bind(grid, null);
        return;
      }
      List<ColumnComparisonObject> columns = item.CompareColumns.Where(c => c.Included).ToList();
      DataComparisonResult result = item.Result;
      Bind(onlyInSource, Rows(columns, result.OnlyInSource.Select(result.ColumnValues).ToList(), result.SourceSchema));
      Bind(onlyInTarget, Rows(columns, result.OnlyInTarget.Select(result.ColumnValues).ToList(), result.TargetSchema));
      Bind(different, Rows(columns, result.Different.Select(d => result.ColumnValues(d.SourceValues).Concat(result.ColumnValues(d.TargetValues)).ToArray()).ToList(), result.SourceSchema, result.TargetSchema));
    }

    /// <summary>
    /// Shows every column of the table, each with the cell editor the provider's adapter gave it.
    /// </summary>
    private static void Bind(DataGridView grid, DataTable table)
    {
      grid.DataSource = null;
      grid.Columns.Clear();
      if (table == null)
        return;
      foreach (DataColumn column in table.Columns)
        grid.Columns.Add(new DataGridViewTextBoxColumn { Name = column.ColumnName, HeaderText = column.ColumnName, DataPropertyName = column.ColumnName, ValueType = column.DataType, Tag = column.ExtendedProperties["Editor"] });
      grid.DataSource = table;
    }

    /// <summary>
    /// A table of rows readied by the provider's table adapter; with both sides (two schemas), each
    /// column twice (source, target).
    /// </summary>
    private DataTable Rows(IList<ColumnComparisonObject> columns, IList<object[]> rows, params DataTable[] schemas)
    {
      ResultTable table = new ResultTable();
      List<string> names = columns.Select(c => c.Source.Name).ToList();
      if (schemas.Length > 1)
        names = names.Select(n => n + " (source)").Concat(names.Select(n => n + " (target)")).ToList();
      int width = rows.Count == 0 ? names.Count : rows[0].Length;
      for (int i = 0; i < width; i++)
      {
        Type type = rows.Select(r => r[i]).FirstOrDefault(v => v != null && !(v is DBNull)) is object value ? value.GetType() : typeof(string);
        table.Columns.Add(UniqueName(table, i < names.Count ? names[i] : "#" + i), type);
      }
      foreach (object[] row in rows)
        table.Rows.Add(row.Select(v => v ?? DBNull.Value).ToArray());
      DataTable schema = schemas[0].Copy();
      foreach (DataRow row in schemas.Skip(1).SelectMany(s => s.Rows.Cast<DataRow>()))
        schema.ImportRow(row);
      table.GetInfo().Schema = schema;
      Container.Resolve<DataEditorTableAdapter>().PrepareTable(table);
      return table;
    }

    /// <summary>
    /// A result table as the table adapter takes it.
    /// </summary>
    private class ResultTable : DataTable, IDbDataTable
    {
    }

    private static string UniqueName(DataTable table, string name)
    {
      string result = name;
      for (int i = 2; table.Columns.Contains(result); i++)
        result = name + " " + i;
      return result;
    }

    private void OnCellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
    {
      DataGridView grid = (DataGridView)sender;
      if (e.RowIndex < 0 || e.ColumnIndex < 0 || e.Value == null)
        return;
      DataGridViewColumn column = grid.Columns[e.ColumnIndex];
      CustomColumnDisplayTextEventArgs args = new CustomColumnDisplayTextEventArgs(new GridColumn(column.DataPropertyName, column.ValueType), e.Value, ((RepositoryItem)column.Tag).GetDisplayText(e.Value));
      ConfigureGridViewDisplayText(args);
      e.Value = args.DisplayText;
      e.FormattingApplied = true;
    }

    protected virtual void ConfigureGridViewDisplayText(CustomColumnDisplayTextEventArgs e)
    {
    }

    protected virtual ComparisonReportOptionGroup CraeteComaprisonReportOptions()
    {
      ComparisonReportFormatHelper helper = Container.Resolve<ComparisonReportFormatHelper>();
      helper.Initialize(ComparisonType.Data);
      return helper.OptionGroup;
    }

    protected virtual IReportRenderer CreateRenderer(ComparisonReportOptionGroup options)
    {
      return new DataComparisonReportRenderer(options, Comparison, Container.Resolve<Cache.IDataSerializer>(), Container.Resolve<IDmlGenerator>());
    }

    /// <summary>
    /// Writes a report of the comparison with the report wizard's choices.
    /// </summary>
    public void Report()
    {
      ComparisonReportOptionGroup options = CraeteComaprisonReportOptions();
      using (ComparisonReportWizard wizard = Container.Resolve<ComparisonReportWizard>())
      {
        wizard.Initialize(options);
        if (wizard.ShowDialog(FindForm()) != DialogResult.OK)
          return;
      }
      WriteReport(options);
    }

    public void WriteReport(ComparisonReportOptionGroup options)
    {
      new ReportBuilder(options.FileName).RenderReport(CreateRenderer(options));
    }

    public void Recompare()
    {
      Cursor = Cursors.WaitCursor;
      try
      {
        // The mapping stays as it is (objects left out, filters, column mappings, custom queries):
        // the data is read again.
        foreach (DataComparisonObject item in Comparison.Objects.Where(o => o.Included))
          Comparison.CompareObject(item);
      }
      finally
      {
        Cursor = Cursors.Default;
      }
      ShowResults();
    }

    /// <summary>
    /// Runs the synchronization wizard on the results.
    /// </summary>
    public DialogResult Synchronize(IWin32Window owner)
    {
      using (DatabaseSynchronizationWizard<DataComparisonObject> wizard = Container.Resolve<DatabaseSynchronizationWizard<DataComparisonObject>>())
      {
        wizard.Initialize(Comparison, Document == null ? null : Document.Name, Document == null ? null : Document.FileName);
        return wizard.ShowDialog(owner);
      }
    }

    public void Save(string fileName)
    {
      if (fileName == null && (Document == null || Document.FileName == null))
      {
        SaveAs();
        return;
      }
      if (fileName == null)
        fileName = Document.FileName;
      Container.Resolve<DataCompareSerializer>().Save(Comparison, fileName);
      if (Document != null)
      {
        Document.FileName = fileName;
        Document.Name = Path.GetFileName(fileName);
      }
    }

    private void SaveAs()
    {
      using (SaveFileDialog dialog = new SaveFileDialog { Filter = DbStringsRes.DcompFileFilter, DefaultExt = "dcomp" })
        if (dialog.ShowDialog(FindForm()) == DialogResult.OK)
          Save(dialog.FileName);
    }
  }

  /// <summary>
  /// Chooses the format and the file of a comparison report.
  /// </summary>
  public class ComparisonReportWizard : Form
  {
    private readonly ComboBox format = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200 };
    private readonly TextBox fileName = new TextBox { Width = 380 };
    private ComparisonReportOptionGroup options;

    public ComparisonReportWizard()
    {
      Text = "Comparison Report";
      Size = new System.Drawing.Size(520, 180);
      StartPosition = FormStartPosition.CenterParent;
      ShowInTaskbar = false;
      TableLayoutPanel layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2 };
      layout.Controls.Add(new Label { Text = "Format:", AutoSize = true }, 0, 0);
      layout.Controls.Add(format, 1, 0);
      layout.Controls.Add(new Label { Text = "File:", AutoSize = true }, 0, 1);
      layout.Controls.Add(fileName, 1, 1);
      Button ok = new Button { Text = "Generate", DialogResult = DialogResult.OK };
      Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
      FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
      buttons.Controls.AddRange(new Control[] { cancel, ok });
      Controls.Add(layout);
      Controls.Add(buttons);
      AcceptButton = ok;
      CancelButton = cancel;
      ok.Click += delegate
      {
        if (format.SelectedItem != null)
          options.ReportType = (ReportType)format.SelectedItem;
        options.FileName = fileName.Text;
      };
    }

    /// <summary>
    /// Offers the enabled report formats of the options.
    /// </summary>
    public void Initialize(ComparisonReportOptionGroup reportOptions)
    {
      options = reportOptions;
      format.Items.Clear();
      foreach (ReportType type in Enum.GetValues(typeof(ReportType)).Cast<ReportType>().Where(t => t != ReportType.None && (reportOptions.EnabledReports & t) == t))
        format.Items.Add(type);
      format.SelectedItem = format.Items.Contains(reportOptions.ReportType) ? (object)reportOptions.ReportType : format.Items.Cast<object>().FirstOrDefault();
      fileName.Text = reportOptions.FileName ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "DataComparisonReport.txt");
    }
  }
}
