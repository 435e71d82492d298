// Compile-only stand-in for the obfuscator's hidden-string class. GetString/azw return the id's
// decimal text; nothing is decoded and no decoded text is kept here. azu, azt/CreateAes and
// GetAssemblyLocation are the class's plain helpers (hash, cipher, assembly path), written for real.
using System.Reflection;
using System.Security.Cryptography;

namespace Support
{
  internal static class CryptoProvider
  {
    internal static string GetString(int id)
    {
      return id.ToString();
    }

    internal static string azw(int id)
    {
      return id.ToString();
    }

    /// <summary>
    /// Hash of the bytes; the key builders read bytes up to index 15.
    /// </summary>
    internal static byte[] azu(byte[] data)
    {
      using (SHA256 sha = SHA256.Create())
        return sha.ComputeHash(data);
    }

    internal static SymmetricAlgorithm azt()
    {
      return Aes.Create();
    }

    internal static SymmetricAlgorithm CreateAes()
    {
      return azt();
    }

    internal static object GetAssemblyLocation(Assembly assembly)
    {
      return assembly.Location;
    }
  }
}
