using System;
using Devart.Common;
using System.Data.SqlTypes;
using System.IO;

namespace Devart.Data.PostgreSql
{
  /// <summary>
  /// Class for working with PostgreSQL large objects.
  /// </summary>
  public class PgSqlLargeObject : Stream, IDisposable, INullable
  {
    /// <summary>
    /// Each server read or write call moves at most this many bytes, so larger buffers are split
    /// into several calls.
    /// </summary>
    private static int MAX_READ_WRITE_LENGTH = 65535;

    /// <summary>
    /// Represents a null value of the PgSqlLargeObject class.
    /// </summary>
    public static readonly PgSqlLargeObject Null = new PgSqlLargeObject(null, 0);

    private PgSqlConnection m_connection;
    private int m_oid;
    private int m_fd;
    private long m_position;
    private bool m_cached;
    private bool m_cacheIsTouched;
    private MemoryStream m_cache;
    private bool m_isOpen;

    /// <summary>
    /// Initializes a new instance of the <see cref="PgSqlLargeObject"/> class.
    /// </summary>
    /// <param name="connection">Connection to use in this instance.</param>
    /// <remarks>
    /// You need to call <see cref="Create()"/> before any other methods.
    /// </remarks>
    public PgSqlLargeObject(PgSqlConnection connection)
    {
      m_connection = connection;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PgSqlLargeObject"/> class.
    /// </summary>
    /// <param name="connection">Connection to use in this instance.</param>
    /// <param name="oid">Object Identifier to link.</param>
    public PgSqlLargeObject(PgSqlConnection connection, int oid)
    {
      m_connection = connection;
      m_oid = oid;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PgSqlLargeObject"/> class.
    /// </summary>
    /// <param name="connection">Connection to use in this instance.</param>
    /// <param name="oid">Object Identifier to link.</param>
    /// <param name="cached">Reads the entire stream into a cache on first access in case the value is <b>true</b>. Changes will also be stored in a cache. When Flush or Close is called, the changes are written to the server.</param>
    public PgSqlLargeObject(PgSqlConnection connection, int oid, bool cached)
      : this(connection, oid)
    {
      m_cached = cached;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PgSqlLargeObject"/> class.
    /// </summary>
    /// <param name="connection">Connection to use in this instance.</param>
    /// <param name="oid">Object Identifier to link.</param>
    public PgSqlLargeObject(PgSqlConnection connection, long oid)
      : this(connection, (int)oid)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PgSqlLargeObject"/> class.
    /// </summary>
    /// <param name="connection">Connection to use in this instance.</param>
    /// <param name="oid">Object Identifier to link.</param>
    /// <param name="cached">Reads the entire stream into a cache on first access in case the value is <b>true</b>. Changes will also be stored in a cache. When Flush or Close is called, the changes are written to the server.</param>
    public PgSqlLargeObject(PgSqlConnection connection, long oid, bool cached)
      : this(connection, (int)oid, cached)
    {
    }

    /// <summary>
    /// Gets a value that indicates whether the current stream supports reading.
    /// </summary>
    /// <value></value>
    /// <returns>true if the stream supports reading; otherwise, false.</returns>
    public override bool CanRead
    {
      get
      {
        return m_isOpen;
      }
    }

    /// <summary>
    /// Gets a value that indicates whether the current stream supports seeking.
    /// </summary>
    /// <value></value>
    /// <returns>true if the stream supports seeking; otherwise, false.</returns>
    public override bool CanSeek
    {
      get
      {
        return m_isOpen;
      }
    }

    /// <summary>
    /// Gets a value that indicates whether the current stream supports writing.
    /// </summary>
    /// <value></value>
    /// <returns>true if the stream supports writing; otherwise, false.</returns>
    public override bool CanWrite
    {
      get
      {
        return m_isOpen;
      }
    }

    /// <summary>
    /// Gets a value indicating whether the large object Length is zero.
    /// </summary>
    /// <value><c>true</c> if LO is empty; otherwise, <c>false</c>.</value>
    public bool IsEmpty
    {
      get
      {
        checkOpen();
        return Length == 0;
      }
    }

    /// <summary>
    /// When overridden in a derived class, gets the length in bytes of the stream.
    /// </summary>
    /// <value></value>
    /// <returns>A long value representing the length of the stream in bytes.</returns>
    /// <exception cref="T:System.NotSupportedException">A class derived from Stream does not support seeking.</exception>
    ///   
    /// <exception cref="T:System.ObjectDisposedException">Methods were called after the stream was closed. </exception>
    public override long Length
    {
      get
      {
        checkOpen();
        if (m_cached)
        {
          ensureCached();
          return m_cache.Length;
        }

        return retrieveLength();
      }
    }

    /// <summary>
    /// When overridden in a derived class, gets or sets the current position within the stream.
    /// </summary>
    /// <value></value>
    /// <returns>The current position within the stream.</returns>
    /// <exception cref="T:System.IO.IOException">An I/O error occurs. </exception>
    ///   
    /// <exception cref="T:System.NotSupportedException">The stream does not support seeking. </exception>
    ///   
    /// <exception cref="T:System.ObjectDisposedException">Methods were called after the stream was closed. </exception>
    public override long Position
    {
      get
      {
        checkOpen();
        return m_position;
      }
      set
      {
        checkOpen();
        Seek(value, SeekOrigin.Begin);
      }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is null.
    /// </summary>
    /// <value><c>true</c> if this instance is null; otherwise, <c>false</c>.</value>
    public bool IsNull
    {
      // An instance with oid 0 or with no connection counts as null; the static Null instance
      // meets both conditions.
      get { return m_oid == 0 || m_connection == null; }
    }

    /// <summary>
    /// Indicates whether the entire stream is read into a cache on first access <b>true</b>; or it is read by chunks on demand <b>false</b>.
    /// </summary>
    /// <value><c>true</c> if cached; otherwise, <c>false</c>.</value>
    public bool Cached
    {
      get
      {
        return m_cached;
      }
    }

    /// <summary>
    /// Gets the OID of this instance.
    /// </summary>
    /// <value>An unsigned integer representing the object identifier in the database.</value>
    public int Oid
    {
      get
      {
        return m_oid;
      }
    }

    /// <summary>
    /// When overridden in a derived class, clears all buffers for this stream and causes any buffered data to be written to the underlying device.
    /// </summary>
    /// <exception cref="T:System.IO.IOException">An I/O error occurs. </exception>
    public override void Close()
    {
      if (!m_isOpen)
        return;
      // Cached changes must be written before the descriptor is closed, because flushCache writes
      // through m_fd.
      if (m_cached && m_cache != null)
      {
        flushCache();
        m_cache.Close();
        m_cache = null;
      }
      // m_fd is 0 by default until Open runs; -1 marks a descriptor that has already been
      // released, so closing it twice is avoided.
      if (m_fd != -1)
        LargeObjectApi.CloseLargeObject(m_fd);
      m_fd = -1;
      m_isOpen = false;
    }

    /// <summary>
    /// When overridden in a derived class, clears all buffers for this stream and causes any buffered data to be written to the underlying device.
    /// </summary>
    /// <exception cref="T:System.IO.IOException">An I/O error occurs. </exception>
    public override void Flush()
    {
      checkOpen();
      if (m_cached && m_cache != null)
        flushCache();
    }

    /// <summary>
    /// When overridden in a derived class, sets the length of the current stream.
    /// </summary>
    /// <param name="value">The desired length of the current stream in bytes.</param>
    /// <exception cref="T:System.IO.IOException">An I/O error occurs. </exception>
    ///   
    /// <exception cref="T:System.NotSupportedException">The stream does not support both writing and seeking, such as if the stream is constructed from a pipe or console output. </exception>
    ///   
    /// <exception cref="T:System.ObjectDisposedException">Methods were called after the stream was closed. </exception>
    public override void SetLength(long value)
    {
      checkOpen();
      if (value < 0)
        throw new ArgumentOutOfRangeException("value", MessageResources.GetString("Non-negative number required."));
      if (m_cached)
      {
        ensureCached();
        // When the length is unchanged, the cache is not marked as touched, so no write is made on
        // flush.
        if (value == Length)
          return;
        m_cache.SetLength(value);
        m_cacheIsTouched = true;
      }
      else
      {
        checkOpen();
        // In uncached mode the new length is cast to int, so lengths above int.MaxValue are not
        // supported.
        LargeObjectApi.TruncateLargeObject(m_fd, (int)value);
        // Truncating leaves the server position where it was; it moves with the clamped one.
        LargeObjectApi.SeekLargeObject(m_fd, (int)Math.Min(m_position, value), 0);
      }
      // The position is clamped so that it never points past the new end.
      m_position = Math.Min(m_position, value);
    }

    /// <summary>
    /// When overridden in a derived class, sets the position within the current stream.
    /// </summary>
    /// <param name="offset">A byte offset relative to the origin parameter.</param>
    /// <param name="origin">A value of type SeekOrigin indicating the reference point used to obtain the new position.</param>
    /// <returns>The new position within the current stream.</returns>
    /// <exception cref="T:System.IO.IOException">An I/O error occurs. </exception>
    public override long Seek(long offset, SeekOrigin origin)
    {
      checkOpen();
      if (!Enum.IsDefined(typeof(SeekOrigin), origin))
        throw new ArgumentException(MessageResources.GetString("Invalid seek origin."), "origin");
      // Length is read before seeking because, in uncached mode, retrieveLength moves the server
      // position back to m_position.
      long retCode = 0, length = Length;

      if (!m_cached)
      {
        // The SeekOrigin values Begin, Current and End are 0, 1 and 2, the same whence codes the
        // server seek uses.
        retCode = LargeObjectApi.SeekLargeObject(m_fd, (int)offset, ((int)origin));
      }
      else
      {
        retCode = m_cache.Seek(offset, origin);
      }
      // Seeking past the end is rejected here, although a normal stream allows it. In uncached
      // mode the server position has already moved when this throws.
      if (retCode < 0 || retCode > length)
        throw new ArgumentOutOfRangeException(MessageResources.GetString("Attempted to seek beyond range of stream."));
      return m_position = retCode;
    }

    /// <summary>
    /// When overridden in a derived class, reads a sequence of bytes from the current stream and advances the position within the stream by the number of bytes read.
    /// </summary>
    /// <param name="buffer">An array of bytes. When this method returns, the buffer contains the specified byte array with the values between offset and (offset + count - 1) replaced by the bytes read from the current source.</param>
    /// <param name="offset">The zero-based byte offset in buffer at which to begin storing the data read from the current stream.</param>
    /// <param name="count">The maximum number of bytes to be read from the current stream.</param>
    /// <returns>
    /// The total number of bytes read into the buffer. This might be less than the number of bytes requested if that number of bytes are not currently available, or zero if the end of the stream is reached.
    /// </returns>
    /// <exception cref="T:System.ArgumentException">The sum of offset and count is larger than the buffer length. </exception>
    ///   
    /// <exception cref="T:System.ArgumentNullException">buffer is null. </exception>
    ///   
    /// <exception cref="T:System.ArgumentOutOfRangeException">offset or count is negative. </exception>
    ///   
    /// <exception cref="T:System.IO.IOException">An I/O error occurs. </exception>
    ///   
    /// <exception cref="T:System.NotSupportedException">The stream does not support reading. </exception>
    ///   
    /// <exception cref="T:System.ObjectDisposedException">Methods were called after the stream was closed. </exception>
    public override int Read(byte[] buffer, int offset, int count)
    {
      checkOpen();
      if (offset < 0)
        throw new ArgumentOutOfRangeException("offset", MessageResources.GetString("Non-negative number required."));
      if (count < 0)
        throw new ArgumentOutOfRangeException("count", MessageResources.GetString("Non-negative number required."));
      int bytesRead;
      if (m_cached)
      {
        ensureCached();
        bytesRead = m_cache.Read(buffer, offset, count);
      }
      else
        bytesRead = retrieveBytes(buffer, offset, count);
      // m_position is tracked on the client side because the length lookup and the cache both
      // depend on it to restore or report the position.
      m_position += bytesRead;
      return bytesRead;
    }

    /// <summary>
    /// Reads a byte from the stream and advances the position within the stream by one byte, or returns -1 if at the end of the stream.
    /// </summary>
    /// <returns>The unsigned byte cast to an Int32, or -1 if at the end of the stream.</returns>
    /// <exception cref="T:System.IO.IOException">An I/O error occurs. </exception>
    ///   
    /// <exception cref="T:System.NotSupportedException">The stream does not support reading. </exception>
    ///   
    /// <exception cref="T:System.ObjectDisposedException">Methods were called after the stream was closed. </exception>
    public override int ReadByte()
    {
      checkOpen();
      int retCode;
      if (m_cached)
      {
        ensureCached();
        retCode = m_cache.ReadByte();
        if (retCode >= 0)
          ++m_position;
      }
      else
      {
        byte[] ba = new byte[1];
        retCode = retrieveBytes(ba, 0, 1);
        if (retCode > 0)
        {
          ++m_position;
          retCode = ba[0];
        }
        else
        {
          retCode = -1;
        }
      }
      return retCode;
    }

    /// <summary>
    /// When overridden in a derived class, writes a sequence of bytes to the current stream and advances the current position within this stream by the number of bytes written.
    /// </summary>
    /// <param name="buffer">An array of bytes. This method copies count bytes from buffer to the current stream.</param>
    /// <param name="offset">The zero-based byte offset in buffer at which to begin copying bytes to the current stream.</param>
    /// <param name="count">The number of bytes to be written to the current stream.</param>
    /// <exception cref="T:System.ArgumentException">The sum of offset and count is greater than the buffer length. </exception>
    ///   
    /// <exception cref="T:System.ArgumentNullException">buffer is null. </exception>
    ///   
    /// <exception cref="T:System.ArgumentOutOfRangeException">offset or count is negative. </exception>
    ///   
    /// <exception cref="T:System.IO.IOException">An I/O error occurs. </exception>
    ///   
    /// <exception cref="T:System.NotSupportedException">The stream does not support writing. </exception>
    ///   
    /// <exception cref="T:System.ObjectDisposedException">Methods were called after the stream was closed. </exception>
    public override void Write(byte[] buffer, int offset, int count)
    {
      checkOpen();
      if (offset < 0)
        throw new ArgumentOutOfRangeException("offset", MessageResources.GetString("Non-negative number required."));
      if (count < 0)
        throw new ArgumentOutOfRangeException("count", MessageResources.GetString("Non-negative number required."));

      int bytesWritten;
      if (m_cached)
      {
        ensureCached();
        bytesWritten = count;
        m_cache.Write(buffer, offset, count);
        m_cacheIsTouched = true;
      }
      else
      {
        bytesWritten = writeBytes(buffer, offset, count);
      }
      m_position += bytesWritten;
    }

    /// <summary>
    /// Create LO.
    /// </summary>
    /// <returns> returns int representing oid.</returns>
    public int Create()
    {
      // Create only assigns the oid. Open must still be called before reading or writing.
      m_oid = m_connection.GetInnerConnection().LargeObjects.CreateLargeObject();
      return m_oid;
    }

    /// <summary>
    /// Writes a byte to the PgSqlLargeObject.
    /// </summary>
    /// <param name="value">The byte value to write.</param>
    /// <exception cref="T:System.IO.IOException">An I/O error occurs. </exception>
    ///   
    /// <exception cref="T:System.NotSupportedException">The stream does not support writing. </exception>
    ///   
    /// <exception cref="T:System.ObjectDisposedException">Methods were called after the stream was closed. </exception>
    public override void WriteByte(byte value)
    {
      checkOpen();
      int bytesWritten;
      if (m_cached)
      {
        ensureCached();
        m_cache.WriteByte(value);
        m_cacheIsTouched = true;
        bytesWritten = 1;
      }
      else
      {
        byte[] ba = new byte[1];
        ba[0] = value;
        bytesWritten = writeBytes(ba, 0, 1);
      }
      m_position += bytesWritten;
    }

    /// <summary>
    /// Remove LO.
    /// </summary>
    public void Remove()
    {
      if (IsNull)
        throw new InvalidOperationException("Data is Null. This method or property cannot be called on Null values.");
      // The server object is unlinked before local state is reset, so a failed unlink leaves this
      // instance usable. The descriptor is not closed here.
      m_connection.GetInnerConnection().LargeObjects.UnlinkLargeObject(m_oid);
      if (m_cached && (m_cache != null))
        m_cache.Close();
      m_cache = null;
      m_fd = -1;
      m_isOpen = false;
      m_oid = 0;
    }

    /// <summary>
    /// Opens new instance of PgSqlLargeObject with smart Read/Write mode.
    /// </summary>
    public void Open()
    {
      Open(PgSqlLargeObjectOpenMode.Write | PgSqlLargeObjectOpenMode.Read);
    }

    /// <summary>
    /// Opens new instance of PgSqlLargeObject with specific Read or Write mode.
    /// </summary>
    /// <param name="mode">PgSqlLargeObjectOpenMode.</param>
    public void Open(PgSqlLargeObjectOpenMode mode)
    {
      if (m_isOpen)
        return;
      if (IsNull)
        throw new InvalidOperationException("Data is Null. This method or property cannot be called on Null values.");

      // save the fd that the file was opened under
      // so that Close will only close the fd if it
      // was actually opened
      m_fd = LargeObjectApi.OpenLargeObject(m_oid, (int)mode);
      m_isOpen = true;
    }

    private LargeObjectFunctions LargeObjectApi
    {
      get
      {
        return m_connection.GetInnerConnection().LargeObjects;
      }
    }

    private int retrieveLength()
    {
      checkOpen();
      // remember old position
      int retCode = LargeObjectApi.SeekLargeObject(m_fd, 0, 2);
      LargeObjectApi.SeekLargeObject(m_fd, (int)m_position, 0);
      return retCode;
    }

    private int retrieveBytes(byte[] bytes, int offset, int count)
    {
      checkOpen();
      int result = 0;
      // We can only retrieve what's left in the stream.
      int bytesToRetrieve = (m_cached ? count : (int)(Length - Position));
      if (bytesToRetrieve <= 0) return 0;
      if (bytesToRetrieve > count)
        bytesToRetrieve = count;

      // The loop keeps going until every requested byte has arrived, or the server returns none.
      while (result < bytesToRetrieve)
      {
        int read = LargeObjectApi.ReadLargeObject(m_fd, bytes, offset + result, Math.Min(bytesToRetrieve - result, MAX_READ_WRITE_LENGTH));
        if (read <= 0)
          break;
        result += read;
      }
      return result;
    }

    private int writeBytes(byte[] bytes, int offset, int count)
    {
      checkOpen();

      int result = 0;

      // Writes are split into chunks of at most MAX_READ_WRITE_LENGTH bytes; a chunk the server
      // reports as not written ends the loop.
      while (result < count)
      {
        int written = LargeObjectApi.WriteLargeObject(m_fd, bytes, offset + result, Math.Min(count - result, MAX_READ_WRITE_LENGTH));
        if (written <= 0)
          break;
        result += written;
      }
      return result;
    }

    private void checkOpen()
    {
      if (!m_isOpen)
        throw new InvalidOperationException(MessageResources.GetString("Cannot access a closed Large Object."));
    }

    private void ensureCached()
    {
      if (!m_cached)
        return;
      if (m_cache == null)
        cache();
    }

    private void cache()
    {
      // this should only be called when m_cache is null
      int length = retrieveLength();

      m_cache = new MemoryStream(length);
      m_cache.SetLength(length);
      // The MemoryStream's own buffer is filled directly. SetLength first sizes it to the object's
      // length and keeps the cache position at 0.
      retrieveBytes(m_cache.GetBuffer(), 0, length);
      m_cacheIsTouched = false;
    }

    private void flushCache()
    {
      if (m_cacheIsTouched)
      {
        // The whole cache is written from offset 0. The object is then truncated to the cache
        // length, so a shortened cache also shortens the server object.
        LargeObjectApi.SeekLargeObject(m_fd, 0, 0);
        writeBytes(m_cache.GetBuffer(), 0, (int)m_cache.Length);
        LargeObjectApi.TruncateLargeObject(m_fd, (int)(m_cache.Length));
        m_cacheIsTouched = false;
      }
    }


  }
}
