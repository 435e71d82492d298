using System.Collections.Generic;
using Devart.DbForge.LanguageService.HandWrite;
using Devart.DbForge.LanguageService.Lexer;
using Devart.Shell;
using Devart.Shell.Parsing;

namespace Devart.DbForge.LanguageService
{
  /// <summary>
  /// Splits one line of SQL into tokens; what stays open at the end of the line (a block comment,
  /// a string, a quoted name) is kept in the state and continued on the next line.
  /// </summary>
  public interface ISingleLineLexer
  {
    IList<SqlToken> Tokenize(string line, LexerState state);
  }

  /// <summary>
  /// The SQL lexer: white space, -- and /* */ comments, numbers, 0x hexadecimals, strings ('...',
  /// E'...', B'...', X'...', $tag$...$tag$), quoted names, parameters ($1), words and operators.
  /// Words and operators of the dialect's token table get their token id.
  /// </summary>
  public abstract class SqlSingleLineLexer : ISingleLineLexer
  {
    private const string OperatorChars = "+-*/<>=~!@#%^&|`?";

    private readonly IIocDependency<ISyntaxSchema> schema;

    protected SqlSingleLineLexer(IIocContainer container)
    {
      schema = container.CreateDependency<ISyntaxSchema>();
    }

    /// <summary>Whether /* inside a block comment opens a nested one.</summary>
    protected abstract bool NestedBlockCommentsSupported { get; }

    /// <summary>Whether a doubled quote inside quotes stands for one quote.</summary>
    protected abstract bool SkipDouble { get; }

    /// <summary>Whether ".." is one token.</summary>
    protected abstract bool DoubleDotTokenSupported { get; }

    /// <summary>The character that escapes the next one inside a string.</summary>
    protected abstract char? Escape { get; }

    /// <summary>
    /// Reads the digits of a hexadecimal number (after its 0x, or continued from the previous
    /// line); returns the token type, or 0 when the token goes on in the next line.
    /// </summary>
    protected abstract int HexadecimalProcedure(ref LexerProcedureParameters parameters, string source);

    protected static bool IsHexadecimal(string source, int pos)
    {
      return pos < source.Length && System.Uri.IsHexDigit(source[pos]);
    }

    public IList<SqlToken> Tokenize(string line, LexerState state)
    {
      List<SqlToken> tokens = new List<SqlToken>();
      LexerProcedureParameters p = new LexerProcedureParameters { State = state };
      while (p.CurrentPos < line.Length)
      {
        p.StartPos = p.CurrentPos;
        int open = state.StateToken;
        int type = open != 0 ? Continue(ref p, line, open) : NextToken(ref p, line);
        if (type == 0)
          type = state.StateToken;
        tokens.Add(new SqlToken(type, line.Substring(p.StartPos, p.CurrentPos - p.StartPos), p.StartPos));
      }
      return tokens;
    }

    private int Continue(ref LexerProcedureParameters p, string s, int type)
    {
      switch (type)
      {
        case TokenInfo.Comment:
          return BlockCommentProcedure(ref p, s);
        case TokenInfo.Hexadecimal:
          return HexadecimalProcedure(ref p, s);
        case TokenInfo.DollarString:
          return DollarStringProcedure(ref p, s);
        case TokenInfo.QuotedIdentifier:
          return QuotedProcedure(ref p, s, '"', type);
        default:
          return QuotedProcedure(ref p, s, '\'', type);
      }
    }

