using System;
using System.Text;

/// <summary>
/// A growable byte window used while a column is streamed: [Start, End) holds the bytes read,
/// Position walks through them when they are decoded as characters.
/// </summary>
internal class ProtocolBuffer
{
    private byte[] buffer;
    private int start;
    private int end;
    private int position;
    private Decoder decoder;

    public ProtocolBuffer(int capacity, Encoding encoding)
    {
        buffer = new byte[capacity];
        decoder = encoding.GetDecoder();
    }

    public int Capacity { get { return buffer.Length; } }
    public int Start { get { return start; } }
    public int Offset { get { return start; } }
    public int End { get { return end; } }
    public int Count { get { return end - start; } }
    public int Position { get { return position; } }

    public byte[] GetBuffer()
    {
        return buffer;
    }

    public void Clear()
    {
        start = end = position = 0;
    }

    public void Reset()
    {
        position = start;
    }

    public void SetRange(int start, int end)
    {
        this.start = start;
        this.end = end;
        if (position < start)
            position = start;
    }

    /// <summary>
    /// Moves the unread bytes to the front and makes sure at least count more bytes fit.
    /// </summary>
    public void ReserveSpace(int count)
    {
        int unread = end - start;
        if (start > 0)
        {
            Buffer.BlockCopy(buffer, start, buffer, 0, unread);
            position -= start;
            if (position < 0)
                position = 0;
            start = 0;
            end = unread;
        }
        if (buffer.Length - end < count)
            Array.Resize(ref buffer, end + Math.Max(count, buffer.Length));
    }

    /// <summary>
    /// Consumes bytes from the front of the window (used by the binary-string decoders).
    /// </summary>
    public void Consume(int count)
    {
        start += count;
        if (position < start)
            position = start;
    }

    public int ReadChars(char[] chars, int index, int count)
    {
        int read = 0;
        while (read < count && position < end)
        {
            int bytes = Math.Min(end - position, 1);
            char[] one = new char[2];
            int n = decoder.GetChars(buffer, position, bytes, one, 0, false);
            position += bytes;
            for (int i = 0; i < n && read < count; i++)
                chars[index + read++] = one[i];
        }
        start = position;
        return read;
    }

    public int Skip(int count)
    {
        char[] sink = new char[count];
        return ReadChars(sink, 0, count);
    }
}
