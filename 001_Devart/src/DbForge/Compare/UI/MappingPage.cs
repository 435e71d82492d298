using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Devart.DbForge.Wizards;
using Devart.Shell;
using Devart.Shell.Wizards;

namespace Devart.DbForge.Compare.Wizards
{
  /// <summary>
  /// The mapping page: the mapped objects with their comparison keys, to include or leave out, and
  /// a toolbar whose commands the page's controller runs.
  /// </summary>
  public class DatabaseComparisonMappingPage : WizardPage
  {
    public const string CmdRefresh = "Refresh";
    public const string CmdCustomQuery = "CustomQuery";
    public const string CmdColumnMapping = "ColumnMapping";
    public const string CmdFilter = "Filter";

    private readonly ToolStrip toolBar = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };
    private readonly ListView list = new ListView { Dock = DockStyle.Fill, View = View.Details, CheckBoxes = true, FullRowSelect = true };
    private DataComparisonMappingPageController controller;
    private bool filling;

    public DatabaseComparisonMappingPage(IWizard wizard)
      : base(wizard)
    {
      list.Columns.Add("Source", 200);
      list.Columns.Add("Target", 200);
      list.Columns.Add("Comparison key", 150);
      list.Columns.Add("Note", 120);
      Controls.Add(list);
      Controls.Add(toolBar);
      AddToolBarButton(CmdRefresh, "Refresh", delegate { if (RefreshMapping != null) RefreshMapping(this, EventArgs.Empty); });
      if (ServiceManager.Features.IsAvailable("DataComparerCustomQuery"))
        AddToolBarButton(CmdCustomQuery, "Custom Query...", delegate { if (CustomQuery != null) CustomQuery(this, EventArgs.Empty); });
      AddToolBarButton(CmdColumnMapping, "Column Mapping...", delegate { if (ColumnMapping != null) ColumnMapping(this, EventArgs.Empty); });
      AddToolBarButton(CmdFilter, "Filter...", delegate { if (FilterObject != null) FilterObject(this, EventArgs.Empty); });
      list.SelectedIndexChanged += delegate { EnableObjectButtons(); };
      list.ItemChecked += (sender, e) =>
      {
        DataComparisonObject item = e.Item.Tag as DataComparisonObject;
        if (!filling && item != null)
          item.Included = e.Item.Checked;
      };
    }

    public event EventHandler RefreshMapping;

    /// <summary>
    /// Add a custom query, or change the one selected.
    /// </summary>
    public event EventHandler CustomQuery;

    public event EventHandler ColumnMapping;

    public event EventHandler FilterObject;

    /// <summary>
    /// The mapped object selected in the list; null when none is.
    /// </summary>
    public DataComparisonObject SelectedObject
    {
      get { return list.SelectedItems.Count == 0 ? null : list.SelectedItems[0].Tag as DataComparisonObject; }
    }

    private void EnableObjectButtons()
    {
      EnableToolBarButton(CmdColumnMapping, SelectedObject != null);
      EnableToolBarButton(CmdFilter, SelectedObject != null);
    }

    /// <summary>
    /// The direction the page shows: source on the left.
    /// </summary>
    public bool SourceToTarget
    {
      get { return true; }
    }

    protected void AddToolBarButton(string command, string text, EventHandler handler)
    {
      ToolStripButton button = new ToolStripButton(text) { Name = command };
      button.Click += handler;
      toolBar.Items.Add(button);
    }

    public void EnableToolBarButton(string command, bool enabled)
    {
      ToolStripItem item = toolBar.Items[command];
      if (item != null)
        item.Enabled = enabled;
    }

    protected override void LoadStateInternal(bool reload)
    {
      DataComparisonWizard wizard = (DataComparisonWizard)Wizard;
      if (controller == null)
      {
        controller = wizard.Container.Resolve<DataComparisonMappingPageController>();
        controller.Initialize(wizard, this, wizard.Comparison, ServiceManager.Messages);
        Disposed += delegate { controller.Dispose(); };
      }
      controller.Start();
    }

