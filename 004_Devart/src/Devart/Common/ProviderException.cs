using System;

namespace Devart.Common
{
  /// <summary>
  /// Error classes of ProviderException.
  /// </summary>
  internal enum ErrorCode
  {
    ProtocolError = 1,
    InvalidParameter = 2,
    OperationAborted = 3,
    SslError = 4,
    SSLOperationError = 5,
    ClientSSLConfigurationError = 6,
    ClientProtocolViolation = 7,
  }

  /// <summary>
  /// A failure of the transport layer (SSL configuration or handshake, protocol), with its error class.
  /// </summary>
  internal class ProviderException : Exception
  {
    public ProviderException(ErrorCode code, string message)
      : base(message)
    {
      Code = code;
    }

    public ProviderException(Exception innerException, ErrorCode code, string message)
      : base(message, innerException)
    {
      Code = code;
    }

    public ErrorCode Code { get; private set; }
  }
}
