/*
 * Holds the state of one command run through a PgSqlProtocol: its text, statement name, parameter
 * data and the result sets the protocol stores into it. The protocol calls SetFields,
 * SetColumnCount, SetChunks and SetPagedFields once per result set. Each of those calls also
 * appends to a history list, so entry i of _fieldsList, _rowsList, _columnCounts and
 * _pagedFieldsList describes result set i, and SelectFirstResult and MoveNextChunk copy one entry
 * back into the current fields. Rows are stored either as one byte array per value or, in raw
 * mode, as pairs of an offset/length array and a packed data array. Open runs the command over the
 * simple or extended protocol, and LoadRows pulls further batches. Sequential and cursor modes
 * read columns straight from the stream, and a result made only of cursor columns is reopened name
 * by name with FETCH ALL.
 */
using System;
using System.Collections;
using System.Text;
using Devart.Data.PostgreSql;

internal class Command : IDisposable
{
  #region Private Fields

  /// <summary>
  /// Rows of the current result set. In raw mode it holds two entries per row; otherwise it holds
  /// one entry per value, in row-major order.
  /// </summary>
  private ArrayList _rowsAl;
  private int _columnCount;
  private int _currentOffset;
  private FieldDescriptor[] _rowDescription;
  private FieldDescriptor[] _binaryRowDescription;
  private byte[] _row;
  private int _fetchSize;
  private long _lastResultSize;
  private bool _simpleQuery;
  private bool _hexEncoding;
  private int _currentIndex;
  private string _statementName;
  private byte[][] _rows;
  private string[] _portals;
  private string _commandText;
  private PgSqlProtocol _protocol;
  private const int _protocol_version_20 = 2;
  private bool _skipDispose;
  private bool _disposing;
  private bool _fetchPending;
  private bool _isCursor;
  private ProtocolBuffer _recordBuf;
  private const int _bufferSize = 8192;
  private const int _bufferHeaderSize = 5;
  private bool _cancelable;
  private bool _hasMoreResults;
  private bool _bufferFilled;
  private bool _suspended;
  private bool _readOnlyMode;
  /// <summary>
  /// -1 means no row has been positioned yet; ResetRows and Reset put it back to -1.
  /// </summary>
  private int _position = -1;
  private bool _fetchAll = true;
  /// <summary>
  /// The four lists below are kept index-aligned, one entry per result set, and _currentIndex
  /// points into them.
  /// </summary>
  private ArrayList _fieldsList = new ArrayList();
  private ArrayList _pagedFieldsList = new ArrayList();
  private ArrayList _rowsList = new ArrayList();
  private ArrayList _columnCounts = new ArrayList();
  private bool _connected = true;
  #endregion

  #region .Ctors

  public Command(PgSqlProtocol protocol) : this(protocol, null, true, false)
  {
  }

  public Command(PgSqlProtocol protocol, string commandText) : this(protocol, commandText, true, false)
  {
  }

  public Command(PgSqlProtocol protocol, string commandText, bool fetchAll) : this(protocol, commandText, fetchAll, false)
  {
  }

  /// <summary>
  /// The command registers itself with the protocol as the current one before its text is stored,
  /// so the protocol can reach it from the start.
  /// </summary>
  public Command(PgSqlProtocol protocol, string commandText, bool fetchAll, bool simpleQuery)
  {
    if (protocol == null)
      throw new ArgumentNullException("protocol");
    _protocol = protocol;
    _fetchAll = fetchAll;
    _simpleQuery = simpleQuery;
    GetProtocol().SetCurrentCommand(this);
    _commandText = commandText;
  }

  #endregion

  #region Destructors and IDispose implementation

  ~Command()
  {
    ReleaseResources(false);
  }

  public void Dispose()
  {
    ReleaseResources(true);
  }

