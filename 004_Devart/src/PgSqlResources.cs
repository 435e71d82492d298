using System.Collections.Generic;

/// <summary>
/// Message texts of the PostgreSQL protocol layer, looked up by key; arguments are formatted into
/// the text. An unknown key is returned as is.
/// </summary>
internal static class PgSqlResources
{
    private static readonly Dictionary<string, string> texts = new Dictionary<string, string>
    {
        { "Auth_Method_NotSupported", "The authentication method requested by the server is not supported." },
        { "Unexpected_Auth_Method", "Unexpected authentication method." },
        { "Unexpected_Server_Response", "Unexpected server response." },
        { "AuthenticationFailedInSslMode", "Authentication failed in the requested SSL mode." },
        { "Bin_Fetch_Not_Supported", "Binary cursors are not supported." },
        { "Invald_Update_Status", "Invalid command status: '{0}'." },
        { "InternalConnectionWithoutProxy", "The internal connection has no owning connection." },
        { "Timeout_Exception", "Timeout expired. The operation did not complete in the time allowed." },
        { "UnexpectedEOF", "Unexpected end of stream." },
        { "CannotConvert", "Cannot convert the value to the requested type." },
        { "ConvertFailed", "Cannot convert a value of type '{0}' to {1}." },
        { "Can_Not_Convert_To_Bool", "Cannot convert the value to Boolean." },
        { "InvalidConnectionOptionValue", "Invalid value of the '{0}' connection option." },
        { "InvalidMinMaxPoolSizeValues", "Min Pool Size must not be greater than Max Pool Size." },
        { "NotSSHServer", "The server is not an SSH server." },
        { "CONNECTION FAILURE", "CONNECTION FAILURE" },
    };

    public static string GetString(string key, params object[] args)
    {
        return Devart.Common.MessageResources.Format(texts, key, args);
    }
}
