using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Devart.Shell;
using Devart.Shell.Common.OptionGroup;

namespace Devart.DbForge.Compare.Wizards
{
  /// <summary>
  /// Edits the options of an option group, one row each, with the description of the current option
  /// below. The group's [OptionGroupController] gives the descriptions and hides or locks options.
  /// </summary>
  public class OptionsEditControl : UserControl
  {
    private readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false };
    private readonly Label description = new Label { Dock = DockStyle.Bottom, Height = 40, BorderStyle = BorderStyle.FixedSingle };
    private IOptionGroup group;
    private OptionGroupController controller;

    public OptionsEditControl()
    {
      grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Option", HeaderText = "Option", ReadOnly = true });
      grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Value", HeaderText = "Value" });
      Controls.Add(grid);
      Controls.Add(description);
      grid.SelectionChanged += delegate { ShowCurrentDescription(); };
      grid.CellValueChanged += OnCellValueChanged;
      grid.CurrentCellDirtyStateChanged += delegate { if (grid.IsCurrentCellDirty) grid.CommitEdit(DataGridViewDataErrorContexts.Commit); };
      grid.DataError += (sender, e) => e.ThrowException = false;
    }

    public int DescriptionHeight
    {
      get { return description.Height; }
      set { description.Height = value; }
    }

    public bool ShowDescription
    {
      get { return description.Visible; }
      set { description.Visible = value; }
    }

    public IOptionGroup OptionGroup
    {
      get { return group; }
    }

    /// <summary>
    /// Shows the options of the group, as they are now.
    /// </summary>
    public void Initialize(IOptionGroup optionGroup)
    {
      group = optionGroup;
      OptionGroupControllerAttribute attribute = (OptionGroupControllerAttribute)Attribute.GetCustomAttribute(optionGroup.GetType(), typeof(OptionGroupControllerAttribute), true);
      controller = attribute == null ? new OptionGroupController() : (OptionGroupController)Activator.CreateInstance(attribute.ControllerType, true);
      grid.Rows.Clear();
      foreach (OptionInfo info in OptionGroupInfo.FromType(optionGroup.GetType()).Options)
      {
        string name = info.MemberInfo.Name;
        if (!controller.IsVisible(this, optionGroup, name))
          continue;
        Type type = ((PropertyInfo)info.MemberInfo).PropertyType;
        DataGridViewRow row = new DataGridViewRow();
        DataGridViewCell valueCell;
        if (type == typeof(bool))
          valueCell = new DataGridViewCheckBoxCell();
        else if (type.IsEnum)
        {
          DataGridViewComboBoxCell combo = new DataGridViewComboBoxCell();
          combo.Items.AddRange(Enum.GetNames(type));
          valueCell = combo;
        }
        else
          valueCell = new DataGridViewTextBoxCell();
        row.Cells.Add(new DataGridViewTextBoxCell { Value = name });
        row.Cells.Add(valueCell);
        row.Tag = info;
        grid.Rows.Add(row);
        object value = optionGroup.GetValue(name);
        valueCell.Value = type.IsEnum ? value.ToString() : value;
        valueCell.ReadOnly = !controller.IsEnabled(this, optionGroup, name);
      }
      ShowCurrentDescription();
    }

    private void OnCellValueChanged(object sender, DataGridViewCellEventArgs e)
    {
      if (group == null || e.RowIndex < 0 || e.ColumnIndex != 1)
        return;
      DataGridViewRow row = grid.Rows[e.RowIndex];
      OptionInfo info = row.Tag as OptionInfo;
      if (info == null)
        return;
      try
      {
        group.SetValue(info.MemberInfo.Name, ConvertValue(((PropertyInfo)info.MemberInfo).PropertyType, row.Cells[1].Value));
      }
      catch (Exception ex)
      {
        ServiceManager.HandleException(this, ex);
        row.Cells[1].Value = group.GetValue(info.MemberInfo.Name);
      }
    }

    private static object ConvertValue(Type type, object value)
    {
      if (value == null || type.IsInstanceOfType(value))
        return value;
      if (type.IsEnum)
        return Enum.Parse(type, value.ToString());
      return Convert.ChangeType(value, type, System.Globalization.CultureInfo.CurrentCulture);
    }

    private void ShowCurrentDescription()
    {
      DataGridViewRow row = grid.CurrentRow;
      OptionInfo info = row == null ? null : row.Tag as OptionInfo;
      description.Text = info == null ? string.Empty : controller.GetDescription(this, group, info.MemberInfo.Name);
    }
  }
}