  /// <summary>
  /// disposing is true from Dispose and false from the finalizer. Only the Dispose path drains rows
  /// and calls Finish.
  /// </summary>
  public void ReleaseResources(bool disposing)
  {
    // In sequential mode with a row still in the stream, the remaining rows are read off before
    // anything else is done.
    if (disposing && _pendingRow)
      FinishStream();
    // Open sets _skipDispose, so the first release after Open only clears the flag and returns. A
    // disconnected command does nothing here.
    if (_skipDispose || !IsConnected())
    {
      _skipDispose = false;
      return;
    }

    // _disposing lets the body run once; IsClosing reports it.
    if (_disposing == false)
    {
      if (disposing)
      {
        if (IsCursorMode())
        {
          try
          {
            // Remaining cursor-mode results are read through until TryAdvance returns false.
            while (TryAdvance()){}
          }
          catch(PgSqlException e)
          {
            // Errors with code "57014" are swallowed only when the command is cancelable; every
            // other error is rethrown.
            if (!IsCancelable() || e.Error.ErrorCode != "57014")
              throw;
          }
        }
        GetProtocol().Finish(GetThis());
      }
      else
      {
        // On the finalizer path no network calls are made; a non-empty cursor name is only handed
        // to AddNotice.
        if (!String.IsNullOrEmpty(GetCursorName()))
          GetProtocol().AddNotice(GetCursorName());
      }
      _disposing = true;
    }
  }

  #endregion

  #region Property Accessors

  public int GetPosition()
  {
    return _position;
  }

  public void SetPosition(int value)
  {
    _position = value;
  }

  public bool IsSuspended()
  {
    return _suspended;
  }

  public void SetSuspended(bool value)
  {
    _suspended = value;
    // A suspended portal has more rows for the next fetch.
    _fetchPending = value;
  }

  public bool IsReadOnlyMode()
  {
    return _readOnlyMode;
  }

  public void SetReadOnlyMode(bool value)
  {
    _readOnlyMode = value;
  }

  /// <summary>
  /// In raw mode every row takes two entries, so 6 entries give 3 rows. Otherwise the row count is
  /// entries divided by columns, so 12 entries with 4 columns give 3 rows. Zero columns give 0
  /// instead of dividing by zero.
  /// </summary>
  public int GetRowCount()
  {
    if (HasBinaryChunkPairs())
    {
      if (_columnCount != 0 && _rowsAl != null)
        return _rowsAl.Count / 2;
      return 0;
    }

    if (_columnCount != 0 && _rowsAl != null)
      return _rowsAl.Count / _columnCount;
    return 0;
  }

  public int GetColumnCount()
  {
    return _columnCount;
  }

  /// <summary>
  /// Every call appends to _columnCounts, so it must be called once per result set to stay aligned
  /// with the other history lists.
  /// </summary>
  public void SetColumnCount(int value)
  {
    _columnCount = value;
    _columnCounts.Add(_columnCount);
  }

  public FieldDescriptor[] GetFields()
  {
    return _rowDescription;
  }

  public void SetFields(FieldDescriptor[] value)
  {
    _rowDescription = value;
    _fieldsList.Add(_rowDescription);
  }

  public string GetCommandText()
  {
    return _commandText;
  }

  public void SetCommandText(string value)
  {
    _commandText = value;
  }

  public int GetCurrentIndex()
  {
    return _currentIndex;
  }

  public long GetLastResultSize()
  {
    return _lastResultSize;
  }

  public void SetLastResultSize(long value)
  {
    _lastResultSize = value;
  }

  public byte[][] GetRawRows()
  {
    return _rows;
  }

  public void SetRawRows(byte[][] value)
  {
    _rows = value;
  }

  public PgSqlProtocol GetProtocol()
  {
    return _protocol;
  }

  public bool IsAutoFetch()
  {
    return _fetchAll;
  }

  public void SetAutoFetch(bool value)
  {
    _fetchAll = value;
  }

  public int GetBatchSize()
  {
    return _fetchSize;
  }

  public void SetBatchSize(int value)
  {
    _fetchSize = value;
  }

  public bool IsForceSimpleQuery()
  {
    return _simpleQuery;
  }

  public void SetForceSimpleQuery(bool value)
  {
    _simpleQuery = value;
  }

  public bool IsCancelable()
  {
    return _cancelable;
  }

  public void SetCancelable(bool value)
  {
    _cancelable = value;
  }

  public bool IsConnected()
  {
    return _connected;
  }

  public void SetConnected(bool value)
  {
    _connected = value;
  }

  /// <summary>
  /// The simple-query path is taken when it is forced or when the protocol speaks version 2.0.
  /// </summary>
  public bool UsesSimpleQuery()
  {
    return _simpleQuery || GetProtocol().GetProtocolVersion() == ProtocolVersion.Ver20;
  }

  public bool HasNoRows()
  {
    // In sequential mode the command is empty once no row is left pending in the stream.
    if (_sequential)
      return !_pendingRow;
    if (IsCursorMode())
      return (GetProtocol().State() != MessageType.Ready && GetProtocol().State() != MessageType.Active) || _hasMoreResults;
    return _rowsAl == null || _rowsAl.Count == 0;
  }