    private int NextToken(ref LexerProcedureParameters p, string s)
    {
      int pos = p.CurrentPos;
      char c = s[pos];
      char next = pos + 1 < s.Length ? s[pos + 1] : '\0';
      if (char.IsWhiteSpace(c))
      {
        while (p.CurrentPos < s.Length && char.IsWhiteSpace(s[p.CurrentPos]))
          p.CurrentPos++;
        return TokenInfo.WhiteSpace;
      }
      if (c == '-' && next == '-')
      {
        p.CurrentPos = s.Length;
        return TokenInfo.Comment;
      }
      if (c == '/' && next == '*')
      {
        p.CurrentPos += 2;
        p.State.Depth = 1;
        return BlockCommentProcedure(ref p, s);
      }
      if (c == '0' && (next == 'x' || next == 'X') && IsHexadecimal(s, pos + 2))
      {
        p.CurrentPos += 2;
        return HexadecimalProcedure(ref p, s);
      }
      if (char.IsDigit(c) || c == '.' && char.IsDigit(next))
        return NumberProcedure(ref p, s);
      if (next == '\'' && "eEbBxXnN".IndexOf(c) >= 0)
      {
        p.CurrentPos += 2;
        bool bits = "bBxX".IndexOf(c) >= 0;
        if (c == 'e' || c == 'E')
          p.State.Tag = "E";
        return QuotedProcedure(ref p, s, '\'', bits ? TokenInfo.BitString : TokenInfo.String);
      }
      if (c == '\'' || c == '"')
      {
        p.CurrentPos++;
        return QuotedProcedure(ref p, s, c, c == '"' ? TokenInfo.QuotedIdentifier : TokenInfo.String);
      }
      if (c == '$')
        return DollarProcedure(ref p, s);
      if (IsWordStart(c))
      {
        while (p.CurrentPos < s.Length && IsWordPart(s[p.CurrentPos]))
          p.CurrentPos++;
        int id = schema.Value.GetToken(s.Substring(pos, p.CurrentPos - pos));
        return id != 0 ? id : TokenInfo.Identifier;
      }
      if (c == ':' && next == ':')
      {
        p.CurrentPos += 2;
        return TokenInfo.Operator;
      }
      if (c == '.' && next == '.' && DoubleDotTokenSupported)
      {
        p.CurrentPos += 2;
        return TokenInfo.Delimiter;
      }
      if (OperatorChars.IndexOf(c) >= 0)
        return OperatorProcedure(ref p, s);
      p.CurrentPos++;
      int punctuator = schema.Value.GetToken(c.ToString());
      if (punctuator != 0)
        return punctuator;
      return "();,.:[]{}".IndexOf(c) >= 0 ? TokenInfo.Delimiter : TokenInfo.Unknown;
    }

    private static bool IsWordStart(char c)
    {
      return c == '_' || char.IsLetter(c);
    }

    private static bool IsWordPart(char c)
    {
      return c == '_' || c == '$' || char.IsLetterOrDigit(c);
    }

    /// <summary>
    /// An operator is the longest run of operator characters that holds no comment start; a run
    /// the token table knows gets its token id.
    /// </summary>
    private int OperatorProcedure(ref LexerProcedureParameters p, string s)
    {
      int pos = p.CurrentPos;
      while (p.CurrentPos < s.Length && OperatorChars.IndexOf(s[p.CurrentPos]) >= 0)
      {
        if (p.CurrentPos > pos && (string.CompareOrdinal(s, p.CurrentPos, "--", 0, 2) == 0 || string.CompareOrdinal(s, p.CurrentPos, "/*", 0, 2) == 0))
          break;
        p.CurrentPos++;
      }
      int id = schema.Value.GetToken(s.Substring(pos, p.CurrentPos - pos));
      return id != 0 ? id : TokenInfo.Operator;
    }

