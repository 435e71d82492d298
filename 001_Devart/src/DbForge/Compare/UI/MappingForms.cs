using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Devart.DbForge.DbObjectModels.Controllers;
using Devart.Shell;

namespace Devart.DbForge.Compare
{
  /// <summary>
  /// A dialog of the mapping page: OK applies the changes and closes, unless they can't be applied;
  /// Cancel drops them.
  /// </summary>
  public class MappingDialog : Form
  {
    public MappingDialog(string text, Size size)
    {
      Text = text;
      Size = size;
      StartPosition = FormStartPosition.CenterParent;
      ShowInTaskbar = false;
      Button ok = new Button { Text = "OK" };
      Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
      FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
      buttons.Controls.AddRange(new Control[] { cancel, ok });
      Controls.Add(buttons);
      AcceptButton = ok;
      CancelButton = cancel;
      ok.Click += delegate
      {
        if (Apply())
          DialogResult = DialogResult.OK;
      };
    }

    protected virtual bool Apply()
    {
      return true;
    }

    /// <summary>
    /// Adds a control that fills the dialog above its buttons.
    /// </summary>
    protected void AddContent(Control control)
    {
      control.Dock = DockStyle.Fill;
      Controls.Add(control);
      control.BringToFront();
    }
  }

  /// <summary>
  /// The SQL text of one side of a custom query.
  /// </summary>
  public class CustomQueryEditControl : UserControl
  {
    private readonly Label caption = new Label { Dock = DockStyle.Top, Height = 20 };
    private readonly TextBox text = new TextBox { Dock = DockStyle.Fill, Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Both, WordWrap = false, Font = new Font(FontFamily.GenericMonospace, 9f) };

    public CustomQueryEditControl()
    {
      Controls.Add(text);
      Controls.Add(caption);
    }

    public string Caption
    {
      get { return caption.Text; }
      set { caption.Text = value; }
    }

    public string QueryText
    {
      get { return text.Text; }
      set { text.Text = value; }
    }
  }

  /// <summary>
  /// Adds a pair of queries to the comparison, or changes one: its name, the query run on the source
  /// and the one run on the target.
  /// </summary>
  public class CustomQueriesMappingForm : MappingDialog
  {
    private readonly TextBox name = new TextBox { Dock = DockStyle.Top };
    private readonly CustomQueryEditControl sourceQuery;
    private readonly CustomQueryEditControl targetQuery;
    private DataComparison comparison;
    private DataComparisonObject query;

    public CustomQueriesMappingForm(IIocContainer container)
      : base("Custom Query", new Size(760, 480))
    {
      sourceQuery = container.Resolve<CustomQueryEditControl>();
      sourceQuery.Caption = "Source query";
      targetQuery = container.Resolve<CustomQueryEditControl>();
      targetQuery.Caption = "Target query";
      SplitContainer split = new SplitContainer();
      sourceQuery.Dock = targetQuery.Dock = DockStyle.Fill;
      split.Panel1.Controls.Add(sourceQuery);
      split.Panel2.Controls.Add(targetQuery);
      AddContent(split);
      Controls.Add(name);
      Controls.Add(new Label { Text = "Name", Dock = DockStyle.Top, Height = 20 });
    }

    /// <summary>
    /// query is the custom query to change, null for a new one.
    /// </summary>
    public void Initialize(DataComparison dataComparison, DataComparisonObject customQuery)
    {
      comparison = dataComparison;
      query = customQuery;
      name.Text = query == null ? "CustomQuery" + (comparison.CustomQueries.Count + 1) : query.Source.Name;
      if (query != null)
      {
        sourceQuery.QueryText = ((DbCustomQuery)query.Source).Sql;
        targetQuery.QueryText = ((DbCustomQuery)query.Target).Sql;
      }
    }

    /// <summary>
    /// The queries are described on their servers: a query the server rejects is shown and kept
    /// open for editing.
    /// </summary>
    protected override bool Apply()
    {
      try
      {
        comparison.AddCustomQuery(name.Text, sourceQuery.QueryText, targetQuery.QueryText);
      }
      catch (Exception e)
      {
        ServiceManager.Messages.ShowError(this, "{0}", e.Message);
        return false;
      }
      if (query != null)
        comparison.RemoveCustomQuery(query);
      return true;
    }
  }

