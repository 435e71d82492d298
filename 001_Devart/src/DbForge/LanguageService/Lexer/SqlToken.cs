using Devart.Shell.LanguageService;

namespace Devart.DbForge.LanguageService.Lexer
{
  /// <summary>
  /// A token of SQL text: its type (a dialect token id, or a TokenInfo kind), text and offset.
  /// </summary>
  public class SqlToken : ICodeToken
  {
    public SqlToken(int type, string text, int start)
    {
      Type = type;
      Text = text;
      Start = start;
    }

    public int Type { get; private set; }

    public string Text { get; set; }

    public int Start { get; set; }
  }
}