    /// <summary>
    /// Shows the mapped objects of the comparison.
    /// </summary>
    public void Fill(DataComparison comparison)
    {
      filling = true;
      list.BeginUpdate();
      list.Items.Clear();
      foreach (DataComparisonObject item in comparison.Objects)
      {
        ListViewItem row = new ListViewItem(item.GetObjectFullName(GetFullNamePurpose.DocumentTitle, item.Source, null, null)) { Tag = item, Checked = item.Included };
        row.SubItems.Add(item.GetObjectFullName(GetFullNamePurpose.DocumentTitle, item.Target, null, null));
        row.SubItems.Add(string.Join(", ", item.KeyColumns.Select(c => c.Source.Name)));
        row.SubItems.Add(item.Note ?? (item.Filter == null ? string.Empty : "WHERE " + item.Filter));
        list.Items.Add(row);
      }
      foreach (IDbObject item in comparison.SourceUnmappedObjects)
        list.Items.Add(new ListViewItem(new[] { item.FullName, string.Empty, string.Empty, "No target" }) { ForeColor = SystemColors.GrayText, Tag = null });
      list.EndUpdate();
      filling = false;
      EnableObjectButtons();
    }
  }

  /// <summary>
  /// Runs the mapping page: maps when the page is shown and on Refresh, keeps the toolbar up to
  /// date, opens the page's forms.
  /// </summary>
  public class DataComparisonMappingPageController : IDisposable
  {
    public DataComparisonMappingPageController(IIocContainer container)
    {
      Container = container;
    }

    protected IIocContainer Container { get; private set; }

    public DataComparison Comparison { get; private set; }

    protected DatabaseComparisonMappingPage Page { get; private set; }

    protected DataComparisonWizard ComparisonWizard { get; private set; }

    protected IMessageService Messages { get; private set; }

    public virtual void Initialize(DbForgeWizard wizard, DatabaseComparisonMappingPage page, DataComparison comparison, IMessageService messageService)
    {
      ComparisonWizard = (DataComparisonWizard)wizard;
      Page = page;
      Comparison = comparison;
      Messages = messageService;
      page.RefreshMapping += delegate { StartMapping(true, ResetMapType.None); };
      page.CustomQuery += delegate { ShowForm<CustomQueriesMappingForm>(form => form.Initialize(Comparison, Comparison.CustomQueries.Contains(Page.SelectedObject) ? Page.SelectedObject : null)); };
      page.ColumnMapping += delegate { ShowForm<DataComparisonCustomColumnMappingForm>(form => form.Initialize(Page.SelectedObject)); };
      page.FilterObject += delegate { ShowForm<FilterForm>(form => form.Initialize(Page.SelectedObject)); };
    }

    /// <summary>
    /// Maps when the source, target or mapping options changed since the last mapping.
    /// </summary>
    public void Start()
    {
      Map(false);
    }

    protected virtual void StartMapping(bool restoreMapping, ResetMapType resetMapType)
    {
      Map(true);
    }

    private void Map(bool force)
    {
      Cursor cursor = Page.Cursor;
      Page.Cursor = Cursors.WaitCursor;
      try
      {
        ComparisonWizard.Map(force);
      }
      catch (Exception e)
      {
        ServiceManager.HandleException(Page, e);
      }
      finally
      {
        Page.Cursor = cursor;
      }
      Page.Fill(Comparison);
      UpdateToolbar();
    }

    protected virtual void UpdateToolbar()
    {
      Page.EnableToolBarButton(DatabaseComparisonMappingPage.CmdRefresh, !Comparison.IsRunning);
    }

    protected T CreateForm<T>()
    {
      return Container.Resolve<T>();
    }

    /// <summary>
    /// Shows a dialog of the page; the mapping shown is updated when it is closed with OK (the
    /// objects changed are compared on Finish).
    /// </summary>
    private void ShowForm<T>(Action<T> initialize) where T : Form
    {
      using (T form = CreateForm<T>())
      {
        initialize(form);
        if (form.ShowDialog(Page) == DialogResult.OK)
          Page.Fill(Comparison);
      }
    }

    public void Dispose()
    {
      Dispose(true);
    }

    public virtual void Dispose(bool disposing)
    {
    }
  }

  /// <summary>
  /// The schema mapping as a grid: each source schema, the target schema it maps to.
  /// </summary>
  public class DataMappingOwnersControl : UserControl
  {
    private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };
    private readonly DataGridViewComboBoxColumn targetColumn = new DataGridViewComboBoxColumn { HeaderText = "Target schema" };

    public DataMappingOwnersControl(bool sourceToTarget)
    {
      grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Source schema", ReadOnly = true });
      grid.Columns.Add(targetColumn);
      Controls.Add(grid);
    }

    public void Fill(SchemaMappingData data)
    {
      targetColumn.Items.Clear();
      targetColumn.Items.Add(string.Empty);
      foreach (string schema in data.TargetSchemas)
        targetColumn.Items.Add(schema);
      grid.Rows.Clear();
      foreach (string schema in data.SourceSchemas)
      {
        IList<SchemaMappingObject> map;
        string target = data.SchemasMap.TryGetValue(schema, out map) && map.Count > 0 && map[0].Included ? map[0].TargetSchema : string.Empty;
        grid.Rows.Add(schema, target);
      }
    }

    /// <summary>
    /// The source schemas and the targets chosen (empty for none).
    /// </summary>
    public IEnumerable<KeyValuePair<string, string>> Mapping
    {
      get { return grid.Rows.Cast<DataGridViewRow>().Select(r => new KeyValuePair<string, string>((string)r.Cells[0].Value, r.Cells[1].Value as string ?? string.Empty)); }
    }
  }

  /// <summary>
  /// Edits the schema mapping of a comparison.
  /// </summary>
  public class MappingOwnersForm : MappingDialog
  {
    private ISchemaMapping mapping;
    private DataMappingOwnersControl control;

    public MappingOwnersForm()
      : base("Map Schemas", new Size(480, 360))
    {
    }

    public void Initialize(DataComparison comparison, ISchemaMapping schemaMapping, DataMappingOwnersControl ownersControl, object context)
    {
      mapping = schemaMapping;
      control = ownersControl;
      AddContent(control);
      control.Fill(schemaMapping.MappingData);
    }

    /// <summary>
    /// Writes the changed pairs to the mapping; a source with no target is left out.
    /// </summary>
    protected override bool Apply()
    {
      SchemaMapping schemaMapping = mapping as SchemaMapping;
      foreach (KeyValuePair<string, string> pair in control.Mapping)
      {
        IList<SchemaMappingObject> current;
        bool mapped = mapping.MappingData.SchemasMap.TryGetValue(pair.Key, out current) && current.Count > 0;
        if (pair.Value.Length == 0)
        {
          if (mapped)
            current[0].Included = false;
        }
        else if (!mapped || !current[0].Included || current[0].TargetSchema != pair.Value)
        {
          if (schemaMapping != null)
            schemaMapping.Map(pair.Key, pair.Value);
        }
      }
      return true;
    }
  }
}
