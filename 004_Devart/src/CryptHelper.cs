using System;

/// <summary>
/// The Unix crypt() login (authentication code 4). PostgreSQL removed it in 8.4 and no server
/// this program connects to asks for it; the DES crypt it needs is not part of the BCL.
/// </summary>
internal static class CryptHelper
{
    public static string Crypt(string salt, string password)
    {
        throw new NotSupportedException("crypt() password authentication is not supported.");
    }
}
