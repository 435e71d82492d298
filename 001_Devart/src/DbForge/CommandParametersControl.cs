using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Devart.Shell;
using DevExpress.XtraEditors.Repository;

namespace Devart.DbForge
{
  /// <summary>
  /// Edits the types and values of the parameters of an SQL text before it runs.
  /// </summary>
  public interface IParametersControl
  {
    void LoadParameters(IEnumerable<IDataParameter> parameters);

    /// <summary>
    /// Takes the edits and tells whether every value fits its type (telling the user when not).
    /// </summary>
    bool CheckParametersValid();

    IList<IDataParameter> GetParameters();
  }

  /// <summary>
  /// A grid of parameters (name, type, value): a provider registers, per type of its own, the
  /// editor of the value and the value a parameter gets when it is given that type.
  /// </summary>
  public abstract class CommandParametersControl : UserControl, IParametersControl
  {
    private class TypeEditor
    {
      public RepositoryItem Item;
      public object DefaultValue;
      public bool AllowNull;
    }

    private const int NameColumn = 0;
    private const int TypeColumn = 1;
    private const int ValueColumn = 2;
    private const int ParameterColumn = 3;

    private readonly IIocContainer container;
    private readonly Dictionary<string, RepositoryItem> repositoryItems = new Dictionary<string, RepositoryItem>();
    private readonly List<RepositoryItem> ownedItems = new List<RepositoryItem>();
    private readonly Dictionary<Enum, TypeEditor> editors = new Dictionary<Enum, TypeEditor>();
    private readonly DataGridView grid;
    /// <summary>
    /// One row per parameter: name, type name, value and (column 3) the parameter itself.
    /// </summary>
    protected readonly DataTable tableParameters = new DataTable("Parameters");

    protected CommandParametersControl(IIocContainer container)
    {
      this.container = container;
      tableParameters.Columns.Add("Name", typeof(string));
      tableParameters.Columns.Add("Type", typeof(string));
      tableParameters.Columns.Add("Value", typeof(object));
      tableParameters.Columns.Add("Parameter", typeof(object));

      grid = new DataGridView { Dock = DockStyle.Fill, AutoGenerateColumns = false, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false };
      grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Name", DataPropertyName = "Name", ReadOnly = true, Width = 140 });
      grid.Columns.Add(new DataGridViewComboBoxColumn { HeaderText = "Type", DataPropertyName = "Type", Width = 140, FlatStyle = FlatStyle.Flat });
      grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Value", DataPropertyName = "Value", AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill });
      grid.CellValueChanged += OnCellValueChanged;
      grid.CurrentCellDirtyStateChanged += delegate { if (grid.CurrentCell != null && grid.CurrentCell.ColumnIndex == TypeColumn) grid.CommitEdit(DataGridViewDataErrorContexts.Commit); };
      grid.DataError += delegate (object sender, DataGridViewDataErrorEventArgs e) { e.ThrowException = false; };
      Controls.Add(grid);
    }

    protected IIocContainer Container
    {
      get { return container; }
    }

    /// <summary>
    /// Keeps an editor under a name that RegisterDbType can use; an owned editor goes with the
    /// control.
    /// </summary>
    protected void RegisterRepositoryItem(string name, RepositoryItem item, bool owned)
    {
      repositoryItems[name] = item;
      if (owned)
        ownedItems.Add(item);
    }

    protected void RegisterDbType(Enum dbType, RepositoryEditorType editorType, object defaultValue, bool allowNull)
    {
      RepositoryItem item = (RepositoryItem)container.Resolve<IRepositoryItemFactory>().CreateRepositoryEditor(editorType, null);
      ownedItems.Add(item);
      editors[dbType] = new TypeEditor { Item = item, DefaultValue = defaultValue, AllowNull = allowNull };
    }

    protected void RegisterDbType(Enum dbType, string repositoryItemName, object defaultValue, bool allowNull)
    {
      editors[dbType] = new TypeEditor { Item = repositoryItems[repositoryItemName], DefaultValue = defaultValue, AllowNull = allowNull };
    }

