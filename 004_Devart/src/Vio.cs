using System;
using System.IO;
using Devart.Common;

#pragma warning disable 1591

internal abstract class Vio
{
    /// <summary>
    /// Runs on the finalizer thread, so every exception from Close is swallowed. TcpVio suppresses
    /// this finalizer.
    /// </summary>
    ~Vio()
    {
        try
        {
            if (IsConnected())
                Close();
        }
        catch
        {
        }
    }

    //------------------------------------------------------------------------------
    public void Open()
    {
        try
        {
            // Failures go to the error handler, and isOpen is set only if OnOpen returns.
            OnOpen();
            isOpen = true;
        }
        catch (Exception e)
        {
            GetErrorHandler().AppendException(e);
        }
    }

    /// <summary>
    /// Closes the stream.
    /// </summary>
    public void Close()
    {
        try
        {
            // A failing OnClose is reported as a warning and leaves isOpen true.
            OnClose();
            isOpen = false;
        }
        catch (Exception e)
        {
            GetErrorHandler().AppendWarning(e);
        }
    }

    /// <summary>
    /// Reads from the stream.
    /// </summary>
    /// <param name="buffer">array of bytes</param>
    /// <param name="offset">zero-based byte offset in buffer at which to begin reading</param>
    /// <param name="count">the maximum number of bytes to read</param>
    public int Read(byte[] buffer, int offset, int count)
    {
        try
        {
            // A closed Vio and read errors go to the error handler. If the handler does not throw,
            // Read returns 0.
            if (!IsConnected())
                throw new VioIsClosedException();
            return ReadBuffered(buffer, offset, count);
        }
        catch (Exception e)
        {
            GetErrorHandler().AppendReadException(e);
        }
        return 0;
    }

    /// <summary>
    /// Writes to the stream.
    /// </summary>
    /// <param name="buffer">array of bytes</param>
    /// <param name="offset">zero-based byte offset in buffer at which to begin writing</param>
    /// <param name="count">the number of bytes to write</param>
    public void Write(byte[] buffer, int offset, int count)
    {
        try
        {
            // Same routing as Read: a failed write returns normally if the handler does not throw.
            if (!IsConnected())
                throw new VioIsClosedException();

            WriteRaw(buffer, offset, count);
        }
        catch (Exception e)
        {
            GetErrorHandler().AppendWriteException(e);
        }
    }

    /// <summary>
    /// Returns stream wrapper.
    /// </summary>
	public Stream AsStream()
	{
		// Each call makes a new wrapper, and all state stays in this Vio.
		return new VioStream(this);
	}

	/// <summary>
	/// Determines whether an exception is a timeout exception or not.
	/// </summary>
	/// <param name="e">Exception</param>
	/// <returns>True, if an exception is timeout exception.</returns>
	protected virtual bool IsTimeoutException(Exception e)
	{
		return false;
	}

    /// <summary>
    /// Gets the error handler.
    /// </summary>
    public virtual ErrorSink GetErrorHandler()
    {
        // Never returns null: a null handler, including one set explicitly, becomes
        // ErrorSink.Empty on the next get.
        if (errorHandler == null)
        {
            errorHandler = ErrorSink.Empty;
        }
        return errorHandler;
    }

    /// <summary>
    /// Sets the error handler.
    /// </summary>
    public virtual void SetErrorHandler(ErrorSink value)
    {
        errorHandler = value;
    }

    /// <summary>
    /// Indicates that connection is opened.
    /// </summary>
    public virtual bool IsConnected()
    {
        return isOpen;
    }

    internal string GetUserAgent()
    {
        return userAgent;
    }

    internal void SetUserAgent(string value)
    {
        userAgent = value;
    }

    private ErrorSink errorHandler = null;
    private bool isOpen = false;
    private string userAgent;

    //--[declarations]--------------------------------------------------------------
	/// <summary>
	/// Abstract method OnOpen.
	/// </summary>
	protected abstract void OnOpen();
	/// <summary>
	/// Abstract method OnClose.
	/// </summary>
	protected abstract void OnClose();
	/// <summary>
	/// Abstract method ReadBuffered.
	/// </summary>
	/// <param name="buffer">array of bytes</param>
	/// <param name="offset">zero-based byte offset in buffer at which to begin reading</param>
	/// <param name="count">the maximum number of bytes to read</param>
	protected abstract int ReadBuffered(byte[] buffer, int offset, int count);
	/// <summary>
	/// Abstract method WriteRaw.
	/// </summary>
	/// <param name="buffer">array of bytes</param>
	/// <param name="offset">zero-based byte offset in buffer at which to begin writing</param>
	/// <param name="count">the number of bytes to write</param>
	protected abstract void WriteRaw(byte[] buffer, int offset, int count);
	/// <summary>
	/// Abstract getter of the read timeout.
	/// </summary>
	public abstract int GetTimeout();
	/// <summary>
	/// Abstract setter of the read timeout.
	/// </summary>
	public abstract void SetTimeout(int value);
}
