using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Devart.DbForge.Wizards;
using Devart.Shell;
using Devart.Shell.Common.OptionGroup;
using Devart.Shell.Wizards;

namespace Devart.DbForge.Compare.Wizards
{
  /// <summary>
  /// The synchronization wizard of a comparison: output (a script file or the target itself),
  /// options, scripts run before and after, summary. Finish synchronizes.
  /// </summary>
  public class DatabaseSynchronizationWizard : DbForgeWizard
  {
    protected DataSynchronization databaseSynchronization;
    private readonly Button btSaveCommandLine = new Button { Text = "Save &Command Line...", AutoSize = true };

    public DatabaseSynchronizationWizard(IIocContainer container)
      : base(container)
    {
      btSaveCommandLine.Click += delegate { SaveAsCommandLine(); };
    }

    /// <summary>
    /// The options the wizard's pages edit (the comparison and the synchronization groups): at first
    /// those of the comparison, which keeps its own. Finish synchronizes with them.
    /// </summary>
    public DataComparisonOptions Options { get; private set; }

    public DataSynchronization Synchronization
    {
      get { return databaseSynchronization; }
    }

    /// <summary>
    /// True when the comparison was opened from a saved document.
    /// </summary>
    public bool FromSavedDocument
    {
      get { return !string.IsNullOrEmpty(SavedDocumentFilePath); }
    }

    public string SavedDocumentFilePath { get; private set; }

    /// <summary>
    /// True while Finish runs the synchronization.
    /// </summary>
    public bool ImmediateExecution { get; private set; }

    /// <summary>
    /// Script written before and after the synchronization's statements (script output only).
    /// </summary>
    public string ScriptBefore { get; set; }

    public string ScriptAfter { get; set; }

    protected virtual bool AllowSaveToCommandLine
    {
      get { return false; }
    }

    protected virtual Type OutputPage
    {
      get { return typeof(DataSynchronizationOutputPage); }
    }

    protected virtual Type OptionsPage
    {
      get { return typeof(DataSynchronizationOptionsPage); }
    }

    /// <summary>
    /// Sets up the synchronization of the comparison's results; documentPath is the comparison's
    /// saved document, if any.
    /// </summary>
    public void Initialize(DataComparison comparison, string documentBaseName, string documentPath)
    {
      databaseSynchronization = (DataSynchronization)Container.Resolve<IDataSynchronization>();
      databaseSynchronization.Initialize(comparison, comparison.Options, comparison.Source, comparison.Target);
      databaseSynchronization.DocumentBaseName = documentBaseName;
      SavedDocumentFilePath = documentPath;
      Options = (DataComparisonOptions)Container.Resolve<IDataComparisonOptions>();
      CopyOptions(comparison.Options.ComparisonOptions, Options.ComparisonOptions);
      CopyOptions(comparison.Options.SynchronizationOptions, Options.SynchronizationOptions);
    }

    private static void CopyOptions(IOptionGroup from, IOptionGroup to)
    {
      foreach (OptionInfo info in OptionGroupInfo.FromType(from.GetType()).Options)
        to.SetValue(info.MemberInfo.Name, from.GetValue(info.MemberInfo.Name));
    }

    protected override void OnLoad(EventArgs e)
    {
      if (AllowSaveToCommandLine)
        btFinish.Parent.Controls.Add(btSaveCommandLine);
      base.OnLoad(e);
    }

    public virtual void SaveAsCommandLine()
    {
    }

    /// <summary>
    /// Synchronizes: writes the script file (with the scripts before and after) or runs the
    /// statements on the target.
    /// </summary>
    protected override bool Execute()
    {
      ImmediateExecution = true;
      try
      {
        bool toFile = Options.SynchronizationOptions.SynchronizeType != SynchronizeType.ToDestination;
        IDataSynchronization synchronization = Container.Resolve<IDataSynchronization>();
        synchronization.Initialize(databaseSynchronization.ComparisonResult, Options, databaseSynchronization.SourceProvider, databaseSynchronization.TargetProvider);
        synchronization.DocumentBaseName = databaseSynchronization.DocumentBaseName;
        if (toFile)
          synchronization.FileName = Options.GetValue<string>("SynchronizationFileName");
        synchronization.Synchronize();
        if (toFile && (!string.IsNullOrEmpty(ScriptBefore) || !string.IsNullOrEmpty(ScriptAfter)))
        {
          string script = File.ReadAllText(synchronization.FileName);
          File.WriteAllText(synchronization.FileName, Frame(ScriptBefore) + script + Frame(ScriptAfter));
        }
      }
      finally
      {
        ImmediateExecution = false;
      }
      return true;
    }

