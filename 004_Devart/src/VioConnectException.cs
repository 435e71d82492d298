using System;

using Devart.Common;

/// <summary>
/// Exception raised when connecting to the server fails.
/// </summary>
internal class VioConnectException : VioException
{
	/// <summary>
	/// Keeps the connect failure as the inner exception under a fixed message.
	/// </summary>
	public VioConnectException(Exception ex)
		: base("An exception occurs when connecting to the server", ex)
	{
	}
}
