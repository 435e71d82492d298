using System;
using System.Threading;

using Devart.Common;

/// <summary>
/// Virtual IO with buffered reading and a connection timeout.
/// </summary>
internal abstract class BufferedVio : Vio
{
	/// <summary>
	/// Direct reads into the caller's buffer are capped at 131072 bytes. OVERHEAD sizes the
	/// read-ahead buffer used for remainders under 2048.
	/// </summary>
	private const int MAX_PACKET_LENGTH = 131072;
	private const int SMALL_READ_LENGTH = 2048;
	private const int OVERHEAD = 16384;

	/// <summary>
	/// Unread read-ahead bytes are buffer[bufferLeft..bufferRight); both indexes drop to zero once
	/// drained.
	/// </summary>
	private byte[] buffer;
	private int bufferLeft;
	private int bufferRight;

	/// <summary>
	/// Gets whether reading is buffered.
	/// </summary>
	public bool IsBuffered()
	{
		return buffered;
	}

	/// <summary>
	/// Sets whether reading is buffered.
	/// </summary>
	public void SetBuffered(bool value)
	{
		buffered = value;
	}
	private bool buffered = true;

	/// <summary>
	/// Gets the read timeout.
	/// </summary>
	public override int GetTimeout()
	{
		return inReadTimeout;
	}

	/// <summary>
	/// Sets the read timeout.
	/// </summary>
	public override void SetTimeout(int value)
	{
		inReadTimeout = value;	// default implementation
	}
	private int inReadTimeout;

	/// <summary>
	/// Abstract protected method for connection opening.
	/// </summary>
	protected abstract void Connect();

	/// <summary>
	/// Opens the connection.
	/// </summary>
	protected sealed override void OnOpen()
	{
		// A positive timeout runs Connect on a helper thread.
		if (GetTimeout() > 0)
		{
			ConnectWithTimeout(GetTimeout());
		}
		else
		{
			Connect();
		}
		buffer = new byte[OVERHEAD];
	}

	/// <summary>
	/// Abstract protected method for reading from the connection.
	/// </summary>
	protected abstract int ReadRaw(byte[] buf, int offset, int count);

	/// <summary>
	/// Reads from the stream.
	/// </summary>
	protected sealed override int ReadBuffered(byte[] buf, int offset, int count)
	{
		// Unbuffered reads return whatever ReadRaw gives, with no exact-count check.
		if (!IsBuffered())
			return ReadRaw(buf, offset, count);

		int requestedCount = count;
		int readCount = 0;
		int chunk;

		if (bufferLeft < bufferRight)
		{
			chunk = Math.Min(bufferRight - bufferLeft, count);
			Buffer.BlockCopy(buffer, bufferLeft, buf, offset, chunk);
			bufferLeft += chunk;
			count -= chunk;
			offset += chunk;

			if (bufferLeft == bufferRight)
			{
				bufferLeft = bufferRight = 0;
			}
			readCount += chunk;
		}

		//workaround for getting rid of overhead for too small reading
		if (count > 0 && count < SMALL_READ_LENGTH)
		{
			// The read-ahead buffer was drained above, so refilling it from index 0 loses nothing.
			// E.g. 100 bytes wanted and 3000 read: 100 are copied and 2900 kept.
			chunk = 0;
			chunk = ReadRaw(buffer, 0, OVERHEAD);

			if (chunk > 0)
			{
				bufferRight = chunk;

				chunk = Math.Min(bufferRight, count);
				Buffer.BlockCopy(buffer, 0, buf, offset, chunk);
				bufferLeft = chunk;
				count -= chunk;
				offset += chunk;

				if (bufferLeft == bufferRight)
				{
					bufferLeft = bufferRight = 0;
				}
				readCount += chunk;
			}
		}

		// while there is some data left - try to read it
		int idleTime = 10;
		int shiftTime = 10;
		// Each ReadRaw gets at most 131072 bytes. Ten zero-byte reads per call in total, 10 ms
		// apart, end the loop.
		while (count > 0 && idleTime > 0)
		{
			chunk = 0;
			chunk = ReadRaw(buf, offset, Math.Min(MAX_PACKET_LENGTH, count));
			readCount += chunk;
			offset += chunk;
			count -= chunk;

			if (chunk == 0) idleTime -= 1; // empty reads > 0
			if (idleTime > 0 && count > 0 && chunk == 0)
				Thread.Sleep(shiftTime);  // wait a little before retry
		}
		// Callers get exactly the requested count or a VioReadCountException.
		if (readCount != requestedCount)
		{
			throw new VioReadCountException();
		}
		return readCount;
	}

	/// <summary>
	/// Calls Connect method with Timeout specified.
	/// </summary>
	private void ConnectWithTimeout(int timeout)
	{
		int initialTimeout = timeout;
		bool infinite = timeout == -1;
		this.exception = null;
		timeoutDetails = string.Empty;

		Thread connectThread = new Thread(new ThreadStart(ConnectOnThread));
		connectThread.Name = "Devart_Vio";
		connectThread.Start();

		int delta = 5;
		if (infinite)
			timeout = delta + 1;

		int start = Environment.TickCount;
		// Sleeps 5, 10, ... up to 100 ms until the thread ends or at most delta ms remain, then
		// sleeps out the rest.
		while (timeout > delta && (delta > 0 && (initialTimeout - (Environment.TickCount - start)) > delta))
		{
			Thread.Sleep(delta);
			timeout -= delta;
			if (infinite)
				timeout = delta + 1;
			else
			{
				if (delta < 100)
					delta += 5;
			}
			if (!connectThread.IsAlive)
			{
				timeout = 0;
				break;
			}
		}

		int newTimeout = initialTimeout - (Environment.TickCount - start);
		int time = Math.Min(timeout, newTimeout);
		if (time > 0)
			Thread.Sleep(time);

		if (!connectThread.IsAlive)
		{
			if (exception != null)
			{
				throw exception;
			}
		}
		else
		{
			// The connect thread is still running after the timeout, so it is aborted, the Vio
			// closed, and timeoutDetails reported.
			connectThread.Abort();

			Close();
			throw new VioTimeoutException("Server did not respond within the specified timeout interval", this.timeoutDetails);
		}
	}
	/// <summary>
	/// Written by the connect thread and read only after it stops, so its exception is rethrown on
	/// the caller's thread.
	/// </summary>
	private Exception exception;
	// current state of execution(normal behavior of VIO don't need this)
	protected string timeoutDetails;

	// Internal method wrapper
	private void ConnectOnThread()
	{
		try
		{
			Connect();
		}
		catch (Exception tempException)
		{
			exception = tempException;
		}
	}
}