  public bool IsCursorMode()
  {
    return _isCursor;
  }

  public void SetCursorMode(bool value)
  {
    _isCursor = value;
  }

  public bool IsHexEncoding()
  {
    return _hexEncoding;
  }

  public void SetHexEncoding(bool value)
  {
    _hexEncoding = value;
  }

  #endregion

  #region Internal Property accessors

  internal bool HasBinaryChunkPairs()
  {
    return _rawMode;
  }

  internal string GetCursorName()
  {
    return _statementName;
  }

  internal void SetCursorName(string value)
  {
    _statementName = value;
  }

  internal int GetResultOffset()
  {
    return _currentOffset;
  }

  internal void SetResultOffset(int value)
  {
    _currentOffset = value;
  }

  internal FieldDescriptor[] GetPagedFields()
  {
    return _binaryRowDescription;
  }

  internal void SetPagedFields(FieldDescriptor[] value)
  {
    _binaryRowDescription = value;
    _pagedFieldsList.Add(_binaryRowDescription);
  }

  internal ArrayList GetChunks()
  {
    return _rowsAl;
  }

  internal void SetChunks(ArrayList value)
  {
    _rowsAl = value;
    _rowsList.Add(_rowsAl);
  }

  internal byte[] GetBinaryBuffer()
  {
    return _row;
  }

  internal void SetBinaryBuffer(byte[] value)
  {
    _row = value;
  }

  internal bool IsBufferFilled()
  {
    return _bufferFilled;
  }

  internal void SetBufferFilled(bool value)
  {
    _bufferFilled = value;
  }

  private Command GetThis()
  {
    return this;
  }

  #endregion

  #region Public Methods

  public void Open()
  {
    // This makes the next ReleaseResources call a no-op.
    _skipDispose = true;
    // When cursor names are cached the row history is kept, because MoveNextChunk indexes the
    // result sets that each FETCH appends.
    if (_portals == null)
      ResetRows();

    if (UsesSimpleQuery())
    {
      if (_portals == null)
        ClearFields();
      GetProtocol().Execute(GetThis(), true);
    }
    else
    {
      GetProtocol().BindAndExecute(GetThis());
    }

    // With several result sets recorded, the current fields are pointed at the first one.
    SelectFirstResult();
    if (_sequential)
      _recordBuf = new ProtocolBuffer(_bufferSize, GetProtocol().GetEncoding());
    if (IsCursorMode())
    {
      _recordBuf = new ProtocolBuffer(_bufferSize, GetProtocol().GetEncoding());
      // More than one recorded field set means later result sets follow the current one.
      _hasMoreResults = _fieldsList.Count > 1;
    }
  }

  public void Prepare()
  {
    // The name joins the sum of the absolute text hash and this object's hash with the tick count.
    // For example, a sum of 123 and a tick count of 4567 give "1234567".
    _statementName = string.Concat(Math.Abs(GetCommandText().GetHashCode()) + GetHashCode(), Environment.TickCount.ToString());
    GetProtocol().PrepareStatement(GetThis());
  }

  public void Release()
  {
    // The statement is released only on the extended path and only while IsConnected is false;
    // afterwards the flag is set back to true.
    if (!UsesSimpleQuery() && !IsConnected())
    {
      GetProtocol().ReleaseStatement(GetThis());
      SetConnected(true);
    }
  }

  /// <summary>
  /// In the pair layout, entry row*2 is that offset/length array and entry row*2+1 is the data.
  /// Otherwise each value is its own array at row*_columnCount+column, and a null entry comes back as
  /// null with length 0.
  /// </summary>
  public byte[] GetChunk(int row, int column, out int offset, out int length)
  {
    offset = 0;
    length = 0;
    if (_rowsAl == null)
      return null;

    if (HasBinaryChunkPairs())
    {
      int entry = row * 2;

      int[] i = (int[])_rowsAl[entry];

      byte[] b = (byte[])_rowsAl[entry + 1];

      // For example, with 3 columns, column 1 has its offset at i[1] and its length at i[4].
      offset = i[column];
      length = i[column + _columnCount];

      return b;
    }

    byte[] value = (byte[])_rowsAl[row * _columnCount + column];

    if (value == null)
    {
      length = 0;
      return null;
    }
    length = value.Length;
    return value;
  }

