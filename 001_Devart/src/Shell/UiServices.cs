using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Devart.Shell
{
  public interface IWaitService
  {
    void Start();
    void Stop();
  }

  /// <summary>
  /// Shows the wait cursor between Start and the matching Stop (calls may nest).
  /// </summary>
  public class WaitService : IWaitService
  {
    private int depth;

    public void Start()
    {
      if (depth++ == 0 && !ServiceManager.ConsoleMode)
        Cursor.Current = Cursors.WaitCursor;
    }

    public void Stop()
    {
      if (depth > 0 && --depth == 0 && !ServiceManager.ConsoleMode)
        Cursor.Current = Cursors.Default;
    }
  }

  public interface IOutputService
  {
    void OutputString(string pane, string text, bool activate);
    string ActivePane { get; }
  }

  /// <summary>
  /// Output panes by name. In console mode the lines also go to the console.
  /// </summary>
  public class OutputService : IOutputService
  {
    private readonly Dictionary<string, List<string>> panes = new Dictionary<string, List<string>>(StringComparer.Ordinal);

    public string ActivePane { get; private set; }

    public void OutputString(string pane, string text, bool activate)
    {
      List<string> lines;
      if (!panes.TryGetValue(pane, out lines))
        panes.Add(pane, lines = new List<string>());
      lines.Add(text);
      if (activate)
        ActivePane = pane;
      if (ServiceManager.ConsoleMode)
        Console.WriteLine(text);
    }

    /// <summary>
    /// The lines written to a pane so far.
    /// </summary>
    public IList<string> GetLines(string pane)
    {
      List<string> lines;
      return panes.TryGetValue(pane, out lines) ? lines.AsReadOnly() : (IList<string>)new string[0];
    }
  }

  public enum ShellImages
  {
    SynchronizeData
  }

  public interface IImageService
  {
    Image GetImage(int id);
    int GetImageIndex(int id);
  }

  /// <summary>
  /// The shell's image store by id. The program ships no image resources, so no id has an image:
  /// GetImage gives null and GetImageIndex -1.
  /// </summary>
  public class ImageService : IImageService
  {
    public Image GetImage(int id)
    {
      return null;
    }

    public int GetImageIndex(int id)
    {
      return -1;
    }
  }

  public interface ICommands
  {
  }

  public interface ICommandBars
  {
  }
}
