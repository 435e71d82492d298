namespace Devart.Shell.Parsing
{
  /// <summary>
  /// What a single-line lexer carries from one line to the next.
  /// </summary>
  public class LexerState
  {
    /// <summary>The type of a token left open at the end of the line (0: none).</summary>
    public int StateToken;

    /// <summary>The nesting depth of an open block comment.</summary>
    public int Depth;

    /// <summary>The closing delimiter of an open dollar-quoted string, or "E" for an open escape string.</summary>
    public string Tag;
  }

  /// <summary>
  /// The position of a lexer procedure in the line and the state it reads and leaves.
  /// </summary>
  public struct LexerProcedureParameters
  {
    public LexerState State;
    public int StartPos;
    public int CurrentPos;
  }
}
