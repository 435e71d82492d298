using System;
using System.IO;
using System.Net;
using System.Text;
using Devart.Common;
using Devart.Data.PostgreSql;

/// <summary>
/// The byte stream of one server session: opens the vio (plain TCP here), frames the protocol's
/// messages (BeginMessage reserves the length, EndMessage fills it in) and reads and writes the
/// network-order primitives. The inner connection sees it as its session.
/// </summary>
internal class PgSqlTransport
{
    private Vio vio;
    private Stream stream;
    private MemoryStream output = new MemoryStream();
    private int messageStart = -1;
    private Encoding encoding;
    private bool initialized;
    private bool ssl;
    private readonly byte[] scratch = new byte[8];

    public PgSqlTransport(string host, int port, int timeout, SslOptions sslOptions, SshOptions sshOptions, ProxyConfig promptCallback, ConnectionKind hostKeyCallback, ProxyOptions proxyOptions, int keepAlive, bool forceIPv4)
        : this(host, port, EncodingHelper.DefaultEncoding(), timeout, sslOptions, sshOptions, promptCallback, hostKeyCallback, proxyOptions, keepAlive, forceIPv4)
    {
    }

    public PgSqlTransport(string host, int port, Encoding encoding, int timeout, SslOptions sslOptions, SshOptions sshOptions, ProxyConfig promptCallback, ConnectionKind hostKeyCallback, ProxyOptions proxyOptions, int keepAlive, bool forceIPv4)
    {
        this.encoding = encoding;
        // SSH tunnel, or TCP (through the proxy) secured with SSL when the options ask for it
        vio = PgSqlVioFactory.Open(host, port, timeout, sslOptions, sshOptions, promptCallback, hostKeyCallback, proxyOptions, keepAlive, forceIPv4);
        ssl = vio is SecureProviderBase;
        // Reads block without a limit once connected; commands set their own timeout.
        vio.SetTimeout(0);
        stream = vio.AsStream();
    }

    public bool IsSsl()
    {
        return ssl;
    }

    public bool Disconnected
    {
        get { return vio == null || !vio.IsConnected(); }
    }

    public bool IsInitialized()
    {
        return initialized;
    }

    public void SetInitialized(bool value)
    {
        initialized = value;
    }

    public Encoding StringEncoding
    {
        get { return encoding; }
    }

    public void SetStringEncoding(Encoding value)
    {
        encoding = value;
    }

    public Encoding GetEncoding()
    {
        return encoding;
    }

    public void SetEncoding(Encoding value)
    {
        if (value != null)
            encoding = value;
    }

    public int GetTimeout()
    {
        return vio == null ? 0 : vio.GetTimeout();
    }

    public void SetTimeout(int milliseconds)
    {
        if (vio != null)
            vio.SetTimeout(milliseconds);
    }

    public void SetAsync(bool value)
    {
    }

    public IPEndPoint GetRemoteEndPoint()
    {
        TcpVio tcp = vio as TcpVio;
        return tcp != null ? tcp.GetRemoteEndPoint() : null;
    }

    /// <summary>
    /// Drops whatever was written but not flushed, so the next message starts clean.
    /// </summary>
    public void Reset()
    {
        output.SetLength(0);
        messageStart = -1;
    }

    public void Close()
    {
        if (vio != null)
        {
            vio.Close();
            vio = null;
        }
    }

    // ---- writing ----

    public void BeginMessage()
    {
        messageStart = (int)output.Length;
        output.Write(scratch, 0, 4);
    }

    public void EndMessage()
    {
        if (messageStart < 0)
            return;
        int length = (int)output.Length - messageStart;
        byte[] buffer = output.GetBuffer();
        buffer[messageStart] = (byte)(length >> 24);
        buffer[messageStart + 1] = (byte)(length >> 16);
        buffer[messageStart + 2] = (byte)(length >> 8);
        buffer[messageStart + 3] = (byte)length;
        messageStart = -1;
    }

    public void WriteChar(char value)
    {
        output.WriteByte((byte)value);
    }

    public void WriteInt16(short value)
    {
        output.WriteByte((byte)(value >> 8));
        output.WriteByte((byte)value);
    }

    public void WriteInt32(int value)
    {
        output.WriteByte((byte)(value >> 24));
        output.WriteByte((byte)(value >> 16));
        output.WriteByte((byte)(value >> 8));
        output.WriteByte((byte)value);
    }

    public void WriteString(string value)
    {
        if (!string.IsNullOrEmpty(value))
        {
            byte[] bytes = encoding.GetBytes(value);
            output.Write(bytes, 0, bytes.Length);
        }
        output.WriteByte(0);
    }

    public void WriteBytes(byte[] value)
    {
        output.Write(value, 0, value.Length);
    }

    public void WriteBytes(byte[] value, int offset, int count)
    {
        output.Write(value, offset, count);
    }

    public void Flush()
    {
        if (output.Length > 0)
        {
            stream.Write(output.GetBuffer(), 0, (int)output.Length);
            stream.Flush();
        }
        Reset();
    }

    // ---- reading ----

    public void Read(byte[] buffer, int offset, int count)
    {
        while (count > 0)
        {
            int read = stream.Read(buffer, offset, count);
            if (read <= 0)
                throw new VioIsClosedException();
            offset += read;
            count -= read;
        }
    }

    public char ReadChar()
    {
        Read(scratch, 0, 1);
        return (char)scratch[0];
    }

    public short ReadInt16()
    {
        Read(scratch, 0, 2);
        return (short)((scratch[0] << 8) | scratch[1]);
    }

    public int ReadInt32()
    {
        Read(scratch, 0, 4);
        return (scratch[0] << 24) | (scratch[1] << 16) | (scratch[2] << 8) | scratch[3];
    }

    public byte[] ReadBytes(int count)
    {
        byte[] result = new byte[count];
        Read(result, 0, count);
        return result;
    }

    public void ReadBytes(byte[] buffer, int offset, int count)
    {
        Read(buffer, offset, count);
    }

    /// <summary>
    /// Reads a zero-terminated string in the session encoding.
    /// </summary>
    public string ReadString()
    {
        MemoryStream bytes = new MemoryStream();
        while (true)
        {
            Read(scratch, 0, 1);
            if (scratch[0] == 0)
                break;
            bytes.WriteByte(scratch[0]);
        }
        return encoding.GetString(bytes.GetBuffer(), 0, (int)bytes.Length);
    }
}