    protected abstract IDataParameter CreateParameter();

    protected abstract Array GetDbTypeValues();

    protected abstract void SetDbType(IDataParameter parameter, Enum dbType);

    protected abstract Enum GetDbType(IDataParameter parameter);

    public void LoadParameters(IEnumerable<IDataParameter> parameters)
    {
      DataGridViewComboBoxColumn types = (DataGridViewComboBoxColumn)grid.Columns[TypeColumn];
      types.Items.Clear();
      foreach (Enum value in GetDbTypeValues())
        if (!types.Items.Contains(value.ToString()))
          types.Items.Add(value.ToString());
      tableParameters.Rows.Clear();
      foreach (IDataParameter parameter in parameters)
      {
        Enum dbType = GetDbType(parameter);
        object value = parameter.Value;
        TypeEditor editor;
        if ((value == null || value == DBNull.Value) && editors.TryGetValue(dbType, out editor))
          value = editor.DefaultValue;
        tableParameters.Rows.Add(parameter.ParameterName, dbType.ToString(), value, parameter);
      }
      grid.DataSource = tableParameters;
      for (int i = 0; i < grid.Rows.Count; i++)
        UpdateValueCell(i);
    }

    /// <summary>
    /// A new type gives the parameter that type's default value and editor.
    /// </summary>
    private void OnCellValueChanged(object sender, DataGridViewCellEventArgs e)
    {
      if (e.RowIndex < 0 || e.ColumnIndex != TypeColumn)
        return;
      TypeEditor editor;
      if (editors.TryGetValue(GetRowType(tableParameters.Rows[e.RowIndex]), out editor))
        tableParameters.Rows[e.RowIndex][ValueColumn] = editor.DefaultValue ?? DBNull.Value;
      UpdateValueCell(e.RowIndex);
    }

    private Enum GetRowType(DataRow row)
    {
      return (Enum)Enum.Parse(GetDbTypeValues().GetValue(0).GetType(), (string)row[TypeColumn]);
    }

    private void UpdateValueCell(int rowIndex)
    {
      TypeEditor editor;
      bool check = editors.TryGetValue(GetRowType(tableParameters.Rows[rowIndex]), out editor) && editor.Item is RepositoryItemCheckEdit;
      DataGridViewCell cell = grid.Rows[rowIndex].Cells[ValueColumn];
      if (check == cell is DataGridViewCheckBoxCell)
        return;
      DataGridViewCell replacement = check ? (DataGridViewCell)new DataGridViewCheckBoxCell() : new DataGridViewTextBoxCell();
      grid.Rows[rowIndex].Cells[ValueColumn] = replacement;
    }

    /// <summary>
    /// Writes the types and values of the grid into the parameters; with endEdit the cell being
    /// edited is taken first.
    /// </summary>
    protected void ApplyChanges(bool endEdit)
    {
      if (endEdit)
        grid.EndEdit();
      foreach (DataRow row in tableParameters.Rows)
      {
        IDataParameter parameter = (IDataParameter)row[ParameterColumn];
        Enum dbType = GetRowType(row);
        SetDbType(parameter, dbType);
        object value = row[ValueColumn];
        TypeEditor editor;
        if (value is string && (string)value == string.Empty && editors.TryGetValue(dbType, out editor) && editor.AllowNull)
          value = DBNull.Value;
        parameter.Value = value ?? DBNull.Value;
      }
    }

    public virtual bool CheckParametersValid()
    {
      ApplyChanges(true);
      return true;
    }

    public IList<IDataParameter> GetParameters()
    {
      return tableParameters.Rows.Cast<DataRow>().Select(row => (IDataParameter)row[ParameterColumn]).ToList();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
        foreach (RepositoryItem item in ownedItems)
          item.Dispose();
      base.Dispose(disposing);
    }
  }
}
