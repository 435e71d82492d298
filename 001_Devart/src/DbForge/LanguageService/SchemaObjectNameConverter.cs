using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using Devart.Shell;

namespace Devart.DbForge.LanguageService
{
  public enum QuoteKind
  {
    DoubleIdentifierQuote
  }

  /// <summary>
  /// Name rules shared by the SQL dialects; a dialect sets the quote and separator characters and
  /// the letters allowed in unquoted names.
  /// </summary>
  public class SchemaObjectNameConverter : ISchemaObjectNameConverter
  {
    /// <summary>
    /// Longest name the server keeps (PostgreSQL: NAMEDATALEN - 1).
    /// </summary>
    private const int MaxNameLength = 63;

    protected char identQuoteBegin = '"';
    protected char identQuoteEnd = '"';
    protected char separator = '.';
    protected bool convertToDefaultCase;
    protected bool ignoreCaseForEqual;

    private readonly IIocDependency<ISyntaxSchema> syntaxSchema;

    public SchemaObjectNameConverter(IIocContainer container)
    {
      syntaxSchema = container.CreateDependency<ISyntaxSchema>();
    }

    public virtual string ToDefaultCase(string text)
    {
      return text;
    }

    /// <summary>
    /// Letters that may stand unquoted in a name.
    /// </summary>
    protected virtual bool IsAllowedLetter(char c, bool ignoreCase)
    {
      return c >= 'a' && c <= 'z' || c >= 'A' && c <= 'Z' || c == '_';
    }

    /// <summary>
    /// Letters outside ASCII that may stand unquoted in a name.
    /// </summary>
    protected virtual bool IsAllowedLetterEx(char c, bool ignoreCase)
    {
      return char.IsLetter(c);
    }

    protected virtual char? GetStartQuote(QuoteKind quoteKind)
    {
      return quoteKind == QuoteKind.DoubleIdentifierQuote ? identQuoteBegin : (char?)null;
    }

    public virtual string Quote(string name, QuoteKind quoteKind)
    {
      char? start = GetStartQuote(quoteKind);
      if (start == null)
        return name;
      char end = start.Value == identQuoteBegin ? identQuoteEnd : start.Value;
      return start.Value + name + end;
    }

    /// <summary>
    /// Removes the identifier quotes around the text; false when it is not quoted.
    /// </summary>
    protected virtual bool ClearQuotes(ref string text)
    {
      return ClearQuotes(ref text, identQuoteBegin, identQuoteEnd);
    }

    protected bool ClearQuotes(ref string text, char begin, char end)
    {
      if (text == null || text.Length < 2 || text[0] != begin || text[text.Length - 1] != end)
        return false;
      text = text.Substring(1, text.Length - 2);
      return true;
    }

    public string ClearQuotes(string name)
    {
      ClearQuotes(ref name);
      return name;
    }

    /// <summary>
    /// Removes string quotes ('...') and undoubles the quotes inside; other text comes back as it is.
    /// </summary>
    public virtual string ClearStringQuotes(string text)
    {
      if (!ClearQuotes(ref text, '\'', '\''))
        return text;
      return text.Replace("''", "'");
    }

    /// <summary>
    /// Undoubles the closing identifier quotes inside a name.
    /// </summary>
    protected virtual string ClearDoubleIdentQuote(string name)
    {
      return string.IsNullOrEmpty(name) ? name : name.Replace(new string(identQuoteEnd, 2), identQuoteEnd.ToString());
    }

    /// <summary>
    /// True when the name can stand without quotes: allowed letters, then also digits and '$', and
    /// no reserved word.
    /// </summary>
    protected virtual bool NeedsQuotes(string name)
    {
      if (string.IsNullOrEmpty(name))
        return true;
      bool ignoreCase = convertToDefaultCase;
      for (int i = 0; i < name.Length; i++)
      {
        char c = name[i];
        bool letter = c < 128 ? IsAllowedLetter(c, ignoreCase) : IsAllowedLetterEx(c, ignoreCase);
        if (!letter && (i == 0 || !(c >= '0' && c <= '9' || c == '$')))
          return true;
      }
      ISyntaxSchema schema = syntaxSchema.Value;
      return (schema.GetCategory(schema.GetToken(name)) & TokenCategory.Keyword) != 0;
    }

