/*
 * Moves bytes between the SSH protocol code and its carrier. Transport defines the send, flush,
 * close and data-available operations and holds the IProtocolHandler that receives input and
 * completion or error events. SocketTransport reads a socket through a chain of asynchronous
 * receives into a PacketBuffer and calls the handler after each one. ChannelTransport sends
 * through an SshChannel and forwards the channel's end-of-file, close and error events to the
 * handler.
 */
using System;
using System.Net.Sockets;

internal abstract class Transport
{
    protected IProtocolHandler Handler;
    internal abstract void Send(byte[] bytes, int start, int length);
    internal abstract void SendByte(byte singleByte);
    internal abstract void Flush();
    internal abstract void Close();
    internal abstract bool HasData { get; }
    private object lockingObject = new object();

    protected Transport(IProtocolHandler handler)
    {
        this.Handler = handler;
    }

    /// <summary>
    /// Replaces the handler under a lock; later input and events go to the new one.
    /// </summary>
    public void SetHandler(IProtocolHandler newHandler)
    {
        lock (lockingObject)
        {
            Handler = newHandler;
        }
    }
}

internal class SocketTransport : Transport
{
    System.Net.Sockets.Socket socket;
    private byte[] byteBuffer;
    bool stopRead;
    const int MaxBytesPerStream = 0x10000;

    PacketBuffer receiveBuffer;

    internal SocketTransport(System.Net.Sockets.Socket socket, IProtocolHandler handler)
        : base(handler)
    {
        this.socket = socket;
        byteBuffer = new byte[MaxBytesPerStream];
        stopRead = false;
        receiveBuffer = new PacketBuffer();
    }

    internal override void Send(byte[] bytes, int start, int length)
    {
        this.socket.Send(bytes, start, length, SocketFlags.None);
    }

    internal override void SendByte(byte singleByte)
    {
        this.socket.Send(new byte[] { singleByte }, 0, 1, SocketFlags.None);
    }

    internal override void Flush()
    {
    }

    internal override void Close()
    {
        stopRead = true;
        socket.Close();
    }

    internal override bool HasData
    {
        get 
        {
            return (socket.Available > 0);
        }
    }

    /// <summary>
    /// Ensures at least 1024 free bytes after Count and receives into that tail, so new data
    /// appends to whatever the handler has not yet consumed. Once stopRead is set, it reports
    /// completion instead.
    /// </summary>
    internal void BeginReceive()
    {
        if (stopRead)
        {
            Handler.OnComplete();
            return;
        }
        receiveBuffer.MakeRoom(1024);
        socket.BeginReceive(receiveBuffer.Buffer, receiveBuffer.Count, receiveBuffer.Buffer.Length - receiveBuffer.Count, SocketFlags.None, new AsyncCallback(Callback), null);
    }

    /// <summary>
    /// Each successful callback ends by starting the next receive, so the reads form one chain.
    /// </summary>
    private void Callback(System.IAsyncResult asyncResult)
    {
        if (stopRead)
        {
            Handler.OnComplete();
            return;
        }
        int packetLength = 0;
        try
        {
            int bytesRead = socket.EndReceive(asyncResult);
            if (bytesRead > 0)
            {
                receiveBuffer.Count += bytesRead;
                // A positive packetLength means the handler needs that many more bytes. They are
                // read synchronously, up to 35840 per request, and the handler is called again
                // with whatever arrived. This repeats until it asks for none.
                Handler.ProcessInput(receiveBuffer, out packetLength);
                while (packetLength > 0)
                {
                    if (packetLength > 35840)
                        throw new System.Exception(string.Format("Invalide packet size: {0}", packetLength));

                    receiveBuffer.MakeRoom(packetLength);
                    bytesRead = socket.Receive(receiveBuffer.Buffer, receiveBuffer.Count, packetLength, SocketFlags.None);
                    receiveBuffer.Count += bytesRead;

                    Handler.ProcessInput(receiveBuffer, out packetLength);
                } 
                // The handler may have set stopRead while processing, so the socket is closed here
                // instead of being re-armed.
                if (stopRead)
                {
                    Close();
                    return;
                }
                BeginReceive();
            }
            else if (bytesRead < 0)
            {
                socket.BeginReceive(byteBuffer, 0, byteBuffer.Length, SocketFlags.None,
                    new AsyncCallback(Callback), null);
            }
            else
                Handler.OnComplete();
        }
        catch (System.Exception exc)
        {
            // Error code 995 restarts the receive. Other errors go to OnError, or to OnComplete
            // once Close has set stopRead.
            if (exc is System.Net.Sockets.SocketException && ((System.Net.Sockets.SocketException)exc).ErrorCode == 995)
                socket.BeginReceive(byteBuffer, 0, byteBuffer.Length, SocketFlags.None,
                    new AsyncCallback(Callback), null);
            else if (!stopRead)
                Handler.OnError(exc, exc.Message);
            else
                Handler.OnComplete();
        }
    }
}

internal class ChannelTransport : Transport, IChannelEvents
{
    private SshChannel channel;
    /// <summary>
    /// Set only by OnReady. Until then, and while Channel is null, Send, SendByte and Close throw.
    /// </summary>
    bool ready;

    internal ChannelTransport(IProtocolHandler handler)
        : base(handler)
    {
        ready = false;
    }

    internal SshChannel Channel
    {
        get { return channel; }
        set { channel = value; }
    }

    internal override void Send(byte[] bytes, int start, int length)
    {
        if (!ready || channel == null)
            throw new CipherNotSupportedException("Channel not ready.");

        channel.Send(bytes, start, length);
    }

    internal override void SendByte(byte singleByte)
    {
        if (!ready || channel == null)
            throw new CipherNotSupportedException("Channel not ready.");

        channel.Write(new byte[] { singleByte });
    }

    internal override bool HasData
    {
        get
        {
            return channel.Stream.DataAvailable;
        }
    }

    internal override void Flush()
    {
    }

    /// <summary>
    /// Sends a channel close, then shrinks the channel stream if it holds at most one SSH packet.
    /// </summary>
    internal override void Close()
    {
        if (!ready || channel == null)
            throw new CipherNotSupportedException("channel not ready");

        channel.SendClose();
        if (channel.Stream.SshPacketsOnStream <= 1)
        {
            channel.Stream.Shrink();
        }
    }

    public void OnData(byte[] data, int offset, int length)
    {
    }

    /// <summary>
    /// End-of-file and close are both reported to the handler as completion.
    /// </summary>
    public void OnEof()
    {
        Handler.OnComplete();
    }

    public void OnError(System.Exception exc, string message)
    {
        Handler.OnError(exc, message);
    }

    public void OnClose()
    {
        Handler.OnComplete();
    }

    public void OnReady()
    {
        ready = true;
    }

    public void OnChannelRequest(int requestType, byte[] data)
    {
    }

    public void OnExtendedData(byte dataType, byte[] data, int offset, int length)
    {
    }
}
