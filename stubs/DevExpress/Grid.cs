// Stand-in for DevExpress.XtraGrid (DevExpress WinForms, a commercial library that can't be had here):
// only the display-text event arguments a grid view hands to its owner for each cell.
using System;
using DevExpress.XtraGrid.Columns;

namespace DevExpress.XtraGrid.Columns
{
  public class GridColumn
  {
    public GridColumn(string fieldName, Type columnType)
    {
      FieldName = fieldName;
      ColumnType = columnType;
    }

    public string FieldName { get; private set; }

    public Type ColumnType { get; private set; }
  }
}

namespace DevExpress.XtraGrid.Views.Base
{
  public class CustomColumnDisplayTextEventArgs : EventArgs
  {
    public CustomColumnDisplayTextEventArgs(GridColumn column, object value, string displayText)
    {
      Column = column;
      Value = value;
      DisplayText = displayText;
    }

    public GridColumn Column { get; private set; }

    public object Value { get; private set; }

    public string DisplayText { get; set; }
  }
}
