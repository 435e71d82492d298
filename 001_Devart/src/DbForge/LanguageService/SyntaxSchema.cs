using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Devart.DbForge.Repository.Obsolete;

namespace Devart.DbForge.LanguageService
{
  /// <summary>
  /// Categories of the dialect's tokens (flags).
  /// </summary>
  [Flags]
  public enum TokenCategory
  {
    None = 0,
    Identifier = 0x1,
    Keyword = 0x2,
    Operator = 0x4,
    Punctuator = 0x8,
    DataType = 0x10,
    /// <summary>A built-in function name.</summary>
    Function = 0x40,
    /// <summary>A function name that is also a reserved word or a type name (current_date, left, box ...).</summary>
    KeywordFunction = 0x200
  }

  /// <summary>
  /// The dialect's token table: lower-case token text to token id (0 when the text is no token).
  /// </summary>
  public class TokenTree
  {
    private readonly Dictionary<string, int> tokens = new Dictionary<string, int>(StringComparer.Ordinal);

    public int this[string text]
    {
      get
      {
        int id;
        return text != null && tokens.TryGetValue(text, out id) ? id : 0;
      }
      set { tokens[text] = value; }
    }
  }

  /// <summary>
  /// The dialect's syntax: token ids, their categories and the built-in declarations.
  /// </summary>
  public interface ISyntaxSchema
  {
    /// <summary>
    /// The token id of a word or operator (any case); 0 when it is none.
    /// </summary>
    int GetToken(string text);

    TokenCategory GetCategory(int token);

    /// <summary>
    /// The built-in objects the schema file declares.
    /// </summary>
    IDeclarationList Declarations { get; }
  }

  /// <summary>
  /// Base of the dialects' syntax schemas. The dialect fills the token tables and gives the schema
  /// file: &lt;schema&gt; holding &lt;function name="..."/&gt; elements, one per built-in function.
  /// </summary>
  public abstract class SqlSyntaxSchema : ISyntaxSchema
  {
    /// <summary>Kind of the declarations the schema file's function elements make.</summary>
    public const long FunctionDeclaration = 1024;

    protected TokenTree tokens;
    protected TokenCategory[] categories;

    private DeclarationList declarations;

    public int GetToken(string text)
    {
      return string.IsNullOrEmpty(text) ? 0 : tokens[text.ToLowerInvariant()];
    }

    public TokenCategory GetCategory(int token)
    {
      return token > 0 && token < categories.Length ? categories[token] : TokenCategory.None;
    }

    public IDeclarationList Declarations
    {
      get
      {
        if (declarations == null)
          declarations = LoadDeclarations();
        return declarations;
      }
    }

    private DeclarationList LoadDeclarations()
    {
      List<Declaration> list = new List<Declaration>();
      using (Stream stream = GetSchemaStream())
      {
        if (stream == null)
          throw new InvalidOperationException("The syntax schema file of " + GetType().Name + " is not in the assembly.");
        using (XmlReader reader = XmlReader.Create(stream))
        {
          while (reader.Read())
          {
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "function")
              list.Add(new Declaration(reader.GetAttribute("name"), FunctionDeclaration));
          }
        }
      }
      return new DeclarationList(list);
    }

    public abstract int BeginToken { get; }
    public abstract int CaseToken { get; }
    public abstract int CommaToken { get; }
    public abstract int FromToken { get; }
    public abstract int LeftParenthesisToken { get; }
    public abstract int RightParenthesisToken { get; }
    public abstract int UsingToken { get; }

    public abstract bool IsCompoundStatement(int token);
    public abstract bool IsCreateStatement(int token);
    public abstract bool IsDDLStatement(int token);
    public abstract bool IsDMLStatement(int token);
    public abstract bool IsDmlStatement(int token);
    public abstract bool IsOpenParenthesis(int token);
    public abstract bool IsCloseParenthesis(int token);
    public abstract bool IsComma(int token);
    public abstract bool IsDot(int token);
    public abstract bool IsSelectStatement(int token);
    public abstract bool IsSourceObject(int type);

    protected abstract Stream GetSchemaStream();
  }
}
