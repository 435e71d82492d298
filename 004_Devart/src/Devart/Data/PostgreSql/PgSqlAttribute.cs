using System;
using System.Collections;
using System.Collections.Generic;

namespace Devart.Data.PostgreSql
{
  /// <summary>
  /// One attribute (field) of a composite type.
  /// </summary>
  public class PgSqlAttribute
  {
    internal PgSqlType type;
    private readonly string name;
    private readonly int typeOid;
    private readonly PgSqlType elementType;
    private readonly PgSqlRowType rowType;

    internal PgSqlAttribute(string name, PgSqlType type, int typeOid, PgSqlType elementType, PgSqlRowType rowType)
    {
      this.name = name;
      this.type = type;
      this.typeOid = typeOid;
      this.elementType = elementType;
      this.rowType = rowType;
    }

    public string Name { get { return name; } }

    public string AttributeName { get { return name; } }

    public PgSqlType DbType { get { return type; } }

    internal PgSqlType InternalDbType { get { return type; } }

    /// <summary>The element type of an array attribute.</summary>
    public PgSqlType ElementType { get { return elementType; } }

    public int TypeOid { get { return typeOid; } }

    /// <summary>The composite type of the attribute, or null when it is not composite.</summary>
    public PgSqlRowType RowType { get { return rowType; } }

    /// <summary>Whether timestamptz values map to DateTimeOffset; the driver maps them to DateTime.</summary>
    public bool AllowDateTimeOffset { get { return false; } }
  }

  /// <summary>
  /// The attributes of a composite type in their declared order.
  /// </summary>
  public class PgSqlAttributeCollection : IEnumerable
  {
    private readonly List<PgSqlAttribute> items = new List<PgSqlAttribute>();

    internal void Add(PgSqlAttribute attribute)
    {
      items.Add(attribute);
    }

    public int Count { get { return items.Count; } }

    public PgSqlAttribute this[int index] { get { return items[index]; } }

    /// <summary>The attribute of that name (ordinal case first), or null.</summary>
    public PgSqlAttribute this[string name]
    {
      get
      {
        int index = IndexOf(name);
        return index < 0 ? null : items[index];
      }
    }

    public int IndexOf(string name)
    {
      int index = items.FindIndex(a => a.Name == name);
      return index >= 0 ? index : items.FindIndex(a => string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    public int IndexOf(PgSqlAttribute attribute)
    {
      return items.IndexOf(attribute);
    }

    public IEnumerator GetEnumerator()
    {
      return items.GetEnumerator();
    }
  }
}
