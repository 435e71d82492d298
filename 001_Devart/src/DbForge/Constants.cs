/*
 * Declares the PostgreSQL-specific identifiers that other code looks up by name: module, factory,
 * provider and language-service GUIDs, option and option-group keys, a command-group name, version
 * thresholds and help keywords. Each class except HelpKeywords derives from a Common* counterpart,
 * so one type name reaches both shared and PostgreSQL-specific values. No field here is mutable:
 * the Guid fields are readonly and are built when their class is initialized, and the string and
 * int fields are const, so their values are compiled into each assembly that uses them and
 * changing one needs those callers rebuilt.
 */
namespace Devart.DbForge
{
  using System;

  //-----------------------------------------------------------------------
  public class Modules : CommonModules
  {
    /// <summary>
    /// Data and schema comparison and synchronization module for PostgreSQL.
    /// </summary>
    public const string PgSqlCompare = "21691AF9-E8BD-4730-9EE0-DA0390148D15";
    /// <summary>
    /// The module for processing PostgreSQL databases.
    /// </summary>
    public static readonly Guid PgSqlProviderGuid = new Guid("{EB7F6353-C333-4356-A7CE-EAEB92D870D6}");
  }

  //-----------------------------------------------------------------------
  public class Constants : CommonConstants
  {
    #region ID
    /// <summary>
    /// PgSqlDocumentFactoryGuid below parses this string, so editing it changes both; the text must
    /// stay a valid GUID or initializing Constants throws.
    /// </summary>
    public const string PgSqlDocumentFactoryId       = "4C4E7C38-7317-42E3-9FB0-FC850F2011DC";
    /// <summary>
    /// Holds the same GUID text as Modules.PgSqlProviderGuid and PgSqlProviderModule, but each is
    /// written out on its own, so changing one leaves the others as they were.
    /// </summary>
    public const string PgSqlProviderModuleId        = "EB7F6353-C333-4356-A7CE-EAEB92D870D6";
    #endregion

    #region Scripting options
    public const string Sql = "PostgreSql";
    #endregion

    #region Default options
    /// <summary>
    /// These are key names, not values; code that reads an option looks it up with the exact string
    /// on the right.
    /// </summary>
    public const string BackupConnectionSupport      = "BackupConnectionSupport";
    public const string CeConnectionSupport          = "CeConnectionSupport";
    public const string Databases                    = "Databases"; 
    public const string CurrentUser                  = "CurrentUser";
    public const string SupportExclusionConstraint   = "SupportExclusionConstraint";
    public const string SupportPgSqlServer           = "SupportPgSqlServer";
    /// <summary>
    /// The key is the spaced string "Default Command Timeout", not the field name.
    /// </summary>
    public const string ExecutionTimeout             = "Default Command Timeout";
    /// <summary>
    /// Plain integers that sort in order, 8030000 &lt; 9000000 &lt; 9010000 &lt; 11999999, so
    /// version checks can use ordinary comparisons against them.
    /// </summary>
    public const int    PostgreSqlMaxSupportedVersion= 11999999;
    public const int    PostgreSql91                 = 9010000;
    public const int    PostgreSql9                  = 9000000;
    public const int    PostgreSql83                 = 8030000;
    public const string DbObjectDescriberDataCompare = "DbObjectDescriberDataCompare";
    public const string RegValueRecentHosts          = "Recent Hosts (PostgreSQL)";
    public const string IsAmazonRedshift             = "IsAmazonRedshift";
    /// <summary>
    /// The stored key spells GIS in capitals, unlike the field name; a case-sensitive lookup must
    /// use this exact text.
    /// </summary>
    public const string PostGisInstalled             = "PostGISInstalled";

    public const string EnvDocumentCategories = "EnvDocumentCategories";

    #endregion

    #region Documents
    /// <summary>
    /// PostgreSql SQL editors
    /// </summary>
    public static readonly Guid PgSqlProviderModule = new Guid("EB7F6353-C333-4356-A7CE-EAEB92D870D6");

    /// <summary>
    /// This Guid is built from PgSqlDocumentFactoryId rather than a second literal, which keeps the
    /// string and Guid forms equal.
    /// </summary>
    public static readonly Guid PgSqlDocumentFactoryGuid = new Guid(PgSqlDocumentFactoryId);
    #endregion

    // ----------------------------------------------------------------------
    public static readonly Guid PgSqlProviderId            = new Guid("{77A9B459-6F15-4675-8E18-CDD88F58E376}");
    public static readonly Guid LanguageServiceIdPgSql     = new Guid("{974FE28D-C76D-4E7C-B8C7-7EB1E8FA97DF}");
  }

  public class OptionGroups : CommonOptionGroups
  {
    /// <summary>
    /// PgSql Data Comparison
    /// </summary>
    public const string PgSqlDataComparison               = "PgSqlDataComparison";
    /// <summary>
    /// PgSql Data Synchronization
    /// </summary>
    public const string PgSqlDataSynchronization          = "PgSqlDataSynchronization";
    /// <summary>
    /// PgSql data compare related options.
    /// </summary>
    public const string PgSqlDataCompareDocument          = "PgSqlDataCompareDocument";
    /// <summary>
    /// The key carries "Server" although the field name does not; lookups use the value, so
    /// renaming the field is harmless but editing the string is not.
    /// </summary>
    public const string PgSqlDataGenerationSync           = "PgSqlServerDataGenerationSync";
    /// <summary>
    /// Formatting options
    /// </summary>
    public const string Formatting                        = "PgSqlFormatting";
  }

  //-----------------------------------------------------------------------
  public class Options : CommonOptions
  {
    /// <summary>
    /// Ignore serial columns for mapping
    /// </summary>
    public const string MappingIgnoreSerialColumns        = "IgnoreSerialColumns";
    /// <summary>
    /// Same option family as MappingIgnoreSerialColumns.
    /// </summary>
    public const string DisableRules                      = "DisableRules";
  }
  #region CommandGroups
  public class CommandGroups : CommonCommandGroups
  {
    public const string PgSqlDatabaseCompare = "PgSqlDatabaseCompare";
  }
  #endregion
  //-----------------------------------------------------------------------
  public sealed class HelpKeywords
  {
    /// <summary>
    /// Every public keyword below is this prefix joined at compile time, e.g. ConnectionPrompt
    /// becomes "Devart.DbForge.PostgreSql.ConnectionPrompt".
    /// </summary>
    private const string PgSqlPrefix = "Devart.DbForge.PostgreSql.";

    // ----------------------------------------------------------------------
    public const string ConnectionEditorGeneral   = PgSqlPrefix + "ConnectionEditorGeneral";
    public const string ConnectionEditorAdvanced  = PgSqlPrefix + "ConnectionEditorAdvanced";
    public const string ConnectionEditorSecurity  = PgSqlPrefix + "ConnectionEditorSecurity";
    public const string ConnectionPrompt          = PgSqlPrefix + "ConnectionPrompt";
    public const string ServerBrowseDialog        = PgSqlPrefix + "ServerBrowseDialog";
    public const string ParametersEditor          = PgSqlPrefix + "ParametersEditor";
    public const string SecurityManager           = PgSqlPrefix + "SecurityManager";
    public const string MappingOwnersForm         = PgSqlPrefix + "MappingOwnersForm";
    // ----------------------------------------------------------------------

    private HelpKeywords()
    {
    }
  }
}