    public virtual string Validate(string name, ValidateOptions options)
    {
      if (name == null)
        return null;
      if ((options & ValidateOptions.TrimSymbols) != 0)
        name = name.Trim();
      bool quoted = (options & ValidateOptions.UnQuoted) == 0 && name.Length >= 2
        && name[0] == identQuoteBegin && name[name.Length - 1] == identQuoteEnd;
      if (quoted && (options & ValidateOptions.TakeIdentQuotes) != 0 && (options & (ValidateOptions.DoNotQuote | ValidateOptions.AsMaximum)) == 0)
        return name;
      if (quoted && (options & (ValidateOptions.AcceptQuotedString | ValidateOptions.TakeIdentQuotes | ValidateOptions.DoNotQuote)) != 0)
      {
        ClearQuotes(ref name);
        quoted = false;
      }
      else if ((options & ValidateOptions.AllowDuplicateQuotes) != 0)
        name = ClearDoubleIdentQuote(name);
      if (!quoted && convertToDefaultCase && !NeedsQuotes(ToDefaultCase(name)))
        name = ToDefaultCase(name);
      if ((options & ValidateOptions.AsMaximum) != 0 && name.Length > MaxNameLength)
        name = name.Substring(0, MaxNameLength);
      if ((options & ValidateOptions.DoNotQuote) != 0)
        return name;
      if ((options & ValidateOptions.AlwaysDoubleQuoted) != 0 || NeedsQuotes(name))
        return Quote(name, QuoteKind.DoubleIdentifierQuote);
      return name;
    }

    public string Validate(string name, bool qualified)
    {
      if (!qualified)
        return Validate(name, ValidateOptions.TakeIdentQuotes);
      string[] parts = Split(name);
      for (int i = 0; i < parts.Length; i++)
        parts[i] = Validate(parts[i], ValidateOptions.ThreePartQualifiedName);
      return string.Join(separator.ToString(), parts);
    }

    public int Compare(string name1, string name2, ValidateOptions options)
    {
      return string.Compare(Validate(name1, options), Validate(name2, options),
        ignoreCaseForEqual ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
    }

    /// <summary>
    /// Splits at the separators outside identifier quotes; each part is unquoted.
    /// </summary>
    public string[] Split(string name)
    {
      List<string> parts = new List<string>();
      if (name == null)
        return parts.ToArray();
      int start = 0;
      bool inQuotes = false;
      for (int i = 0; i <= name.Length; i++)
      {
        if (i < name.Length && name[i] == identQuoteBegin && !inQuotes)
          inQuotes = true;
        else if (i < name.Length && name[i] == identQuoteEnd && inQuotes)
        {
          if (i + 1 < name.Length && name[i + 1] == identQuoteEnd)
            i++;
          else
            inQuotes = false;
        }
        else if (i == name.Length || name[i] == separator && !inQuotes)
        {
          string part = name.Substring(start, i - start);
          ClearQuotes(ref part);
          parts.Add(part);
          start = i + 1;
        }
      }
      return parts.ToArray();
    }

    public string Build(SchemaObjectNameFormat format, params string[] parts)
    {
      string[] names = new string[parts.Length];
      for (int i = 0; i < parts.Length; i++)
        names[i] = Validate(parts[i], ValidateOptions.TakeIdentQuotes);
      return string.Join(separator.ToString(), names);
    }

    public virtual string GenerateFullName(NameValueCollection parts, bool validate)
    {
      StringBuilder sb = new StringBuilder();
      for (int i = 0; i < parts.Count; i++)
      {
        if (i > 0)
          sb.Append(separator);
        sb.Append(validate ? Validate(parts[i], ValidateOptions.TakeIdentQuotes) : parts[i]);
      }
      return sb.ToString();
    }
  }
}
