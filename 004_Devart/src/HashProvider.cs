using System.Security.Cryptography;

/// <summary>
/// Hash algorithms used by the login exchange.
/// </summary>
internal static class HashProvider
{
    public static HashAlgorithm CreateMd5()
    {
        return MD5.Create();
    }
}
