namespace Devart.DbForge
{
  /// <summary>
  /// Texts of the database screens.
  /// </summary>
  public static class DbStringsRes
  {
    public static string ConnectionNotFoundCreate { get { return "No connection to the server {0} (database {1}) was found. Create it?"; } }
    public static string DcompFileFilter { get { return "Data comparison files (*.dcomp)|*.dcomp"; } }
  }

  public static class UISR
  {
    public static string DataComparison { get { return "Data Comparison"; } }
  }

  /// <summary>
  /// Help topics of the screens.
  /// </summary>
  public static class DbHelpKeywords
  {
    public const string DataSynchronizationOutputPage = "DataSynchronizationOutputPage";
    public const string DataSynchronizationOptionsPage = "DataSynchronizationOptionsPage";
    public const string DataSynchronizationAdditionalScriptsPage = "DataSynchronizationAdditionalScriptsPage";
    public const string DataSynchronizationSummaryPage = "DataSynchronizationSummaryPage";
    public const string DataComparisonCommandLine = "DataComparisonCommandLine";
  }

  /// <summary>
  /// What a restarted mapping keeps of the mapping made before.
  /// </summary>
  public enum ResetMapType
  {
    None
  }
}

namespace Devart.DbForge.Compare
{
  /// <summary>
  /// The operations of a comparison the wizard runs.
  /// </summary>
  [System.Flags]
  public enum CompareOperationType
  {
    None = 0,
    Mapping = 1,
    Comparison = 2,
    All = Mapping | Comparison
  }
}
