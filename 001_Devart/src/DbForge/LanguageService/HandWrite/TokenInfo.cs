namespace Devart.DbForge.LanguageService.HandWrite
{
  /// <summary>
  /// Token types of the lexer that are no dialect token (the dialects' token ids start above them).
  /// </summary>
  public static class TokenInfo
  {
    public const int None = 0;
    public const int Unknown = 1;
    public const int Number = 2;
    public const int String = 4;
    public const int Hexadecimal = 5;
    public const int DollarString = 6;
    public const int BitString = 7;
    public const int Parameter = 8;
    public const int Comment = 9;
    public const int Delimiter = 10;
    public const int WhiteSpace = 11;
    public const int Operator = 12;
    public const int Identifier = 13;
    public const int QuotedIdentifier = 16;

    public static bool IsString(int type)
    {
      return type == String || type == DollarString || type == BitString;
    }
  }
}
