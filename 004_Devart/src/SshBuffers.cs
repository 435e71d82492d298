/*
 * Provides the byte-level encoding for SSH messages: big-endian 32-bit integers, 4-byte
 * length-prefixed blobs and UTF-8 strings, one-byte booleans and multi-precision integers.
 * BufferReader consumes a byte array through a forward-only cursor and throws IOException when a
 * read would pass the end. Asn1Reader adds integer formats, including tagged INTEGER elements. Two
 * writer bases produce the same wire layout, one over a self-growing array and one over a
 * MemoryStream. Both leave mpint encoding to subclasses such as MpIntBufferWriter.
 */
using System;
using System.Text;
using Devart.Security.Ssh;

internal abstract class BufferReader
{
    protected byte[] Bytes;
    protected int Cursor;
    public abstract BigNumber ReadMpInt();
    public BufferReader(byte[] input)
    {
        Bytes = input;
        Cursor = 0;
    }

    public byte[] Data
    {
        get { return Bytes; }
    }

    public int Position
    {
        get { return Cursor; }
    }

    public int ReadInt()
    {
        // The check needs four bytes left at Cursor. The bytes combine most significant first, so
        // 00 00 01 02 reads as 258.
        if (Cursor + 3 >= this.Bytes.Length) throw new System.IO.IOException(PgSqlResources.GetString("UnexpectedEOF"));
        int result = (this.Bytes[Cursor] << 24) + (this.Bytes[Cursor + 1] << 16) + (this.Bytes[Cursor + 2] << 8) + this.Bytes[Cursor + 3];
        this.Cursor += 4;
        return result;
    }

    public short ReadShort()
    {
        if (Cursor + 1 >= this.Bytes.Length) throw new System.IO.IOException(PgSqlResources.GetString("UnexpectedEOF"));
        // The cast to short keeps the two's complement sign, so FF FE reads as -2.
        int result = (this.Bytes[Cursor] << 8) + this.Bytes[Cursor + 1];
        this.Cursor += 2;
        return (short)result;
    }

    public byte ReadByte()
    {
        if (Cursor >= this.Bytes.Length) throw new System.IO.IOException(PgSqlResources.GetString("UnexpectedEOF"));
        return this.Bytes[this.Cursor++];
    }

    public bool ReadBool()
    {
        if (Cursor >= this.Bytes.Length) throw new System.IO.IOException(PgSqlResources.GetString("UnexpectedEOF"));
        if (this.Bytes[this.Cursor++] == 0x00)
            return false;
        else
            return true;
    }

    public byte[] ReadBlob()
    {
        int arraySize = this.ReadInt();
        return this.ReadBytes(arraySize);
    }

    /// <summary>
    /// Copies byte by byte and throws as soon as the array runs out. By then the cursor has already
    /// moved past the bytes that were copied.
    /// </summary>
    public byte[] ReadBytes(int neededSize)
    {
        byte[] result = new byte[neededSize];
        for (int i = 0; i < result.Length; i++, ++this.Cursor)
        {
            if (this.Cursor == this.Bytes.Length) throw new System.IO.IOException(PgSqlResources.GetString("UnexpectedEOF"));
            result[i] = this.Bytes[this.Cursor];
        }
        return result;
    }

    /// <summary>
    /// Returns the unread tail without moving the cursor, so a later read sees the same bytes.
    /// </summary>
    public byte[] ReadRemaining()
    {
        byte[] result = new byte[this.Bytes.Length - this.Cursor];
        Buffer.BlockCopy(this.Bytes, this.Cursor, result, 0, result.Length);
        return result;
    }

    public byte PeekByte()
    {
        if (Cursor >= this.Bytes.Length) throw new System.IO.IOException(PgSqlResources.GetString("UnexpectedEOF"));
        return this.Bytes[this.Cursor];
    }

    public int Remaining
    {
        get
        {
            return this.Bytes.Length - this.Cursor;
        }
    }
}

internal abstract class ByteBufferWriter : IKeyWriter
{
    public static int DefaultCapacity = 128;
    private static int MaxGrowth = 1024;

    private byte[] m_buffer;
    private int m_length;
    private int m_capacity;