  /// <summary>
  /// Applies only to the extended-protocol path without auto-fetch. Otherwise it returns false.
  /// </summary>
  public bool LoadRows()
  {
    if (UsesSimpleQuery() || IsAutoFetch())
      return false;

    // With cached cursor names only the current row list is emptied, so earlier result sets stay
    // in the history.
    if (_portals == null)
      ResetRows();
    else
      GetChunks().Clear();

    // A suspended portal is asked for its next batch, and the flag is cleared first.
    if (HasPendingFetch())
    {
      _fetchPending = false;
      GetProtocol().FetchNextBatch(GetThis());
      SelectFirstResult();
    }

    // In cursor mode the result is the protocol state, not the buffered row count.
    if (IsCursorMode())
      return GetProtocol().State() == MessageType.Ready;
    return GetRowCount() > 0;
  }

  public FieldDescriptor[] GetCurrentFields()
  {
    return _rowDescription;
  }

  public FieldDescriptor GetField(int index)
  {
    return _rowDescription[index];
  }

  public FieldDescriptor[] GetSavedFields()
  {
    return _binaryRowDescription;
  }

  public FieldDescriptor GetSavedField(int index)
  {
    return _binaryRowDescription[index];
  }

  public int GetFieldHistoryCount()
  {
    return _fieldsList.Count;
  }

  public bool HasPendingFetch()
  {
    return !IsAutoFetch() && _fetchPending;
  }

  public void SetFetchPending(bool value)
  {
    _fetchPending = value;
  }

  public bool MoveNextChunk()
  {
    // With cached names, moving on opens the next cursor, which appends its result set to the
    // history lists.
    if (_portals != null)
    {
      if (!FetchCursorResult(_currentIndex + 1))
        return false;
    }
    else
    {
      // The move stops at the last entry of either history list.
      if (_fieldsList.Count == 0 || _currentIndex == _fieldsList.Count - 1 || _currentIndex == _rowsList.Count - 1)
        return false;
    }

    _currentIndex++;

    _rowDescription = (FieldDescriptor[])_fieldsList[_currentIndex];
    _rowsAl = (ArrayList)_rowsList[_currentIndex];
    _columnCount = (int)_columnCounts[_currentIndex];
    // Paged fields may have fewer entries than result sets; a missing entry leaves the paged
    // fields null.
    if (_pagedFieldsList.Count > _currentIndex)
      _binaryRowDescription = (FieldDescriptor[])_pagedFieldsList[_currentIndex];
    else
      _binaryRowDescription = null;

    if (IsCursorMode())
      _hasMoreResults = _currentIndex < _fieldsList.Count - 1;

    return true;
  }

  public bool IsChunkNull(int index)
  {
    return _rowsAl[index] == null;
  }

  public bool IsValueNull(int row, int index)
  {
    if (HasBinaryChunkPairs())
    {
      int entry = row * 2;

      int[] i = (int[])_rowsAl[entry];

      // A negative stored length marks NULL. SplitBinaryRows keeps the length exactly as read.
      return i[index + _columnCount] < 0;
    }

    return _rowsAl[(row * _columnCount + index)] == null;
  }

  public bool CacheCursorNames()
  {
    // This runs once, only for an auto-fetch result that HasOnlyRefCursors accepts.
    if (!HasOnlyRefCursors() || _portals != null)
      return false;

    int offset = 0, len = 0;
    byte[] data = null;

    // Names are stored in row-major order: with 2 rows and 2 columns, row 1 column 0 goes to index
    // 2. NULL values leave a null entry.
    _portals = new string[GetColumnCount() * GetRowCount()];

    for (int i = 0; i < GetRowCount(); i++)
    {
      for (int j = 0; j < GetColumnCount(); j++)
      {
        data = GetChunk(i, j, out offset, out len);
        if (data != null)
          _portals[i * GetColumnCount() + j] = ValueReaderBase.GetString(data, offset, len, GetProtocol().GetEncoding());
      }
    }

    // Reset also clears the command text and all history, and _currentIndex -1 makes the first
    // MoveNextChunk fetch portal 0.
    Reset();
    _currentIndex = -1;
    return true;
  }