    private static string Frame(string script)
    {
      return string.IsNullOrEmpty(script) ? string.Empty : script.TrimEnd() + Environment.NewLine + Environment.NewLine;
    }
  }

  public class DatabaseSynchronizationWizard<T> : DatabaseSynchronizationWizard
  {
    public DatabaseSynchronizationWizard(IIocContainer container)
      : base(container)
    {
    }
  }

  /// <summary>
  /// The output page: write a script file, or synchronize the target directly.
  /// </summary>
  public class DataSynchronizationOutputPage : WizardPage
  {
    private readonly RadioButton rbSaveToFile = new RadioButton { Text = "&Write a synchronization script to a file", AutoSize = true, Checked = true };
    private readonly RadioButton rbExecute = new RadioButton { Text = "&Execute the script directly against the target database", AutoSize = true };
    private readonly TextBox tbFileName = new TextBox { Width = 420 };
    private readonly Button btBrowse = new Button { Text = "...", Width = 30 };

    public DataSynchronizationOutputPage(IWizard wizard)
      : base(wizard)
    {
      FlowLayoutPanel layout = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false };
      FlowLayoutPanel file = new FlowLayoutPanel { AutoSize = true };
      file.Controls.AddRange(new Control[] { tbFileName, btBrowse });
      layout.Controls.AddRange(new Control[] { rbSaveToFile, file, rbExecute });
      Controls.Add(layout);
      rbSaveToFile.CheckedChanged += OnSaveToFileCheckedChanged;
      btBrowse.Click += delegate
      {
        using (SaveFileDialog dialog = new SaveFileDialog { Filter = "SQL files (*.sql)|*.sql|All files (*.*)|*.*", DefaultExt = "sql", FileName = tbFileName.Text })
          if (dialog.ShowDialog(this) == DialogResult.OK)
            tbFileName.Text = dialog.FileName;
      };
    }

    protected DatabaseSynchronizationWizard DatabaseSynchronizationWizard
    {
      get { return (DatabaseSynchronizationWizard)Wizard; }
    }

