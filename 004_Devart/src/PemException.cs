using System;

/// <summary>
/// A PEM text holds no usable item.
/// </summary>
internal class PemException : Exception
{
	public PemException(string message) : base(message)
	{
	}
}
