using System.Collections.Generic;
using System.Globalization;

namespace Devart.Common
{
  /// <summary>
  /// Message texts of the driver's common layer, looked up by key; arguments are formatted into
  /// the text. An unknown key is returned as is.
  /// </summary>
  internal static class MessageResources
  {
    private static readonly Dictionary<string, string> texts = new Dictionary<string, string>
    {
      { "ConnMustOpen", "Connection must be opened." },
      { "ConnectionClosed", "Connection is closed." },
      { "ConnectionStringNotInitialized", "Connection string is not initialized." },
      { "DataReaderClosed", "Invalid attempt to {0} when reader is closed." },
      { "DataReaderNoData", "No data exists for the row/column." },
      { "DataReaderOpen", "There is already an open DataReader associated with this Connection which must be closed first." },
      { "CannotConvert", "Cannot convert the value to the requested type." },
      { "InvalidCast_FromTo", "Invalid cast from '{0}' to '{1}'." },
      { "InvalidDataLength", "Invalid data length: {0}." },
      { "InvalidBufferSizeOrIndex", "Buffer size or index is invalid." },
      { "InvalidDestinationBufferIndex", "Destination buffer index is out of range." },
      { "NonSequentialColumnAccess", "Invalid attempt to read column {0}; columns must be read in order, the last column read was {1}." },
      { "NonSeqByteAccess", "Invalid attempt to read bytes before the current position in sequential mode." },
      { "NonBlobColumn", "The column is not a binary column." },
      { "NonCharColumn", "The column is not a character column." },
      { "OutParameterValueMissing", "No value was returned for the output parameter '{0}'." },
      { "ParameterMissing", "Parameter '{0}' is missing." },
      { "ParameterNameMissing", "A parameter name is missing." },
      { "ParameterValueMissing", "A parameter value is missing." },
      { "Fun_Not_Found", "Function '{0}' was not found." },
      { "KeywordNotSupported", "Keyword not supported: '{0}'." },
      { "InvalidProtocol", "Invalid protocol." },
      { "InvalidProtocolValue", "Invalid protocol value: '{0}'." },
      { "InvalidSslMode", "Invalid SSL mode." },
      { "InvalidSslModeValue", "Invalid SSL mode value: '{0}'." },
      { "InvalidSshAuthenticationType", "Invalid SSH authentication type: '{0}'." },
      { "CommandTextNotSet", "CommandText property has not been set." },
      { "ConnectionNotSet", "Connection property has not been set." },
      { "TransactionCompleted", "This transaction has completed; it is no longer usable." },
      { "TransactionAlreadyStarted", "A transaction has already been started on this connection." },
      { "InvalidIsolationLevel", "Isolation level '{0}' is not supported." },
      { "SavepointNameInvalid", "Savepoint name must not be empty." },
      { "InvalidConnectionOptionValue", "Invalid value of the '{0}' connection option." },
      { "InvalidMinMaxPoolSizeValues", "Min Pool Size must not be greater than Max Pool Size." },
      { "PoolTimeout", "Timeout expired while waiting for a pooled connection." },
    };

    public static string GetString(string key, params object[] args)
    {
      return Format(texts, key, args);
    }

    /// <summary>
    /// The text of the key in the table (the key itself when unknown) with the arguments formatted in.
    /// </summary>
    internal static string Format(IDictionary<string, string> table, string key, object[] args)
    {
      string text;
      if (key == null || !table.TryGetValue(key, out text))
        text = key;
      if (args != null && args.Length > 0)
        return string.Format(CultureInfo.CurrentCulture, text, args);
      return text;
    }
  }
}