  public string[] BuildFetchQueries()
  {
    if (_portals == null || _portals.Length == 0)
      return new string[0];
    string[] result = new string[_portals.Length];
    for (int index = 0; index < _portals.Length; index++)
    {
      if (_portals[index] != null)
      {
        // Embedded quotes are doubled, so the name a"b gives FETCH ALL FROM "a""b";.
        result[index] = string.Format("FETCH ALL FROM \"{0}\";", _portals[index].Replace("\"", "\"\""));
      }

      else
      {
        result[index] = null;
      }
    }
    return result;
  }

  public byte[] ReadBinaryChunk(int count, out int length)
  {
    length = 0;

    // A count of -1 is a NULL value and yields null with length 0.
    if (count == -1)
      return null;
    int len;
    byte[] buf = null;
    // A value larger than the record buffer gets a fresh array; otherwise the array from
    // _recordBuf.GetBuffer() is reused for this read.
    if (count > _recordBuf.Capacity)
    {
      buf = new byte[count];
    }
    else
    {
      buf = _recordBuf.GetBuffer();
    }
    length = GetProtocol().ReadBytes(buf, 0, count, out len);
    return buf;
  }

  public int ConsumeRowCount()
  {
    int res = GetProtocol().ReadNextColumnLength();
    // The protocol's -2 is reported as -1, the same value ReadColumnLength gives for NULL.
    if (res == -2)
      res = -1;
    _recordBuf.Clear();
    return res;
  }

  /// <summary>
  /// Each step reads one column length through ConsumeRowCount and clears the record buffer.
  /// </summary>
  public void SkipRows(int n)
  {
    while (n-- > 0)
      ConsumeRowCount();
  }

  /// <summary>
  /// On the simple-query path the text-form bytes are decoded as hex or escape form. The loop ends when
  /// count bytes are produced or the stream reports nothing left.
  /// </summary>
  public int ReadBytes(byte[] buffer, int index, int count)
  {
    int sink;
    if (!UsesSimpleQuery())
      return GetProtocol().ReadBytes(buffer, index, count, out sink);

    int total = 0;
    bool next = true;
    int len = 0;
    int read = 0;
    sink = 0;

    while (next)
    {
      // Five bytes are reserved before every refill; the rest of the capacity after End is filled
      // from the stream.
      _recordBuf.ReserveSpace(5);
      len = _recordBuf.End;
      read = GetProtocol().ReadBytes(_recordBuf.GetBuffer(), len, _recordBuf.Capacity - len, out sink);
      _recordBuf.SetRange(_recordBuf.Offset, len + read);
      if (IsHexEncoding())
        read = PgSqlUtils.HexBinaryStringToBytes(_recordBuf, buffer, index, count);
      else
        read = PgSqlUtils.EscapedBinaryStringToBytes(_recordBuf, buffer, index, count);
      index += read;
      count -= read;
      total += read;
      // The loop stops when count bytes were produced or the protocol's out value from the last
      // read is zero.
      next = (0 < count) && (sink > 0);
    }
    return total;
  }

  public int ReadChars(char[] buffer, int index, int count, out int bufSize)
  {
    int total = 0;
    bool next = true;
    int len = 0;
    int read = 0;

    bufSize = 0;
    while (next)
    {
      // The buffer is refilled only after its contents are used up. bufSize reports the offset it
      // had just before that refill.
      if (_recordBuf.Position >= _recordBuf.Count)
      {
        bufSize = _recordBuf.Offset;
        _recordBuf.ReserveSpace(5);
        len = _recordBuf.End;
        int sink;
        read = GetProtocol().ReadBytes(_recordBuf.GetBuffer(), len, _recordBuf.Capacity - len, out sink);
        _recordBuf.SetRange(0, len + read);
        _recordBuf.Reset();

        // The loop ends when the stream gave nothing and the buffer is empty.
        if (sink == 0 && _recordBuf.Count == 0)
          break;
      }
      // A null buffer means skipping: characters are passed over, not copied, and total stays 0.
      if (buffer != null)
      {
        read = _recordBuf.ReadChars(buffer, index, count);
        count -= read;
        index += read;
        total += read;
      }
      else
      {
        count -= _recordBuf.Skip(count);
      }

      next = (count > 0) && (_recordBuf.Count > 0);
    }
    return total;
  }

