using Devart.Shell;

namespace Devart.DbForge
{
  /// <summary>
  /// Settings of a comparison; the options say what differences to ignore.
  /// </summary>
  public interface ICompareSettings
  {
    IOptionGroup Options { get; }
  }
}
