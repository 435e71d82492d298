// Stand-in for DevExpress.Utils (DevExpress WinForms, a commercial library that can't be had here):
// only the display format the editors read.
namespace DevExpress.Utils
{
  public class FormatInfo
  {
    private string formatString = string.Empty;

    public string FormatString
    {
      get { return formatString; }
      set { formatString = value ?? string.Empty; }
    }
  }
}
