using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Devart.DbForge.Compare.CommadLineSettingsEditor;
using Devart.DbForge.Compare.ConsoleMode;
using Devart.DbForge.Compare.Wizards;
using Devart.DbForge.UI.Interfaces;
using Devart.DbForge.Wizards;
using Devart.Shell;
using Devart.Shell.Wizards;

namespace Devart.DbForge.Compare
{
  /// <summary>
  /// The new data comparison wizard: source and target, options, mapping. After Finish the
  /// comparison holds the results.
  /// </summary>
  public interface IDataComparisonWizard
  {
    DataComparison Comparison { get; }

    DialogResult ShowDialog(IWin32Window owner);
  }

  /// <summary>
  /// The source and target page: a source-target control, made by the provider's subclass.
  /// </summary>
  public class DatabaseComparisonDestinationForm : WizardPage
  {
    private SourceTargetControl sourceTarget;
    private bool connectionFailed;

    public DatabaseComparisonDestinationForm(IWizard wizard)
      : base(wizard)
    {
    }

    protected virtual SourceTargetControl CreateSourceTargetControl()
    {
      return new SourceTargetControl(StorageTypes.Database, ((DbForgeWizard)Wizard).Provider, true, false);
    }

    public SourceTargetControl SourceTarget
    {
      get
      {
        if (sourceTarget == null)
        {
          sourceTarget = CreateSourceTargetControl();
          sourceTarget.Dock = DockStyle.Fill;
          Controls.Add(sourceTarget);
        }
        return sourceTarget;
      }
    }

    protected override void LoadStateInternal(bool reload)
    {
      SourceTarget.Visible = true;
    }

    public override bool IsValid
    {
      get
      {
        return !connectionFailed && SourceTarget.SourceDestination.Connection != null && SourceTarget.TargetDestination.Connection != null
          && !string.IsNullOrEmpty(SourceTarget.SourceDestination.DatabaseName) && !string.IsNullOrEmpty(SourceTarget.TargetDestination.DatabaseName);
      }
    }

    /// <summary>
    /// Gives the comparison its source and target and connects to both; while a connection fails
    /// (the error is shown), the page is not valid and the wizard stays on it.
    /// </summary>
    public override void SaveState()
    {
      connectionFailed = false;
      if (!IsValid)
        return;
      DataComparisonWizard wizard = (DataComparisonWizard)Wizard;
      wizard.SetDestinations(Create(SourceTarget.SourceDestination.DestinationPresenter), Create(SourceTarget.TargetDestination.DestinationPresenter));
      try
      {
        wizard.Comparison.Source.ConnectionSupport.Open();
        wizard.Comparison.Target.ConnectionSupport.Open();
      }
      catch (Exception e)
      {
        connectionFailed = true;
        ServiceManager.HandleException(this, e);
      }
    }

    private DatabaseMetadataProvider Create(IDestinationPresenter presenter)
    {
      IDatabaseDestinationPresenter destination = (IDatabaseDestinationPresenter)presenter;
      IDataConnectionSupport support = (IDataConnectionSupport)destination.Connection.ConnectionSupport.Clone();
      if (support.Database != destination.DatabaseName)
      {
        System.Data.Common.DbConnectionStringBuilder builder = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = support.ConnectionString };
        builder["Database"] = destination.DatabaseName;
        support.ConnectionString = builder.ConnectionString;
      }
      return Wizard.Container.Resolve<DatabaseMetadataProvider>(destination.DatabaseName, support);
    }
  }
}

namespace Devart.DbForge.Compare.Wizards
{
  /// <summary>
  /// What the comparison wizard decides beyond its pages: which options make the mapping start
  /// again, and the command line builder.
  /// </summary>
  public class DataComparisonWizardController
  {
    public DataComparisonWizardController(IIocContainer container)
    {
      Container = container;
      CompareOperations = CompareOperationType.All;
    }

    protected IIocContainer Container { get; private set; }

    /// <summary>
    /// The operations Finish runs.
    /// </summary>
    public CompareOperationType CompareOperations { get; set; }

    protected virtual ComparisonCmdEditorBuilder CreateCmdEditorBuilder(IIocContainer container, CompareCommandLineParameters parameters)
    {
      return new ComparisonCmdEditorBuilder(container, parameters);
    }

    public ComparisonCmdEditorBuilder GetCmdEditorBuilder(CompareCommandLineParameters parameters)
    {
      return CreateCmdEditorBuilder(Container, parameters);
    }

    /// <summary>
    /// True when the options changed so that objects or columns map differently.
    /// </summary>
    protected virtual bool HasMappingOptionsChanges(DataComparison dataComparison, IOptionGroup options1, IOptionGroup options2)
    {
      return OptionIsChanged<bool>("IgnoreCaseInNames", options1, options2) || OptionIsChanged<bool>("IgnoreBlobColumns", options1, options2)
        || OptionIsChanged<bool>("CompareViews", options1, options2);
    }

    public bool MappingOptionsChanged(DataComparison dataComparison, IOptionGroup before, IOptionGroup after)
    {
      return HasMappingOptionsChanges(dataComparison, before, after);
    }

    protected bool OptionIsChanged<T>(string name, IOptionGroup options1, IOptionGroup options2)
    {
      if (!options1.IsOptionSupported(name) || !options2.IsOptionSupported(name))
        return false;
      return !EqualityComparer<T>.Default.Equals(options1.GetValue<T>(name), options2.GetValue<T>(name));
    }
  }

