using System.Drawing;
using DevExpress.XtraEditors.Drawing;
using DevExpress.XtraEditors.ViewInfo;

namespace Devart.Shell.Controls
{
  /// <summary>
  /// View info of the LOB editors (a text box with a button that opens the viewer).
  /// </summary>
  public class ClobEditViewInfo : BaseEditViewInfo
  {
  }

  /// <summary>
  /// Painter of the LOB editors; the image marks the value's kind on the button.
  /// </summary>
  public class ClobEditPainter : ButtonEditPainter
  {
    public ClobEditPainter(Image image)
    {
      Image = image;
    }

    public Image Image { get; private set; }
  }
}
