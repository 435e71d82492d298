namespace Devart.Shell
{
  /// <summary>
  /// Translates user-interface texts. The program carries no translations, so a text stays as it
  /// is written (English).
  /// </summary>
  public static class Localizer
  {
    public static string Localize(string text)
    {
      return text;
    }
  }
}
