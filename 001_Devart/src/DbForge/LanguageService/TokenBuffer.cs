using System.Collections.Generic;
using System.Drawing;
using Devart.DbForge.LanguageService.HandWrite;
using Devart.DbForge.LanguageService.Lexer;
using Devart.Shell;
using Devart.Shell.LanguageService;
using Devart.Shell.Parsing;

namespace Devart.DbForge.LanguageService
{
  public interface ITokenSourceProvider
  {
    /// <summary>
    /// The tokens of a whole text (SqlToken each); line breaks are white space tokens.
    /// </summary>
    IList<IToken> GetTokens(string text, bool skipWhiteSpace);
  }

  /// <summary>
  /// The SQL parser of a dialect.
  /// </summary>
  public interface ISqlParser
  {
  }

  /// <summary>
  /// Runs the dialect's single-line lexer over a text line by line; a token that goes on over
  /// line breaks comes out as one token.
  /// </summary>
  public class TokenBuffer : ITokenSourceProvider
  {
    private readonly ISingleLineLexer lexer;

    public TokenBuffer(IIocContainer container)
    {
      lexer = container.Resolve<ISingleLineLexer>();
    }

    public IList<IToken> GetTokens(string text, bool skipWhiteSpace)
    {
      List<IToken> result = new List<IToken>();
      LexerState state = new LexerState();
      SqlToken open = null;
      int pos = 0;
      while (true)
      {
        int end = text.IndexOfAny(new[] { '\r', '\n' }, pos);
        if (end < 0)
          end = text.Length;
        int next = end;
        if (next < text.Length && text[next] == '\r')
          next++;
        if (next < text.Length && text[next] == '\n')
          next++;
        IList<SqlToken> tokens = lexer.Tokenize(text.Substring(pos, end - pos), state);
        int first = 0;
        if (open != null && tokens.Count > 0)
        {
          open.Text += tokens[0].Text;
          first = 1;
        }
        for (int i = first; i < tokens.Count; i++)
        {
          SqlToken token = tokens[i];
          token.Start += pos;
          if (!skipWhiteSpace || token.Type != TokenInfo.WhiteSpace)
            result.Add(token);
          open = token;
        }
        string lineBreak = text.Substring(end, next - end);
        if (state.StateToken != 0 && open != null)
          open.Text += lineBreak;
        else
        {
          open = null;
          if (lineBreak.Length > 0 && !skipWhiteSpace)
            result.Add(new SqlToken(TokenInfo.WhiteSpace, lineBreak, end));
        }
        if (next >= text.Length)
          break;
        pos = next;
      }
      return result;
    }
  }

  /// <summary>
  /// Colours a line of SQL by token type and by the category of the dialect's tokens.
  /// </summary>
  public class CodeColorizer
  {
    private readonly ISingleLineLexer lexer;
    private readonly ISyntaxSchema schema;

    public CodeColorizer(IIocContainer container)
    {
      lexer = container.Resolve<ISingleLineLexer>();
      schema = container.Resolve<ISyntaxSchema>();
    }

    public IList<KeyValuePair<SqlToken, Color>> Colorize(string line, LexerState state)
    {
      List<KeyValuePair<SqlToken, Color>> result = new List<KeyValuePair<SqlToken, Color>>();
      foreach (SqlToken token in lexer.Tokenize(line, state))
        result.Add(new KeyValuePair<SqlToken, Color>(token, GetColor(token.Type)));
      return result;
    }

    private Color GetColor(int type)
    {
      if (type == TokenInfo.Comment)
        return Color.Green;
      if (TokenInfo.IsString(type))
        return Color.Red;
      TokenCategory category = schema.GetCategory(type);
      if ((category & (TokenCategory.Function | TokenCategory.KeywordFunction)) != 0)
        return Color.Magenta;
      if ((category & (TokenCategory.Keyword | TokenCategory.DataType)) != 0)
        return Color.Blue;
      if (type == TokenInfo.Operator || (category & TokenCategory.Operator) != 0)
        return Color.Gray;
      return Color.Black;
    }
  }
}
