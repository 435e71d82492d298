using System;
using System.Data;
using System.Globalization;
using Devart.DbForge.Data;
using Devart.Shell;
using Devart.Shell.Controls;
using DevExpress.XtraEditors.Repository;

namespace Devart.DbForge.DataEditor
{
  /// <summary>
  /// What the data grid asks of a provider about a table: the schema table, the cell editor of each
  /// column (kept in the column's "Editor" extended property) and the filters each column type allows.
  /// Providers derive from it and register it as DataEditorTableAdapter and IRepositoryItemFactory.
  /// </summary>
  public class DataEditorTableAdapter : IRepositoryItemFactory
  {
    private readonly IIocContainer container;

    public DataEditorTableAdapter(IIocContainer container)
    {
      this.container = container;
    }

    protected IIocContainer Container
    {
      get { return container; }
    }

    /// <summary>
    /// Readies a table for the grid: keeps its schema table (unless it has one already) and gives
    /// each column its editor.
    /// </summary>
    public void PrepareTable(IDbDataTable table)
    {
      DbDataTableInfo info = table.GetInfo();
      if (info.Schema == null)
        info.Schema = RetrieveSchemaTable(table);
      CreateCustomEditors(table);
    }

    public virtual bool CheckIfColumnCanBeFiltered(Type columnType)
    {
      return true;
    }

    public virtual bool CheckCommandSupportedForType(Type dataType, string command)
    {
      return true;
    }

    public virtual DataTable RetrieveSchemaTable(IDbDataTable table)
    {
      return table.GetInfo().Schema;
    }

    /// <summary>
    /// The standard editors; a provider adds its own kinds and passes the rest here.
    /// </summary>
    public virtual object CreateRepositoryEditor(RepositoryEditorType editorType, Type type)
    {
      switch (editorType)
      {
        case RepositoryEditorType.TextEdit:
          return new RepositoryItemTextEdit();
        case RepositoryEditorType.MemoEdit:
          return new RepositoryItemMemoEdit();
        case RepositoryEditorType.ButtonEdit:
          return new RepositoryItemButtonEdit();
        case RepositoryEditorType.CheckBox:
          return new RepositoryItemCheckEdit();
        case RepositoryEditorType.SpinEdit:
          return new RepositoryItemSpinEdit();
        case RepositoryEditorType.DateEdit:
          return new RepositoryItemDateEdit();
        case RepositoryEditorType.DateTimeEdit:
          return new RepositoryItemDateTimeEdit();
        case RepositoryEditorType.BinaryEdit:
          return new RepositoryItemLobEdit();
        case RepositoryEditorType.Clob:
          return new RepositoryItemClobEdit();
        default:
          throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "No editor of kind {0}.", editorType));
      }
    }

    /// <summary>
    /// The row filter that finds a table in a metadata table.
    /// </summary>
    protected virtual string GetTableFilter(string database, string schema, string name)
    {
      return string.Format(CultureInfo.InvariantCulture, "table_name = '{0}'", name == null ? null : name.Replace("'", "''"));
    }

    /// <summary>
    /// Gives each column that has no editor yet the standard editor of its data type.
    /// </summary>
    protected virtual void CreateCustomEditors(IDbDataTable table)
    {
      foreach (DataColumn column in table.Columns)
      {
        if (column.ExtendedProperties["Editor"] == null)
          column.ExtendedProperties["Editor"] = CreateRepositoryEditor(GetStandardEditorType(column.DataType), column.DataType);
      }
    }

    private static RepositoryEditorType GetStandardEditorType(Type type)
    {
      if (type == typeof(bool))
        return RepositoryEditorType.CheckBox;
      if (type == typeof(DateTime))
        return RepositoryEditorType.DateTimeEdit;
      if (type == typeof(byte[]))
        return RepositoryEditorType.BinaryEdit;
      switch (Type.GetTypeCode(type))
      {
        case TypeCode.SByte:
        case TypeCode.Byte:
        case TypeCode.Int16:
        case TypeCode.UInt16:
        case TypeCode.Int32:
        case TypeCode.UInt32:
        case TypeCode.Int64:
        case TypeCode.UInt64:
        case TypeCode.Single:
        case TypeCode.Double:
        case TypeCode.Decimal:
          return RepositoryEditorType.SpinEdit;
        default:
          return RepositoryEditorType.TextEdit;
      }
    }
  }
}
