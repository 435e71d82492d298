// CryptoHelper and LicenseFieldNames are compile-only stand-ins for the licence runtime's
// hidden-string classes: DecodeString returns the id's decimal text and each LicenseFieldKeyNN holds
// its own number NN as text; nothing is decoded and no decoded text is kept here.
using System;
using System.Security.Cryptography;

namespace App.Licensing
{
  internal static class CryptoHelper
  {
    internal static string DecodeString(int id)
    {
      return id.ToString();
    }

    internal static SymmetricAlgorithm CreateSymmetricAlgorithm()
    {
      return Aes.Create();
    }
  }

  internal static class LicenseFieldNames
  {
    internal static string LicenseFieldKey01 = "01";
    internal static string LicenseFieldKey03 = "03";
    internal static string LicenseFieldKey04 = "04";
    internal static string LicenseFieldKey15 = "15";
    internal static string LicenseFieldKey16 = "16";
    internal static string LicenseFieldKey18 = "18";
    internal static string LicenseFieldKey19 = "19";
    internal static string LicenseFieldKey20 = "20";
  }

  /// <summary>
  /// Resolves a metadata token of this module to its type. A token that names no type here gives
  /// this type, so the stores are still looked up beside the program's own assembly.
  /// </summary>
  internal static class ResourceHelper
  {
    internal static RuntimeTypeHandle ResolveTypeHandle(int token)
    {
      try
      {
        return typeof(ResourceHelper).Module.ResolveType(token).TypeHandle;
      }
      catch (ArgumentException)
      {
        return typeof(ResourceHelper).TypeHandle;
      }
    }
  }
}