    public abstract void WriteMpInt(BigNumber bigNumber);

    public ByteBufferWriter()
    {
        m_buffer = new byte[DefaultCapacity];
        m_capacity = DefaultCapacity;
    }

    public ByteBufferWriter(int capacity)
    {
        m_buffer = new byte[capacity];
        m_capacity = capacity;
    }

    /// <summary>
    /// Grows by the larger of two amounts: the current capacity capped at MaxGrowth, or the actual
    /// shortfall. With capacity 128, length 120 and count 20, growth is max(128, 12) = 128, so
    /// capacity becomes 256. At capacity 4096, growth is 1024 unless more is needed.
    /// </summary>
    private void EnsureCapacity(int count)
    {
        if (m_length + count > m_capacity)
        {
            int growth = Math.Max(Math.Min(m_capacity, MaxGrowth), m_length + count - m_capacity);
            byte[] newBuffer = new byte[m_capacity + growth];
            Buffer.BlockCopy(m_buffer, 0, newBuffer, 0, m_length);
            m_buffer = newBuffer;
            m_capacity += growth;
        }
    }

    /// <summary>
    /// Keeps the allocated array so the writer can be reused without reallocating. ToArray
    /// afterwards returns an empty array.
    /// </summary>
    public void Reset()
    {
        m_length = 0;
    }

    public byte[] ToArray()
    {
        byte[] result = new byte[m_length];
        Buffer.BlockCopy(m_buffer, 0, result, 0, m_length);
        return result;
    }

    public long Length
    {
        get { return m_length; }
    }

    public void Write(byte[] bytes)
    {
        EnsureCapacity(bytes.Length);
        Buffer.BlockCopy(bytes, 0, m_buffer, m_length, bytes.Length);
        m_length += bytes.Length;
    }

    public void Write(byte[] input, int inputOffset, int length)
    {
        EnsureCapacity(length);
        Buffer.BlockCopy(input, inputOffset, m_buffer, m_length, length);
        m_length += length;
    }

    public void WriteByte(byte arg)
    {
        EnsureCapacity(1);
        m_buffer[m_length] = arg;
        m_length++;
    }

    public void WriteBool(bool arg)
    {
        EnsureCapacity(1);
        m_buffer[m_length] = arg ? (byte)1 : (byte)0;
        m_length++;
    }

    /// <summary>
    /// Big-endian: 258 is written as 00 00 01 02, the layout ReadInt expects.
    /// </summary>
    public void WriteInt(int input)
    {
        EnsureCapacity(4);
        uint val = (uint)input;
        m_buffer[m_length++] = (byte)(val >> 24);
        m_buffer[m_length++] = (byte)(val >> 16);
        m_buffer[m_length++] = (byte)(val >> 8);
        m_buffer[m_length++] = (byte)val;
    }

    /// <summary>
    /// The prefix counts UTF-8 bytes, not characters, so "é" is written with length 2.
    /// </summary>
    public void WriteString(string str)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(str);
        WriteInt(bytes.Length);
        if (bytes.Length > 0)
            Write(bytes);
    }

    public void WriteBlob(byte[] buffer)
    {
        WriteInt(buffer.Length);
        if (buffer.Length != 0)
            Write(buffer);
    }

    public void WriteBlob(byte[] buffer, int offset, int length)
    {
        WriteInt(length);
        if (length > 0)
            Write(buffer, offset, length);
    }
}

/// <summary>
/// Uses the same wire format as ByteBufferWriter, backed by a MemoryStream with 512 bytes of
/// initial capacity. It has no Reset.
/// </summary>
internal abstract class MemoryStreamWriter : IKeyWriter
{
    protected System.IO.MemoryStream Stream;

    public abstract void WriteMpInt(BigNumber bigNumber);

    public MemoryStreamWriter()
    {
        Stream = new System.IO.MemoryStream(512);
    }

    public byte[] ToArray()
    {
        return Stream.ToArray();
    }

    public long Length
    {
        get { return Stream.Length; }
    }

    public void Write(byte[] bytes)
    {
        Stream.Write(bytes, 0, bytes.Length);
    }

