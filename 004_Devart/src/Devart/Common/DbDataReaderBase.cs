using System;
using System.Collections;
using System.Data;
using System.Data.Common;

namespace Devart.Common
{
  /// <summary>
  /// Base of the provider's data reader: the open/closed state, the command behavior, ordinal
  /// lookup and the members every reader answers the same way.
  /// </summary>
  public abstract class DbDataReaderBase : DbDataReader
  {
    protected bool closed = true;
    private readonly CommandBehavior behavior;

    protected DbDataReaderBase(CommandBehavior behavior)
    {
      this.behavior = behavior;
    }

    protected CommandBehavior CommandBehavior
    {
      get { return behavior; }
    }

    protected bool IsCommandBehavior(CommandBehavior condition)
    {
      return (behavior & condition) == condition;
    }

    protected void AssertReaderIsOpen(string method)
    {
      if (closed)
        throw new InvalidOperationException(string.Format(MessageResources.GetString("DataReaderClosed"), method));
    }

    protected void AssertReaderHasData()
    {
      if (!IsValidRow)
        throw new InvalidOperationException(MessageResources.GetString("DataReaderNoData"));
    }

    /// <summary>
    /// Whether the reader stands on a row.
    /// </summary>
    protected abstract bool IsValidRow { get; }

    /// <summary>
    /// Whether the last Read went past the final row.
    /// </summary>
    public abstract bool EndOfData { get; }

    public override bool IsClosed
    {
      get { return closed; }
    }

    public override int Depth
    {
      get { return 0; }
    }

    /// <summary>
    /// Checked by every Read: the reader must be open.
    /// </summary>
    public override bool Read()
    {
      AssertReaderIsOpen("Read");
      return false;
    }

    public override bool NextResult()
    {
      AssertReaderIsOpen("NextResult");
      return false;
    }

    public override object this[int ordinal]
    {
      get { return GetValue(ordinal); }
    }

    public override object this[string name]
    {
      get { return GetValue(GetOrdinal(name)); }
    }

    /// <summary>
    /// Exact name first, then the first name equal ignoring case.
    /// </summary>
    public override int GetOrdinal(string name)
    {
      AssertReaderIsOpen("GetOrdinal");
      int count = FieldCount;
      for (int i = 0; i < count; i++)
        if (GetName(i) == name)
          return i;
      for (int i = 0; i < count; i++)
        if (string.Equals(GetName(i), name, StringComparison.InvariantCultureIgnoreCase))
          return i;
      throw new IndexOutOfRangeException(name);
    }

    public override bool IsDBNull(int ordinal)
    {
      object value = GetValue(ordinal);
      return value == null || value is DBNull;
    }

    public virtual DateTimeOffset GetDateTimeOffset(int ordinal)
    {
      object value = GetValue(ordinal);
      if (value is DateTime)
        return new DateTimeOffset((DateTime)value);
      return (DateTimeOffset)value;
    }

    public override IEnumerator GetEnumerator()
    {
      return new DbEnumerator(this, IsCommandBehavior(CommandBehavior.CloseConnection));
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
        Close();
    }
  }
}
