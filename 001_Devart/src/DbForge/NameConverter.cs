using System;
using System.Collections.Specialized;

namespace Devart.DbForge
{
  /// <summary>
  /// How <see cref="ISchemaObjectNameConverter.Validate(string, ValidateOptions)"/> treats a name.
  /// </summary>
  [Flags]
  public enum ValidateOptions
  {
    None = 0,
    /// <summary>A name already in identifier quotes is taken as it is.</summary>
    TakeIdentQuotes = 0x1,
    /// <summary>Identifier quotes inside the name are already doubled.</summary>
    AllowDuplicateQuotes = 0x2,
    /// <summary>The name is one part of a qualified name: it is quoted when it needs quotes.</summary>
    ThreePartQualifiedName = 0x4,
    /// <summary>The result is always in identifier quotes.</summary>
    AlwaysDoubleQuoted = 0x8,
    /// <summary>The result is never quoted.</summary>
    DoNotQuote = 0x10,
    /// <summary>A name in identifier quotes is unquoted first.</summary>
    AcceptQuotedString = 0x20,
    /// <summary>The name is cut to the longest identifier the server keeps.</summary>
    AsMaximum = 0x40,
    /// <summary>White space around the name is dropped.</summary>
    TrimSymbols = 0x80,
    /// <summary>The name is plain text: quotes in it are part of the name.</summary>
    UnQuoted = 0x100
  }

  public enum SchemaObjectNameFormat
  {
    /// <summary>The given parts, each validated, joined by the separator.</summary>
    ShortName
  }

  /// <summary>
  /// Quotes, unquotes, validates, splits and compares the names of schema objects.
  /// </summary>
  public interface ISchemaObjectNameConverter
  {
    string Validate(string name, ValidateOptions options);

    /// <summary>
    /// Validates a name; with <paramref name="qualified"/>, each part of a dotted name.
    /// </summary>
    string Validate(string name, bool qualified);

    /// <summary>
    /// Compares two names after validating both with the options: 0 when they name the same object.
    /// </summary>
    int Compare(string name1, string name2, ValidateOptions options);

    string ClearQuotes(string name);

    /// <summary>
    /// The parts of a dotted name, unquoted.
    /// </summary>
    string[] Split(string name);

    string Build(SchemaObjectNameFormat format, params string[] parts);

    string GenerateFullName(NameValueCollection parts, bool validate);
  }
}
