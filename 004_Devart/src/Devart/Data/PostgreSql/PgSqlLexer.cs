using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Devart.Common;

namespace Devart.Data.PostgreSql
{
  /// <summary>
  /// Kinds of the tokens of PostgreSQL SQL text.
  /// </summary>
  public enum PgSqlTokenType
  {
    Eof,
    Keyword,
    Identifier,
    QuotedIdentifier,
    Number,
    String,
    Delimiter,
    Operator,
    Comment,
    Unknown,
    EndOfText = Eof
  }

  /// <summary>
  /// How the lexer treats comments, numbers and parameter names.
  /// </summary>
  [Flags]
  public enum PgSqlParseOptions
  {
    None = 0,
    RemoveComments = 0x1,
    RemoveCustomParamNames = 0x2,
    IgnoreNumericSeparators = 0x4,
    AppendCommentedToken = 0x8,
    KeepCommentedRange = 0x10,
    CreateNameWrapToken = 0x20,
    KeepUnescapedString = 0x40
  }

  /// <summary>
  /// The characters that quote identifiers.
  /// </summary>
  public static class PgSqlQuoteChars
  {
    public const string Opening = "\"";
    public const string Closing = "\"";
  }

  /// <summary>
  /// One token: its kind, its id (keywords and delimiters have one, other tokens 0), its text and
  /// its span in the source ([StartPosition, EndPosition)).
  /// </summary>
  public sealed class PgSqlToken : SelectToken
  {
    internal PgSqlToken(PgSqlTokenType type, int id, string value, int start, int end, string leading)
      : base(id, value, start, end, type == PgSqlTokenType.Eof)
    {
      Type = type;
      Leading = leading;
    }

    public PgSqlTokenType Type { get; private set; }

    /// <summary>
    /// The id of a keyword or delimiter (0 for other tokens).
    /// </summary>
    public int Code
    {
      get { return Id; }
    }

    /// <summary>
    /// The whitespace and comments before the token, when the lexer keeps them.
    /// </summary>
    internal string Leading { get; private set; }

    internal override bool IsKeyword
    {
      get { return Type == PgSqlTokenType.Keyword; }
    }

    /// <summary>
    /// Identifiers, and the non-reserved keywords (ids 3000-3999) that may stand as names.
    /// </summary>
    internal override bool IsName
    {
      get { return Type == PgSqlTokenType.Identifier || Type == PgSqlTokenType.QuotedIdentifier || (Type == PgSqlTokenType.Keyword && Id >= 3000 && Id < 4000); }
    }

    /// <summary>
    /// A token that ends an operand: a name, number, string or a value keyword (NULL, TRUE, END ...).
    /// </summary>
    internal override bool IsOperand
    {
      get { return IsName || Type == PgSqlTokenType.Number || Type == PgSqlTokenType.String || (Type == PgSqlTokenType.Keyword && (Id == 4005 || Id == 4010 || Id == 4015 || Id == 4016)); }
    }

    internal override bool IsDelimiter(int id)
    {
      return Type == PgSqlTokenType.Delimiter && Id == id;
    }
  }

  /// <summary>
  /// The keyword and delimiter ids the lexer gives (shared with the SELECT parser).
  /// </summary>
  internal sealed class TokenizerSettings
  {
    public static readonly TokenizerSettings Default = new TokenizerSettings();
    public static readonly Hashtable Keywords = CreateKeywords();

    private static Hashtable CreateKeywords()
    {
      Hashtable keywords = new Hashtable(StringComparer.OrdinalIgnoreCase);
      keywords["FROM"] = SelectStatement.FromId;
      keywords["WHERE"] = SelectStatement.WhereId;
      keywords["GROUP"] = SelectStatement.GroupId;
      keywords["BY"] = SelectStatement.ById;
      keywords["ORDER"] = SelectStatement.OrderId;
      keywords["UNION"] = 2006;
      keywords["AS"] = SelectStatement.AsId;
      keywords["DISTINCT"] = SelectStatement.DistinctId;
      keywords["ALL"] = SelectStatement.AllId;
      keywords["JOIN"] = SelectStatement.JoinId;
      keywords["ON"] = SelectStatement.OnId;
      keywords["USING"] = SelectStatement.UsingId;
      keywords["INNER"] = SelectStatement.InnerId;
      keywords["LEFT"] = SelectStatement.LeftId;
      keywords["RIGHT"] = SelectStatement.RightId;
      keywords["FULL"] = SelectStatement.FullId;
      keywords["OUTER"] = SelectStatement.OuterId;
      keywords["CROSS"] = SelectStatement.CrossId;
      keywords["NATURAL"] = SelectStatement.NaturalId;
      keywords["INTO"] = 2020;
      keywords["WITH"] = 2021;
      keywords["HAVING"] = SelectStatement.HavingId;
      keywords["SELECT"] = SelectStatement.SelectId;
      keywords["FOR"] = 3003;
      keywords["INTERSECT"] = 3005;
      keywords["OFFSET"] = PgSqlSelectLimit.OffsetId;
      keywords["FETCH"] = 3015;
      keywords["LIMIT"] = PgSqlSelectLimit.LimitId;
      keywords["EXCEPT"] = 3018;
      keywords["WINDOW"] = 3019;
      // Expression words (4000 and up): never a clause start, never an alias.
      string[] expressionWords = { "CASE", "WHEN", "THEN", "ELSE", "END", "AND", "OR", "NOT", "IS", "NULL", "IN", "LIKE", "ILIKE", "BETWEEN", "TRUE", "FALSE", "OVER", "COLLATE", "ESCAPE", "SIMILAR" };
      for (int i = 0; i < expressionWords.Length; i++)
        keywords[expressionWords[i]] = 4001 + i;
      return keywords;
    }
  }

