using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Devart.DbForge.Compare.CommadLineSettingsEditor;
using Devart.Shell;
using Devart.Shell.Wizards;

namespace Devart.DbForge
{
  /// <summary>
  /// Makes a provider's wizards; the provider registers one (nothing in the program asks it for a
  /// wizard yet).
  /// </summary>
  public interface IWizardFactory
  {
  }
}

namespace Devart.DbForge.Wizards
{
  public class WizardFactory : IWizardFactory
  {
    public WizardFactory(IIocContainer container)
    {
      Container = container;
    }

    protected IIocContainer Container { get; private set; }
  }

  /// <summary>
  /// A wizard of a database provider: it works in the provider's container.
  /// </summary>
  public class DbForgeWizard : Wizard
  {
    /// <summary>
    /// The product feature the wizards of the program need.
    /// </summary>
    private const string WizardFeature = "DataComparerUI";

    public DbForgeWizard(IIocContainer container)
      : base(container)
    {
    }

    public Guid Provider { get; set; }

    /// <summary>
    /// Throws when the product's licence does not grant the wizards (their feature is not
    /// available).
    /// </summary>
    protected void ValidateLicense()
    {
      if (!ServiceManager.Features.IsAvailable(WizardFeature))
        throw new LicenseException(GetType(), this);
    }
  }

  /// <summary>
  /// Shows the command line a builder makes, to copy or to save as a command file.
  /// </summary>
  public class CmdSettingsEditorForm : Form
  {
    private readonly TextBox commandLine = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, WordWrap = true };
    private readonly Button btSave = new Button { Text = "&Save..." };
    private readonly Button btClose = new Button { Text = "Close", DialogResult = DialogResult.Cancel };

    public CmdSettingsEditorForm(IIocContainer container, int imageId, string caption)
    {
      Text = caption;
      StartPosition = FormStartPosition.CenterParent;
      Size = new System.Drawing.Size(640, 300);
      ShowInTaskbar = false;
      FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 38, FlowDirection = FlowDirection.RightToLeft };
      buttons.Controls.AddRange(new Control[] { btClose, btSave });
      Controls.Add(commandLine);
      Controls.Add(buttons);
      CancelButton = btClose;
      btSave.Click += delegate { Save(); };
    }

    public string CommandLine
    {
      get { return commandLine.Text; }
    }

    public void Initialize(ComparisonCmdEditorBuilder builder)
    {
      commandLine.Text = builder.Build();
    }

    public string HelpKeyword { get; private set; }

    public void SetHelpKeyword(string keyword)
    {
      HelpKeyword = keyword;
    }

    private void Save()
    {
      using (SaveFileDialog dialog = new SaveFileDialog { Filter = "Command files (*.cmd;*.bat)|*.cmd;*.bat|All files (*.*)|*.*", DefaultExt = "cmd" })
      {
        if (dialog.ShowDialog(this) == DialogResult.OK)
          SaveTo(dialog.FileName);
      }
    }

    /// <summary>
    /// Writes the command line, run with the program's executable, to the file.
    /// </summary>
    public void SaveTo(string fileName)
    {
      string program = Application.ExecutablePath;
      File.WriteAllText(fileName, "\"" + program + "\" " + commandLine.Text + Environment.NewLine, Encoding.Default);
    }
  }
}
