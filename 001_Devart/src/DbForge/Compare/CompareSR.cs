namespace Devart.DbForge.Compare
{
  /// <summary>
  /// Texts of the compare engine.
  /// </summary>
  public static class CompareSR
  {
    public static string CmdLineSource { get { return "Source: {0}"; } }
    public static string CmdLineTarget { get { return "Target: {0}"; } }
    public static string CmdLineDatabase { get { return "Database"; } }
    public static string CmdLineServerVersion { get { return "Server version"; } }
    public static string CmdLineSyncOptionWarning { get { return "Warning: the synchronization option /{0} has no effect without /sync."; } }
    public static string DataSynchronizationWizardCaption { get { return "Data Synchronization Wizard"; } }
    public static string DataSynchronizationOutputPage_Description { get { return "Choose where the synchronization goes: a script file or the target database."; } }
    public static string WizardPageAdditionalScriptsCaption { get { return "Additional Scripts"; } }
    public static string WizardPageAdditionalScriptsDescription { get { return "Scripts to run before and after the synchronization."; } }
    public static string DataSynchronizationSummaryPage_Caption { get { return "Summary"; } }
    public static string DataSynchronizationSummaryPage_Description { get { return "The actions the synchronization performs."; } }
    public static string DataSynchronizationWizardConfirmation { get { return "The data of {0} will be changed. Continue?"; } }
  }

  public static class SR
  {
    public static string DataSourceType_Database { get { return "Database"; } }
  }
}