  /// <summary>
  /// Splits PostgreSQL SQL text into tokens: keywords (with their ids), identifiers, quoted
  /// identifiers, numbers, strings ('...', E'...', $tag$...$tag$), delimiters ( ) , ; . : and
  /// operators. Whitespace and comments are skipped; with RemoveComments each token's Value also
  /// carries the whitespace before it, so joining the values rebuilds the text without comments.
  /// </summary>
  internal sealed class PgSqlLexer : ISelectLexer
  {
    internal const int CommaId = 1001;
    internal const int DotId = 1002;
    internal const int ColonId = 1004;
    internal const int CloseParenthesisId = 1008;
    internal const int OpenParenthesisId = 1009;
    internal const int SemicolonId = 1010;

    private readonly string text;
    private readonly Hashtable keywords;
    private readonly PgSqlParseOptions options;
    private readonly List<PgSqlToken> tokens = new List<PgSqlToken>();
    private int current = -1;
    private string decimalSeparator = ".";

    public PgSqlLexer(string text, TokenizerSettings settings, Hashtable keywords, PgSqlParseOptions options)
    {
      this.text = text ?? string.Empty;
      this.keywords = keywords ?? TokenizerSettings.Keywords;
      this.options = options;
    }

    public PgSqlLexer(string text, string openingQuote, string closingQuote, PgSqlParseOptions options)
      : this(text, TokenizerSettings.Default, TokenizerSettings.Keywords, options)
    {
    }

    public void AddNumericSeparator(string separator)
    {
      decimalSeparator = separator;
    }

    public PgSqlToken NextToken()
    {
      return GetNextToken();
    }

    public PgSqlToken GetNextToken()
    {
      if (current < tokens.Count - 1 || Scan())
        current++;
      return tokens[current];
    }

    public PgSqlToken GetCurrentToken()
    {
      return current < 0 ? GetNextToken() : tokens[current];
    }

    public PgSqlToken GetPreviousToken()
    {
      return current > 0 ? tokens[current - 1] : tokens[0];
    }

    public PgSqlToken LookAhead()
    {
      if (current + 1 >= tokens.Count)
        Scan();
      return tokens[Math.Min(current + 1, tokens.Count - 1)];
    }

    SelectToken ISelectLexer.Current { get { return GetCurrentToken(); } }
    SelectToken ISelectLexer.Next() { return GetNextToken(); }
    SelectToken ISelectLexer.Peek() { return LookAhead(); }
    string ISelectLexer.Text { get { return text; } }

    private int Position
    {
      get { return tokens.Count == 0 ? 0 : tokens[tokens.Count - 1].EndPosition; }
    }