  public int SkipBinary(int n, out int bytesSkipped)
  {
    if (!UsesSimpleQuery())
    {
      bytesSkipped = GetProtocol().SkipBytes(n);
      return bytesSkipped;
    }

    if (IsHexEncoding())
    {
      // Hex text uses two characters per byte. Without a record buffer, 2 more characters are
      // skipped and subtracted, so n=10 skips 22 and returns 10.
      if (_recordBuf == null)
      {
        bytesSkipped = GetProtocol().SkipBytes(n * 2 + 2);
        return (bytesSkipped - 2) / 2;
      }

      // With a record buffer, n=10 skips 20 characters and returns 10.
      bytesSkipped = GetProtocol().SkipBytes(n * 2);
      return bytesSkipped / 2;
    }

    bytesSkipped = 0;
    int total = 0;
    int sink = 0;

    int len = 0;
    int read = 0;
    bool next = true;

    while (next)
    {
      _recordBuf.ReserveSpace(5);
      len = _recordBuf.End;
      read = GetProtocol().ReadBytes(_recordBuf.GetBuffer(), len, _recordBuf.Capacity - len, out sink);
      _recordBuf.SetRange(0, len + read);
      // Escape-form text is decoded into a null target only to count bytes, up to n minus those
      // already counted.
      total += PgSqlUtils.EscapedBinaryStringToBytes(_recordBuf, null, 0, n - total);
      bytesSkipped += (_recordBuf.End - _recordBuf.Start);
      next = total < n && sink > 0;
    }
    return total;
  }

  public int SkipText(int n)
  {
    // For any encoding other than UTF-8 the protocol skips n bytes directly. UTF-8 characters vary
    // in width, so they are counted through ReadChars with no target buffer.
    if (GetProtocol().GetEncoding() != Encoding.UTF8)
      return GetProtocol().SkipBytes(n);

    int bufSize = 0;
    return ReadChars(null, 0, n, out bufSize);
  }

  public bool TryAdvance()
  {
    // Outside the Ready state there is nothing to advance over, and false is returned.
    if (GetProtocol().State() == MessageType.Ready)
    {
      GetProtocol().SkipRemainingColumns();
      int resultCountBefore = GetFieldHistoryCount();
      GetProtocol().Sync(false);
      // If Sync recorded a new result set, the reader has reached a result boundary and reports
      // false.
      if (GetFieldHistoryCount() > resultCountBefore)
        return false;
      return GetProtocol().State() == MessageType.Ready;
    }
    return false;
  }

  #endregion

  #region Private Methods

  private bool HasOnlyRefCursors()
  {
    if (!IsAutoFetch())
      return false;

    // The check requires auto-fetch, exactly one recorded result set, at least one row and one
    // column, and a TypeId of 1790 in every column.
    if (GetFieldHistoryCount() == 1 && GetRowCount() > 0 && GetColumnCount() > 0)
    {
      for (int i = 0; i < GetColumnCount(); i++)
      {
        if (_rowDescription[i].TypeId != 1790)
          return false;
      }
      return true;
    }
    return false;
  }

  private bool FetchCursorResult(int index)
  {
    // An index past the cached names ends the result sequence.
    if (_portals.Length - 1 < index)
      return false;

    string cursor = _portals[index];
    if (cursor != null)
    {
      _commandText = string.Format("FETCH ALL FROM \"{0}\";", cursor.Replace("\"", "\"\""));
      // On the extended path a fresh statement name is prepared for each FETCH.
      if (!UsesSimpleQuery())
        Prepare();
      Open();
    }
    else
    {
      // A null name still appends an empty result set, so the history lists stay aligned with the
      // name indices.
      _rowsList.Add(new ArrayList());
      _fieldsList.Add(new FieldDescriptor[0]);
      _columnCounts.Add(0);
      _pagedFieldsList.Add(new FieldDescriptor[0]);
    }
    return true;
  }

  #endregion

  #region Internal Methods

  /// <summary>
  /// buffer holds len columns, each a 4-byte big-endian length followed by that many bytes. Offsets
  /// go to slots 0..len-1 and lengths to len..2len-1. For example, columns of length 3 and -1 give
  /// a 3-byte data array and {0,0,3,-1}.
  /// </summary>
  internal void SplitBinaryRows(byte[] buffer, int len, ArrayList columns)
  {
    int[] offsetsAndLengths = new int[len * 2];
    // Subtracting the 4-byte length headers leaves exactly the room needed for the values.
    byte[] data = new byte[buffer.Length - (len * 4)];
    int readPosition = 0;

    int dataOffset = 0;
    for (int i = 0; i < len; i++)
    {
      var length = PgSqlBinaryConverter.ReadBigEndianInt32(buffer, readPosition);
      offsetsAndLengths[i + len] = length;

      readPosition += 4;
      if (length > 0)
      {
        System.Buffer.BlockCopy(buffer, readPosition, data, dataOffset, length);
        offsetsAndLengths[i] = dataOffset;
        readPosition += length;
        dataOffset += length;
      }
    }

    columns.Add(offsetsAndLengths);
    columns.Add(data);
  }

