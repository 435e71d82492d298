using System.Data;

namespace Devart.Data.PostgreSql
{
  /// <summary>
  /// Holds any cursor object.
  /// </summary>
  public class PgSqlCursor
  {
    private readonly PgSqlConnection m_Connection;
    private string CursorNameEx;
    private bool m_FetchAll;
    private int m_FetchSize;

    internal PgSqlCursor(string cursorName, PgSqlConnection Connection)
    {
      m_Connection = Connection;
      CursorNameEx = cursorName;
      // New cursors fetch all rows by default with no fetch size set.
      m_FetchAll = true;
      m_FetchSize = 0;
    }

    /// <summary>
    /// Gets the <see cref="PgSqlDataReader"/> filled with cursor data.
    /// </summary>
    /// <returns>Returns <see cref="PgSqlDataReader"/> filledw ith cursor data.</returns>    
    public PgSqlDataReader GetDataReader()
    {
      return GetDataReader(CommandBehavior.Default);
    }

    /// <summary>
    /// Gets the <see cref="PgSqlDataReader"/> filled with cursor data.
    /// </summary>
    /// <param name="behavior">Gets the behavior of cursor.</param>
    /// <returns>Returns <see cref="PgSqlDataReader"/> filled with cursor data.</returns>    
    public PgSqlDataReader GetDataReader(CommandBehavior behavior)
    {
      // The cursor is rewound to its start before every fetch, so each call returns all rows again
      // rather than continuing where a previous reader stopped.
      PgSqlCommand rewindCommand = new PgSqlCommand(
          string.Format("MOVE ABSOLUTE 0 IN \"{0}\";", CursorNameEx),
          m_Connection);
      rewindCommand.ExecuteNonQuery();

      // The cursor name is placed inside double quotes, so it is matched case-sensitively and any
      // double quote inside the name is not escaped.
      PgSqlCommand fetchCommand = new PgSqlCommand(
          string.Format("FETCH ALL FROM \"{0}\";", CursorNameEx),
          m_Connection);
      // Fetch settings are copied onto the new command at call time, so changes made after a
      // reader is created do not affect that reader.
      fetchCommand.FetchAll = FetchAll;
      fetchCommand.FetchSize = FetchSize;
      return fetchCommand.ExecuteReader(behavior);
    }

    /// <summary>
    /// Gets the connection.
    /// </summary>    
    public PgSqlConnection Connection
    {
      get
      {
        return m_Connection;
      }
    }

    /// <summary>
    /// Gets the cursor name.
    /// </summary>    
    public string CursorName
    {
      get
      {
        return CursorNameEx;
      }
    }

    /// <summary>
    /// Gets or sets the size of the fetch.
    /// </summary>    
    public int FetchSize
    {
      get
      {
        return m_FetchSize;
      }
      set
      {
        m_FetchSize = value;
      }
    }

    /// <summary>
    /// Gets or sets the whether all records must be returned in response to "FETCH" message.
    /// </summary>    
    public bool FetchAll
    {
      get
      {
        return m_FetchAll;
      }
      set
      {
        m_FetchAll = value;
      }
    }
  }
}
