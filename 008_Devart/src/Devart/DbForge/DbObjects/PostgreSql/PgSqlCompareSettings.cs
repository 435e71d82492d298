using Devart.DbForge;
using Devart.Shell;

namespace Devart.DbForge.DbObjects.PostgreSql {
  /// <summary>
  /// Represents PostgreSQL compare settings.
  /// </summary>
  /// 
  public class PgSqlCompareSettings : ICompareSettings {
    /// <summary>
    /// Quoted-identifier flags are kept separately for the source and the target of a comparison,
    /// because each side may use its own setting.
    /// </summary>
    bool isSourceQuotedIdentifierOn;
    bool isTargetQuotedIdentifierOn;
    bool skipOwnerName;
    IOptionGroup options;

    /// <summary>
    /// Initializes a new instance of the <see cref="Devart.DbForge.DbObjects.PostgreSql.PgSqlCompareSettings"/> class.
    /// </summary>
    /// <param name="options">IoptionGroup instance, represent ignor process settings.</param>
    public PgSqlCompareSettings(IOptionGroup options, bool sourceQuotedIdentifier, bool targetQuotedIdentifier) {
      this.options = options;
      this.isSourceQuotedIdentifierOn = sourceQuotedIdentifier;
      this.isTargetQuotedIdentifierOn = targetQuotedIdentifier;
    }

    /// <summary>
    /// This overload also sets skipOwnerName; the shorter one leaves it false.
    /// </summary>
    public PgSqlCompareSettings(IOptionGroup options, bool sourceQuotedIdentifier, bool targetQuotedIdentifier, bool skipOwnerName)
      : this(options, sourceQuotedIdentifier, targetQuotedIdentifier) {
      this.skipOwnerName = skipOwnerName;
    }
    
    /// <summary>
    /// Gets or sets a value indicating whether source quoted identifier is on.
    /// </summary>
    public bool SourceQuotedIdentifier {
      get { return isSourceQuotedIdentifierOn; }
      set { isSourceQuotedIdentifierOn = value; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether target quoted identifier is on.
    /// </summary>
    public bool TargetQuotedIdentifier {
      get { return isTargetQuotedIdentifierOn; }
      set { isTargetQuotedIdentifierOn = value; }
    }

    public bool SkipOwnerName {
      get { return skipOwnerName; }
      set { skipOwnerName = value; }
    }

    /// <summary>
    /// Gets the option group.
    /// </summary>
    public IOptionGroup Options {
      // Read-only; the option group is fixed when the settings are built.
      get { return options; }
    }
}
}
