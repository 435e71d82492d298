using System;
using System.Collections.Generic;
using System.Text;

namespace Devart.Data.PostgreSql
{
  /// <summary>
  /// A value of a composite type: one value per attribute of its PgSqlRowType. Text form as the
  /// server sends and accepts it: (1,"two words",,"") where a missing field is NULL.
  /// </summary>
  public class PgSqlRow
  {
    private readonly PgSqlRowType rowType;
    private readonly object[] values;

    public PgSqlRow(PgSqlRowType rowType)
    {
      if (rowType == null)
        throw new ArgumentNullException("rowType");
      this.rowType = rowType;
      values = new object[rowType.Attributes.Count];
    }

    public PgSqlRowType RowType { get { return rowType; } }

    public object this[int index]
    {
      get { return values[index]; }
      set { values[index] = value; }
    }

    public object this[string name]
    {
      get { return values[IndexOf(name)]; }
      set { values[IndexOf(name)] = value; }
    }

    public object this[PgSqlAttribute attribute]
    {
      get { return values[IndexOf(attribute)]; }
      set { values[IndexOf(attribute)] = value; }
    }

    private int IndexOf(string name)
    {
      int index = rowType.Attributes.IndexOf(name);
      if (index < 0)
        throw new ArgumentException("The row type has no attribute " + name + ".", "name");
      return index;
    }

    private int IndexOf(PgSqlAttribute attribute)
    {
      int index = rowType.Attributes.IndexOf(attribute);
      return index >= 0 ? index : IndexOf(attribute.Name);
    }

    /// <summary>The attribute's value as the driver's PostgreSQL type where it has one.</summary>
    public object GetPgSqlValue(PgSqlAttribute attribute)
    {
      object value = this[attribute];
      if (value == null || value is DBNull || value is PgSqlRow || value is PgSqlArray)
        return value;
      return PgSqlUtils.ObjectToPgSqlValue(value, attribute.DbType);
    }

    /// <summary>Sets every attribute to null.</summary>
    public void Clear()
    {
      for (int i = 0; i < values.Length; i++)
        values[i] = null;
    }

    /// <summary>
    /// Reads a composite value from the text the server sends; each field is converted after the
    /// type of its attribute, nested composites recursively.
    /// </summary>
    internal static PgSqlRow CreatePgSqlRow(PgSqlRowType rowType, byte[] data, int index, int length, Encoding encoding, int level)
    {
      return Parse(rowType, encoding.GetString(data, index, length));
    }

    public static PgSqlRow Parse(PgSqlRowType rowType, string text)
    {
      List<string> fields = Split(text);
      if (fields.Count != rowType.Attributes.Count)
        throw new FormatException("The row value does not match the row type " + rowType.Name + ".");
      PgSqlRow row = new PgSqlRow(rowType);
      for (int i = 0; i < fields.Count; i++)
      {
        PgSqlAttribute attribute = rowType.Attributes[i];
        string field = fields[i];
        if (field == null)
          row.values[i] = null;
        else if (attribute.RowType != null)
          row.values[i] = Parse(attribute.RowType, field);
        else if (attribute.DbType == PgSqlType.Array)
          row.values[i] = PgSqlArray.Parse(field, attribute.ElementType);
        else
          row.values[i] = PgSqlUtils.ObjectToPgSqlValue(field, attribute.DbType);
      }
      return row;
    }

    /// <summary>Splits "(a,"b c",,"")" into its fields; an empty unquoted field is null.</summary>
    private static List<string> Split(string text)
    {
      string s = text.Trim();
      if (s.Length < 2 || s[0] != '(' || s[s.Length - 1] != ')')
        throw new FormatException("Invalid row value: " + text);
      List<string> fields = new List<string>();
      StringBuilder sb = new StringBuilder();
      bool quoted = false;
      bool any = false;
      for (int pos = 1; pos < s.Length - 1; pos++)
      {
        char c = s[pos];
        if (c == '\\' && pos + 1 < s.Length - 1)
        {
          sb.Append(s[++pos]);
          any = true;
        }
        else if (c == '"')
        {
          if (quoted && s[pos + 1] == '"')
            sb.Append(s[++pos]);
          else
            quoted = !quoted;
          any = true;
        }
        else if (c == ',' && !quoted)
        {
          fields.Add(any ? sb.ToString() : null);
          sb.Length = 0;
          any = false;
        }
        else
        {
          sb.Append(c);
          any = true;
        }
      }
      if (quoted)
        throw new FormatException("Invalid row value: " + text);
      fields.Add(any ? sb.ToString() : null);
      return fields;
    }

    /// <summary>The text form the server accepts; fields are quoted where the server would quote them.</summary>
    public override string ToString()
    {
      StringBuilder sb = new StringBuilder("(");
      for (int i = 0; i < values.Length; i++)
      {
        if (i > 0)
          sb.Append(',');
        object value = values[i];
        if (value == null || value is DBNull)
          continue;
        string text = value is PgSqlRow || value is PgSqlArray ? value.ToString()
          : PgSqlUtils.ParamValueToStr(Encoding.UTF8, rowType.Attributes[i].DbType, value, false, false);
        if (text == null)
          continue;
        bool quote = text.Length == 0;
        foreach (char c in text)
          if (c == '"' || c == '\\' || c == '(' || c == ')' || c == ',' || char.IsWhiteSpace(c))
            quote = true;
        sb.Append(quote ? "\"" + text.Replace("\\", "\\\\").Replace("\"", "\"\"") + "\"" : text);
      }
      return sb.Append(')').ToString();
    }

    public override bool Equals(object obj)
    {
      PgSqlRow other = obj as PgSqlRow;
      if (other == null || other.rowType.Name != rowType.Name || other.values.Length != values.Length)
        return false;
      for (int i = 0; i < values.Length; i++)
        if (!object.Equals(values[i], other.values[i]))
          return false;
      return true;
    }

    public override int GetHashCode()
    {
      return rowType.Name.GetHashCode() ^ values.Length;
    }
  }
}