  #endregion

  #region Private Methods

  private void SelectFirstResult()
  {
    // With a single entry the current fields already match it, because each setter assigns both
    // the current field and the list, so only several entries need selecting.
    if (_fieldsList.Count > 1)
    {
      _rowDescription = (FieldDescriptor[])_fieldsList[0];
    }
    if (_pagedFieldsList.Count > 1)
    {
      _binaryRowDescription = (FieldDescriptor[])_pagedFieldsList[0];
    }
    if (_rowsList.Count > 1)
    {
      _rowsAl = (ArrayList)_rowsList[0];
    }
    if (_columnCounts.Count > 1)
    {
      _columnCount = (int)_columnCounts[0];
    }
  }

  /// <summary>
  /// The row history and the current list are cleared, but field descriptions and column counts are
  /// kept.
  /// </summary>
  private void ResetRows()
  {
    if (_rowsAl != null)
      _rowsAl.Clear();
    _position = -1;
    _currentIndex = 0;

    _rowsList.Clear();
  }

  #endregion

  /// <summary>
  /// Everything is cleared, including the command text and the field and paged histories, so the
  /// next result set becomes entry 0.
  /// </summary>
  internal void Reset()
  {
    if (_rowsAl != null)
      _rowsAl.Clear();

    _binaryRowDescription = null;
    _row = null;
    _rows = null;
    _commandText = null;
    _columnCount = 0;
    _currentOffset = 0;
    _position = -1;
    _currentIndex = 0;

    _pagedFieldsList.Clear();
    _rowsList.Clear();
    ClearFields();
    _hasMoreResults = false;
  }

  internal void ClearFields()
  {
    _rowDescription = null;
    _fieldsList.Clear();
    _columnCounts.Clear();
  }

  #region Members the protocol handler, the command and the reader call

  private FieldDescriptor[] _paramFields;
  private int _paramCount;
  private byte[][] _paramValues;
  private bool _rawMode;
  private bool _implicitPrepare;
  private bool _active;
  private bool _cancelled;
  private bool _noData;
  private bool _ready;
  private bool _hasMoreRows;
  private int _rowsAffected = -1;
  private long _lastInsertedOid;

  /// <summary>
  /// Execute marks the command active before running Open.
  /// </summary>
  public void Execute() { _active = true; Open(); }
  public void FastExecute() { Prepare(); }
  public bool Fetch() { return LoadRows(); }
  public bool NextResult() { return MoveNextChunk(); }
  public bool IsActive() { return _active; }
  public bool IsEmpty() { return HasNoRows(); }
  public bool IsFetchAll() { return IsAutoFetch(); }
  public bool GetFetchAll() { return IsAutoFetch(); }
  public int GetFetchSize() { return GetBatchSize(); }
  public void SetFetchSize(int value) { SetBatchSize(value); }
  public int GetFieldCount() { return GetColumnCount(); }
  public void SetFieldCount(int value) { SetColumnCount(value); }
  public ArrayList GetRows() { return GetChunks(); }
  public void SetRows(ArrayList value) { SetChunks(value); }
  public string GetStatementName() { return GetCursorName(); }
  public void SetStatementName(string value) { SetCursorName(value); }
  public int GetResultIndex() { return GetCurrentIndex(); }
  public string GetPlan() { return GetCommandText(); }
  public void SetSql(string value) { SetCommandText(value); }
  public bool IsDelayedPrepareState() { return UsesSimpleQuery(); }
  public void SetUnpreparedExecute(bool value) { SetForceSimpleQuery(value); }
  public bool UsesLegacyProtocol() { return GetProtocol().GetProtocolVersion() == ProtocolVersion.Ver20; }

  public bool GetRawMode() { return _rawMode; }
  /// <summary>A raw row is split into its offset/length array and its packed data.</summary>
  public void AddRawRow(byte[] row, int fieldCount, ArrayList rows) { SplitBinaryRows(row, fieldCount, rows); }
  public bool GetAdjustErrorPosition() { return false; }
  public bool IgnoresErrors() { return false; }

