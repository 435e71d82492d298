/*
 * Opens a TCP connection to the stored host and port, either directly or by first connecting to a
 * proxy and asking it to tunnel with an HTTP CONNECT request, and then reads and writes the
 * resulting network stream. OpenStream is reached through the base classes' connect step;
 * CreateStream builds the TcpClient and applies the no-delay, read timeout, receive buffer and
 * keep-alive settings. The read timeout is kept in readTimeout until a client exists and is then
 * mirrored to the client's ReceiveTimeout. Reads and writes throw until a stream has been opened,
 * and OnClose drops it.
 */
using System;
using System.Net.Sockets;
using System.IO;
using System.Text;
using Devart.Common;
using System.Text.RegularExpressions;

/// <summary>
/// Virtual IO stream implementation for "tcp" connection type.
/// </summary>
internal class TcpVio : ProxyVio
{
	private string host;
	private int port;
	private int receiveBufferSize;
	private int keepAliveTimeSec;
	private TcpClient client;
	private Stream stream;
	private bool deferConnect;
	private int readTimeout;

	/// <summary>
	/// A receive buffer size and keep-alive time of zero leave both socket settings at their
	/// defaults, since CreateStream applies them only when positive.
	/// </summary>
	public TcpVio(string host, int port)
		: this(host, port, 0, 0)
	{
	}

