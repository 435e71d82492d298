using System.ComponentModel;
using Devart.Shell;

namespace Devart.DbForge.DataEditor
{
  /// <summary>
  /// The data editor's options: the display and edit formats of date and timestamp cells.
  /// </summary>
  [OptionGroup(Name = "DataEditor")]
  public class DataEditorOptionGroup : OptionGroup
  {
    [DefaultValue("yyyy-MM-dd HH:mm:ss.FFFFFF")]
    [Persistent]
    public string TimeStampFormat { get; set; }

    [DefaultValue("yyyy-MM-dd")]
    [Persistent]
    public string DateEditFormat { get; set; }
  }
}