    /// <summary>
    /// Reads one more token; false once the end token is already there.
    /// </summary>
    private bool Scan()
    {
      if (tokens.Count > 0 && tokens[tokens.Count - 1].Type == PgSqlTokenType.Eof)
        return false;
      int pos = Position;
      int leadingStart = pos;
      SkipBlanks(ref pos);
      string leading = text.Substring(leadingStart, pos - leadingStart);
      if ((options & PgSqlParseOptions.RemoveComments) != 0)
        leading = leading.Length > 0 ? " " : string.Empty;
      if (pos >= text.Length)
      {
        tokens.Add(new PgSqlToken(PgSqlTokenType.Eof, 0, string.Empty, text.Length, text.Length, leading));
        return true;
      }
      int start = pos;
      char c = text[pos];
      PgSqlTokenType type;
      int id = 0;
      if (char.IsLetter(c) || c == '_')
      {
        if ((c == 'E' || c == 'e') && pos + 1 < text.Length && text[pos + 1] == '\'')
        {
          pos++;
          ReadQuoted(ref pos, '\'', true);
          type = PgSqlTokenType.String;
        }
        else
        {
          while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '_' || text[pos] == '$'))
            pos++;
          object keyword = keywords[text.Substring(start, pos - start)];
          if (keyword != null)
          {
            type = PgSqlTokenType.Keyword;
            id = (int)keyword;
          }
          else
            type = PgSqlTokenType.Identifier;
        }
      }
      else if (char.IsDigit(c) || (c == '.' && pos + 1 < text.Length && char.IsDigit(text[pos + 1])))
      {
        while (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == decimalSeparator[0]))
          pos++;
        if (pos < text.Length && (text[pos] == 'e' || text[pos] == 'E'))
        {
          int exponent = pos + 1;
          if (exponent < text.Length && (text[exponent] == '+' || text[exponent] == '-'))
            exponent++;
          if (exponent < text.Length && char.IsDigit(text[exponent]))
          {
            pos = exponent;
            while (pos < text.Length && char.IsDigit(text[pos]))
              pos++;
          }
        }
        type = PgSqlTokenType.Number;
      }
      else if (c == '\'')
      {
        ReadQuoted(ref pos, '\'', false);
        type = PgSqlTokenType.String;
      }
      else if (c == '"')
      {
        ReadQuoted(ref pos, '"', false);
        type = PgSqlTokenType.QuotedIdentifier;
      }
      else if (c == '$' && TryReadDollarQuoted(ref pos))
        type = PgSqlTokenType.String;
      else
      {
        pos++;
        type = PgSqlTokenType.Delimiter;
        switch (c)
        {
          case ',': id = CommaId; break;
          case '.': id = DotId; break;
          case '(': id = OpenParenthesisId; break;
          case ')': id = CloseParenthesisId; break;
          case ';': id = SemicolonId; break;
          case ':':
            if (pos < text.Length && text[pos] == ':')
            {
              pos++;
              type = PgSqlTokenType.Operator;
            }
            else
              id = ColonId;
            break;
          case '@':
          case '?':
          case '$':
            type = PgSqlTokenType.Unknown;
            break;
          default:
            type = PgSqlTokenType.Operator;
            while (pos < text.Length && "+-*/<>=~!#%^&|`".IndexOf(text[pos]) >= 0 && !(text[pos] == '-' && pos + 1 < text.Length && text[pos + 1] == '-'))
              pos++;
            break;
        }
      }
      string value = text.Substring(start, pos - start);
      if ((options & PgSqlParseOptions.RemoveComments) != 0)
        value = leading + value;
      tokens.Add(new PgSqlToken(type, id, value, start, pos, leading));
      return true;
    }

    private void SkipBlanks(ref int pos)
    {
      while (pos < text.Length)
      {
        if (char.IsWhiteSpace(text[pos]))
          pos++;
        else if (text[pos] == '-' && pos + 1 < text.Length && text[pos + 1] == '-')
        {
          while (pos < text.Length && text[pos] != '\n')
            pos++;
        }
        else if (text[pos] == '/' && pos + 1 < text.Length && text[pos + 1] == '*')
        {
          int depth = 0;
          do
          {
            if (text[pos] == '/' && pos + 1 < text.Length && text[pos + 1] == '*')
            {
              depth++;
              pos += 2;
            }
            else if (text[pos] == '*' && pos + 1 < text.Length && text[pos + 1] == '/')
            {
              depth--;
              pos += 2;
            }
            else
              pos++;
          }
          while (depth > 0 && pos < text.Length);
        }
        else
          break;
      }
    }

    private void ReadQuoted(ref int pos, char quote, bool backslashEscapes)
    {
      pos++;
      while (pos < text.Length)
      {
        if (backslashEscapes && text[pos] == '\\')
          pos += 2;
        else if (text[pos] == quote)
        {
          pos++;
          if (pos < text.Length && text[pos] == quote)
            pos++;
          else
            return;
        }
        else
          pos++;
      }
      pos = Math.Min(pos, text.Length);
    }

    private bool TryReadDollarQuoted(ref int pos)
    {
      int end = pos + 1;
      while (end < text.Length && (char.IsLetterOrDigit(text[end]) || text[end] == '_'))
        end++;
      if (end >= text.Length || text[end] != '$' || (end > pos + 1 && char.IsDigit(text[pos + 1])))
        return false;
      string tag = text.Substring(pos, end - pos + 1);
      int close = text.IndexOf(tag, end + 1, StringComparison.Ordinal);
      pos = close < 0 ? text.Length : close + tag.Length;
      return true;
    }
  }
}