	public TcpVio(string host, int port, int receiveBufferSize, int keepAliveTimeSec)
	{
		this.host = host;
		this.port = port;
		this.receiveBufferSize = receiveBufferSize;
		this.keepAliveTimeSec = keepAliveTimeSec;

		// Stops the Vio finalizer from running for this object, so it will not close the
		// connection on collection.
		System.GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Indicates whether the client is created first and connected afterwards.
	/// </summary>
	public bool IsDeferConnect()
	{
		return deferConnect;
	}

	/// <summary>
	/// Sets whether the client is created first and connected afterwards.
	/// </summary>
	public void SetDeferConnect(bool value)
	{
		deferConnect = value;
	}

	/// <summary>
	/// Opens connection directly or through the proxy.
	/// </summary>
	protected override void OpenStream(bool useProxy)
	{
		if (useProxy)
			stream = ConnectThroughProxy();
		else
			stream = CreateStream(host, port);
		System.GC.SuppressFinalize(stream);
	}

	private Stream ConnectThroughProxy()
	{
		try
		{
			// The socket goes to the proxy's host and port, and a failure there is rethrown as
			// ProxyException.
			stream = CreateStream(GetProxyOptions().Host, GetProxyOptions().Port);
		}
		catch (Exception ex)
		{
			throw new ProxyException(ex);
		}

		byte[] request;
		Encoding encoding = Encoding.Default;
		byte[] response;
		int readCount;

		// With a user name, the request carries Basic authorization built from user, colon and
		// password, encoded with the default encoding and then base64, so user 'a' with password
		// 'b' gives 'a:b' and is sent as YTpi; without one, a plain HTTP/1.0 CONNECT is sent.
		if (!string.IsNullOrEmpty(GetProxyOptions().User))
		{
			byte[] credentials = encoding.GetBytes(GetProxyOptions().User + ":" + GetProxyOptions().Password);
			string authorization = Convert.ToBase64String(credentials, 0, credentials.Length);
			request = encoding.GetBytes(string.Format("CONNECT {0}:{1} HTTP/1.1\r\nUser-Agent: {3}\r\nProxy-Authorization: Basic {2}\r\n\r\n", new object[] { host, port, authorization, GetUserAgent() }));
		}
		else
		{
			request = encoding.GetBytes(string.Format("CONNECT {0}:{1} HTTP/1.0\r\nUser-Agent: {2}\r\n\r\n", host, port, GetUserAgent()));
		}

		stream.Write(request, 0, request.Length);
		response = new byte[2000];
		// Only one read of up to 2000 bytes is made, so the status line must arrive in that first
		// read.
		readCount = stream.Read(response, 0, response.Length);

		try
		{
			// Zero bytes means the proxy sent nothing back; this and any failure of the response
			// check surface as ProxyException.
			if (readCount == 0)
				throw new ApplicationException("Proxy returned no data.");

			CheckProxyResponse(response);
			return stream;
		}
		catch (Exception ex)
		{
			throw new ProxyException(ex);
		}
	}

	private void CheckProxyResponse(byte[] response)
	{
		// The whole buffer is decoded as ASCII and the first 'HTTP/version status' match is used:
		// 'HTTP/1.1 200 Connection established' gives version 1.1 and status 200 and passes, while
		// a 407 status throws.
		Match match = Regex.Match(Encoding.ASCII.GetString(response), "HTTP/([0-9.]+)\\s(\\d+)");
		if (!match.Success || match.Groups.Count != 3)
			throw new InvalidOperationException("Invalid response received.");

		string version = match.Groups[1].Value;
		if (version != "1.1" && version != "1.0")
			throw new InvalidOperationException("Unknown HTTP version: " + version + ". Only HTTP 1.1 and 1.0 are supported.");

		string status = match.Groups[2].Value;
		if (status != "200")
			throw new InvalidOperationException("HTTP error " + status);
	}

	private Stream CreateStream(string host, int port)
	{
		// In deferred mode the client is created unconnected and then connected, through the
		// IPAddress overload when the host is an address literal; any exception here propagates
		// unchanged.
		if (IsDeferConnect())
		{
			client = new TcpClient();

			if (!Utils.IsIpAddress(host))
				client.Connect(host, port);
			else
			{
				System.Net.IPAddress iPAddress = System.Net.IPAddress.Parse(host);
				client.Connect(iPAddress, port);
			}
		}
		else
		{
			try
			{
				client = new TcpClient(host, port);
			}
			catch (Exception ex)
			{
				// A SocketException passes through as it is; any other failure is wrapped in
				// VioConnectException.
				if (ex is SocketException)
					throw;
				else
					throw new VioConnectException(ex);
			}
		}

		client.NoDelay = true;
		// Applies to the new client any timeout set before it existed.
		client.ReceiveTimeout = readTimeout;

		if (receiveBufferSize > 0)
			client.ReceiveBufferSize = receiveBufferSize;

		if (keepAliveTimeSec > 0)
			SocketOptions.SetKeepAlive(client.Client, keepAliveTimeSec);

		System.GC.SuppressFinalize(client.Client);
		return client.GetStream();
	}

	/// <summary>
	/// Closes connection.
	/// </summary>
	protected override void OnClose()
	{
		if (client != null)
			client.Close();

		// Clearing the stream makes later ReadRaw and WriteRaw calls fail with
		// InvalidOperationException.
		stream = null;
	}

	/// <summary>
	/// Reads from the stream synchronously.
	/// </summary>
	protected override int ReadRaw(byte[] buffer, int offset, int count)
	{
		if (stream == null)
			throw new InvalidOperationException("Stream not opened.");

		try
		{
			// Returns however many bytes the network stream yields, possibly fewer than count;
			// BufferedVio loops over this when it needs an exact count.
			return stream.Read(buffer, offset, count);
		}
		catch (Exception ex)
		{
			// Timeouts are turned into TimeoutException with a resource message and the original
			// inside; other exceptions are rethrown.
			if (IsTimeoutException(ex))
				throw new TimeoutException(PgSqlResources.GetString("Timeout_Exception"), ex);
			else
				throw ex;
		}
	}

	protected override bool IsTimeoutException(Exception e)
	{
		System.IO.IOException iose = e as System.IO.IOException;
		if (iose != null)
		{
			SocketException se = iose.InnerException as SocketException;
			// Only an IOException wrapping a SocketException with TimedOut or WouldBlock counts as
			// a timeout.
			if (se != null && (se.SocketErrorCode == SocketError.TimedOut || se.SocketErrorCode == SocketError.WouldBlock))
				return true;
		}
		return false;
	}

	/// <summary>
	/// Writes synchronously to the stream.
	/// </summary>
	protected override void WriteRaw(byte[] buffer, int offset, int count)
	{
		if (stream == null)
			throw new InvalidOperationException("Stream not opened.");

		stream.Write(buffer, offset, count);
	}

	/// <summary>
	/// Gets the read timeout.
	/// </summary>
	public override int GetTimeout()
	{
		// Once a client exists, its ReceiveTimeout is read back into readTimeout.
		if (client != null)
			readTimeout = client.ReceiveTimeout;
		return readTimeout;
	}

	/// <summary>
	/// Sets the read timeout.
	/// </summary>
	public override void SetTimeout(int value)
	{
		readTimeout = value;
		if (client != null)
			client.ReceiveTimeout = readTimeout;
	}

	public override bool IsConnected()
	{
		// Both the base open flag and the client's Connected state must be true; before a client
		// exists, only the base flag counts.
		bool b = base.IsConnected();
		if (b && client != null)
			return client.Connected;
		return b;
	}

	public System.Net.IPEndPoint GetRemoteEndPoint()
	{
		// Null before the first connect; after that, the socket's remote endpoint, which is the
		// proxy when one was used.
		if (client != null)
			return (System.Net.IPEndPoint)client.Client.RemoteEndPoint;
		return null;
	}
}