  /// <summary>
  /// The base of a provider's data comparison wizard: the pages and, on Finish, the comparison.
  /// </summary>
  public class DataComparisonWizard : DbForgeWizard, IDataComparisonWizard
  {
    private IDataComparisonOptions optionsAtMapping;

    public DataComparisonWizard(IIocContainer container)
      : base(container)
    {
      Name = "DataComparisonWizard";
      Controller = container.Resolve<DataComparisonWizardController>();
      Options = container.Resolve<IDataComparisonOptions>();
      Comparison = (DataComparison)container.Resolve<IDataComparison>();
      Comparison.SchemaMapping = new SchemaMapping();
    }

    public DataComparisonWizardController Controller { get; private set; }

    public DataComparison Comparison { get; private set; }

    public IDataComparisonOptions Options { get; private set; }

    /// <summary>
    /// True once the mapping page has mapped the objects of the current source and target.
    /// </summary>
    public bool IsMapped { get; private set; }

    protected override string WizardCaption
    {
      get { return "New Data Comparison"; }
    }

    protected virtual Type OptionsPage
    {
      get { return typeof(DataComparisonOptionsPage); }
    }

    protected virtual Type MappingPage
    {
      get { return typeof(DatabaseComparisonMappingPage); }
    }

    protected override void RegisterPages()
    {
      RegisterPage(typeof(DatabaseComparisonDestinationForm), "PageSourceTarget", "Source and Target", "Select the source and target databases.", null);
      RegisterPage(OptionsPage, "PageOptions", GlossaryRes.Options, "Choose how the data is compared.", null);
      RegisterPage(MappingPage, "PageMapping", "Mapping", "Choose the tables and views to compare and their comparison keys.", null);
    }

    protected override WizardPage CreatePage(Type pageType)
    {
      if (pageType == typeof(DatabaseComparisonDestinationForm))
        return Container.Resolve<DatabaseComparisonDestinationForm>(this);
      return base.CreatePage(pageType);
    }

    public void SetDestinations(DatabaseMetadataProvider source, DatabaseMetadataProvider target)
    {
      IDatabaseMetadataProvider oldSource = Comparison.Source, oldTarget = Comparison.Target;
      if (oldSource != null && oldTarget != null && oldSource.ConnectionSupport.ConnectionString == source.ConnectionSupport.ConnectionString
        && oldTarget.ConnectionSupport.ConnectionString == target.ConnectionSupport.ConnectionString)
        return;
      Comparison.Initialize(source, target, Options);
      ((SchemaMapping)Comparison.SchemaMapping).MapByName(new string[0], new string[0]);
      IsMapped = false;
    }

    /// <summary>
    /// Maps the objects of the source and target and compares the objects mapped (again when the
    /// options that decide the mapping changed since). Schemas of the same name are mapped first.
    /// </summary>
    public void Map(bool force)
    {
      if (IsMapped && !force && !Controller.MappingOptionsChanged(Comparison, optionsAtMapping.ComparisonOptions, Options.ComparisonOptions))
        return;
      SchemaMapping schemaMapping = Comparison.SchemaMapping as SchemaMapping;
      ISchemaMetadataProvider source = Comparison.Source as ISchemaMetadataProvider, target = Comparison.Target as ISchemaMetadataProvider;
      if (schemaMapping != null && schemaMapping.MappingData.SourceSchemas.Count == 0 && source != null && target != null)
        schemaMapping.MapByName(source.GetSchemas(false).Keys, target.GetSchemas(false).Keys);
      Comparison.Compare();
      optionsAtMapping = Container.Resolve<IDataComparisonOptions>();
      foreach (string name in new[] { "IgnoreCaseInNames", "IgnoreBlobColumns", "CompareViews", "IgnoreSerialColumns" }.Where(Options.ComparisonOptions.IsOptionSupported))
        optionsAtMapping.ComparisonOptions.SetValue(name, Options.ComparisonOptions.GetValue(name));
      IsMapped = true;
    }

    /// <summary>
    /// Keeps the results of the included objects (comparing those included after the mapping) and
    /// drops the others'.
    /// </summary>
    protected override bool Execute()
    {
      if (Comparison.Source == null)
        return false;
      Map(false);
      foreach (DataComparisonObject item in Comparison.Objects)
      {
        if (!item.Included)
          item.Result = null;
        else if (item.Result == null)
          Comparison.CompareObject(item);
      }
      return true;
    }
  }

  /// <summary>
  /// The comparison options of the wizard.
  /// </summary>
  public class DataComparisonOptionsPage : WizardPage
  {
    private readonly OptionsEditControl optionsEditControl = new OptionsEditControl { Dock = DockStyle.Fill };

    public DataComparisonOptionsPage(IWizard wizard)
      : base(wizard)
    {
      Controls.Add(optionsEditControl);
      Name = OptionsId;
    }

    /// <summary>
    /// Key under which this page's comparison options are stored.
    /// </summary>
    protected virtual string OptionsId
    {
      get { return "DataComparison"; }
    }

    protected override void LoadStateInternal(bool reload)
    {
      optionsEditControl.Initialize(((DataComparisonWizard)Wizard).Options.ComparisonOptions);
    }
  }
}