    public void Write(byte[] input, int inputOffset, int length)
    {
        Stream.Write(input, inputOffset, length);
    }

    public void WriteByte(byte arg)
    {
        Stream.WriteByte(arg);
    }

    public void WriteBool(bool arg)
    {
        Stream.WriteByte(arg ? (byte)1 : (byte)0);
    }

    public void WriteInt(int input)
    {
        uint val = (uint)input;
        uint val0 = (uint)(val & 0xff000000); val0 >>= 24;
        uint val1 = (uint)(val & 0x00ff0000); val1 >>= 16;
        uint val2 = (uint)(val & 0x0000ff00); val2 >>= 8;
        uint val3 = (uint)(val & 0x000000ff);
        Stream.WriteByte((byte)val0); Stream.WriteByte((byte)val1);
        Stream.WriteByte((byte)val2); Stream.WriteByte((byte)val3);
    }

    public void WriteString(string str)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(str);
        WriteInt(bytes.Length);
        if (bytes.Length > 0)
            Write(bytes);
    }

    public void WriteBlob(byte[] buffer)
    {
        WriteInt(buffer.Length);
        if (buffer.Length != 0)
            Write(buffer);
    }

    public void WriteBlob(byte[] buffer, int offset, int length)
    {
        WriteInt(length);
        if (length > 0)
            Write(buffer, offset, length);
    }
}

internal class Asn1Reader : BufferReader
{
    public Asn1Reader(byte[] input)
        : base(input)
    { }

    public BigNumber ReadBitLengthMpInt()
    {
        // The prefix counts bits; rounding up to whole bytes turns 1023 bits into 128 bytes.
        int numBits = (ReadInt() + 7) / 8;
        return new BigNumber(ReadBytes(numBits));
    }

    /// <summary>
    /// Tag 2 is an integer. A length byte of 0x81 means one length byte follows, 0x82 means two,
    /// and any other value is the length itself. Leading zero bytes are skipped and taken off the
    /// count. Tag 4 reads one more byte and yields a value built from zero bytes. Any other tag
    /// returns null.
    /// </summary>
    public BigNumber ReadAsn1Integer()
    {
        int count = 0;
        byte type = ReadByte();
        if (type == 2)
        {
            byte current = ReadByte();
            if (current == 129)
            {
                count = ReadByte();
            }
            else if (current == 130)
            {
                count = ReadShort();
            }
            else
            {
                count = current;
            }
            while (PeekByte() == 0)
            {
                ReadByte();
                --count;
            }
        }
        else if (type == 4)
        {
            ReadByte();
            count = 0;
        }
        else
        {
            return null;
        }
        return new BigNumber(ReadBytes(count));
    }

    public BigNumber ReadBuffer()
    {
        int length = ReadInt();
        // Returns null rather than throwing when the declared length is negative or exceeds the
        // unread bytes.
        if (length < 0 || length > Data.Length - Position)
            return null;
        return new BigNumber(ReadBytes(length));
    }

    public override BigNumber ReadMpInt()
    {
        return new BigNumber(ReadBlob());
    }

    public PacketTypeSsh2 ReadPacketType()
    {
        return (PacketTypeSsh2)ReadByte();
    }
}

internal class MpIntBufferWriter : ByteBufferWriter
{
    public override void WriteMpInt(BigNumber bigNumber)
    {
        byte[] bytes = bigNumber.GetBytes();
        int length = bytes.Length;
        // A leading byte with its top bit set would read as negative, so one zero byte is
        // prepended and counted: 80 01 goes out as 00 00 00 03 00 80 01.
        if (bytes[0] >= 0x80)
        {
            WriteInt(++length);
            base.WriteByte(0x00);
        }
        else
            WriteInt(length);
        Write(bytes);
    }

    /// <summary>
    /// Writes the bit count, not the byte count, followed by the raw bytes. ReadBitLengthMpInt
    /// reverses this.
    /// </summary>
    public void WriteBitLengthMpInt(BigNumber bigNumber)
    {
        WriteInt(bigNumber.NumBits);
        Write(bigNumber.GetBytes());
    }

    public void WriteType(PacketTypeSsh2 type)
    {
        base.WriteByte((byte)type);
    }
}