    private static int NumberProcedure(ref LexerProcedureParameters p, string s)
    {
      while (p.CurrentPos < s.Length && char.IsDigit(s[p.CurrentPos]))
        p.CurrentPos++;
      if (p.CurrentPos < s.Length && s[p.CurrentPos] == '.' && !(p.CurrentPos + 1 < s.Length && s[p.CurrentPos + 1] == '.'))
      {
        p.CurrentPos++;
        while (p.CurrentPos < s.Length && char.IsDigit(s[p.CurrentPos]))
          p.CurrentPos++;
      }
      if (p.CurrentPos + 1 < s.Length && (s[p.CurrentPos] == 'e' || s[p.CurrentPos] == 'E'))
      {
        int exp = p.CurrentPos + 1;
        if (s[exp] == '+' || s[exp] == '-')
          exp++;
        if (exp < s.Length && char.IsDigit(s[exp]))
        {
          p.CurrentPos = exp;
          while (p.CurrentPos < s.Length && char.IsDigit(s[p.CurrentPos]))
            p.CurrentPos++;
        }
      }
      return TokenInfo.Number;
    }

    private int BlockCommentProcedure(ref LexerProcedureParameters p, string s)
    {
      p.State.StateToken = TokenInfo.Comment;
      while (p.CurrentPos < s.Length)
      {
        if (string.CompareOrdinal(s, p.CurrentPos, "*/", 0, 2) == 0)
        {
          p.CurrentPos += 2;
          if (--p.State.Depth <= 0)
          {
            p.State.StateToken = 0;
            p.State.Depth = 0;
            return TokenInfo.Comment;
          }
        }
        else if (NestedBlockCommentsSupported && string.CompareOrdinal(s, p.CurrentPos, "/*", 0, 2) == 0)
        {
          p.CurrentPos += 2;
          p.State.Depth++;
        }
        else
          p.CurrentPos++;
      }
      return 0;
    }

    /// <summary>
    /// Reads up to the closing quote; E'...' strings take backslash escapes.
    /// </summary>
    private int QuotedProcedure(ref LexerProcedureParameters p, string s, char quote, int type)
    {
      p.State.StateToken = type;
      char? escape = p.State.Tag == "E" ? '\\' : Escape;
      while (p.CurrentPos < s.Length)
      {
        char c = s[p.CurrentPos];
        if (quote == '\'' && escape != null && c == escape.Value)
          p.CurrentPos = System.Math.Min(p.CurrentPos + 2, s.Length);
        else if (c != quote)
          p.CurrentPos++;
        else if (SkipDouble && p.CurrentPos + 1 < s.Length && s[p.CurrentPos + 1] == quote)
          p.CurrentPos += 2;
        else
        {
          p.CurrentPos++;
          p.State.StateToken = 0;
          p.State.Tag = null;
          return type;
        }
      }
      return 0;
    }

    /// <summary>
    /// $1 is a parameter; $tag$ (or $$) opens a dollar-quoted string.
    /// </summary>
    private int DollarProcedure(ref LexerProcedureParameters p, string s)
    {
      int pos = p.CurrentPos + 1;
      if (pos < s.Length && char.IsDigit(s[pos]))
      {
        while (pos < s.Length && char.IsDigit(s[pos]))
          pos++;
        p.CurrentPos = pos;
        return TokenInfo.Parameter;
      }
      if (pos < s.Length && IsWordStart(s[pos]))
      {
        while (pos < s.Length && IsWordPart(s[pos]) && s[pos] != '$')
          pos++;
      }
      if (pos >= s.Length || s[pos] != '$')
      {
        p.CurrentPos++;
        return TokenInfo.Unknown;
      }
      p.State.Tag = s.Substring(p.CurrentPos, pos + 1 - p.CurrentPos);
      p.CurrentPos = pos + 1;
      return DollarStringProcedure(ref p, s);
    }

    private static int DollarStringProcedure(ref LexerProcedureParameters p, string s)
    {
      p.State.StateToken = TokenInfo.DollarString;
      int end = s.IndexOf(p.State.Tag, p.CurrentPos, System.StringComparison.Ordinal);
      if (end < 0)
      {
        p.CurrentPos = s.Length;
        return 0;
      }
      p.CurrentPos = end + p.State.Tag.Length;
      p.State.StateToken = 0;
      p.State.Tag = null;
      return TokenInfo.DollarString;
    }
  }
}
