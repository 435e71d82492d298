using System;

namespace Devart.Shell.LanguageService
{
  public interface IToken
  {
    string Text { get; }
  }

  public interface ICodeToken : IToken
  {
    int Type { get; }
  }

  /// <summary>
  /// A place in a text.
  /// </summary>
  public interface ITextAddress
  {
  }

  [Flags]
  public enum SourceOptions
  {
    None = 0,
    /// <summary>The source takes the database commands (execute ...).</summary>
    DbCommandTarget = 0x1,
    /// <summary>The editor folds the source's blocks.</summary>
    EnableOutlining = 0x2
  }

  /// <summary>
  /// The code source an editor gets from a language service.
  /// </summary>
  public interface ICodeSource
  {
  }

  public interface ILanguageService
  {
    Guid Id { get; }

    string Name { get; }

    ICodeSource CreateSource();
  }
}
