using System.Drawing;
using System.IO;
using System.Linq;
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
    private readonly TabControl documents;

    public MainWindow(IProductInfo product)
    {
      Text = product.GetString(ProductInfoString.ProductName);
      if (product.Icon != null)
        Icon = product.Icon;
      StartPosition = FormStartPosition.CenterScreen;
      Size = new Size(1024, 720);

      documents = new TabControl { Dock = DockStyle.Fill };
      menu = new MenuStrip();
      ToolStripMenuItem file = new ToolStripMenuItem("&File");
      file.DropDownItems.Add(new ToolStripMenuItem("&Open...", null, delegate { OpenDocument(); }));
      file.DropDownItems.Add(new ToolStripMenuItem("E&xit", null, delegate { Close(); }));
      menu.Items.Add(file);
      MenuCommands commands = ServiceManager.Commands as MenuCommands;
      if (commands != null)
        foreach (MenuCommands.Command command in commands.Commands)
        {
          ToolStripMenuItem parent = menu.Items.OfType<ToolStripMenuItem>().FirstOrDefault(m => m.Text == command.Menu);
          if (parent == null)
            menu.Items.Add(parent = new ToolStripMenuItem(command.Menu));
          MenuCommands.Command current = command;
          parent.DropDownItems.Add(new ToolStripMenuItem(command.Text, null, delegate { if (current.Handler != null) current.Handler(this, System.EventArgs.Empty); }));
        }

      Controls.Add(documents);
      Controls.Add(menu);
      MainMenuStrip = menu;
    }

    /// <summary>
    /// Shows the document's view in a tab of its own.
    /// </summary>
    public void ShowDocument(IDocumentView view)
    {
      TabPage page = new TabPage(view.Name);
      view.Control.Dock = DockStyle.Fill;
      page.Controls.Add(view.Control);
      documents.TabPages.Add(page);
      documents.SelectedTab = page;
    }

    /// <summary>
    /// Opens a file with the document factory that knows it.
    /// </summary>
    private void OpenDocument()
    {
      using (OpenFileDialog dialog = new OpenFileDialog { Filter = "All files (*.*)|*.*" })
      {
        if (dialog.ShowDialog(this) != DialogResult.OK)
          return;
        try
        {
          IDocumentView view = ServiceManager.Documents.CreateDocument(Path.GetFullPath(dialog.FileName), null) as IDocumentView;
          if (view != null)
            ShowDocument(view);
        }
        catch (System.Exception e)
        {
          ServiceManager.HandleException(this, e);
        }
      }
    }
  }
}
