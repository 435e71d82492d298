using System;
using System.IO;

/// <summary>
/// Stream over a virtual IO.
/// </summary>
internal class VioStream : Stream
{
	private Vio viostream;

	public VioStream(Vio stream)
	{
		viostream = stream;
	}

	public override int Read(byte[] buffer, int offset, int count)
	{
		return viostream.Read2(buffer, offset, count);
	}

	public override void Write(byte[] buffer, int offset, int count)
	{
		viostream.Write2(buffer, offset, count);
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
