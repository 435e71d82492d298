using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Devart.Shell;

namespace Devart.DbForge.Compare
{
  /// <summary>
  /// A data comparison document: the comparison and the control showing its results.
  /// </summary>
  public class DataComparisonDocument : Devart.Shell.Common.Document.Document, IDocument, IDocumentView
  {
    private readonly IIocContainer container;
    private readonly Guid providerId;
    private DataComparisonControl control;

    public DataComparisonDocument(IIocContainer container, Guid providerId)
    {
      this.container = container;
      this.providerId = providerId;
    }

    public DataComparisonControl ComparisonControl
    {
      get
      {
        if (control == null)
        {
          control = container.Resolve<DataComparisonControl>();
          control.Document = this;
          control.Dock = DockStyle.Fill;
        }
        return control;
      }
    }

    Control IDocumentView.Control
    {
      get { return ComparisonControl; }
    }

    /// <summary>
    /// Shows a comparison that has been made.
    /// </summary>
    public void Open(DataComparison comparison)
    {
      ComparisonControl.Comparison = comparison;
      Name = container.Resolve<CompareProviderSpecifics>().GetComparisonTitle(comparison);
      ComparisonControl.ShowResults();
    }

    /// <summary>
    /// Opens a saved comparison and compares again.
    /// </summary>
    public void Load(string moniker)
    {
      DataCompareSerializer serializer = container.Resolve<DataCompareSerializer>();
      DataComparison comparison = serializer.Load(moniker, (connectionString, database) => ComparisonControl.FindConnection(providerId, connectionString, database));
      comparison.Compare();
      serializer.ApplyObjects(moniker, comparison);
      foreach (DataComparisonObject item in comparison.Objects.Where(o => o.Included && o.Result == null))
        comparison.CompareObject(item);
      ComparisonControl.Comparison = comparison;
      FileName = moniker;
      Name = Path.GetFileName(moniker);
      ComparisonControl.ShowResults();
    }
  }

  /// <summary>
  /// Opens .dcomp documents in the comparison service's container.
  /// </summary>
  public class CompareDocumentFactory : DocumentFactory
  {
    public CompareDocumentFactory(Guid providerId)
      : base(providerId)
    {
    }

    public override Type GetDocumentType(string moniker)
    {
      return moniker != null && moniker.EndsWith(".dcomp", StringComparison.OrdinalIgnoreCase) ? typeof(DataComparisonDocument) : null;
    }

    protected override IDocument InternalCreateDocument(string moniker, ref string view, bool createNew, Encoding encoding, IHierarchy hierarchy, INode item)
    {
      DataComparisonDocument document = new DataComparisonDocument(ServiceManager.GetService<IComparisonService>().Container, ProviderId);
      if (!createNew)
        document.Load(moniker);
      return document;
    }
  }

  /// <summary>
  /// The texts of the compare module's commands.
  /// </summary>
  public class CompareUIConsts
  {
    public string Menu = "&Comparison";
    public string NewDataComparison = "New &Data Comparison...";
  }

  public static class CompareUIConstsSource
  {
    public static CompareUIConsts GetConsts()
    {
      return new CompareUIConsts();
    }
  }

  /// <summary>
  /// Puts the module's commands into the main window's menu.
  /// </summary>
  public static class CompareUI
  {
    public static void SetupUI(CompareUIConsts consts)
    {
      MenuCommands commands = ServiceManager.Commands as MenuCommands;
      if (commands != null)
        commands.Add(consts.Menu, consts.NewDataComparison);
    }
  }

  /// <summary>
  /// A compare module: the commands set up by CompareUI, run by its command handlers.
  /// </summary>
  public abstract class CompareModule : ModuleBase
  {
    protected CompareModule(CompareUIConsts consts)
    {
      Consts = consts;
    }

    public CompareUIConsts Consts { get; private set; }

    public IIocContainer ModuleContainer
    {
      get { return Container; }
    }
  }

  /// <summary>
  /// Runs the compare module's commands: a new data comparison runs the wizard and opens its
  /// result in a document.
  /// </summary>
  public class CompareModuleCommandHandlers
  {
    private readonly CompareModule module;

    public CompareModuleCommandHandlers(CompareModule module, CompareUIConsts consts)
    {
      this.module = module;
      MenuCommands commands = ServiceManager.Commands as MenuCommands;
      if (commands != null)
        commands.SetHandler(consts.NewDataComparison, delegate { NewDataComparison(Form.ActiveForm); });
    }

    /// <summary>
    /// Runs the wizard; after Finish, the comparison's document is shown.
    /// </summary>
    public DataComparisonDocument NewDataComparison(IWin32Window owner)
    {
      IDataComparisonWizard wizard = module.ModuleContainer.Resolve<IDataComparisonWizard>();
      try
      {
        if (wizard.ShowDialog(owner) != DialogResult.OK)
          return null;
      }
      finally
      {
        ((IDisposable)wizard).Dispose();
      }
      DataComparisonDocument document = new DataComparisonDocument(module.ModuleContainer, ((Wizards.DataComparisonWizard)wizard).Provider);
      document.Open(wizard.Comparison);
      MenuCommands.ShowDocument(document);
      return document;
    }
  }
}