  /// <summary>
  /// Maps the columns of a compared object by hand: for each source column the target column, and
  /// which columns make the comparison key and which are compared.
  /// </summary>
  public class DataComparisonCustomColumnMappingForm : MappingDialog
  {
    private readonly DataGridView grid = new DataGridView { AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
    private readonly DataGridViewComboBoxColumn targetColumn = new DataGridViewComboBoxColumn { HeaderText = "Target column" };
    private DataComparisonObject item;

    public DataComparisonCustomColumnMappingForm()
      : base("Column Mapping", new Size(560, 400))
    {
      grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Source column", ReadOnly = true });
      grid.Columns.Add(targetColumn);
      grid.Columns.Add(new DataGridViewCheckBoxColumn { HeaderText = "Key" });
      grid.Columns.Add(new DataGridViewCheckBoxColumn { HeaderText = "Compare" });
      AddContent(grid);
    }

    public void Initialize(DataComparisonObject comparisonObject)
    {
      item = comparisonObject;
      targetColumn.Items.Add(string.Empty);
      foreach (IDbColumn column in item.Target.Columns)
        targetColumn.Items.Add(column.Name);
      foreach (IDbColumn column in item.Source.Columns)
      {
        ColumnComparisonObject mapped = item.CompareColumns.FirstOrDefault(c => c.Source == column);
        grid.Rows.Add(column.Name, mapped == null ? string.Empty : mapped.Target.Name, mapped != null && mapped.IsKey, mapped == null || mapped.Included);
      }
    }

    /// <summary>
    /// Source columns with a target are mapped; the object is compared again, and only while it has
    /// a key.
    /// </summary>
    protected override bool Apply()
    {
      grid.EndEdit();
      List<ColumnComparisonObject> columns = new List<ColumnComparisonObject>();
      foreach (DataGridViewRow row in grid.Rows)
      {
        string target = row.Cells[1].Value as string;
        if (!string.IsNullOrEmpty(target))
          columns.Add(item.CreateColumn((string)row.Cells[0].Value, target, Equals(row.Cells[2].Value, true), Equals(row.Cells[3].Value, true)));
      }
      item.MapColumns(columns);
      item.Included = item.Note == null;
      return true;
    }
  }

  /// <summary>
  /// The WHERE condition that chooses the rows of a compared object on both sides; empty for all.
  /// </summary>
  public class FilterForm : MappingDialog
  {
    private readonly IIocContainer container;
    private readonly TextBox condition = new TextBox { Multiline = true, AcceptsReturn = true, ScrollBars = ScrollBars.Vertical };
    private DataComparisonObject item;

    public FilterForm(IIocContainer container)
      : base("Filter", new Size(520, 300))
    {
      this.container = container;
      AddContent(condition);
      Controls.Add(new Label { Text = "WHERE", Dock = DockStyle.Top, Height = 20 });
    }

    public void Initialize(DataComparisonObject comparisonObject)
    {
      item = comparisonObject;
      condition.Text = item.Filter ?? string.Empty;
    }

    /// <summary>
    /// The condition is checked on the source and on the target; one a server rejects is shown and
    /// kept open for editing.
    /// </summary>
    protected override bool Apply()
    {
      string filter = condition.Text.Trim();
      if (filter.Length > 0)
      {
        WhereExpressionValidator validator = container.Resolve<WhereExpressionValidator>();
        foreach (IDbTable table in new[] { item.Source, item.Target })
        {
          string error = validator.Validate(table.ConnectionSupport, container.Resolve<IDmlGeneratorHelper>().CreateDmlParameters(table).TableName, filter);
          if (error != null)
          {
            ServiceManager.Messages.ShowError(this, "{0}", error);
            return false;
          }
        }
      }
      item.Filter = filter.Length == 0 ? null : filter;
      item.Result = null;
      return true;
    }
  }
}