  /// <summary>A statement prepared only for one execution is closed when its rows are read.</summary>
  public void SetImplicitPrepare(bool value) { _implicitPrepare = value; }
  public bool GetAutoUnprepare() { return _implicitPrepare; }
  public bool GetKeepPrepared() { return !_implicitPrepare; }
  /// <summary>
  /// The command counts as completed unless the protocol is in the PortalSuspended state.
  /// </summary>
  public bool GetIsCompleted() { return GetProtocol().State() != MessageType.PortalSuspended; }

  public FieldDescriptor[] GetParameterFields() { return _paramFields; }
  public void SetParameterFields(FieldDescriptor[] value) { _paramFields = value; }
  public FieldDescriptor[] GetParamsDescription() { return _paramFields; }
  public FieldDescriptor[] GetParamDescriptions() { return _paramFields; }
  public int GetParameterCount() { return _paramCount; }
  public void SetParameterCount(int value) { _paramCount = value; }
  public byte[][] GetParameterValues() { return _paramValues; }
  public void SetParams(byte[][] value) { _paramValues = value; }

  public bool IsCancelled() { return _cancelled; }
  public void SetCancelled(bool value) { _cancelled = value; }
  public bool IsClosing() { return _disposing; }
  public void SetNoData(bool value) { _noData = value; }
  public void SetReady(bool value) { _ready = value; }
  public void SetHasMoreRows(bool value) { _hasMoreRows = value; }
  /// <summary>
  /// The first value replaces the initial -1 and later values add up: 5 and then 3 give 8.
  /// </summary>
  public void SetRowsAffected(int value) { _rowsAffected = _rowsAffected < 0 ? value : _rowsAffected + value; }
  public int GetRecordsAffected() { return _rowsAffected; }
  public void SetLastInsertedOid(long value) { _lastInsertedOid = value; }
  public long LastInsertOid() { return _lastInsertedOid; }

  public void SetNullMask(byte[] value) { }
  public void SetFastUpdate(bool value) { }
  public void SetPrefetch(bool value) { }
  public void SetUseCursorStatement(bool value) { }
  public bool HasStatements() { return false; }
  public string[] GetStatements() { return null; }

  /// <summary>NULL comes back with length -1.</summary>
  public byte[] GetColumn(int row, int column, out int offset, out int length)
  {
    byte[] value = GetChunk(row, column, out offset, out length);
    // In raw mode a NULL keeps its negative length from the offset/length array.
    if (value == null && !HasBinaryChunkPairs())
      length = -1;
    return value;
  }

  // Sequential access: the protocol stops at each DataRow and leaves its columns in the stream;
  // the reader takes them one by one (length, then data), and the next row is read on demand.
  private bool _sequential;
  private bool _pendingRow;

  public void SetSequentialAccess(bool value) { _sequential = value; }
  public bool GetSkipRows() { return _sequential; }
  public void SetPendingRow(bool value) { _pendingRow = value; }

  /// <summary>Drops the rest of the current row and reads on to the next row (true) or the end.</summary>
  public bool MoveToNextRow()
  {
    if (!_sequential || !_pendingRow)
      return false;
    GetProtocol().SkipRemainingColumns();
    _pendingRow = false;
    // The result is whatever _pendingRow holds after Sync, so it is true only if Sync marked
    // another row as pending.
    GetProtocol().Sync(false);
    return _pendingRow;
  }

  private void FinishStream()
  {
    while (MoveToNextRow())
    {
    }
  }

  /// <summary>The length of the next column of the row: -1 for NULL.</summary>
  public int ReadColumnLength()
  {
    int length = GetProtocol().ReadNextColumnLength();
    return length == -2 ? -1 : length;
  }

  public byte[] ReadColumn(int length, out int offset)
  {
    offset = 0;
    if (length < 0)
      return null;
    // Each column is read into a new array of its own, and the offset is always 0.
    byte[] data = new byte[length];
    int remaining;
    GetProtocol().ReadBytes(data, 0, length, out remaining);
    return data;
  }

  public void SkipColumns(int count)
  {
    // Each step reads one column length, as SkipRows does, but without clearing the record buffer.
    for (int i = 0; i < count; i++)
      GetProtocol().ReadNextColumnLength();
  }

  public int SkipBytes(int count, out int skipped) { return SkipBinary(count, out skipped); }
  public int SkipChars(int count) { return SkipText(count); }

  #endregion
}
