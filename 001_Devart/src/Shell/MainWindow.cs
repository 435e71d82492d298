using System.Drawing;
using System.Windows.Forms;

namespace Devart.Shell
{
  /// <summary>
  /// The main window: titled with the product name, with a menu and a document area that the
  /// modules fill.
  /// </summary>
  public class MainWindow : Form
  {
    private readonly MenuStrip menu;
    private readonly Panel documents;

    public MainWindow(IProductInfo product)
    {
      Text = product.GetString(ProductInfoString.ProductName);
      if (product.Icon != null)
        Icon = product.Icon;
      StartPosition = FormStartPosition.CenterScreen;
      Size = new Size(1024, 720);

      documents = new Panel { Dock = DockStyle.Fill, BackColor = SystemColors.AppWorkspace };
      menu = new MenuStrip();
      ToolStripMenuItem file = new ToolStripMenuItem("&File");
      file.DropDownItems.Add(new ToolStripMenuItem("E&xit", null, delegate { Close(); }));
      menu.Items.Add(file);

      Controls.Add(documents);
      Controls.Add(menu);
      MainMenuStrip = menu;
    }
  }
}
