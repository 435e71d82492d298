using System;
using System.Collections;
using System.Text;

namespace Devart.DbForge
{
  public enum TokenType
  {
    EOF,
    Identifier,
    QuotedIdentifier,
    Symbol,
    String,
    Number,
    Comment,
    Whitespace
  }

  [Flags]
  public enum LexerBehavior
  {
    None = 0,
    SkipWhitespaces = 0x1,
    SkipComments = 0x2,
    /// <summary>Block comments may hold block comments.</summary>
    NestedComments = 0x4,
    /// <summary>A backslash in a string escapes the next character.</summary>
    BackSlash = 0x8
  }

  /// <summary>
  /// A token of SQL text. Id is the keyword's id for keywords, the symbol's id for known symbols,
  /// else 0.
  /// </summary>
  public class Token
  {
    public Token(TokenType type, int id, int startPosition, string text)
    {
      Type = type;
      Id = id;
      StartPosition = startPosition;
      Text = text;
    }

    public TokenType Type { get; private set; }

    public int Id { get; private set; }

    public int StartPosition { get; private set; }

    public string Text { get; private set; }

    public override string ToString()
    {
      return Text;
    }
  }

  /// <summary>
  /// Splits SQL text into tokens: identifiers (keywords among them, with their id), "quoted"
  /// identifiers, 'strings' and $tag$ strings, numbers, comments, white space and symbols (the
  /// longest match from the symbol table, else one character).
  /// </summary>
  public class Lexer
  {
    private readonly Hashtable symbols;
    private readonly Hashtable keywords;
    private readonly LexerBehavior behavior;
    private string text;
    private int position;
    private Token current;

    public Lexer(string text, Hashtable symbols, Hashtable keywords, LexerBehavior behavior)
    {
      this.symbols = symbols ?? new Hashtable();
      this.keywords = keywords ?? new Hashtable(StringComparer.OrdinalIgnoreCase);
      this.behavior = behavior;
      Text = text;
    }

    /// <summary>
    /// The text; setting it starts over from its beginning.
    /// </summary>
    public string Text
    {
      get { return text; }
      set
      {
        text = value ?? string.Empty;
        position = 0;
        current = null;
      }
    }

    public Token Current
    {
      get { return current; }
    }

    public Token GetNextToken()
    {
      do
        current = ReadToken();
      while ((current.Type == TokenType.Whitespace && (behavior & LexerBehavior.SkipWhitespaces) != 0)
        || (current.Type == TokenType.Comment && (behavior & LexerBehavior.SkipComments) != 0));
      return current;
    }

    private Token ReadToken()
    {
      int start = position;
      if (position >= text.Length)
        return new Token(TokenType.EOF, 0, text.Length, string.Empty);
      char c = text[position];
      if (char.IsWhiteSpace(c))
      {
        while (position < text.Length && char.IsWhiteSpace(text[position]))
          position++;
        return Make(TokenType.Whitespace, 0, start);
      }
      if (c == '-' && Peek(1) == '-')
      {
        while (position < text.Length && text[position] != '\n')
          position++;
        return Make(TokenType.Comment, 0, start);
      }
      if (c == '/' && Peek(1) == '*')
      {
        ReadBlockComment();
        return Make(TokenType.Comment, 0, start);
      }
      if (c == '\'')
      {
        ReadQuoted('\'', (behavior & LexerBehavior.BackSlash) != 0);
        return Make(TokenType.String, 0, start);
      }
      if (c == '"')
      {
        ReadQuoted('"', false);
        return Make(TokenType.QuotedIdentifier, 0, start);
      }
      if (c == '$' && ReadDollarQuoted())
        return Make(TokenType.String, 0, start);
      if (char.IsDigit(c) || (c == '.' && char.IsDigit(Peek(1))))
      {
        while (position < text.Length && (char.IsLetterOrDigit(text[position]) || text[position] == '.'))
          position++;
        return Make(TokenType.Number, 0, start);
      }
      if (char.IsLetter(c) || c == '_')
      {
        while (position < text.Length && (char.IsLetterOrDigit(text[position]) || text[position] == '_' || text[position] == '$'))
          position++;
        object id = keywords[text.Substring(start, position - start)];
        return Make(TokenType.Identifier, id != null ? (int)id : 0, start);
      }
      for (int length = Math.Min(3, text.Length - position); length > 0; length--)
      {
        object id = symbols[text.Substring(position, length)];
        if (id != null)
        {
          position += length;
          return Make(TokenType.Symbol, (int)id, start);
        }
      }
      position++;
      return Make(TokenType.Symbol, 0, start);
    }

    private char Peek(int offset)
    {
      return position + offset < text.Length ? text[position + offset] : '\0';
    }

    private Token Make(TokenType type, int id, int start)
    {
      return new Token(type, id, start, text.Substring(start, position - start));
    }

    private void ReadBlockComment()
    {
      int depth = 0;
      while (position < text.Length)
      {
        if (text[position] == '/' && Peek(1) == '*' && (depth == 0 || (behavior & LexerBehavior.NestedComments) != 0))
        {
          depth++;
          position += 2;
        }
        else if (text[position] == '*' && Peek(1) == '/')
        {
          position += 2;
          if (--depth == 0)
            return;
        }
        else
          position++;
      }
    }

    /// <summary>
    /// Reads up to the closing quote; a doubled quote stands for one quote.
    /// </summary>
    private void ReadQuoted(char quote, bool backSlash)
    {
      position++;
      while (position < text.Length)
      {
        char c = text[position++];
        if (backSlash && c == '\\')
          position++;
        else if (c == quote)
        {
          if (Peek(0) != quote)
            return;
          position++;
        }
      }
      position = Math.Min(position, text.Length);
    }

    /// <summary>
    /// Reads a $tag$ ... $tag$ string; false (nothing read) when the $ starts no tag.
    /// </summary>
    private bool ReadDollarQuoted()
    {
      int end = position + 1;
      while (end < text.Length && (char.IsLetterOrDigit(text[end]) || text[end] == '_'))
        end++;
      if (end >= text.Length || text[end] != '$' || (end > position + 1 && char.IsDigit(text[position + 1])))
        return false;
      string tag = text.Substring(position, end - position + 1);
      int close = text.IndexOf(tag, end + 1, StringComparison.Ordinal);
      position = close < 0 ? text.Length : close + tag.Length;
      return true;
    }
  }
}
