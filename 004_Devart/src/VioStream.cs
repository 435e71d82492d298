using System;
using System.IO;

/// <summary>
/// Stream over a virtual IO.
/// </summary>
internal class VioStream : Stream
{
	private Vio vio;

	public VioStream(Vio vio)
	{
		this.vio = vio;
	}

	/// <summary>
	/// A Vio error absorbed by its error handler comes back as 0, which Stream readers take as end
	/// of stream.
	/// </summary>
	public override int Read(byte[] buffer, int offset, int count)
	{
		return vio.Read(buffer, offset, count);
	}

	public override void Write(byte[] buffer, int offset, int count)
	{
		vio.Write(buffer, offset, count);
	}

	public override long Seek(long offset, SeekOrigin origin)
	{
		throw new NotSupportedException("Seek");
	}

	public override void SetLength(long value)
	{
		throw new NotSupportedException("SetLength");
	}

	public override bool CanRead
	{
		get
		{ 
			return true; 
		}
	}

	public override bool CanSeek
	{
		get
		{
			return false;
		}
	}

	public override bool CanWrite
	{
		get { return true; }
	}

	/// <summary>
	/// There is nothing to flush because writes go straight to the Vio.
	/// </summary>
	public override void Flush()
	{
	}

	public override long Length
	{
		get
		{
			throw new NotSupportedException("Length");
		}
	}

	/// <summary>
	/// The current position within the stream.
	/// </summary>
	/// <value>A long value representing the position of the stream.</value>
	/// <exception cref="System.NotSupportedException">The stream does not support seeking.</exception>
	public override long Position
	{
		get
		{
			throw new NotSupportedException("Position");
		}
		set
		{
			throw new NotSupportedException("Position");
		}
	}
}
