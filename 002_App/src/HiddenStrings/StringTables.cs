// Compile-only stand-ins for the program's hidden-string classes. Each returns the id's decimal
// text (K9dKo9BCmP: its four flags as digits; X3LrKyYuAV: nothing); nothing is decoded and no
// decoded text is kept here.
namespace B6RNdJ5Xm9qMCMC7uwI
{
  internal static class StringTable
  {
    internal static string XFYgQ0Nc0c(int id)
    {
      return id.ToString();
    }
  }
}

namespace LicenseClient
{
  internal static class StringTable
  {
    internal static string GetString(int id)
    {
      return id.ToString();
    }
  }
}

namespace CnQgpfQN8qrPNvqQCJZ
{
  internal static class mauBBWQVAf9YsECgu8y
  {
    internal static string GKhB5xqYlk(int id)
    {
      return id.ToString();
    }
  }
}

namespace OSAEkLxq4YU7DdLcDvs
{
  internal static class kL4pFZxhOTbBtKKXauV
  {
    internal static string K9dKo9BCmP(bool a, bool b, bool c, bool d)
    {
      return (a ? "1" : "0") + (b ? "1" : "0") + (c ? "1" : "0") + (d ? "1" : "0");
    }
  }
}

namespace IIU8EMLVOQGCxTFNqtS
{
  internal static class Localizer
  {
    internal static string cQmrSDuWMb(string text)
    {
      return Devart.Shell.Localizer.Localize(text);
    }

    internal static string X3LrKyYuAV()
    {
      return null;
    }
  }
}
