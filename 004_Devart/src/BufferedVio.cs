using System;
using System.Threading;

using Devart.Common;

/// <summary>
/// Virtual IO with buffered reading and a connection timeout.
/// </summary>
internal abstract class BufferedVio : Vio
{
	private const int MAX_PACKET_LENGTH = 131072;
	private const int SMALL_READ_LENGTH = 2048;
	private const int OVERHEAD = 16384;

	private byte[] buffer;
	private int bufferLeft;
	private int bufferRight;

	/// <summary>
	/// Gets whether reading is buffered.
	/// </summary>
	public bool IsBuffered()
	{
		return useTimeoutThread;
	}

	/// <summary>
	/// Sets whether reading is buffered.
	/// </summary>
	public void SetBuffered(bool value)
	{
		useTimeoutThread = value;
	}
	private bool useTimeoutThread = true;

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
		if (GetTimeout() > 0)
		{
			ExecWithTimeout(GetTimeout());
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
		if (!IsBuffered())
			return ReadRaw(buf, offset, count);

		int count_parm = count;
		int readCount = 0;
		int tmp;

		if (bufferLeft < bufferRight)
		{
			tmp = Math.Min(bufferRight - bufferLeft, count);
			Buffer.BlockCopy(buffer, bufferLeft, buf, offset, tmp);
			bufferLeft += tmp;
			count -= tmp;
			offset += tmp;

			if (bufferLeft == bufferRight)
			{
				bufferLeft = bufferRight = 0;
			}
			readCount += tmp;
		}

		//workaround for getting rid of overhead for too small reading
		if (count > 0 && count < SMALL_READ_LENGTH)
		{
			tmp = 0;
			tmp = ReadRaw(buffer, 0, OVERHEAD);

			if (tmp > 0)
			{
				bufferRight = tmp;

				tmp = Math.Min(bufferRight, count);
				Buffer.BlockCopy(buffer, 0, buf, offset, tmp);
				bufferLeft = tmp;
				count -= tmp;
				offset += tmp;

				if (bufferLeft == bufferRight)
				{
					bufferLeft = bufferRight = 0;
				}
				readCount += tmp;
			}
		}

		// while there is some data left - try to read it
		int idleTime = 10;
		int shiftTime = 10;
		while (count > 0 && idleTime > 0)
		{
			tmp = 0;
			tmp = ReadRaw(buf, offset, Math.Min(MAX_PACKET_LENGTH, count));
			readCount += tmp;
			offset += tmp;
			count -= tmp;

			if (tmp == 0) idleTime -= 1; // empty reads > 0
			if (idleTime > 0 && count > 0 && tmp == 0)
				Thread.Sleep(shiftTime);  // wait a little before retry
		}
		if (readCount != count_parm)
		{
			throw new VioReadCountException();
		}
		return readCount;
	}

	/// <summary>
	/// Calls Connect method with Timeout specified.
	/// </summary>
	private void ExecWithTimeout(int timeout)
	{
		int initialTimeout = timeout;
		bool infinite = timeout == -1;
		this.exception = null;
		timeoutDetails = string.Empty;

		Thread internalExec = new Thread(new ThreadStart(ExecMethod));
		internalExec.Name = "Devart_Vio";
		internalExec.Start();

		int delta = 5;
		if (infinite)
			timeout = delta + 1;

		int start = Environment.TickCount;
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
			if (!internalExec.IsAlive)
			{
				timeout = 0;
				break;
			}
		}

		int newTimeout = initialTimeout - (Environment.TickCount - start);
		int time = Math.Min(timeout, newTimeout);
		if (time > 0)
			Thread.Sleep(time);

		if (!internalExec.IsAlive)
		{
			if (exception != null)
			{
				throw exception;
			}
		}
		else
		{
			internalExec.Abort();

			Close();
			throw new VioTimeoutException("Server did not respond within the specified timeout interval", this.timeoutDetails);
		}
	}
	private Exception exception;
	// current state of execution(normal behavior of VIO don't need this)
	protected string timeoutDetails;

	// Internal method wrapper
	private void ExecMethod()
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