    protected override void LoadStateInternal(bool reload)
    {
      DataSynchronizationOptionGroup options = DatabaseSynchronizationWizard.Options.SynchronizationOptions;
      rbExecute.Checked = options.SynchronizeType == SynchronizeType.ToDestination;
      rbSaveToFile.Checked = !rbExecute.Checked;
      string fileName = options.GetValue<string>("SynchronizationFileName");
      if (string.IsNullOrEmpty(fileName))
        fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
          string.Format(CultureInfo.InvariantCulture, "{0}_sync.sql", MakeFileName(DatabaseSynchronizationWizard.Synchronization.DocumentBaseName ?? "Data")));
      tbFileName.Text = fileName;
    }

    private static string MakeFileName(string name)
    {
      return new string(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) || c == ' ' ? '_' : c).ToArray());
    }

    public override bool IsValid
    {
      get { return rbExecute.Checked || tbFileName.Text.Trim().Length > 0; }
    }

    public override void SaveState()
    {
      DataSynchronizationOptionGroup options = DatabaseSynchronizationWizard.Options.SynchronizationOptions;
      options.SynchronizeType = rbExecute.Checked ? SynchronizeType.ToDestination : SynchronizeType.ToFile;
      options.SetValue("SynchronizationFileName", tbFileName.Text.Trim());
    }

    /// <summary>
    /// The file name can be edited only while the script goes to a file.
    /// </summary>
    protected void OnSaveToFileCheckedChanged(object sender, EventArgs e)
    {
      tbFileName.Enabled = btBrowse.Enabled = rbSaveToFile.Checked;
    }
  }

  /// <summary>
  /// The synchronization options.
  /// </summary>
  public class DataSynchronizationOptionsPage : WizardPage
  {
    protected readonly OptionsEditControl optionsEditControl = new OptionsEditControl { Dock = DockStyle.Fill };

    public DataSynchronizationOptionsPage(IWizard wizard)
      : base(wizard)
    {
      Controls.Add(optionsEditControl);
    }

    protected DatabaseSynchronizationWizard DatabaseSynchronizationWizard
    {
      get { return (DatabaseSynchronizationWizard)Wizard; }
    }

    protected virtual string OptionsId
    {
      get { return "DataSynchronization"; }
    }

    protected virtual bool ShowDescription
    {
      get { return false; }
    }

    protected virtual bool ShowInGrid
    {
      get { return false; }
    }

    /// <summary>
    /// Whether a backup of the target may be made before synchronizing.
    /// </summary>
    protected virtual bool CanBackup
    {
      get { return false; }
    }

    protected override void LoadStateInternal(bool reload)
    {
      optionsEditControl.ShowDescription = ShowDescription;
      optionsEditControl.Initialize(DatabaseSynchronizationWizard.Options.SynchronizationOptions);
    }

    public override void SaveState()
    {
      Validate();
    }
  }

  /// <summary>
  /// Scripts written before and after the synchronization's statements.
  /// </summary>
  public class DatabaseSynchronizationAddtionalScriptsPage<T> : WizardPage
  {
    private readonly TextBox before = new TextBox { Multiline = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, Font = new Font(FontFamily.GenericMonospace, 9) };
    private readonly TextBox after = new TextBox { Multiline = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, Font = new Font(FontFamily.GenericMonospace, 9) };

    public DatabaseSynchronizationAddtionalScriptsPage(IWizard wizard)
      : base(wizard)
    {
      TableLayoutPanel layout = new TableLayoutPanel { Dock = DockStyle.Fill, RowCount = 4, ColumnCount = 1 };
      layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
      layout.RowStyles.Add(new RowStyle(SizeType.Percent, 50));
      layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
      layout.RowStyles.Add(new RowStyle(SizeType.Percent, 50));
      layout.Controls.Add(new Label { Text = "Script before the synchronization:", AutoSize = true });
      layout.Controls.Add(before);
      layout.Controls.Add(new Label { Text = "Script after the synchronization:", AutoSize = true });
      layout.Controls.Add(after);
      Controls.Add(layout);
    }

    protected override void LoadStateInternal(bool reload)
    {
      DatabaseSynchronizationWizard wizard = (DatabaseSynchronizationWizard)Wizard;
      before.Text = wizard.ScriptBefore;
      after.Text = wizard.ScriptAfter;
    }

    public override void SaveState()
    {
      DatabaseSynchronizationWizard wizard = (DatabaseSynchronizationWizard)Wizard;
      wizard.ScriptBefore = before.Text;
      wizard.ScriptAfter = after.Text;
    }
  }

  /// <summary>
  /// What the synchronization will do: per object, the rows inserted, updated and deleted.
  /// </summary>
  public class DatabaseSynchronizationSummaryPage<T> : WizardPage
  {
    private readonly TextBox summary = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill };

    public DatabaseSynchronizationSummaryPage(IWizard wizard)
      : base(wizard)
    {
      Controls.Add(summary);
    }

    protected override void LoadStateInternal(bool reload)
    {
      DatabaseSynchronizationWizard wizard = (DatabaseSynchronizationWizard)Wizard;
      DataSynchronizationOptionGroup options = wizard.Options.SynchronizationOptions;
      StringBuilder text = new StringBuilder();
      text.AppendLine(options.SynchronizeType == SynchronizeType.ToDestination
        ? "Synchronize the target database " + wizard.Synchronization.TargetProvider.Name
        : "Write the synchronization script to " + options.GetValue<string>("SynchronizationFileName"));
      text.AppendLine();
      foreach (DataComparisonObject item in wizard.Synchronization.GetSynchronizedObjects())
        text.AppendFormat(CultureInfo.CurrentCulture, "{0}: insert {1}, update {2}, delete {3}{4}", item,
          options.InsertRecords ? item.Result.OnlyInSource.Count : 0, options.UpdateRecords ? item.Result.Different.Count : 0,
          options.DeleteRecords ? item.Result.OnlyInTarget.Count : 0, Environment.NewLine);
      summary.Text = text.ToString();
    }
  }
}
